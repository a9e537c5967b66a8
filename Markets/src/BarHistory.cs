/*
 * Stores an ordered list of Bar objects together with their time period, a description and a
 * decimal precision, and exposes them by index to a chart through the IChartElement members. The
 * chart's minimum and maximum come from each bar's low and high. A bar counts as always visible
 * only when its volume is above zero. GetPointDetails builds the multi-line text shown for one
 * bar.
 */
using System.Collections;
using System.Globalization;
using System.Text;

namespace Markets
{
	/// <summary>
	/// Represents price bars for a single market, independent of how they were acquired.
	/// </summary>
	public class BarHistory : IChartElement
	{
		#region members
		/// <summary>
		/// The list is untyped; the index methods cast each entry to Bar, so any other object
		/// stored here makes them throw InvalidCastException.
		/// </summary>
		private ArrayList m_bars = new ArrayList();
		public ArrayList Bars
		{
			get
			{
				return m_bars;
			}
			set
			{
				m_bars = value;
			}
		}

		private TimePeriods m_period = TimePeriods.Invalid;
		public TimePeriods TimePeriod
		{
			get
			{
				return m_period;
			}
			set
			{
				m_period = value;
			}
		}

		private string m_description = "empty BarHistory";

		private int m_decimalsPrecision = 0;
		public int DecimalsPrecision
		{
			get
			{
				return m_decimalsPrecision;
			}
			set
			{
				m_decimalsPrecision = value;
			}
		}
		#endregion members

		#region construction
		#endregion construction

		#region public methods

		public double GetMinimum(int index)
		{
			return ((Bar)m_bars[index]).Low;
		}

		public double GetMaximum(int index)
		{
			return ((Bar)m_bars[index]).High;
		}

		public bool AlwaysVisible(int index)
		{
			return ((Bar)m_bars[index]).Volume > 0;
		}

		public string GetPointDetails(int index)
		{
			// A new en-US NumberFormatInfo is created so that setting NumberDecimalDigits does not
			// alter a shared culture. With precision 2, an open of 1234.5 shows as "1,234.50".
			// Date and time still follow the current culture.
			NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
			nfi.NumberDecimalDigits = m_decimalsPrecision;

			Bar bar = (Bar) m_bars[index];
			StringBuilder info = new StringBuilder();
			info.AppendFormat("{0}\n", m_description);
			info.AppendFormat("Date={0}\n", bar.Time.ToShortDateString());
			info.AppendFormat("Time={0}\n", bar.Time.ToString("T"));
			info.AppendFormat("Open={0}\n", bar.Open.ToString("N", nfi));
			info.AppendFormat("High={0}\n", bar.High.ToString("N", nfi));
			info.AppendFormat("Low={0}\n", bar.Low.ToString("N", nfi));
			info.AppendFormat("Close={0}\n", bar.Close.ToString("N", nfi));
			info.AppendFormat("Volume={0}", bar.Volume.ToString());

			return info.ToString();
		}

		public int Count
		{
			get
			{
				return m_bars.Count;
			}
		}

		public string Description
		{
			get
			{
				return m_description;
			}
			set
			{
				m_description = value;
			}
		}

		#endregion public methods
	}
}
