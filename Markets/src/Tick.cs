/*
 * A timestamped market value: milliseconds since the Unix epoch, a tick type and a number. The
 * epoch count becomes a DateTime by adding the span from DateTime.MinValue to the Unix epoch.
 */
using System;

namespace Markets
{
	public class Tick
	{
		public Tick(Int64 millisecondsSince1970, double theValue)
		{
			m_milliseconds = millisecondsSince1970;
			m_value = theValue;
		}

		public Tick(Int64 millisecondsSince1970, TickType tickType, double theValue)
		{
			m_milliseconds = millisecondsSince1970;
			m_tickType = tickType;
			m_value = theValue;
		}

		public Tick(Tick other)
		{
			m_milliseconds = other.m_milliseconds;
			m_tickType = other.m_tickType;
			m_value = other.m_value;
		}

		public Int64 MillisecondsSince1970
		{
			get { return m_milliseconds; }
			set { m_milliseconds = value; }
		}

        /// Convert to .NET DateTime system
        /// Tick.DateTime.Ticks returns actual .Net ticks.
		public Int64 MillisecondsSinceYearOne
		{
            get
            {
                DateTime unixEpoch = new DateTime(1970, 1, 1);
                DateTime yearOne = DateTime.MinValue;
                // Fixed offset from year one to the Unix epoch, so a tick at 0 ms maps to midnight
                // at the epoch.
                TimeSpan timeSpan = unixEpoch.Subtract(yearOne);
                // The offset is a whole number of days, so the cast to Int64 loses nothing.
                return m_milliseconds + (Int64) timeSpan.TotalMilliseconds;
            }
		}
		
		public DateTime DateTime
		{
            get
            {
                return DateTime.MinValue.AddMilliseconds(MillisecondsSinceYearOne);
                }
		}

		public TickType TickType
		{
			get { return m_tickType; }
			set { m_tickType = value; }
		}

		public double Value
		{
			get { return m_value; }
			set { m_value = value; }
		}

		public static Int64 ElapsedTimeMilliseconds(Tick startTick, Tick endTick)
		{
			// Negative if the end tick is earlier than the start tick.
			return endTick.m_milliseconds - startTick.m_milliseconds;
		}

		Int64 m_milliseconds = 0;
		/// <summary>
		/// A tick built with the two-argument constructor keeps BidSize as its type.
		/// </summary>
		TickType m_tickType = TickType.BidSize;
		double m_value = 0d;
	}
}
