/*
 * Maps between time/price values and a pixel rectangle. Time runs left to right across the width,
 * and price runs bottom to top up the height. GetDisplayX and GetDisplayY convert values to
 * pixels, and GetDateTime and GetPrice convert pixels back. All four read the same five
 * properties. Those properties should be set before use, because the defaults span the full
 * DateTime and double ranges.
 */
using System;
using System.Drawing;

namespace Visualization
{
	/// <summary>
	/// Summary description for Transformation.
	/// </summary>
	public class Transformation
	{
		public Transformation()
		{
		}

		public Rectangle DisplayRegion
		{
		    get{return m_displayRegion;}
		    set{m_displayRegion = value;}
		}

		public DateTime MinTime
		{
		    get{return m_minTime;}
		    set{m_minTime = value;}
		}

		public DateTime MaxTime
		{
		    get{return m_maxTime;}
		    set{m_maxTime = value;}
		}

		public double MinPrice
		{
		    get{return m_minPrice;}
		    set{m_minPrice = value;}
		}

		public double MaxPrice
		{
		    get{return m_maxPrice;}
		    set{m_maxPrice = value;}
		}

		public double GetDisplayX(DateTime time)
		{
			TimeSpan elapsed = time - m_minTime;
			TimeSpan interval = m_maxTime - m_minTime;
			if (interval.TotalMilliseconds == 0)
				throw new ApplicationException("Zero length time in Transformation!");
			double fraction = elapsed.TotalMilliseconds / interval.TotalMilliseconds;
			if (m_displayRegion.Width == 0)
				throw new ApplicationException("Zero display width in Transformation!");
			// Example: with Left 10 and Width 200, a time halfway through the range gives fraction
			// 0.5, so X is 110.
			return (m_displayRegion.Left + m_displayRegion.Width * fraction);
		}

		public double GetDisplayY(double price)
		{
			double interval = m_maxPrice - m_minPrice;
			if (interval == 0)
				throw new ApplicationException("Zero price height in Transformation!");
			// Y is flipped, so MinPrice lands on Bottom. Example: Top 0, Height 100, range 10 to
			// 20, price 15 gives 100 - 0.5*100 = 50.
			return (m_displayRegion.Bottom - (price -m_minPrice)/interval * m_displayRegion.Height);
		}

		public double GetPrice(double displayY)
		{
			if (m_displayRegion.Height == 0)
				throw new ApplicationException("Zero display height in Transformation!");
			// Inverse of GetDisplayY, measured down from Top. Equal price bounds do not throw here
			// and just return MaxPrice.
			return (m_maxPrice - (displayY - m_displayRegion.Top)/m_displayRegion.Height * (m_maxPrice - m_minPrice));
		}

		public DateTime GetDateTime(double displayX)
		{
			if (m_displayRegion.Width == 0)
				throw new ApplicationException("Zero display width in Transformation!");
			TimeSpan interval = m_maxTime - m_minTime;
			// This value is milliseconds past MinTime, not a 0..1 ratio.
			double fraction = (displayX - m_displayRegion.Left)/m_displayRegion.Width * interval.TotalMilliseconds;
			return m_minTime.AddMilliseconds(fraction);
		}

		private Rectangle m_displayRegion;
		private DateTime m_minTime = DateTime.MinValue;
		private DateTime m_maxTime = DateTime.MaxValue;
		private double m_minPrice = Double.MinValue;
		private double m_maxPrice = Double.MaxValue;
	}
}
