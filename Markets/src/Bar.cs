/*
 * Holds one price bar: open, high, low, close, volume and timestamp. The properties are plain
 * get/set with no check that high and low bound the other prices. ToString joins the time and the
 * five numbers with spaces, and Clone copies every field into a new Bar.
 */
using System;

namespace Markets
{
	/// <summary>
	/// High open low close for a particular time period
	/// </summary>
	public class Bar : ICloneable
	{
		#region members

		private float m_open;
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

		private float m_high;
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

		private float m_low;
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

		private float m_close;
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

		private long m_volume = 0;
		public long Volume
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

		private DateTime m_time;
		public DateTime Time
		{
			get
			{
				return m_time;
			}
			set
			{
				m_time = value;
			}
		}

		#endregion members

		#region construction
		public Bar()
		{
		}

		#endregion construction

		#region overloads
		public override string ToString()
		{
			string info = string.Empty;
			// Only the time of day is printed, so bars at the same time on different days print
			// alike.
			info += m_time.ToShortTimeString() + " ";
			info += m_open.ToString() + " ";
			info += m_high.ToString() + " ";
			info += m_low.ToString() + " ";
			info += m_close.ToString() + " ";
			info += m_volume.ToString();
			return info;
		}
		#endregion overloads

		#region helpers

		/// <summary>
		/// Counts the close twice. For close 10, high 12 and low 8 this gives (10 + 10 + 12 + 8) *
		/// 0.25 = 10.
		/// </summary>
		public float GetWeightedClose()
		{
			return ((m_close + m_close + m_high + m_low) * 0.25F);
		}

		#endregion helpers

		#region ICloneable Members

		/// <summary>
		/// Every field is a value type, so the copy shares no state with the original.
		/// </summary>
		public object Clone()
		{
			Bar bar = new Bar();
			bar.m_open = this.m_open;
			bar.m_high = this.m_high;
			bar.m_low = this.m_low;
			bar.m_close = this.m_close;
			bar.m_volume = this.m_volume;
			bar.m_time = this.m_time;
			return bar;
		}

		#endregion
	}
}
