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

		/// <summary>
		/// Divides by count, not count-1. For 2 and 4 the average is 3 and the result is 1. Items
		/// must be boxed doubles, or the foreach cast throws.
		/// </summary>
		public static double GetStandardDeviation(ArrayList values)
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
			foreach (double value in values)
				total+=value;
			return total/(double)values.Count;
		}


		public static double GetGaussDistributedRandomNumber()
		{
			// Box-Muller: two uniform samples give one standard normal draw (mean 0, deviation 1)
			double radius=Math.Sqrt(-2*Math.Log(1-m_random.NextDouble()));
			double cosine=Math.Cos(2*Math.PI*m_random.NextDouble());
			return radius*cosine;
		}
	}
}
