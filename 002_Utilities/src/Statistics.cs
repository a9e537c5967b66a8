using System;
using System.Collections;

namespace Utilities
{
	/// <summary>
	/// random stuff
	/// </summary>
	public class Statistics
	{
		private static Random m_random = new Random();

		public static double GetVariance(ArrayList values)
		{
			// need values to decide upon it
			if (values.Count==0)
				return Double.PositiveInfinity;

			// Sqrt( Sum( (z - avg)^2 ) / count )
			double avg=GetAverage(values);
			double total=0;
			foreach (double z in values)
			{
				total+=Math.Pow((z-avg),2);
			}
			return Math.Sqrt(total/values.Count);
		}

		public static double GetAverage(ArrayList values)
		{
			if (values.Count==0)
				return 0;
			double total=0;
			foreach (double of in values)
				total+=of;
			return total/(double)values.Count;
		}


		public static double GetGaussDistributedRandomNumber()
		{
			// product of two uniform samples, not normalized
			const double k=2; // decay constant
			double tmp=k*m_random.NextDouble();
			tmp=2*tmp-1;
			double z=k*m_random.NextDouble();
			z=2*z-1;
			return tmp*z;
		}
	}
}
