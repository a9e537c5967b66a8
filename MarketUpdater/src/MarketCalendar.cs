/*
 * Computes the date range that tests cover from the full daily history of a fixed test symbol; the
 * static constructor does it once, and UpdateCalendar can redo it later. Each bound is either the
 * history's own bound or is clipped by the fixed date from the settings. The results live in two
 * static fields exposed as read-only properties.
 */
using System;
using System.Net.Sockets;

using Utilities;
using Markets;
using Trading;

namespace MarketUpdater
{
	public class MarketCalendar
	{
		static MarketCalendar()
		{
			UpdateCalendar();
		}

		public static string TestSymbol
		{
			get { return "IBM"; }
		}
		public static void UpdateCalendar()
		{

			YahooHistory yahooHistory = new YahooHistory(TestSymbol, new System.DateTime(1900, 1, 1, 0, 0, 0));
			
			if (App.Settings.MaximumStartDate)
				m_earliestDate = yahooHistory.Days.EarliestDate;
			else
			{
				if (yahooHistory.Days.EarliestDate > App.Settings.FixedStartDate)
					m_earliestDate = yahooHistory.Days.EarliestDate;
				else
				{
					// Takes the first day in list order dated on or after the fixed start; if none
					// is found, the fixed start date itself is used.
					Day earliestDay = null;
					foreach (Day day in yahooHistory.Days.Days)
						if (earliestDay == null)
						{
							if (day.Date.Date >= App.Settings.FixedStartDate)
								earliestDay = day;
						}

					if (earliestDay == null)
						m_earliestDate = App.Settings.FixedStartDate;
					else
						m_earliestDate = earliestDay.Date.Date;
				}
			}

			if (App.Settings.MaximumEndDate)
				m_latestDate   = yahooHistory.Days.LatestDate;
			else
			{
				// The end is the earlier of the last history date and the fixed end date.
				if (yahooHistory.Days.LatestDate < App.Settings.FixedEndDate)
					m_latestDate = yahooHistory.Days.LatestDate;
				else
					m_latestDate = App.Settings.FixedEndDate;
			}
		}
		

		static DateTime m_earliestDate;
		public static DateTime EarliestDate
		{
			get	{ return m_earliestDate;}
		}
		static DateTime m_latestDate;
		public static DateTime LatestDate
		{
			get	{ return m_latestDate; }
		}
	}
}
