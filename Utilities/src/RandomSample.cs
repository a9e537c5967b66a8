using System;

namespace Utilities
{
	/// <summary>
	/// from any old distribution
	/// </summary>
	public class RandomSample
	{
		private double[] m_values;
		public double[] Values
		{
			get
			{
				return m_values;
			}
		}

		/// <summary>
		/// totally random samples with an absolute error of one percent of the initial value
		/// </summary>
		public RandomSample(int length, double initialValue)
		{
			System.Random rnd=new Random();
			m_values=new double[length];
			// Length must be at least 1, or this index throws.
			m_values[0]=initialValue;
			for (int i=1;i<length;++i)
			{
				double error=initialValue/100; // one percent
				// The factor lies in [-0.5, 0.5), so each step moves by at most half a percent of
				// the initial value. From 100, each step lies between -0.5 and +0.5.
				double randompercent=(rnd.NextDouble()-.5);
				double delta=error*randompercent;
				m_values[i]=m_values[i-1]+delta;
			}		
		}
	}
}
