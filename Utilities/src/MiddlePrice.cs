using System;
using Utilities;

namespace Utilities
{
	
	/// <summary>
	/// Calculate the middle price using the geometric mean. The bid and ask prices are expected to be set
	/// at roughly the same time. The time of middle price creation can be taken from either.
	/// </summary>
	public class MiddlePrice
	{
		private double m_bidPrice = 0;
		private double m_askPrice = 0;
		private double m_middlePrice = 0;

		public double Bid
		{
			set {m_bidPrice = value; CalculateMiddlePrice();} 
		}
		public double Ask
		{
			set {m_askPrice = value; CalculateMiddlePrice();} 
		}
		public double Middle
		{
			get { return m_middlePrice; }
		}

		private void CalculateMiddlePrice()
		{
			// Middle stays 0 until both prices are non-zero. Setting either one to 0 later keeps
			// the previous middle. Bid 4 and ask 9 give 6.
			if (m_bidPrice!=0 && m_askPrice!=0)
			{
				m_middlePrice = Math.Sqrt( m_bidPrice * m_askPrice );
			}
		}
	}
}
