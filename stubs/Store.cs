// Stands in for no server by itself: it is the made-up market behind all the stand-ins (Yahoo,
// Island, Dukascopy, tickStation). Every number is computed from the symbol and the date or time
// (seeded random walks), so the same question always gets the same answer. No copied market data.
using System;
using System.Collections.Generic;

namespace Stubs
{
	/// <summary>One raw (unadjusted) trading day, as Yahoo's history would list it.</summary>
	public class StoreDay
	{
		public DateTime Date;
		public double Open, High, Low, Close;
		public long Volume;
		/// <summary>Close adjusted for later splits and dividends, Yahoo style.</summary>
		public double AdjClose;
		/// <summary>Raw dividend paid on this day (its ex-date), 0 if none.</summary>
		public double Dividend;
	}

	/// <summary>One Island trade of the day.</summary>
	public class StoreMatch
	{
		public int RefNumb;
		public DateTime Time;
		public double Price;
		public long Shares;
	}

	/// <summary>A Dukascopy instrument.</summary>
	public class StorePair
	{
		public int StockId;
		public string Name, Description;
		public double Base, Pips;
	}

	/// <summary>One Dukascopy candle; Time is Unix seconds of the candle's start.</summary>
	public class StoreCandle
	{
		public int StockId;
		public long Time, Volume;
		public double Open, High, Low, Close;
	}

	public static class Store
	{
		/// <summary>First trading day of every history.</summary>
		public static readonly DateTime StartDate = new DateTime(2000, 1, 3);

		// symbol, starting price, "q" = quarterly dividends, split as date:ratio
		static readonly string[] s_table =
		{
			"^NDX 3700 - -", "^DJI 11300 - -",
			"IBM 110 q -", "AA 35 q -", "AXP 50 q -", "GE 45 q -", "INTC 60 q -", "JNJ 95 q -",
			"KO 58 q -", "MMM 90 q -", "MSFT 110 q 2003-02-18:2", "WMT 65 q -",
			"AAPL 110 - 2005-02-28:2", "ADBE 70 - -", "AMGN 60 - -", "AMZN 85 - 2006-03-13:2",
			"CSCO 65 - -", "CMCSA 40 - -", "COST 45 q -", "DELL 50 - -", "EBAY 120 - 2003-08-18:2",
			"GILD 30 - -", "ORCL 55 - -", "QCOM 150 - 2004-08-16:2", "SBUX 25 - -", "YHOO 170 - -",
		};

		/// <summary>Index symbol to member symbols, in the order the quote server lists them.</summary>
		public static readonly Dictionary<string, string[]> Indices = new Dictionary<string, string[]>
		{
			{ "^NDX", new[] { "AAPL", "ADBE", "AMGN", "AMZN", "CMCSA", "COST", "CSCO", "DELL",
			                  "EBAY", "GILD", "INTC", "MSFT", "ORCL", "QCOM", "SBUX", "YHOO" } },
			{ "^DJI", new[] { "AA", "AXP", "GE", "IBM", "INTC", "JNJ", "KO", "MMM", "MSFT", "WMT" } },
		};

		public static readonly StorePair[] Pairs =
		{
			new StorePair { StockId = 1, Name = "EUR/USD", Description = "Euro vs US Dollar", Base = 1.20, Pips = 0.0001 },
			new StorePair { StockId = 2, Name = "GBP/USD", Description = "Pound Sterling vs US Dollar", Base = 1.75, Pips = 0.0001 },
			new StorePair { StockId = 3, Name = "USD/JPY", Description = "US Dollar vs Japanese Yen", Base = 112.0, Pips = 0.01 },
			new StorePair { StockId = 4, Name = "USD/CHF", Description = "US Dollar vs Swiss Franc", Base = 1.28, Pips = 0.0001 },
			new StorePair { StockId = 5, Name = "AUD/USD", Description = "Australian Dollar vs US Dollar", Base = 0.74, Pips = 0.0001 },
			new StorePair { StockId = 6, Name = "EUR/GBP", Description = "Euro vs Pound Sterling", Base = 0.69, Pips = 0.0001 },
		};

		class Listing
		{
			public string Symbol;
			public double Start;
			public bool Dividends;
			public DateTime SplitDate = DateTime.MaxValue;
			public int SplitRatio = 1;
		}

		static readonly Dictionary<string, Listing> s_listings = new Dictionary<string, Listing>();
		static readonly Dictionary<string, List<StoreDay>> s_cache = new Dictionary<string, List<StoreDay>>();
		static DateTime s_cacheDay;

		static Store()
		{
			foreach (string row in s_table)
			{
				string[] f = row.Split(' ');
				Listing l = new Listing { Symbol = f[0], Start = double.Parse(f[1]), Dividends = f[2] == "q" };
				if (f[3] != "-")
				{
					string[] s = f[3].Split(':');
					l.SplitDate = DateTime.ParseExact(s[0], "yyyy-MM-dd", null);
					l.SplitRatio = int.Parse(s[1]);
				}
				s_listings.Add(l.Symbol, l);
			}
		}

		public static IEnumerable<string> Symbols { get { return s_listings.Keys; } }

		public static bool IsListed(string symbol)
		{
			return symbol != null && s_listings.ContainsKey(symbol.ToUpperInvariant());
		}

		public static bool IsTradingDay(DateTime d)
		{
			return d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday;
		}

		/// <summary>The last weekday on or before today: the day quotes are for.</summary>
		public static DateTime LastTradingDay
		{
			get
			{
				DateTime d = DateTime.Today;
				while (!IsTradingDay(d)) d = d.AddDays(-1);
				return d;
			}
		}

		/// <summary>Whole history from StartDate to the last trading day, oldest first; null if not listed.</summary>
		public static List<StoreDay> History(string symbol)
		{
			if (!IsListed(symbol)) return null;
			symbol = symbol.ToUpperInvariant();
			lock (s_cache)
			{
				if (s_cacheDay != DateTime.Today) { s_cache.Clear(); s_cacheDay = DateTime.Today; }
				List<StoreDay> days;
				if (!s_cache.TryGetValue(symbol, out days))
				{
					days = Build(s_listings[symbol], LastTradingDay);
					s_cache.Add(symbol, days);
				}
				return days;
			}
		}

		/// <summary>Days with from &lt;= date &lt;= to, oldest first (empty for unknown symbols).</summary>
		public static List<StoreDay> Range(string symbol, DateTime from, DateTime to)
		{
			List<StoreDay> result = new List<StoreDay>();
			List<StoreDay> all = History(symbol);
			if (all == null) return result;
			foreach (StoreDay d in all)
				if (d.Date >= from.Date && d.Date <= to.Date) result.Add(d);
			return result;
		}

		public static StoreDay Day(string symbol, DateTime date)
		{
			List<StoreDay> r = Range(symbol, date, date);
			return r.Count == 1 ? r[0] : null;
		}

		public static StoreDay LastDay(string symbol)
		{
			List<StoreDay> all = History(symbol);
			return all == null || all.Count == 0 ? null : all[all.Count - 1];
		}

		static List<StoreDay> Build(Listing l, DateTime last)
		{
			bool index = l.Symbol.StartsWith("^");
			ulong seed = Seed(l.Symbol);
			double mu = Math.Log(l.Start), logp = mu;
			double sigma = index ? 0.010 : 0.012 + 0.012 * Unit(seed, 1);
			double volBase = index ? 1.2e9 : 1e6 * (1 + 19 * Unit(seed, 2));
			List<StoreDay> days = new List<StoreDay>();
			List<double> baseClose = new List<double>();
			double prevBase = l.Start;
			int lastDividendMonth = -1;
			int n = 0;
			for (DateTime d = StartDate; d <= last; d = d.AddDays(1))
			{
				if (!IsTradingDay(d)) continue;
				n++;
				ulong k = seed + (ulong)n * 1000;
				// mean-reverting log random walk keeps prices within a sensible band
				logp += sigma * Normal(k) - 0.003 * (logp - mu);
				double close = Math.Exp(logp);
				double open = prevBase * (1 + 0.3 * sigma * Normal(k + 10));
				double mult = d < l.SplitDate ? l.SplitRatio : 1;

				StoreDay day = new StoreDay { Date = d };
				day.Open = Round(open * mult, 2);
				day.Close = Round(close * mult, 2);
				day.High = Round(Math.Max(day.Open, day.Close) * (1 + 0.6 * sigma * Unit(k, 20)), 2);
				day.Low = Math.Max(0.01, Round(Math.Min(day.Open, day.Close) * (1 - 0.6 * sigma * Unit(k, 21)), 2));
				day.Volume = (long)(volBase * (0.5 + Unit(k, 22))) / 100 * 100;

				int month = d.Year * 12 + d.Month;
				if (l.Dividends && d.Month % 3 == 2 && d.Day >= 10 && month != lastDividendMonth && days.Count > 0)
				{
					lastDividendMonth = month;
					day.Dividend = Math.Max(0.01, Round(days[days.Count - 1].Close * 0.004, 2));
				}
				days.Add(day);
				baseClose.Add(close);
				prevBase = close;
			}

			// Adjusted close: split-adjusted close times the product of (1 - dividend / previous
			// raw close) over every later dividend.
			double factor = 1;
			for (int i = days.Count - 1; i >= 0; i--)
			{
				days[i].AdjClose = Round(baseClose[i] * factor, 2);
				if (days[i].Dividend > 0 && i > 0)
					factor *= 1 - days[i].Dividend / days[i - 1].Close;
			}
			return days;
		}

		/// <summary>
		/// The day's 390 trades, one a minute from 9:30, oldest first: the first at the open, the
		/// last at the close, touching high and low; shares add up to the day's volume.
		/// </summary>
		public static List<StoreMatch> Matches(string symbol, StoreDay day)
		{
			const int count = 390;
			ulong seed = Seed(symbol.ToUpperInvariant()) ^ (ulong)day.Date.Ticks;
			int iHigh = 1 + (int)(Unit(seed, 1) * 194), iLow = 195 + (int)(Unit(seed, 2) * 194);
			if (Unit(seed, 3) < 0.5) { int t = iHigh; iHigh = iLow; iLow = t; }
			int[] at = { 0, Math.Min(iHigh, iLow), Math.Max(iHigh, iLow), count - 1 };
			double[] px = { day.Open, iHigh < iLow ? day.High : day.Low, iHigh < iLow ? day.Low : day.High, day.Close };

			double[] weights = new double[count];
			double total = 0;
			for (int i = 0; i < count; i++) { weights[i] = 0.2 + Unit(seed, 100 + i); total += weights[i]; }

			List<StoreMatch> result = new List<StoreMatch>();
			long sharesLeft = day.Volume;
			for (int i = 0; i < count; i++)
			{
				int seg = i < at[1] ? 0 : i < at[2] ? 1 : 2;
				double f = (double)(i - at[seg]) / Math.Max(1, at[seg + 1] - at[seg]);
				double price = px[seg] + (px[seg + 1] - px[seg]) * f;
				if (i != at[0] && i != at[1] && i != at[2] && i != at[3])
					price += (day.High - day.Low) * 0.1 * (Unit(seed, 1000 + i) - 0.5);
				price = Math.Min(day.High, Math.Max(day.Low, Round(price, 2)));

				long shares = i == count - 1 ? sharesLeft : (long)(day.Volume * weights[i] / total) / 100 * 100;
				sharesLeft -= shares;
				DateTime time = day.Date.AddHours(9.5).AddMinutes(i)
					.AddMilliseconds((int)(Unit(seed, 2000 + i) * 59999));
				result.Add(new StoreMatch { RefNumb = i + 1, Time = time, Price = price, Shares = shares });
			}
			return result;
		}

		public static StorePair Pair(int stockId)
		{
			foreach (StorePair p in Pairs) if (p.StockId == stockId) return p;
			return null;
		}

		public static StorePair Pair(string name)
		{
			foreach (StorePair p in Pairs) if (p.Name == name) return p;
			return null;
		}

		/// <summary>Mid price of a pair at a Unix time, rounded to the pip's decimals; smooth noise on several time scales.</summary>
		public static double FxPrice(StorePair p, long unixSeconds)
		{
			ulong seed = Seed(p.Name);
			double[] scales = { 30, 600, 7200, 172800, 2592000, 31536000 };
			double[] amps = { 0.00015, 0.0006, 0.002, 0.006, 0.03, 0.08 };
			double logp = Math.Log(p.Base);
			for (int i = 0; i < scales.Length; i++)
				logp += amps[i] * SmoothNoise(seed + (ulong)i * 7919, unixSeconds / scales[i]);
			return Round(Math.Exp(logp), (int)Math.Round(-Math.Log10(p.Pips)));
		}

		/// <summary>Start (Unix seconds, UTC) of the period of the given type containing t, moved by k periods.</summary>
		public static long PeriodStart(int periodType, long t, int k)
		{
			long[] seconds = { 10, 60, 600, 3600, 86400 };
			if (periodType >= 0 && periodType <= 4)
				return (t / seconds[periodType] + k) * seconds[periodType];
			DateTime epoch = new DateTime(1970, 1, 1);
			DateTime d = epoch.AddSeconds(t).Date;
			if (periodType == 5)
				d = d.AddDays(-(((int)d.DayOfWeek + 6) % 7)).AddDays(7 * k); // weeks start on Monday
			else if (periodType == 6)
				d = new DateTime(d.Year, d.Month, 1).AddMonths(k);
			else
				throw new ArgumentException("unknown periodType " + periodType);
			return (long)(d - epoch).TotalSeconds;
		}

		public static StoreCandle Candle(StorePair p, int periodType, long start)
		{
			long end = PeriodStart(periodType, start, 1);
			long step = Math.Max(1, (end - start) / 60);
			StoreCandle c = new StoreCandle { StockId = p.StockId, Time = start };
			c.Open = c.High = c.Low = FxPrice(p, start);
			for (long t = start + step; t <= end; t += step)
			{
				double x = FxPrice(p, Math.Min(t, end));
				c.High = Math.Max(c.High, x);
				c.Low = Math.Min(c.Low, x);
				c.Close = x;
			}
			c.Close = FxPrice(p, end);
			c.High = Math.Max(c.High, c.Close);
			c.Low = Math.Min(c.Low, c.Close);
			c.Volume = (long)((end - start) * (1 + 4 * Unit(Seed(p.Name) + (ulong)start, 5)));
			return c;
		}

		/// <summary>The latest `amount` (at most 5000) candles completed by `now`, oldest first, none before StartDate.</summary>
		public static List<StoreCandle> LastCandles(StorePair p, int periodType, int amount, DateTime nowUtc)
		{
			long now = (long)(nowUtc - new DateTime(1970, 1, 1)).TotalSeconds;
			long current = PeriodStart(periodType, now, 0);
			long first = (long)(StartDate - new DateTime(1970, 1, 1)).TotalSeconds;
			List<StoreCandle> result = new List<StoreCandle>();
			for (int k = Math.Min(amount, 5000); k >= 1; k--)
			{
				long start = PeriodStart(periodType, current, -k);
				if (start >= first) result.Add(Candle(p, periodType, start)); // no data before StartDate
			}
			return result;
		}

		// ---- deterministic randomness ----

		public static ulong Seed(string s)
		{
			ulong h = 14695981039346656037UL;
			foreach (char c in s) { h ^= c; h *= 1099511628211UL; }
			return h;
		}

		static ulong Mix(ulong x)
		{
			x += 0x9E3779B97F4A7C15UL;
			x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
			x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;
			return x ^ (x >> 31);
		}

		/// <summary>Uniform in [0,1) from a seed and a counter.</summary>
		public static double Unit(ulong seed, long i)
		{
			return (Mix(seed ^ Mix((ulong)i)) >> 11) * (1.0 / (1UL << 53));
		}

		/// <summary>Roughly standard normal: sum of four uniforms, centred and scaled.</summary>
		static double Normal(ulong k)
		{
			return (Unit(k, 1) + Unit(k, 2) + Unit(k, 3) + Unit(k, 4) - 2) * Math.Sqrt(3);
		}

		/// <summary>Smoothly interpolated noise in [-1,1].</summary>
		static double SmoothNoise(ulong seed, double x)
		{
			double i = Math.Floor(x), f = x - i;
			double a = 2 * Unit(seed, (long)i) - 1, b = 2 * Unit(seed, (long)i + 1) - 1;
			return a + (b - a) * f * f * (3 - 2 * f);
		}

		public static double Round(double x, int decimals)
		{
			return Math.Round(x, decimals, MidpointRounding.AwayFromZero);
		}
	}
}
