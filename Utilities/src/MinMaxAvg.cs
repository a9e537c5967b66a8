/*
 * Accumulates a running count, sum, minimum and maximum of added values. Before any Add, Average
 * is 0, Minimum is Double.MaxValue and Maximum is Double.MinValue, so Count shows whether they
 * hold real data.
 */
using System;

namespace Utilities
{
	/// <summary>
	/// log min/max/average etc
	/// </summary>
	public class MinMaxAvg
	{
		private long m_count=0;
		private double m_sum=0;
		private double m_minimum=Double.MaxValue;
		private double m_maximum=Double.MinValue;

		public double Average
		{
			get
			{
				if (m_count==0)
				{
					return m_sum;
				}
				return m_sum/m_count;
			}
		}
		public long Count
		{
			get
			{
				return m_count;
			}
		}
		public double Minimum
		{
			get
			{
				return m_minimum;
			}
		}
		public double Maximum
		{
			get
			{
				return m_maximum;
			}
		}

		public void Add(double value)
		{
			m_sum+=value;
			++m_count;
			
			if (value<m_minimum)
			{
				m_minimum=value;
			}

			if (value>m_maximum)
			{
				m_maximum=value;
			}
		}
	}
}
