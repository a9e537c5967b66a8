/*
 * Downloads a symbol's daily prices and dividends from Yahoo Finance CSV tables into a DayList.
 * Read fetches the price table first, then the dividend table, which must match dates already
 * parsed, and then rescales every day by its adjusted-to-raw close ratio. Any exception on that
 * path marks the symbol as delisted instead of propagating. Afterwards, a staleness check against
 * MarketCalendar can also mark it delisted, or log that the data is lagging.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;

using Markets;
using Utilities;

namespace MarketUpdater
{
    public class YahooHistory
    {
    	#region Fields (4) 

        /// <summary>
        /// Holds the parsed days, in the reverse of the order the price feed lists them.
        /// </summary>
        public DayList Days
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

        public bool Delisted
        {
            get
            {
                return m_bDelisted;
            }
        }

        DayList m_days = new DayList();
        bool m_bDelisted = false;

    	#endregion Fields 

    	#region Constructors (2) 

        /// <summary>
        /// Reads everything from startDate through today; check Delisted before relying on Days.
        /// </summary>
        public YahooHistory(string symbol, DateTime startDate)
        {
            Read(symbol, startDate);
        }

        /// <summary>
        /// The data is still requested through today, and TrimEnd is then applied with endDate.
        /// </summary>
        public YahooHistory(string symbol, DateTime startDate, DateTime endDate)
        {
            Read(symbol, startDate);
            m_days.TrimEnd(endDate);
        }

    	#endregion Constructors 

    	#region Methods (9) 

    	// Private Methods (9) 

        private void Read(String symbol, DateTime startDate)
        {
            // Declared outside the try block so that the finally block can close whichever
            // response is still open.
            HttpWebResponse webResponse = null;
            try
            {
                // this is the request for price data
                string requestUri = GetPriceRequest(symbol, startDate, DateTime.Today);
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(requestUri);
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream inStream = webResponse.GetResponseStream();
                ParseYahooPriceStream(inStream);
                webResponse.Close();

                // now we'll fetch the dividend data
                requestUri = GetDividendRequest(symbol, startDate, DateTime.Today);
                webRequest = (HttpWebRequest)HttpWebRequest.Create(requestUri);
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                inStream = webResponse.GetResponseStream();
                ParseYahooDividendStream(inStream);
                webResponse.Close();

                // Split adjustment runs last, so the dividends parsed from the second table are
                // rescaled as well.
                AdjustForSplits();
            }
            catch
            {
                // Reached on any failure, including a network error, a header mismatch or an
                // unmatched dividend date. Days parsed before the failure remain in m_days.
                Log.Msg("Symbol \"" + symbol + "\" appears to be delisted or the symbol has recently changed. Please remove it from the database.");
                m_bDelisted = true;
            }
            finally
            {
                // A parse that throws leaves the last response open otherwise.
                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }

			// The calendar's own symbol is exempt from the staleness check, and a failed read
			// stays delisted whatever the days parsed before it show.
			if(symbol != MarketCalendar.TestSymbol && !m_bDelisted)
			{
				if (m_days.LatestDate < MarketCalendar.LatestDate)
				{
					// Up to three days of lag counts as slippage. With the data ending Monday and
					// the calendar Thursday, Monday plus 3 is not earlier than Thursday, so it is
					// slippage; with the calendar on Friday, the symbol is marked delisted.
					DateTime date = m_days.LatestDate.AddDays(3);

					if (date < MarketCalendar.LatestDate)
					{
						Log.Msg("Symbol \"" + symbol + "\" appears to be delisted or the symbol has recently changed. Please remove it from the database.");
						m_bDelisted = true;
					}
					else
					{
						Log.Msg("There is some slippage occuring with this symbol! Yahoo data is not always up to date.");
						m_bDelisted = false;
					}
				}
				else
				{
					m_bDelisted = false;
				}
			}
        }

        /// <summary>
        /// Pads single-digit values to two characters; for example, 0 becomes "00" and 9 becomes
        /// "09". Callers pass the .NET month minus one, so January is sent as "00".
        /// </summary>
        private string GetMonthFormat(int month)
        {
            // yahoo's month indexes are zero based, un-like .Net, so we need to fix that with a leading zero.

            if (month < 10)
            {
                char[] chars = { '0', month.ToString().ToCharArray()[0] };
                return chars[0].ToString() + chars[1].ToString();
            }

            return month.ToString();
        }

        /// <summary>
        /// The a, b and c fields give the start month, day and year, and d, e and f give the end.
        /// The g field carries the table type: "d" from the price wrapper and "v" from the dividend
        /// wrapper.
        /// </summary>
        private string GetRequest(string symbol, string request, DateTime startDate, DateTime endDate)
        {
            return string.Format
                ("http://ichart.finance.yahoo.com/table.csv?s={0}&a={1}&b={2}&c={3}&d={4}&e={5}&f={6}&g={7}&ignore=.csv",
                symbol,
                GetMonthFormat(startDate.Month - 1),
                startDate.Day,
                startDate.Year,
                GetMonthFormat(endDate.Month - 1),
                endDate.Day,
                endDate.Year,
                request);
        }

        private string GetPriceRequest(string symbol, DateTime startDate, DateTime endDate)
        {
            return GetRequest(symbol, "d", startDate, endDate);
        }

        private string GetDividendRequest(string symbol, DateTime startDate, DateTime endDate)
        {
            return GetRequest(symbol, "v", startDate, endDate);
        }

        private void AdjustForOneDividend(int lastIndex, float adjustValue)
        {
        }

        /// <summary>
        /// The header must match exactly, or an exception is thrown. An empty stream also throws,
        /// at lines[0]. Read turns either failure into a delisted symbol.
        /// </summary>
        private void ParseYahooPriceStream(Stream inStream)
        {
            ArrayList lines = Conversion.ConvertToStrings(inStream);

            string header = "Date,Open,High,Low,Close,Volume,Adj. Close*";
            // Lines beginning with "<!--" are skipped rather than parsed as days.
            if (lines[0] as string == header)
            {
                lines.RemoveAt(0);
                foreach (string line in lines)
                {
                    if (!line.StartsWith("<!--"))
                    {
                        m_days.Days.Add(Day.CreatePriceFromYahoo(line));
                    }
                }
                // Reversing the list puts the days in the opposite of the feed's row order.
                m_days.Days.Reverse();
            }
            else
            {
                throw new Exception(string.Format("Invalid header! {0}", lines[0] as string));
            }
        }

        /// <summary>
        /// Must run after the price parse, because each dividend is stored on the price day with
        /// the same date.
        /// </summary>
        private void ParseYahooDividendStream(Stream inStream)
        {
            ArrayList lines = Conversion.ConvertToStrings(inStream);

            string header = "Date,Dividends";
            if (lines[0] as string != header)
            {
                throw new Exception(string.Format("Invalid header! {0}", lines[0] as string));
            }

            lines.RemoveAt(0);
            foreach (string line in lines)
            {
                Day dividendDay = Day.CreateDividendFromYahoo(line);
                // A dividend whose date has no matching price day throws, and that marks the whole
                // symbol as delisted.
                Day priceDay = m_days[dividendDay.Date.Date];
                if (priceDay == null)
                {
                    throw new Exception("Unable to match dividend date to existing price data: " + line);
                }

                priceDay.Dividend = dividendDay.Dividend;
            }
        }

        /// <summary>
        /// Rescales each day's open, high, low, close and dividend by its own adjusted-close ratio.
        /// </summary>
        private void AdjustForSplits()
        {
            // we don't need to check for invalid indexing because we already did it in the parser.

            for (int i = m_days.Count - 1; i >= 0; i--)
            {
                Day day = m_days.Days[i] as Day;
                
                // For example, a close of 100 with an adjusted close of 50 gives a factor of 0.5,
                // so an open of 98 becomes 49.
                float factor = (day.AdjustedClose / day.Close);

                day.Open *= factor;
                day.High *= factor;
                day.Low *= factor;
                day.Close *= factor;
                day.Dividend *= factor;
            }
        }

    	#endregion Methods 
    }
}
