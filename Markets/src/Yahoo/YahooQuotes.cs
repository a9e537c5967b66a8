/*
 * Downloads current quotes for a list of symbols in a single HTTP request to Yahoo's CSV quote
 * service and returns a Hashtable mapping each symbol to a Day. Each response line has its quotes
 * stripped and is split on commas into symbol, last price, date, time, change, open, high, low and
 * volume, in the order given by the f= parameter. A missing open, high or low falls back to the
 * last price.
 */
using System;
using System.Globalization;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using Utilities;

namespace Markets.Yahoo
{
	/// <summary>
	/// Download current quotes from Yahoo
	/// </summary>
	public class YahooQuotes
	{
		public static Hashtable GetQuotes(ArrayList symbols)
		{
			Hashtable result = new Hashtable();
			if(symbols.Count == 0)
			{
				return result;
			}

			StringBuilder builder = new StringBuilder();
			foreach(string symbol in symbols)
			{
				builder.Append(",");
				builder.Append(symbol);
			}
			string list = builder.ToString().ToUpper();
			// Drops the leading comma added before the first symbol.
			list = list.Substring(1);

			string fileUrl = "http://finance.yahoo.com/d/quotes.csv?s={0}&f=sl1d1t1c1ohgv&e=.csv";
			string url = String.Format(fileUrl, list);
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
			HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
			Stream stream = webResponse.GetResponseStream();
			try
			{
				foreach(string line in Conversion.ConvertToStrings(stream))
				{
					string newLine = line.Replace("\"", String.Empty);
					string[] splitString = newLine.Split(',');
					// Fewer than nine fields on any line fails the whole call, and the finally
					// block still closes the response.
					if(splitString.Length < 9)
					{
						throw new ApplicationException("unable to parse yahoo quote stream");
					}

					Day day = new Day();
					// Both Close and AdjustedClose take the last trade price.
					day.AdjustedClose = day.Close = float.Parse(splitString[1], CultureInfo.InvariantCulture);
					string unknownValue = "N/A";
					// Lines whose date is "N/A" are skipped, so such symbols are absent from the
					// result.
					if(splitString[2] != unknownValue)
					{	// date is given
						day.Date = DateTime.ParseExact(splitString[2], "M/d/yyyy", new CultureInfo("en-US", true));
						day.Dividend = 0;
						if(splitString[6] == unknownValue)
						{	// high is unknown:
							day.High = day.Close;
						}
						else
						{
							day.High = float.Parse(splitString[6], CultureInfo.InvariantCulture);
						}
						if(splitString[7] == unknownValue)
						{	// low is unknown:
							day.Low = day.Close;
						}
						else
						{
							day.Low = float.Parse(splitString[7], CultureInfo.InvariantCulture);
						}
						if(splitString[5] == unknownValue)
						{	// open is unknown:
							day.Open = day.Close;
						}
						else
						{
							day.Open = float.Parse(splitString[5], CultureInfo.InvariantCulture);
						}
						day.Volume = long.Parse(splitString[8], CultureInfo.InvariantCulture);

						string symbol = splitString[0];
						// Hashtable.Add throws on a duplicate key, so a symbol returned twice
						// fails the whole call.
						result.Add(symbol, day);
					}
				}
			}
			finally
			{
				// The response is closed also when a line fails to parse.
				webResponse.Close();
			}

			return result;
		}
	}
}
