/*
 * Wraps an ArrayList of Day objects and supports lookup by calendar date, copying a contiguous
 * range, and trimming days after a given date. First, Last, EarliestDate and LatestDate simply
 * read the ends of the list, so they give the true earliest and latest dates only when the list is
 * kept in ascending date order.
 */
using System;
using System.Collections;

namespace Markets
{
	/// <summary>
	/// A list of days
	/// </summary>
	public class DayList
	{
		#region members
		private ArrayList m_days = new ArrayList();
		public ArrayList Days
		{
			get
			{
				return m_days;
			}
			set
			{
				m_days = value;
			}
		}

		/// <summary>
		/// convenience method
		/// </summary>
		public int Count
		{
			get
			{
				return m_days.Count;
			}
		}

		/// <summary>
		/// An empty list gives MaxValue here and MinValue for LatestDate, whereas First and Last
		/// throw on an empty list.
		/// </summary>
		public DateTime EarliestDate
		{
			get
			{
				if(m_days.Count > 0)
				{
					return First.Date;
				}
				return DateTime.MaxValue;
			}
		}

		public DateTime LatestDate
		{
			get
			{
				if(m_days.Count > 0)
				{
					return Last.Date;
				}
				return DateTime.MinValue;
			}
		}

		public Day First
		{
			get
			{
				return (Day)m_days[0];
			}
		}

		public Day Last
		{
			get
			{
				return (Day)m_days[m_days.Count - 1];
			}
		}

		#endregion members

		#region construction

		public DayList()
		{
		}

		/// <summary>
		/// Does a linear search comparing only the date parts, returns the first match, and returns
		/// null when no day matches.
		/// </summary>
		public Day this[DateTime desiredDate]
		{	// returns null if not found
			get
			{
				foreach(Day day in Days)
				{
					DateTime compareDate = day.Date;
					compareDate = compareDate.Date;
					if(compareDate.CompareTo(desiredDate.Date) == 0)
					{
						return day;
					}
				}
				return null;
			}
		}
		#endregion construction

		#region methods

		/// <summary>
		/// The subset holds the same Day objects, not copies. If startIndex + length runs past
		/// Count, the call throws ArgumentOutOfRangeException.
		/// </summary>
		public DayList GetSubset(int startIndex, int length)
		{
			DayList subset = new DayList();
			for(int i = 0; i < length; i++)
			{
				subset.Days.Add(m_days[startIndex + i]);
			}
			return subset;
		}

		/// <summary>
		/// removes all days greater than lastKeepDate
		/// </summary>
		public void TrimEnd(DateTime lastKeepDate)
		{
			// Cuts the list from the first day later than lastKeepDate to the end, which relies on
			// ascending order. The comparison includes the time, so with lastKeepDate at midnight
			// a day stamped 10:00 on that same date is removed.
			for(int i = 0; i < m_days.Count; i++)
			{
				Day day = (Day)m_days[i];
				if(day.Date > lastKeepDate)
				{
					m_days.RemoveRange(i, m_days.Count - i);
					return;
				}
			}
		}
		#endregion methods
	}
}
