// Stands in for Yahoo Finance: the history server ichart.finance.yahoo.com (/table.csv, prices
// g=d and dividends g=v) and the quote server finance.yahoo.com (/d/quotes.csv, also index
// members with s=@^NDX). Reached through the proxy in HttpProxy.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Stubs
{
	public static class Yahoo
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		static readonly string[] Months = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

		/// <summary>Yahoo's history date: D-Mon-YY, e.g. 3-Jan-05.</summary>
		public static string HistoryDate(DateTime d)
		{
			return d.Day + "-" + Months[d.Month - 1] + "-" + (d.Year % 100).ToString("00");
		}

		static string Price(double x)
		{
			return x.ToString("0.00", Inv);
		}

		/// <summary>table.csv?s=SYM&a=MM&b=D&c=YYYY&d=MM&e=D&f=YYYY&g=d|v (months zero-based).</summary>
		public static HttpResponse History(HttpRequest r)
		{
			string symbol = (r.Q("s") ?? "").ToUpperInvariant();
			DateTime from, to;
			if (!Store.IsListed(symbol) || !ReadDate(r, "a", "b", "c", out from) || !ReadDate(r, "d", "e", "f", out to))
				return NotFound();
			string kind = r.Q("g") ?? "d";
			List<StoreDay> days = Store.Range(symbol, from, to);
			days.Reverse(); // newest first

			StringBuilder csv = new StringBuilder();
			if (kind == "d")
			{
				csv.Append("Date,Open,High,Low,Close,Volume,Adj. Close*\n");
				foreach (StoreDay d in days)
					csv.Append(HistoryDate(d.Date) + "," + Price(d.Open) + "," + Price(d.High) + "," + Price(d.Low) + "," +
						Price(d.Close) + "," + d.Volume.ToString(Inv) + "," + Price(d.AdjClose) + "\n");
			}
			else if (kind == "v")
			{
				csv.Append("Date,Dividends\n");
				foreach (StoreDay d in days)
					if (d.Dividend > 0)
						csv.Append(HistoryDate(d.Date) + "," + Price(d.Dividend) + "\n");
			}
			else
				return NotFound();
			return HttpResponse.Text(200, "text/csv", csv.ToString());
		}

		static bool ReadDate(HttpRequest r, string month, string day, string year, out DateTime date)
		{
			date = DateTime.MinValue;
			int m, d, y;
			if (!int.TryParse(r.Q(month), out m) || !int.TryParse(r.Q(day), out d) || !int.TryParse(r.Q(year), out y))
				return false;
			if (m < 0 || m > 11 || y < 1 || y > 9999 || d < 1 || d > DateTime.DaysInMonth(y, m + 1))
				return false;
			date = new DateTime(y, m + 1, d);
			return true;
		}

		static HttpResponse NotFound()
		{
			return HttpResponse.Text(404, "text/html", "<html><body>No data found</body></html>");
		}

		/// <summary>
		/// quotes.csv?s=A,B,C&f=sl1d1t1c1ohgv: per symbol
		/// "SYM",last,"M/d/yyyy","h:mmtt",change,open,high,low,volume for its last trading day.
		/// "@^NDX" lists the index's own line and then one line per member.
		/// </summary>
		public static HttpResponse Quotes(HttpRequest r)
		{
			StringBuilder csv = new StringBuilder();
			foreach (string item in (r.Q("s") ?? "").Split(','))
			{
				string symbol = item.Trim().ToUpperInvariant();
				if (symbol.Length == 0) continue;
				if (symbol.StartsWith("@"))
				{
					symbol = symbol.Substring(1);
					csv.Append(QuoteLine(symbol));
					string[] members;
					if (Store.Indices.TryGetValue(symbol, out members))
						foreach (string member in members)
							csv.Append(QuoteLine(member));
				}
				else
					csv.Append(QuoteLine(symbol));
			}
			return HttpResponse.Text(200, "application/octet-stream", csv.ToString());
		}

		public static string QuoteLine(string symbol)
		{
			List<StoreDay> all = Store.History(symbol);
			if (all == null || all.Count < 2)
				return "\"" + symbol + "\",0.00,\"N/A\",\"N/A\",N/A,N/A,N/A,N/A,N/A\n";
			StoreDay d = all[all.Count - 1];
			double change = d.Close - all[all.Count - 2].Close;
			// The trade time is fixed at "4:00pm" for every symbol in this stub, whereas the quote
			// server's t1 field reported each symbol's actual last trade time.
			return "\"" + symbol + "\"," + Price(d.Close) + ",\"" + d.Date.ToString("M/d/yyyy", Inv) + "\",\"4:00pm\"," +
				(change >= 0 ? "+" : "") + Price(change) + "," + Price(d.Open) + "," + Price(d.High) + "," +
				Price(d.Low) + "," + d.Volume.ToString(Inv) + "\n";
		}
	}
}
