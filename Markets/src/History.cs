/*
 * Loads the daily price history of one symbol, preferring the shared on-disk cache and falling
 * back to a downloaded CSV. The constructor asks the cache for days that reach the last weekday
 * before today. If they do, it clones them and records a hit. Otherwise it builds a request from a
 * fixed start date to today, parses the CSV into Day objects, merges them into the symbol's cache
 * and records a miss, then logs a message when the cache still falls short. The cache table and
 * the hit statistics are static, so every History shares them.
 */
using System;
using System.Net;
using System.IO;
using System.Collections;

namespace Markets
{
	public class History
	{
		/// <summary>
		/// Filled either by cloning the cached list or by parsing the download.
		/// </summary>
		ArrayList m_days = new ArrayList();

		public History(string symbol)
		{
            m_symbol = symbol;

            DateTime startDate = new DateTime(2001, 1, 1);
            ArrayList cachedDays = GetDatabaseHistory(symbol);
            if (cachedDays.Count > 0)
            {
                // Clone makes a new list that holds the same Day objects. Adding or removing days
                // here leaves the cache's list alone, but a change to a Day is seen by both.
                m_days = (ArrayList)cachedDays.Clone();
                m_statistics.RecordHit();
                return;
            }

            string request = GetRequest(symbol, startDate);
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(request);
			HttpWebResponse webResponse =
				(HttpWebResponse)webRequest.GetResponse();
			Stream stream =
				webResponse.GetResponseStream();
			
			ParseYahooStream(stream);

			webResponse.Close();
            // AddHistory skips dates the cache already holds, so a download that overlaps cached
            // days adds only the new ones.
            m_caches.GetHistoryCache(symbol).AddHistory(m_days);
            m_statistics.RecordMiss();

            DateTime lastTradingDay = GetLastTradingDay();
            // Rechecked after merging. If the cache still ends before the last trading day, the
            // download brought no recent days, which is taken as a sign the symbol no longer
            // trades.
            DateTime lastDayRetrieved = m_caches.GetHistoryCache(symbol).GetLastDate().AddDays(m_slackDays);
            if (lastDayRetrieved < lastTradingDay)
            {
                Utilities.Log.Msg("Symbol \"" + symbol + "\" appears to be delisted or the symbol has recently changed. Please remove it from the database.");
            }
		}

        public string Symbol
        {
            get { return m_symbol; }
        }
        
        public ArrayList Days
        {
            get { return m_days; }
        }
        
        public static HistoryCacheStatistics Statistics
        {
            get { return m_statistics; }
        }

        /// Private member functions.
        private static string GetRequest(string symbol, DateTime startDate)
        {
			// The history runs up to today; months are zero-based.
			string commandString = "http://table.finance.yahoo.com/table.csv?a={0}&b={1}&c={2}&d={4}&e={5}&f={6}&s={3}&g=d&ignore=.csv";
			// Months go in as Month - 1, so a January start is sent as a=0. b and c carry the
			// start day and year, d, e and f the same for today, and s the symbol.
			return string.Format(commandString, 
				startDate.Month - 1,
                startDate.Day,
                startDate.Year,
                symbol,
                DateTime.Today.Month - 1,
                DateTime.Today.Day,
                DateTime.Today.Year);
        }

        private DateTime GetStartDate(int numDays)
        {
			// Scales trading days to calendar days by 7/5, so 10 days reach back 14 calendar days.
			// It then steps forward until it is off a weekend.
			DateTime startDate = DateTime.Now.Subtract(TimeSpan.FromDays(numDays * 7.0f / 5.0f));
			while (startDate.DayOfWeek == DayOfWeek.Saturday ||
				startDate.DayOfWeek == DayOfWeek.Sunday)
			{
				startDate = startDate.AddDays(1);
			}
			return startDate;
		}
        
		private ArrayList GetDatabaseHistory(string symbol)
        {
            DateTime mostRecentCachedDay = m_caches.GetHistoryCache(symbol).GetLastDate();
            DateTime lastTradingDay = GetLastTradingDay();

            // An empty cache reports DateTime.MinValue, which is before any last trading day, so
            // it falls through to the empty list.
            mostRecentCachedDay = mostRecentCachedDay.AddDays(m_slackDays);
            if (mostRecentCachedDay < lastTradingDay)
            {
                return new ArrayList();
            }

            // Returns the cache's own list, not a copy; the constructor clones it before keeping
            // it.
            return m_caches.GetHistoryCache(symbol).Days;
        }

        private DateTime GetLastTradingDay()
        {
            DateTime lastTradingDay = DateTime.Now;
            // Starts from yesterday and walks back over weekends only. Run on a Monday, it steps
            // to Sunday and Saturday, then settles on Friday.
            lastTradingDay = lastTradingDay.AddDays(-1);
            while (lastTradingDay.DayOfWeek == DayOfWeek.Saturday ||
                lastTradingDay.DayOfWeek == DayOfWeek.Sunday)
            {
                lastTradingDay = lastTradingDay.AddDays(-1);
            }
            // Drops the time of day so the comparison with the truncated cache dates is by date
            // alone.
            lastTradingDay = new DateTime(lastTradingDay.Year, lastTradingDay.Month, lastTradingDay.Day);

            return lastTradingDay;
        }
        
        private void ParseYahooStream(Stream inStream)
		{
			ArrayList lines = ConvertToStrings(inStream);
			// The header must match the expected column list exactly; anything else is reported
			// and no days are added.
			if (IsHeaderValid(lines[0] as string))
			{
				lines.RemoveAt(0);
				foreach (string line in lines)
				{
					m_days.Add(Day.CreatePriceFromYahoo(line));
				}
				// Reverses the rows from the order in which the stream delivered them.
				m_days.Reverse();
                throw new Exception("todo");
			}
			else
			{
				System.Windows.Forms.MessageBox.Show(string.Format("Invalid header! {0}", lines[0] as string));
			}
		}

		private bool IsHeaderValid(string header)
		{
			return header == "Date,Open,High,Low,Close,Volume,Adj. Close*";
		}

		private ArrayList ConvertToStrings(
			Stream inStream)
		{
			ArrayList lines = new ArrayList();
			StreamReader reader = new StreamReader(inStream);
			if (inStream.CanRead)
			{
				string line = "";
				while (line != null)
				{
					line = reader.ReadLine();
					if (line != null)
					{
						lines.Add(line);
					}
				}
				reader.Close();
			}
			return lines;
		}

        private string m_symbol;

        private static HistoryCaches m_caches = new HistoryCaches();
        private static HistoryCacheStatistics m_statistics = new HistoryCacheStatistics();
        /// <summary>
        /// Days of tolerance added to the cache's last date before it counts as stale; at 0 the
        /// cache must reach the last trading day itself.
        /// </summary>
        private static uint m_slackDays = 0;
    }
}
