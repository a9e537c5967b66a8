/*
 * Holds one price bar for a day, week or month: open, high, low, close, volume, dividend and
 * adjusted close as floats, plus its date. Two static factories fill a new instance from a
 * comma-separated Yahoo line, sharing a date parser that turns "D-Mon-YY" into a DateTime; the
 * price factory sets prices, volume and adjusted close, and the dividend factory sets only the
 * dividend. Numbers are parsed with the invariant culture, so a dot is the decimal mark on any
 * machine.
 */
using System;
using System.Globalization;

namespace Markets
{
	/// <summary>
	/// Daily (or weekly or monthly) price line plus date
	/// </summary>
	[Serializable]
	public class Day : ICloneable
	{
		#region members

		private float m_open = 0;
		public float Open
		{
			get
			{
				return m_open;
			}
			set
			{
				m_open = value;
			}
		}

		private float m_high = 0;
		public float High
		{
			get
			{
				return m_high;
			}
			set
			{
				m_high = value;
			}
		}

		private float m_low = 0;
		public float Low
		{
			get
			{
				return m_low;
			}
			set
			{
				m_low = value;
			}
		}

		private float m_close = 0;
		public float Close
		{
			get
			{
				return m_close;
			}
			set
			{
				m_close = value;
			}
		}

		private float m_volume = 0;
		public float Volume
		{
			get
			{
				return m_volume;
			}
			set
			{
				m_volume = value;
			}
		}

		private DateTime m_date;
		public DateTime Date
		{
			get
			{
				return m_date;
			}
			set
			{
				m_date = value;
			}
		}

		private float m_dividend = 0;
		public float Dividend
		{
			get
			{
				return m_dividend;
			}
			set
			{
				m_dividend = value;
			}
		}

		private float m_adjustedClose = 0;
		public float AdjustedClose
		{
			get
			{
				return m_adjustedClose;
			}
			set
			{
				m_adjustedClose = value;
			}
		}

		#endregion members

		#region construction

		/// <summary>
		/// Leaves every number at zero and Date at DateTime.MinValue, the default of an unset
		/// DateTime.
		/// </summary>
		public Day()
		{
		}

		/// <summary>
		/// Yahoo CSV: D-Mon-YY,Open,High,Low,Close,Volume,Adj Close
		/// </summary>
		public static Day CreatePriceFromYahoo(string csv)
		{
			// Expects at least 7 comma fields; fewer throws IndexOutOfRangeException, and bad
			// numbers throw from float.Parse.
			string[] tok = csv.Split(',');
			Day day = new Day();
			day.m_date = GetDateTimeFromString(tok[0]);
			day.m_open = float.Parse(tok[1], CultureInfo.InvariantCulture);
			day.m_high = float.Parse(tok[2], CultureInfo.InvariantCulture);
			day.m_low = float.Parse(tok[3], CultureInfo.InvariantCulture);
			day.m_close = float.Parse(tok[4], CultureInfo.InvariantCulture);
			day.m_volume = float.Parse(tok[5], CultureInfo.InvariantCulture);
			day.m_adjustedClose = float.Parse(tok[6], CultureInfo.InvariantCulture);
			return day;
		}

		/// <summary>
		/// Yahoo CSV: D-Mon-YY,Dividend
		/// </summary>
		public static Day CreateDividendFromYahoo(string csv)
		{
			// Only the date and dividend are set; prices, volume and adjusted close stay at zero.
			// Fewer than two fields throws IndexOutOfRangeException.
			string[] tok = csv.Split(',');
			Day day = new Day();
			day.m_date = GetDateTimeFromString(tok[0]);
			day.m_dividend = float.Parse(tok[1], CultureInfo.InvariantCulture);
			return day;
		}

		/// <summary>
		/// Parses "D-Mon-YY" with an English three-letter month; any other month text throws.
		/// </summary>
		private static DateTime GetDateTimeFromString(string s)
		{
			string[] tok = s.Split('-');
			int day = int.Parse(tok[0]);
			int month = 0;
			// Matching is case-sensitive, so "jan" or "JAN" falls to the default case and throws.
			switch(tok[1])
			{
				case "Jan":	month = 01;	break;
				case "Feb":	month = 02; break;
				case "Mar":	month = 03; break;
				case "Apr":	month = 04; break;
				case "May":	month = 05; break;
				case "Jun":	month = 06; break;
				case "Jul":	month = 07; break;
				case "Aug":	month = 08; break;
				case "Sep":	month = 09; break;
				case "Oct":	month = 10; break;
				case "Nov":	month = 11; break;
				case "Dec":	month = 12; break;
				default:
					throw new ApplicationException("Bad month: " + tok[1]);
			}
			int year = int.Parse(tok[2]);
			// Two-digit years up to this year's become 2000s, all others 1900s: "5" gives 2005, "99"
			// gives 1999, "15" gives 2015.
			if(year <= DateTime.Today.Year % 100)
			{
				year += 2000;
			}
			else
			{
				year += 1900;
			}
			// The DateTime constructor throws for a day the month lacks, e.g. "30-Feb-05".
			return new DateTime(year, month, day);
		}

		#endregion construction

		#region overloads
		/// <summary>
		/// Dividend and adjusted close are left out, and the date and numbers use the current
		/// culture, unlike the invariant parsing in the factories.
		/// </summary>
		public override string ToString()
		{
			string info = string.Empty;
			info += m_date.ToShortDateString() + " ";
			info += m_open.ToString() + " ";
			info += m_high.ToString() + " ";
			info += m_low.ToString() + " ";
			info += m_close.ToString() + " ";
			info += m_volume.ToString();
			return info;
		}
		#endregion overloads

		#region ICloneable Members

		/// <summary>
		/// Copies all eight fields; each is a value type, so the clone shares nothing with this
		/// day.
		/// </summary>
		public object Clone()
		{
			Day day = new Day();
			day.m_open = this.m_open;
			day.m_high = this.m_high;
			day.m_low = this.m_low;
			day.m_close = this.m_close;
			day.m_volume = this.m_volume;
			day.m_date = this.m_date;
			day.m_dividend = this.m_dividend;
			day.m_adjustedClose = this.m_adjustedClose;
			return day;
		}

		#endregion
	}
}
