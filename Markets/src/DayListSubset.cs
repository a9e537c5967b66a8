/*
 * Keeps a second DayList holding the last NumDays entries of AllDays, and rebuilds it whenever
 * either property is set.
 */
using System;

namespace Markets
{
	/// <summary>
	/// Created this for keeping track of the last numDays in the full DayList 
	/// to make plotting easier.
	/// </summary>
	public class DayListSubset
	{
		#region Members
		private DayList m_allDays = null;
		public DayList AllDays
		{
			get
			{
				return m_allDays;
			}
			set
			{
				m_allDays = value;
				SelectLastDays();
			}
		}

		private DayList m_selectedDays = null;
		public DayList SelectedDays
		{
			get
			{
				return m_selectedDays;
			}
		}

		private int m_numDays = 0;
		public int NumDays
		{
			get
			{
				return m_numDays;
			}
			set
			{
				// Zero or negative values are ignored and leave the current selection unchanged.
				if(value > 0)
				{
					m_numDays = value;
					SelectLastDays();
				}
			}
		}

		#endregion Members

		#region Construction

		public DayListSubset()
		{
			m_allDays = new DayList();
			m_selectedDays = new DayList();
		}

		/// <summary>
		/// This constructor makes no selection, so SelectedDays stays empty until NumDays or
		/// AllDays is set.
		/// </summary>
		public DayListSubset(DayList allDays)
		{
			m_allDays = allDays;
			m_selectedDays = new DayList();
		}

		#endregion Construction

		#region Helpers
		/// <summary>
		/// Builds a new list each time, sharing the Day objects. With Count 5 and NumDays 3 it
		/// takes indices 2, 3 and 4. With NumDays 8 the negative indices are skipped, so all 5 days
		/// are taken.
		/// </summary>
		private void SelectLastDays()
		{
			m_selectedDays = new DayList();
			for(int i = 0; i < m_numDays; i++)
			{
				int index = m_allDays.Count - m_numDays + i;
				if((index >= 0) && (index < m_allDays.Count))
				{
					m_selectedDays.Days.Add(m_allDays.Days[index]);
				}
			}
		}
		#endregion Helpers
	}
}
