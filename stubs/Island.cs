// Stands in for the Island ECN XML quote server xml.island.com (/ws/xml/quote.xml and
// /ws/xml/timeandsales.xml). Reached through the proxy in HttpProxy.cs. The trades are those of
// each symbol's last trading day (Store.Matches), so they agree with the Yahoo history.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;
using System.Threading;

namespace Stubs
{
	public static class Island
	{
		public const long MaxAllowedHits = 100000;
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		/// <summary>Island's time of a match: HH:MM:SS.fff followed by a dash and the zone.</summary>
		public static string MatchTime(DateTime t)
		{
			return t.ToString("HH:mm:ss.fff", Inv) + "-05:00";
		}

		static string[] Symbols(HttpRequest r)
		{
			return (r.Q("symbol") ?? "").ToUpperInvariant().Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// quote.xml?token=..&symbol=A+B: the hit counter, then for each listed symbol its last match
		/// and the shares matched that day. Symbols outside the store are left out.
		/// </summary>
		public static HttpResponse Quote(HttpRequest r, StandIn standIn)
		{
			long hits = Interlocked.Increment(ref standIn.IslandHits);
			StringBuilder x = new StringBuilder("<?xml version=\"1.0\"?>\n<islandData>\n");
			x.Append("  <userData><todaysHits>" + hits + "</todaysHits><maxAllowedHits>" + MaxAllowedHits + "</maxAllowedHits></userData>\n");
			foreach (string symbol in Symbols(r))
			{
				StoreDay day = Store.LastDay(symbol);
				if (day == null) continue;
				List<StoreMatch> matches = Store.Matches(symbol, day);
				StoreMatch last = matches[matches.Count - 1];
				long shares = 0;
				foreach (StoreMatch m in matches) shares += m.Shares;
				x.Append("  <stock symbol=\"" + SecurityElement.Escape(symbol) + "\"><matched><lastMatch><matchPrice>" +
					last.Price.ToString("0.00", Inv) + "</matchPrice><matchTime>" + MatchTime(last.Time) +
					"</matchTime></lastMatch><matchedShares>" + shares + "</matchedShares></matched></stock>\n");
			}
			x.Append("</islandData>\n");
			return HttpResponse.Text(200, "text/xml", x.ToString());
		}

		/// <summary>
		/// timeandsales.xml?token=..&symbol=S&recNumb=N[&ref=R]: up to N matches newest first, only
		/// those with refNumb below R when ref is given. Unknown symbol: no stock element.
		/// </summary>
		public static HttpResponse TimeAndSales(HttpRequest r)
		{
			string[] symbols = Symbols(r);
			int count, before;
			if (!int.TryParse(r.Q("recNumb"), out count)) count = 100;
			if (!int.TryParse(r.Q("ref"), out before)) before = int.MaxValue;
			StringBuilder x = new StringBuilder("<?xml version=\"1.0\"?>\n<islandData>\n");
			StoreDay day = symbols.Length == 1 ? Store.LastDay(symbols[0]) : null;
			if (day != null)
			{
				x.Append("  <stock symbol=\"" + SecurityElement.Escape(symbols[0]) + "\"><matched><matchList>\n");
				List<StoreMatch> matches = Store.Matches(symbols[0], day);
				for (int i = matches.Count - 1; i >= 0 && count > 0; i--)
				{
					StoreMatch m = matches[i];
					if (m.RefNumb >= before) continue;
					count--;
					x.Append("    <match refNumb=\"" + m.RefNumb + "\"><matchPrice>" + m.Price.ToString("0.00", Inv) +
						"</matchPrice><matchedShares>" + m.Shares + "</matchedShares><matchTime>" + MatchTime(m.Time) +
						"</matchTime></match>\n");
				}
				x.Append("  </matchList></matched></stock>\n");
			}
			x.Append("</islandData>\n");
			return HttpResponse.Text(200, "text/xml", x.ToString());
		}
	}
}
