/*
 * Imports end-of-day price files from a fixed directory into the per-symbol disk caches. Each file
 * must start with the Symbol,Date,Open,High,Low,Close,Volume header. Every later row is split into
 * a symbol and a Day, that symbol's HistoryCache is loaded from disk, and the day is added and
 * written only if its date is new. A fully processed file is deleted. UpdateDate applies the same
 * row handling to a downloaded stream whose request is built from an exchange code and a date.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Collections;

namespace Markets
{
	public class HistoryCacheUpdater
	{
		public static void UpdateAll()
		{
			// Processes every file in the directory, whatever its extension, through ParseFile.
			DirectoryInfo info = new DirectoryInfo(m_endOfDayDataDirectory);
			foreach (FileInfo file in info.GetFiles())
			{
				ParseFile(file.FullName);
			}
		}
		
		static HistoryCacheUpdater()
		{
			// Seeds the exchange list with its single entry when the class is first used.
			m_exchanges.Add("AMEX");
		}

		private static void UpdateDate(string exchange, DateTime day)
		{
			// The date goes in as year, abbreviated month name and two-digit day, with the month
			// name taken from the current culture.
			string request = m_commandString + "e=" + exchange + "&d=" + day.ToString("yyyyMMMdd");
			// Shows the request URL in a dialog before it is sent.
			System.Windows.Forms.MessageBox.Show(request);
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(request);
			HttpWebResponse webResponse =
				(HttpWebResponse)webRequest.GetResponse();
			Stream stream =
				webResponse.GetResponseStream();
			
			ParseStream(stream);

			webResponse.Close();
		}

		private static void ParseFile(string path)
		{
			StreamReader reader = File.OpenText(path);
			string line;
			ArrayList lines = new ArrayList();
			while ((line = reader.ReadLine()) != null)
			{
				lines.Add(line);
			}
			reader.Close();
			if (IsHeaderValid(lines[0] as string))
			{
				lines.RemoveAt(0);
				foreach (string csv in lines)
				{
					string symbol = string.Empty;
					ArrayList days = new ArrayList();
					Day day = ParseDayCSV(csv, ref symbol);
					days.Add(day);

					// Each row builds a new cache that rereads the symbol's whole file, separate
					// from the shared caches History uses. A file with many rows therefore rereads
					// a symbol's file once per row.
					HistoryCache history = new HistoryCache(symbol);
					// A row whose date the file already has is skipped without rewriting the file.
					bool needToWrite = !history.DateExists(day.Date);

					if (needToWrite)
					{
						history.AddHistory(days);
						history.Write();
					}
				}
			}
			else
			{
				System.Windows.Forms.MessageBox.Show(string.Format("Invalid header! {0}", lines[0] as string));
				// Nothing was imported, so the file stays.
				return;
			}
			// Reached only after every row is handled. An exception in any row leaves the file for
			// a later run, and the rows already written are then skipped by the date check.
			File.Delete(path);
		}

		private static void ParseStream(Stream inStream)
		{
			ArrayList lines = ConvertToStrings(inStream);
			if (IsHeaderValid(lines[0] as string))
			{
				lines.RemoveAt(0);
				foreach (string csv in lines)
				{
					string symbol = string.Empty;
					ArrayList days = new ArrayList();
					Day day = ParseDayCSV(csv, ref symbol);
					days.Add(day);

					HistoryCache history = new HistoryCache(symbol);
					bool needToWrite = !history.DateExists(day.Date);

					if (needToWrite)
					{
						history.AddHistory(days);
						history.Write();
					}
				}
			}
			else
			{
				System.Windows.Forms.MessageBox.Show(string.Format("Invalid header! {0}", lines[0] as string));
			}
		}

		/// <summary>
		/// The columns are symbol, date, open, high, low, close and volume. The numbers are parsed
		/// with the invariant culture, so a dot is the decimal point whatever the machine's
		/// settings. The symbol is returned through the ref parameter.
		/// </summary>
		private static Day ParseDayCSV(string csv, ref string symbol)
		{
			char[] delimiters = { ',' };
			string[] values = csv.Split(delimiters);
			symbol = values[0];

			Day day = new Day();
			day.Date = GetDateTimeFromEoddataString(values[1]);
			day.Open = float.Parse(values[2], CultureInfo.InvariantCulture);
			day.High = float.Parse(values[3], CultureInfo.InvariantCulture);
			day.Low = float.Parse(values[4], CultureInfo.InvariantCulture);
			day.Close = float.Parse(values[5], CultureInfo.InvariantCulture);
			day.Volume = float.Parse(values[6], CultureInfo.InvariantCulture);

			return day;
		}

		// e.g. from 01-Jan-1995 to 1995,01,01
		private static DateTime GetDateTimeFromEoddataString(string s)
		{
			char[] delimiters = { '-' };
			// Expects the day, month abbreviation and year, separated by hyphens.
			string[] values = s.Split(delimiters);

            // Day
			int day = int.Parse(values[0]);

			int month = 0;
            // Month names must be exactly these English abbreviations, with this capitalisation;
            // anything else throws.
            switch (values[1])
            {
                case "Jan":
                    month = 1; break;
                case "Feb":
                    month = 2; break;
                case "Mar":
                    month = 3; break;
                case "Apr":
                    month = 4; break;
                case "May":
                    month = 5; break;
                case "Jun":
                    month = 6; break;
                case "Jul":
                    month = 7; break;
                case "Aug":
                    month = 8; break;
                case "Sep":
                    month = 9; break;
                case "Oct":
                    month = 10; break;
                case "Nov":
                    month = 11; break;
                case "Dec":
                    month = 12; break;
                default:
                    throw new ApplicationException("Bad month: " + values[1]);
            }

            // Year e.g. 1995
			int year = int.Parse(values[2]);

			// Throws if the day does not exist in that month, such as 31 with Apr.
			return new DateTime(year, month, day);
		}

		private static bool IsHeaderValid(string header)
		{
			// Must match exactly, including column order and case.
			return header == "Symbol,Date,Open,High,Low,Close,Volume";
		}

        private static ArrayList ConvertToStrings(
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

		private static string m_commandString = "http://www.eoddata.com/Data.asp?";
		private static string m_endOfDayDataDirectory = "G:/Documents and Settings/Jordan/My Documents/Finance/EndOfDay";
		private static ArrayList m_exchanges = new ArrayList();
	}
}
