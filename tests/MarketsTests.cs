/*
 * Exercises the Markets library without a network. It covers price histories written to and read
 * back from delimited text files, and parsing of Yahoo rows and Island match XML under both dot-
 * and comma-decimal cultures. It also covers tick bars built from matches, the SMA and EMA
 * indicators, and signatures and nearest-neighbour predictions on synthetic geometric price
 * series. The first class gives each test its own temporary folder, made in a field initializer
 * and removed by Dispose. The second class switches the process-wide current directory for each
 * test and runs finalizers before switching back, because caches write themselves when finalized.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Markets;
using Markets.Indicators;
using Xunit;

namespace Tests
{
	public class MarketsTests : IDisposable
	{
		/// <summary>
		/// The folder name carries a GUID in "N" form (32 hex digits, no dashes), so instances
		/// running at the same time never share a folder. The initializer runs before the
		/// constructor, so the folder exists before any test body uses it.
		/// </summary>
		readonly string m_folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "markets-" + Guid.NewGuid().ToString("N"))).FullName;

		/// <summary>
		/// The delete is recursive, so it removes whatever files the test wrote. xUnit calls this
		/// after each test because a new instance is built for every test.
		/// </summary>
		public void Dispose() => Directory.Delete(m_folder, true);

		/// <summary>
		/// Every price is derived from the close: open is half a point below it, high one above and
		/// low one below. A close of 11.25 therefore gives 10.75, 12.25 and 10.25, the values the
		/// comma-culture round trip expects back.
		/// </summary>
		static Day NewDay(DateTime date, float close, float volume = 1000, float dividend = 0) =>
			new Day { Date = date, Open = close - 0.5f, High = close + 1, Low = close - 1, Close = close, Volume = volume, Dividend = dividend };

		/// <summary>
		/// The close starts at 100 and compounds by rate once per calendar day, with weekends not
		/// skipped. With rate 0.01, position i closes at 100 × 1.01^i, so position 20 is about
		/// 122.02. Write is never called, so nothing lands in the temp path.
		/// </summary>
		static DiskHistory Geometric(string symbol, int count, double rate)
		{
			var history = new DiskHistory(Path.GetTempPath(), symbol, DiskFormat.GetDefaultFormat());
			for (int i = 0; i < count; i++)
				history.Days.Days.Add(NewDay(new DateTime(2000, 1, 3).AddDays(i), (float)(100 * Math.Pow(1 + rate, i))));
			return history;
		}

		/// <summary>
		/// Days.Days hands items back as object, hence the cast to Day. Tests use this to address a
		/// signature by its list position instead of by its date.
		/// </summary>
		static DateTime DateAt(DiskHistory history, int position) => ((Day)history.Days.Days[position]).Date;

		[Fact]
		public void DiskHistory_WritesAndReadsBackInOwnFormat()
		{
			// The columns are in a non-default order and leave out Open, High and Low. Passing
			// therefore shows that both writer and reader follow the format's column list.
			var format = new DiskFormat { HeaderRow = false };
			format.Columns.AddRange(new object[] { DiskFormat.Fields.Close, DiskFormat.Fields.Date, DiskFormat.Fields.Volume, DiskFormat.Fields.Dividend });
			var written = new DiskHistory(m_folder, "ABC", format);
			written.Days.Days.Add(NewDay(new DateTime(2005, 1, 3), 10.5f, 1000, 0));
			written.Days.Days.Add(NewDay(new DateTime(2005, 1, 4), 11.25f, 2500, 0.3f));
			written.Write();

			string[] lines = File.ReadAllLines(Path.Combine(m_folder, "ABC.txt"));
			Assert.Equal(2, lines.Length);  // no header row
			// The second line must hold close, date in the current culture's short pattern ("d"),
			// volume and dividend, in the column order set above. A float of 0.3 is written as
			// "0.3".
			Assert.Equal("11.25," + new DateTime(2005, 1, 4).ToString("d") + ",2500,0.3", lines[1]);

			// A clone reads the file back, so the read does not share the writer's format
			// instance.
			var read = new DiskHistory(m_folder, "ABC", (DiskFormat)format.Clone());
			read.Read();
			Assert.Equal(2, read.Days.Count);
			Day day = read.Days[new DateTime(2005, 1, 4)];
			Assert.Equal(new float[] { 11.25f, 2500, 0.3f }, new[] { day.Close, day.Volume, day.Dividend });
			Assert.Equal(0, day.Open);  // not a column of this format
		}

		[Fact]
		public void DiskHistory_RejectsFilesOfAnotherFormat()
		{
			string path = Path.Combine(m_folder, "XYZ.txt");
			var closeOnly = new DiskFormat();
			closeOnly.Columns.AddRange(new object[] { DiskFormat.Fields.Date, DiskFormat.Fields.Close });

			File.WriteAllText(path, "Date,Open,High,Low,Close,Volume,Dividend\n1/3/2005,1,2,0.5,1.5,100,0\n");
			var history = new DiskHistory(m_folder, "XYZ", closeOnly);
			history.Read();  // header differs: nothing read, file kept
			Assert.Equal(0, history.Days.Count);
			Assert.True(File.Exists(path));

			File.WriteAllText(path, "Date,Close\n1/3/2005,1.5\n1/4/2005,1.6,99\n");
			// This day is added before the read and is gone after it, so a rejected file leaves
			// Days empty rather than keeping earlier contents.
			history.Days.Days.Add(NewDay(new DateTime(2004, 12, 31), 1));
			history.Read();  // a row of the wrong width deletes the file
			Assert.Equal(0, history.Days.Count);
			Assert.False(File.Exists(path));

			history.Read();  // no file: nothing happens
			Assert.Equal(0, history.Days.Count);
		}

		[Fact]
		public void Day_ReadsYahooPriceAndDividendRows()
		{
			// A price row is date, open, high, low, close, volume and adjusted close. Its date is
			// day, month abbreviation and two-digit year.
			Day price = Day.CreatePriceFromYahoo("5-Jan-04,10.5,11,10,10.75,12345,10.2");
			Assert.Equal(new DateTime(2004, 1, 5), price.Date);
			Assert.Equal(new float[] { 10.5f, 11, 10, 10.75f, 12345, 10.2f },
				new[] { price.Open, price.High, price.Low, price.Close, price.Volume, price.AdjustedClose });

			Day dividend = Day.CreateDividendFromYahoo("17-Dec-15,0.25");
			Assert.Equal(new DateTime(2015, 12, 17), dividend.Date);
			Assert.Equal(0.25f, dividend.Dividend);
		}

		[Fact]
		public void Day_TwoDigitYearsUpToThisYearAre2000s()
		{
			// The format "00" pads to two digits, so 4 becomes "04" in the row.
			int Year(int yy) => Day.CreateDividendFromYahoo($"5-Jan-{yy:00},1").Date.Year;
			// The century cutoff follows today's date. If thisYear is n, then yy = n maps to 2000
			// + n, and yy = n + 1 maps to 1900 + (n + 1), written here as 1901 + n.
			int thisYear = DateTime.Today.Year % 100;

			Assert.Equal(2004, Year(4));
			Assert.Equal(2015, Year(15));
			Assert.Equal(1999, Year(99));
			Assert.Equal(2000 + thisYear, Year(thisYear));
			Assert.Equal(1901 + thisYear, Year(thisYear + 1));
			// A misspelled month is rejected with ApplicationException specifically. A row with
			// too few fields only has to throw something; the exception type is not pinned.
			Assert.Throws<ApplicationException>(() => Day.CreatePriceFromYahoo("5-Jnu-04,1,1,1,1,1,1"));
			Assert.ThrowsAny<Exception>(() => Day.CreatePriceFromYahoo("5-Jan-04,1,1,1"));
		}

		/// <summary>
		/// German culture uses a comma as its decimal separator, so any parse that relies on the
		/// current culture would misread "10.5". The previous culture is restored even if the
		/// action throws. CurrentCulture is per thread, so only work done on the calling thread
		/// sees the change. The method is internal and is reused by StandInTests.
		/// </summary>
		internal static void InCommaCulture(Action action)
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try { action(); }
			finally { Thread.CurrentThread.CurrentCulture = culture; }
		}

		/// <summary>
		/// Wraps one price and one time string in a match element with reference 7 and 300 shares,
		/// then parses it through INetMatch.FromXml. The time string carries a UTC offset.
		/// </summary>
		static INetMatch Match(string price, string time)
		{
			XmlDocument xml = new XmlDocument();
			xml.LoadXml($"<match refNumb=\"7\"><matchPrice>{price}</matchPrice><matchedShares>300</matchedShares><matchTime>{time}</matchTime></match>");
			return INetMatch.FromXml(xml.DocumentElement);
		}

		[Fact]
		public void DotDecimalYahooAndIslandData_ReadsTheSameUnderACommaCulture()
		{
			InCommaCulture(() =>
			{
				Day price = Day.CreatePriceFromYahoo("5-Jan-04,10.5,11,10,10.75,12345,10.2");
				Assert.Equal(new float[] { 10.5f, 11, 10, 10.75f, 12345, 10.2f },
					new[] { price.Open, price.High, price.Low, price.Close, price.Volume, price.AdjustedClose });
				Assert.Equal(0.25f, Day.CreateDividendFromYahoo("17-Dec-15,0.25").Dividend);
				// The fraction of a second is kept: ".250" must come out as 5 s plus 250 ms of
				// time of day. Only TimeOfDay is compared.
				INetMatch match = Match("10.25", "10:30:05.250-05:00");
				Assert.Equal(10.25f, match.Price);
				Assert.Equal(new TimeSpan(0, 10, 30, 5, 250), match.Time.TimeOfDay);
			});
		}

		[Fact]
		public void DiskHistory_KeepsItsDaysUnderACommaCulture()
		{
			InCommaCulture(() =>
			{
				var written = new DiskHistory(m_folder, "ABC", DiskFormat.GetDefaultFormat());
				written.Days.Days.Add(NewDay(new DateTime(2005, 1, 4), 11.25f, 2500, 0.3f));
				written.Write();
				var read = new DiskHistory(m_folder, "ABC", DiskFormat.GetDefaultFormat());
				read.Read();
				Day day = read.Days[new DateTime(2005, 1, 4)];
				// The expected open, high and low are NewDay's values derived from a close of
				// 11.25. Every number survives a write and read in the comma culture.
				Assert.Equal(new float[] { 10.75f, 12.25f, 10.25f, 11.25f, 2500, 0.3f }, new[] { day.Open, day.High, day.Low, day.Close, day.Volume, day.Dividend });
			});
		}

		[Fact]
		public void INetMatch_TimeRoundsUpToTheNextSecond()
		{
			// A fraction of 0.9996 s must carry into the next whole second, giving 10:30:06 rather
			// than 10:30:05. Only a fraction this close to one is covered.
			Assert.Equal(new TimeSpan(10, 30, 6), Match("10.25", "10:30:05.9996-05:00").Time.TimeOfDay);
		}

		[Fact]
		public void INetHistory_AShortLastTickBarClosesOnItsLastMatch()
		{
			INetHistory history = new INetHistory();
			// Each match has reference and price equal to i, 100 shares, and a time i seconds
			// after ten o'clock. Twenty-three matches at ten per bar make two full bars and a
			// short third one holding matches 21, 22 and 23.
			for (int i = 23; i >= 1; i--)  // newest first
				history.Matches.Add(new INetMatch(i, 100, i, new DateTime(2005, 1, 3, 10, 0, i)));
			Bar[] bars = history.GetBarHistory(TimePeriods.TenTicks).Bars.Cast<Bar>().ToArray();
			Assert.Equal(3, bars.Length);
			// The short bar opens at 21 and closes at 23, with low 21 and high 23. Its volume is 3
			// × 100 = 300, and it is stamped with its last match's time.
			Assert.Equal(new float[] { 21, 23, 21, 23, 300 }, new[] { bars[2].Open, bars[2].Close, bars[2].Low, bars[2].High, bars[2].Volume });
			Assert.Equal(new DateTime(2005, 1, 3, 10, 0, 23), bars[2].Time);
		}

		[Fact]
		public void Indicators_SmaAndEmaFollowTheBars()
		{
			var bars = new BarHistory();
			foreach (float close in new float[] { 1, 2, 3, 4, 5, 6 })
				bars.Bars.Add(new Bar { Close = close, High = close, Low = close, Volume = 1 });
			// The SMA period is 3; the EMA smoothing factor is 0.5.
			var sma = new SMA(bars, 3);
			var ema = new EMA(bars, 0.5);
			sma.Update();
			ema.Update();
			// At index 3 the SMA is 3, the mean of closes 2, 3 and 4, so each window ends at the
			// current bar. The EMA starts at the first close and moves half the gap each step: 1 +
			// 0.5 × (2 − 1) = 1.5, then 1.5 + 0.5 × (3 − 1.5) = 2.25.
			Assert.Equal(new double[] { 0, 0, 0, 3, 4, 5 }, sma.Data.Cast<double>());  // first full window from index 3
			Assert.Equal(new double[] { 1, 1.5, 2.25, 3.125, 4.0625, 5.03125 }, ema.Data.Cast<double>());

			// The seventh bar's SMA value is the mean of 5, 6 and 7, which is 6, and that is the
			// largest value in the series.
			bars.Bars.Add(new Bar { Close = 7 });  // only the new bar is computed
			sma.Update();
			Assert.Equal(6, sma.GetMaximum(6));

			// RemoveRange(2, 5) leaves only the closes 1 and 2. The EMA then returns two values
			// rebuilt from those bars rather than seven stale ones.
			bars.Bars.RemoveRange(2, 5);  // shrunk basis: recomputed
			ema.Update();
			Assert.Equal(new double[] { 1, 1.5 }, ema.Data.Cast<double>());

			// With alpha held at 1 the second value is 1 + 1 × (2 − 1) = 2. Taken as given, alpha
			// 2 would produce 3 instead.
			var clamped = new EMA(bars, 2);  // alpha above 1 follows the close
			clamped.Update();
			Assert.Equal(new double[] { 1, 2 }, clamped.Data.Cast<double>());
		}

		[Fact]
		public void Signature_PercentChangesOverDoublingWindows()
		{
			DiskHistory history = Geometric("UP", 250, 0.01);
			Signature At(int position) => Signature.CreateSignature(history, DateAt(history, position));

			Signature signature = At(200);
			Assert.True(signature.Valid);
			// Window i spans 3 << i days (3, 6, 12, 24 and so on). On a 1% daily series its
			// percentage is therefore 100 × (1.01^(3·2^i) − 1); the first is about 3.03.
			for (int i = 0; i < Signature.Dimension; i++)
				Assert.Equal(100 * (Math.Pow(1.01, 3 << i) - 1), signature.SignaturePercentages[i], 1);
			// The return looks 20 days ahead: 100 × (1.01^20 − 1) is about 22.02.
			Assert.Equal(100 * (Math.Pow(1.01, 20) - 1), signature.Return, 2);

			// valid only with 192 days before and 20 after
			Assert.Equal(new[] { false, true, true, false }, new[] { 191, 192, 229, 230 }.Select(p => At(p).Valid));
			// A date before the series starts gives an invalid signature rather than an exception.
			Assert.False(Signature.CreateSignature(history, new DateTime(1990, 1, 1)).Valid);
		}

		[Fact]
		public void Predictor_UsesTheNearestHundredSignatures()
		{
			DiskHistory up = Geometric("UP", 300, 0.01), down = Geometric("DOWN", 300, -0.01);
			var predictor = new Predictor();
			// Position 192 is the first valid one. Position 279 still has 20 days after it within
			// 300 days.
			for (int position = 192; position < 280; position++)  // 88 signatures of each
			{
				predictor.AddSignature(Signature.CreateSignature(up, DateAt(up, position)));
				predictor.AddSignature(Signature.CreateSignature(down, DateAt(down, position)));
			}

			Signature rising = Signature.CreateSignature(up, DateAt(up, 250));
			// Every signature from one geometric series has the same percentages and the same
			// return. A correct choice of neighbours therefore reproduces the query's own return
			// exactly.
			Signature falling = Signature.CreateSignature(down, DateAt(down, 250));
			Assert.Equal(rising.Return, predictor.GetProbabilityFunction(rising).GetExpectation(), 3);
			// the median of all 176 returns would be a rising one; the nearest 100 are mostly falling
			Assert.Equal(falling.Return, predictor.GetProbabilityFunction(falling).GetExpectation(), 3);
		}
	}

	/// <summary>
	/// Sharing a named collection makes xUnit run these tests one after another. This matters
	/// because the current directory belongs to the whole process.
	/// </summary>
	[Collection("cwd")]
	public class MarketsListFileTests
	{
		// The libraries read fixed relative paths; each test works in a fresh current directory.
		static void InTempDirectory(Action action)
		{
			string previous = Environment.CurrentDirectory;
			// A fresh uniquely named folder becomes the current directory for the action.
			string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cwd-" + Guid.NewGuid().ToString("N"))).FullName;
			Environment.CurrentDirectory = folder;
			try
			{
				action();
			}
			finally
			{
				// HistoryCache writes itself from its finalizer: let that happen here.
				GC.Collect();
				// GC.Collect only queues finalizers. Waiting lets them run, so cache files are
				// written before the old directory is restored and the folder deleted.
				GC.WaitForPendingFinalizers();
				Environment.CurrentDirectory = previous;
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// The end-of-day header the updater accepts. The test below shows that a header naming
		/// "Ticker" instead is refused.
		/// </summary>
		const string Header = "Symbol,Date,Open,High,Low,Close,Volume\n";

		[Fact]
		public void HistoryCacheUpdater_MergesEndOfDayFilesIntoCaches()
		{
			InTempDirectory(() =>
			{
				// On a Unix-like file system "G:" is an ordinary folder name, so this path lies
				// inside the temporary current directory.
				string endOfDay = "G:/Documents and Settings/Jordan/My Documents/Finance/EndOfDay/";
				Directory.CreateDirectory(endOfDay);
				Directory.CreateDirectory("G:/Documents and Settings/Jordan/My Documents/Finance/InterdayCache");

				File.WriteAllText(endOfDay + "day1.csv", Header + "AAA,03-Jan-2005,10,11,9,10.5,1000\nBBB,03-Jan-2005,20,21,19,20.5,2000\n");
				HistoryCacheUpdater.UpdateAll();
				GC.Collect();  // the first pass's caches write themselves when finalized: not over the second's
				GC.WaitForPendingFinalizers();
				// The second file adds a new day for AAA and repeats the first date with 99s in
				// every field. The assertions below require the first values to be kept.
				File.WriteAllText(endOfDay + "day2.csv", Header + "AAA,04-Jan-2005,10.5,12,10,11.5,1500\nAAA,03-Jan-2005,99,99,99,99,99\n");
				HistoryCacheUpdater.UpdateAll();

				Assert.Empty(Directory.GetFiles(endOfDay));  // processed files are removed
				var aaa = new HistoryCache("AAA");
				var bbb = new HistoryCache("BBB");
				Assert.Equal(2, aaa.Days.Count);
				Assert.Equal(new DateTime(2005, 1, 3), aaa.GetFirstDate());
				Assert.Equal(new DateTime(2005, 1, 4), aaa.GetLastDate());
				Day first = aaa.Days.Cast<Day>().Single(d => d.Date.Day == 3);  // the repeated date was not taken
				Assert.Equal(new float[] { 10, 11, 9, 10.5f, 1000 }, new[] { first.Open, first.High, first.Low, first.Close, first.Volume });
				Assert.Equal(20.5f, ((Day)bbb.Days[0]).Close);
			});
		}

		[Fact]
		public void HistoryCacheUpdater_KeepsAFileWithAnotherHeader()
		{
			InTempDirectory(() =>
			{
				string file = "G:/Documents and Settings/Jordan/My Documents/Finance/EndOfDay/day1.csv";
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, "Ticker,Date,Open,High,Low,Close,Volume\nAAA,03-Jan-2005,10,11,9,10.5,1000\n");
				// UpdateAll runs on a UI thread so its message box can be captured and closed.
				// Exactly one box, starting with the invalid-header text, must appear, and the
				// file stays in place.
				Assert.StartsWith("Invalid header!", Assert.Single(StandInHost.MessageBoxes(HistoryCacheUpdater.UpdateAll)));
				Assert.True(File.Exists(file));
			});
		}

		[Fact]
		public void AllSymbols_ReadsEachExchangeUpToTheBreak()
		{
			InTempDirectory(() =>
			{
				string exchanges = "G:/Documents and Settings/Alex/My Documents/Finance/Exchanges/";
				Directory.CreateDirectory(exchanges);
				string[] names = { "AMEX", "AMEX-ETF", "NASDAQ", "NASDAQ-ETF", "NYSE" };
				// Each exchange file lists two symbols, one separated from its name by spaces and
				// one by a tab, then a "---" line followed by an entry that must be ignored.
				foreach (string name in names)
					File.WriteAllText(exchanges + name + ".txt", $"{name}.A  First Company\n{name}.B\tSecond Inc\n---\n{name}.LATE after the break\n");

				var groups = AllSymbols.Symbols.Cast<SymbolGroup>().ToArray();
				Assert.Equal(names, groups.Select(g => g.Name));
				Assert.Equal(new object[] { "NYSE.A", "NYSE.B" }, groups[4].Symbols.ToArray());
				var all = groups.SelectMany(g => g.Symbols.Cast<string>()).ToList();
				// Twenty draws of Random must each be one of the ten symbols (two per file, five
				// files) read before the breaks.
				for (int i = 0; i < 20; i++)
					Assert.Contains(AllSymbols.Random, all);
			});
		}

		const string InstrumentFolder = "G:\\Documents and Settings\\Jordan\\My Documents\\Finance\\";

		[Fact]
		public void InstrumentList_ReadsItsList()
		{
			InTempDirectory(() =>
			{
				Directory.CreateDirectory(InstrumentFolder);  // the watcher needs the folder
				File.WriteAllText(InstrumentFolder + "InstrumentList.xml", "<?xml version=\"1.0\"?>\n<instruments>\n  <instrument>MSFT</instrument>\n  <instrument>IBM</instrument>\n</instruments>\n");

				var list = new InstrumentList();
				// Instruments come back in the order the file lists them.
				Assert.Equal(new[] { "MSFT", "IBM" }, list.Instruments.Cast<Instrument>().Select(i => i.Symbol));
			});
		}

		[Fact]
		public void InstrumentList_AHalfWrittenListIsReadAgainAtItsNextChange()
		{
			InTempDirectory(() =>
			{
				Directory.CreateDirectory(InstrumentFolder);
				string file = InstrumentFolder + "InstrumentList.xml", whole = "<?xml version=\"1.0\"?>\n<instruments>\n  <instrument>AAPL</instrument>\n</instruments>\n";
				File.WriteAllText(file, whole);
				var list = new InstrumentList();
				Ui.Field<FileSystemWatcher>(list, "m_watcher").EnableRaisingEvents = false;  // its changes are raised below

				// The first 40 characters are the 22-character declaration line, the 14-character
				// root line and four more. The cut falls inside the first instrument element,
				// leaving XML that cannot be parsed. OnChanged is called directly with null sender
				// and arguments.
				File.WriteAllText(file, whole.Substring(0, 40));
				list.OnChanged(null, null);
				File.WriteAllText(file, whole.Replace("AAPL", "IBM"));
				list.OnChanged(null, null);
				// After the full rewrite only IBM is listed, so the earlier AAPL entry is not kept
				// alongside it.
				Assert.Equal(new[] { "IBM" }, list.Instruments.Cast<Instrument>().Select(i => i.Symbol));
			});
		}

	}
}
