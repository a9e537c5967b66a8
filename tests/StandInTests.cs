/*
 * Tests market, forex, mail and registration clients that reach the StandIn server through the
 * default web proxy, comparing every result with what Store returns. StandInHost starts that
 * server once per process and holds helpers the test classes share. MessageBoxes runs code on a UI
 * thread and collects the texts of the message boxes it raised, closing each one so the code can
 * go on. Near compares numbers within a tolerance, and Unix turns a DateTime into whole seconds.
 * StandInRegistrationTests drives the registration and feedback forms and runs in its own named
 * collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web.Mail;
using System.Windows.Forms;
using MarketUpdater;
using MarketUpdater.Forms;
using Markets;
using Markets.Yahoo;
using Stubs;
using Trading;
using Xunit;
using Day = Markets.Day;

namespace Tests
{
	/// <summary>The stand-ins, started once (fixed ports) and never stopped; HTTP and SOAP reach them as the proxy.</summary>
	public static class StandInHost
	{
		/// <summary>
		/// Lazy's default mode runs this factory once even if several test classes ask for Instance
		/// at the same moment. The proxy and the configuration step both happen before any caller
		/// sees the server.
		/// </summary>
		static readonly Lazy<StandIn> s_instance = new Lazy<StandIn>(() =>
		{
			StandIn s = StandIn.Start(Path.Combine(Path.GetTempPath(), "stand-in-" + Guid.NewGuid().ToString("N")));
			// From here on, every WebRequest that sets no proxy of its own goes through the
			// server's proxy URL.
			WebRequest.DefaultWebProxy = new WebProxy(s.ProxyUrl);
			KeepTheTestConfig();
			return s;
		});

		/// <summary>Mono: the first SOAP call installs System.Web's configuration, which in a test AppDomain (no entry
		/// assembly) reads machine.config only, losing Tests.dll.config's appSettings. Install it now and undo that.</summary>
		static void KeepTheTestConfig()
		{
			FieldInfo settings = typeof(ConfigurationSettings).GetField("config", BindingFlags.NonPublic | BindingFlags.Static);
			FieldInfo manager = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
			if (settings == null || manager == null) return; // not Mono
			// The order is capture, then force the load through GetSection, then restore.
			// Restoring before the load would let the later load overwrite the test configuration
			// again.
			object a = settings.GetValue(null), b = manager.GetValue(null);
			System.Web.Configuration.WebConfigurationManager.GetSection("system.web/webServices");
			settings.SetValue(null, a);
			manager.SetValue(null, b);
		}

		public static StandIn Instance => s_instance.Value;

		/// <summary>Runs start on a UI thread; returns the texts of the message boxes it showed, each closed.</summary>
		public static List<string> MessageBoxes(ThreadStart start, Action<Form> onOtherForm = null)
		{
			List<string> texts = new List<string>();
			Ui.Run(start, form =>
			{
				// Message boxes are recognised by a type named MessageBoxForm and their text read
				// from its msgbox_text field. Any other form goes to onOtherForm if one was given.
				if (form.GetType().Name == "MessageBoxForm")
				{
					texts.Add(Ui.Field<string>(form, "msgbox_text"));
					form.Close();
				}
				else if (onOtherForm != null)
					onOtherForm(form);
			});
			// Texts come back in the order the boxes appeared.
			return texts;
		}

		/// <summary>
		/// The bound is inclusive: a difference equal to the tolerance passes.
		/// </summary>
		public static void Near(double expected, double actual, double tolerance = 0.001) =>
			Assert.True(Math.Abs(expected - actual) <= tolerance, "expected " + expected + ", got " + actual);

		/// <summary>
		/// Seconds since the Unix epoch, truncated toward zero by the cast. The DateTime's Kind is
		/// not looked at, so callers pass UTC values.
		/// </summary>
		public static long Unix(DateTime t) => (long)(t - new DateTime(1970, 1, 1)).TotalSeconds;
	}

	public class StandInTests
	{
		readonly StandIn m_s = StandInHost.Instance;

		static void Near(double e, double a, double tol = 0.001) => StandInHost.Near(e, a, tol);
		static List<Bar> Bars(BarHistory h) => h.Bars.Cast<Bar>().ToList();

		/// <summary>
		/// Fetches the Store candle of this pair and period type for the bar's time. Prices must
		/// agree to 1e-4 and volume exactly.
		/// </summary>
		static void AssertCandle(StorePair pair, int periodType, Bar bar)
		{
			StoreCandle c = Store.Candle(pair, periodType, StandInHost.Unix(bar.Time));
			Near(c.Open, bar.Open, 1e-4); Near(c.High, bar.High, 1e-4); Near(c.Low, bar.Low, 1e-4); Near(c.Close, bar.Close, 1e-4);
			Assert.Equal(c.Volume, bar.Volume);
		}

		[Fact]
		public void YahooHistory_AdjustsOverASplitWithDividends_UnknownSymbolIsDelisted()
		{
			DateTime from = new DateTime(2003, 1, 1), to = new DateTime(2003, 3, 31), split = new DateTime(2003, 2, 18);
			// This constructor takes a start and an end date; the second one below takes only a
			// start.
			YahooHistory history = new YahooHistory("MSFT", from, to);
			List<StoreDay> raw = Store.Range("MSFT", from, to);

			Assert.False(history.Delisted);
			Assert.Equal(raw.Count, history.Days.Count);
			for (int i = 0; i < raw.Count; i++)
			{
				Day d = (Day)history.Days.Days[i];
				StoreDay r = raw[i];
				// f is the row's adjustment factor, and open, high, low and dividend are each
				// scaled by it. A close of 50 with an adjusted close of 25 gives f = 0.5, so an
				// open of 52 becomes 26.
				double f = r.AdjClose / r.Close;
				Assert.Equal(r.Date, d.Date);
				Near(r.AdjClose, d.Close);
				Near(r.Open * f, d.Open); Near(r.High * f, d.High); Near(r.Low * f, d.Low);
				Near(r.Dividend * f, d.Dividend);
			}
			int k = raw.FindIndex(r => r.Date >= split); // the raw price halves there, the adjusted one runs on
			Assert.InRange(raw[k].Close / raw[k - 1].Close, 0.3, 0.7);
			Assert.InRange(((Day)history.Days.Days[k]).Close / ((Day)history.Days.Days[k - 1]).Close, 0.85, 1.15);
			Assert.Contains(raw, r => r.Date < split && r.Dividend > 0);

			// A symbol with no data reports Delisted.
			Assert.True(new YahooHistory("NOSUCH", from).Delisted);
		}

		[Fact]
		public void MarketCalendar_TakesIbmsDatesOrTheFixedOnes_AndTheTimeLimitStaysInForce()
		{
			OptimizationSettings o = App.Settings;
			bool maxStart = o.MaximumStartDate, maxEnd = o.MaximumEndDate;
			DateTime fixedStart = o.FixedStartDate, fixedEnd = o.FixedEndDate;
			// Check sets both maximum flags together, then the fixed dates, rebuilds the calendar,
			// and compares its earliest and latest dates.
			void Check(bool max, DateTime start, DateTime end, DateTime earliest, DateTime latest)
			{
				o.MaximumStartDate = o.MaximumEndDate = max;
				o.FixedStartDate = start;
				o.FixedEndDate = end;
				MarketCalendar.UpdateCalendar();
				Assert.Equal(new[] { earliest, latest }, new[] { MarketCalendar.EarliestDate, MarketCalendar.LatestDate });
			}
			// These settings are global. The original values saved above are restored and the
			// calendar rebuilt in finally, even when an assertion fails.
			try
			{
				// With the maximum flags on, the fixed dates are ignored and the calendar spans
				// Store's whole history.
				Check(true, fixedStart, fixedEnd, Store.StartDate, Store.LastTradingDay);
				Assert.False(Registration.ValidateTimeLimit());
				// a Saturday start gives the next trading day; fixed dates outside the history give way to its ends
				Check(false, new DateTime(2003, 3, 1), new DateTime(2004, 7, 2), new DateTime(2003, 3, 3), new DateTime(2004, 7, 2));
				Assert.False(Registration.ValidateTimeLimit());  // a fixed end date does not pass the expiry check
				// Fixed dates beyond either end of the history are clamped to its first and last
				// trading days.
				Check(false, new DateTime(1990, 1, 1), DateTime.Today.AddDays(30), Store.StartDate, Store.LastTradingDay);
			}
			finally
			{
				// Restores the four saved values before rebuilding the calendar from them.
				o.MaximumStartDate = maxStart; o.MaximumEndDate = maxEnd; o.FixedStartDate = fixedStart; o.FixedEndDate = fixedEnd;
				MarketCalendar.UpdateCalendar();
			}
		}

		[Fact]
		public void YahooQuotes_GivesTheLastDayOfKnownSymbols_AndComponentsListTheIndexMembers()
		{
			// Lookup keys come back uppercased ("msft" becomes "MSFT"), and the unknown symbol
			// gets no entry at all.
			Hashtable quotes = YahooQuotes.GetQuotes(new ArrayList { "IBM", "msft", "NOSUCH" });
			Assert.Equal(new[] { "IBM", "MSFT" }, quotes.Keys.Cast<string>().OrderBy(x => x));
			foreach (string symbol in quotes.Keys)
			{
				StoreDay e = Store.LastDay(symbol);
				Day d = (Day)quotes[symbol];
				Assert.Equal(e.Date, d.Date);
				Near(e.Open, d.Open); Near(e.High, d.High); Near(e.Low, d.Low); Near(e.Close, d.Close);
				Assert.Equal((float)e.Volume, d.Volume);
			}

			// The Nasdaq-100 components must match Store's list under "^NDX", in the same order.
			Assert.Equal(Store.Indices["^NDX"], (string[])YahooComponents.GetComponents(Indices.Nasdaq100).ToArray(typeof(string)));
		}

		[Fact]
		public void YahooQuotes_ReadsTheDotDecimalPricesUnderACommaCulture()
		{
			MarketsTests.InCommaCulture(() =>
			{
				StoreDay e = Store.LastDay("IBM");
				// The same quote read under German culture must still parse "10.5" as ten and a
				// half.
				Day d = (Day)YahooQuotes.GetQuotes(new ArrayList { "IBM" })["IBM"];
				Near(e.Open, d.Open); Near(e.High, d.High); Near(e.Low, d.Low); Near(e.Close, d.Close);
			});
		}

		[Fact]
		public void INetQuoteCache_HoldsEachListedSymbolsLastMatch()
		{
			// An unknown symbol adds nothing to the cache, as checked below.
			INetQuoteCache.RetrieveQuotes(new ArrayList { "IBM", "MSFT", "NOSUCH" });
			foreach (string symbol in new[] { "IBM", "MSFT" })
			{
				StoreDay day = Store.LastDay(symbol);
				StoreMatch last = Store.Matches(symbol, day).Last();
				INetQuote q = (INetQuote)INetQuoteCache.Quotes[symbol];
				Near(last.Price, q.MatchPrice);
				Assert.Equal(day.Volume, q.Volume);
				Assert.Equal(last.Time.TimeOfDay, q.Time.TimeOfDay);
			}
			Assert.False(INetQuoteCache.Quotes.ContainsKey("NOSUCH"));
			// The client's daily hit counter must equal the number of Island requests the server
			// counted.
			Assert.Equal(m_s.IslandHits, INetUser.TodaysHits);
		}

		[Fact]
		public void INetHistory_ExtendsToTheWholeDay_AndBuildsBarsFromTheMatches()
		{
			StoreDay day = Store.LastDay("IBM");
			List<StoreMatch> m = Store.Matches("IBM", day);
			INetHistory h = INetHistory.GetHistory("IBM");
			// A fresh history holds the newest 100 matches, newest first. With 500 matches the
			// references run from 500 down to 401.
			Assert.Equal(Enumerable.Range(m.Count - 99, 100).Reverse(), h.Matches.Cast<INetMatch>().Select(x => x.ReferenceNumber));
			// After ExtendHistory returns false, reversing the list gives every match of the day
			// in trading order.
			while (h.ExtendHistory()) { }
			Assert.Equal(m.Select(x => $"{x.RefNumb} {x.Shares} {x.Price:0.00}"),
				h.Matches.Cast<INetMatch>().Reverse().Select(x => $"{x.ReferenceNumber} {x.Shares} {x.Price:0.00}"));

			List<Bar> ten = Bars(h.GetBarHistory(TimePeriods.TenTicks));
			Assert.Equal(m.Count / 10, ten.Count);
			// Bar b covers matches 10b to 10b + 9. It opens at the first of them, closes and is
			// timed at the last, takes their highest and lowest prices, and sums all ten volumes.
			for (int b = 0; b < ten.Count; b++)
			{
				Bar bar = ten[b];
				List<StoreMatch> slice = m.GetRange(10 * b, 10);
				Near(slice[0].Price, bar.Open); Near(slice[9].Price, bar.Close);
				Near(slice.Max(x => x.Price), bar.High); Near(slice.Min(x => x.Price), bar.Low);
				Assert.Equal(slice.Sum(x => x.Shares), bar.Volume);
				Assert.Equal(slice[9].Time.TimeOfDay, bar.Time.TimeOfDay);
			}

			// time bars (their times are not checked here): every trade lands in some bar
			List<Bar> minutes = Bars(h.GetBarHistory(TimePeriods.OneMinute));
			// The minute volumes add up to the day's volume, so every trade falls in some bar.
			Assert.Equal(day.Volume, minutes.Sum(x => x.Volume));
			Near(m[0].Price, minutes.First(x => x.Volume > 0).Open);
			Near(m.Last().Price, minutes.Last().Close);
			// Each traded minute stays within the day's range, with 0.001 slack for float
			// rounding, and closes between its own low and high.
			foreach (Bar bar in minutes.Where(x => x.Volume > 0))
				Assert.True(bar.Low >= day.Low - 0.001 && bar.High <= day.High + 0.001 && bar.Low <= bar.Close && bar.Close <= bar.High);
		}

		[Fact]
		public void DataStreams_OfBothSourcesFillTheirBarsThroughTheUpdateEngine()
		{
			List<StoreMatch> m = Store.Matches("IBM", Store.LastDay("IBM"));
			// One stream per source. The loop waits up to 30 seconds for both to have bars, then
			// another half second for late updates.
			using (DataStream inet = new DataStream(new QuoteItem("IBM") { Source = QuoteSources.INet }, TimePeriods.OneTick))
			using (DataStream fx = new DataStream(new QuoteItem("eur/usd") { Source = QuoteSources.Forex }, TimePeriods.OneMinute))
			{
				DateTime until = DateTime.Now.AddSeconds(30);
				while ((inet.BarHistory.Count == 0 || fx.BarHistory.Count == 0) && DateTime.Now < until)
					Thread.Sleep(100);
				Thread.Sleep(500);

				List<Bar> ticks = Bars(inet.BarHistory);
				// There are at least the 100 initial ticks and never more than the day's matches.
				Assert.InRange(ticks.Count, 100, m.Count);
				for (int i = 0; i < ticks.Count; i++)
				{
					// Ticks line up with the newest matches: tick i is match m.Count − ticks.Count
					// + i, so the last tick is the day's last match.
					StoreMatch match = m[m.Count - ticks.Count + i];
					Near(match.Price, ticks[i].Open); Near(match.Price, ticks[i].Close);
					Assert.Equal(match.Shares, ticks[i].Volume);
				}

				List<Bar> minutes = Bars(fx.BarHistory);
				// There are 1000 minute bars, the newest one to three minutes behind the current
				// UTC time, and each one minute after the one before.
				Assert.Equal(1000, minutes.Count);
				Assert.InRange(DateTime.UtcNow - minutes.Last().Time, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(3));
				for (int i = 0; i < minutes.Count; i++)
				{
					if (i > 0) Assert.Equal(TimeSpan.FromMinutes(1), minutes[i].Time - minutes[i - 1].Time);
					// Each minute is checked against the candle of Store's first pair at period
					// type 1.
					AssertCandle(Store.Pairs[0], 1, minutes[i]);
				}
			}
		}

		[Fact]
		public void ForexCache_ListsThePairsAndKeepsLastCandles_ForexGetHistoryGivesTheLatestBars()
		{
			// IdFromSymbol must map each pair name to its stock id exactly as Store lists them,
			// with no extra entries.
			Assert.Equal(Store.Pairs.ToDictionary(p => p.Name, p => (object)p.StockId), ForexCache.IdFromSymbol.Cast<DictionaryEntry>().ToDictionary(x => (string)x.Key, x => x.Value));

			// now is taken before the request. Each cached candle's time must fall from 30 s
			// before it to 20 s after it.
			long now = StandInHost.Unix(DateTime.UtcNow);
			ForexCache.RetrieveQuotes(new ArrayList { "EUR/USD", "USD/JPY", "XXX/YYY" });
			Assert.False(ForexCache.QuoteCache.ContainsKey("XXX/YYY"));
			foreach (string name in new[] { "EUR/USD", "USD/JPY" })
			{
				ForexCandle c = (ForexCandle)ForexCache.QuoteCache[name];
				StoreCandle e = Store.Candle(Store.Pair(name), 0, StandInHost.Unix(c.m_time));
				Assert.Equal(e.StockId, c.m_id);
				Assert.InRange(e.Time, now - 30, now + 20);
				Assert.Equal(new[] { e.Open, e.High, e.Low, e.Close, e.Volume }, new[] { c.m_open, c.m_high, c.m_low, c.m_close, c.m_volume });
			}

			long lastHour = Store.PeriodStart(3, StandInHost.Unix(DateTime.UtcNow), -1);
			// Pair id 3 asks for 24 hour bars, each compared with Store's period type 3 candle for
			// that pair.
			List<Bar> hours = Bars(ForexCache.Forex.GetHistory(3, TimePeriods.OneHour, 24));
			Assert.Equal(24, hours.Count);
			// The newest bar starts within an hour after the boundary Store gives for the previous
			// period.
			Assert.InRange(StandInHost.Unix(hours[23].Time), lastHour, lastHour + 3600);
			hours.ForEach(bar => AssertCandle(Store.Pair(3), 3, bar));
		}

		[Fact]
		public void Forex_UnknownPairGivesNoBars_AndAnUnsupportedPeriodFallsBackToTenSeconds()
		{
			// Unknown pair id 99 keeps the requested period and returns no bars.
			BarHistory none = ForexCache.Forex.GetHistory(99, TimePeriods.OneMinute, 10);
			Assert.Equal(TimePeriods.OneMinute, none.TimePeriod);
			Assert.Empty(none.Bars);

			List<Bar> h = null;
			// Five minutes is refused with one message box, and the 12 bars come back at
			// ten-second spacing. They match period type 0 candles of the first pair.
			List<string> boxes = StandInHost.MessageBoxes(() => h = Bars(ForexCache.Forex.GetHistory(1, TimePeriods.FiveMinutes, 12)));
			Assert.Contains("unsupported period", Assert.Single(boxes));
			Assert.Equal(12, h.Count);
			Assert.Equal(TimeSpan.FromSeconds(10), h[11].Time - h[10].Time);
			AssertCandle(Store.Pairs[0], 0, h[11]);
		}

		[Fact]
		public void RequestRecent_AnswersEachRequestInOrder()
		{
			DateTime past = new DateTime(2004, 6, 15), last = Store.LastTradingDay;
			RecentRequestList list = new RecentRequestList();
			// Five requests: IBM on a past day, MSFT on the last trading day, IBM on a third date,
			// an unknown symbol, and IBM a week after the last trading day.
			list.Requests.AddRange(new[] { new RecentRequest("IBM", past), new RecentRequest("MSFT", last),
				new RecentRequest("IBM", new DateTime(2004, 6, 19)), new RecentRequest("NOSUCH", past), new RecentRequest("IBM", last.AddDays(7)) });
			RequestRecent request = null;
			// The request must run without raising a message box.
			Assert.Empty(StandInHost.MessageBoxes(() => request = new RequestRecent(list)));

			RecentResponse[] r = request.Response.Responses.Cast<RecentResponse>().ToArray();
			Assert.Equal<RecentResponse.Status>(new[] { RecentResponse.Status.Success, RecentResponse.Status.Success, RecentResponse.Status.Failure,
				RecentResponse.Status.Failure, RecentResponse.Status.NotYetAvailable }, r.Select(x => x.ResponseStatus).ToArray());
			for (int i = 0; i < 2; i++)
			{
				RecentRequest q = (RecentRequest)list.Requests[i];
				StoreDay e = Store.Day(q.Symbol, q.Date);
				Day d = r[i].Day;
				Assert.Equal(e.Date, d.Date);
				// Prices are compared as floats and volume as it is, with no tolerance.
				Assert.Equal(new[] { (float)e.Open, (float)e.High, (float)e.Low, (float)e.Close, (float)e.AdjClose, e.Volume },
					new[] { d.Open, d.High, d.Low, d.Close, d.AdjustedClose, d.Volume });
			}
		}

		[Fact]
		public void Distribution_MailsTheHtmlReportWithItsAttachmentToEachRecipient()
		{
			string png = Path.Combine(m_s.DataDir, "chart.png");
			// A 4×4 PNG serves as the attachment, written into the server's data folder.
			using (Bitmap bitmap = new Bitmap(4, 4)) bitmap.Save(png, ImageFormat.Png);
			// Mails already present are excluded, so only this send's files are counted.
			string[] before = Directory.GetFiles(m_s.MailDir);
			Distribution distribution = new Distribution();
			distribution.Recipients.AddRange(new[] { "ann@example.com", "bob@example.com" });
			App.Settings.SmtpServer = "localhost";

			Assert.Empty(StandInHost.MessageBoxes(() => distribution.NotifyRecipientsHtml(
				"<html><body><b>Buy IBM</b></body></html>", App.Settings.SmtpServer, new ArrayList { new MailAttachment(png) })));

			// The new files are sorted by name and matched to recipients by position.
			string[] mails = Directory.GetFiles(m_s.MailDir).Except(before).OrderBy(x => x).Select(File.ReadAllText).ToArray();
			Assert.Equal(2, mails.Length);
			string base64 = Convert.ToBase64String(File.ReadAllBytes(png));
			for (int i = 0; i < 2; i++)
			{
				foreach (string part in new[] { "To: <" + distribution.Recipients[i] + ">", "Subject: Portfolio Recommendations",
					"Content-Type: text/html", "<b>Buy IBM</b>", "Content-Disposition: attachment; filename=\"chart.png\"" })
					Assert.Contains(part, mails[i]);
				// Line breaks are removed because mail wraps base64 bodies into lines; the image's
				// whole encoding must then appear as one string.
				Assert.Contains(base64, mails[i].Replace("\r\n", ""));
			}
		}

		[Fact]
		public void Distribution_ReportsAServerThatCannotBeReached()
		{
			string[] before = Directory.GetFiles(m_s.MailDir);
			Distribution distribution = new Distribution();
			distribution.Recipients.Add("ann@example.com");
			// Exactly one box, starting with the send-failure text, must appear, and the mail
			// folder must gain no file.
			List<string> boxes = StandInHost.MessageBoxes(() => distribution.NotifyRecipientsHtml("<p>x</p>", "127.0.0.2", new ArrayList()));
			Assert.StartsWith("Unable to send email message", Assert.Single(boxes));
			Assert.Equal(before, Directory.GetFiles(m_s.MailDir));
		}
	}

	/// <summary>
	/// A named collection makes these tests run one after another, never alongside each other.
	/// </summary>
	[Collection("registry")]
	public class StandInRegistrationTests
	{
		readonly StandIn m_s = StandInHost.Instance;

		[Fact]
		public void RegistrationSteps_AreRefusedByTheServer_AndNothingIsStored()
		{
			// The stored credentials are read first, so the end can show that both refused steps
			// left them unchanged.
			string username = Registration.GetUsername(), password = Registration.GetPassword();
			List<string> boxes = StandInHost.MessageBoxes(() => new InitialRegistrationForm().ShowDialog(), form =>
			{
				Ui.Field<TextBox>(form, "m_emailAddress").Text = "tester@example.com";
				Ui.Field<TextBox>(form, "m_passwordTextBox").Text = "not-a-password";
				// The clicks are posted through BeginInvoke, so they run from the dialog's own
				// message loop once it is shown. The form closes even if a click throws.
				form.BeginInvoke((MethodInvoker)(() =>
				{
					try
					{
						Ui.Field<Button>(form, "m_stepOneButton").PerformClick();
						Ui.Field<Button>(form, "m_stepTwoButton").PerformClick();
					}
					finally { form.Close(); }
				}));
			});

			// Step one's refusal and step two's login failure each raise one box, in that order.
			// The server log records both requests with their arguments.
			Assert.Equal(2, boxes.Count);
			Assert.Contains("unable to provide a password", boxes[0]);
			Assert.StartsWith("Invalid login", boxes[1]);
			Assert.Contains("licence: requestPassword tester@example.com", m_s.LogLines);
			Assert.Contains("licence: checkRegisteredUser tester@example.com not-a-password", m_s.LogLines);
			Assert.Equal(username, Registration.GetUsername());
			Assert.Equal(password, Registration.GetPassword());
			Assert.Equal(Registration.RegistrationLevels.Unregistered, Registration.RegistrationLevel);
		}

		[Fact]
		public void SendFeedback_DeliversTheTextToTheServer()
		{
			// The GUID makes the feedback text unique to this run, so the server's file is checked
			// for this message and not an older one.
			App.Settings.SmtpServer = "localhost";
			string text = "feedback " + Guid.NewGuid().ToString("N");
			List<string> boxes = StandInHost.MessageBoxes(() => new FeedbackForm().ShowDialog(), form =>
			{
				Ui.Field<TextBox>(form, "m_feedbackTextBox").Text = text;
				form.BeginInvoke((MethodInvoker)(() => Ui.Field<Button>(form, "m_sendButton").PerformClick()));
			});

			Assert.StartsWith("Feedback received", Assert.Single(boxes));
			string received = File.ReadAllText(m_s.FeedbackFile);
			Assert.Contains("feedback from " + Registration.GetUsername(), received);
			// The text arrives followed by CRLF and the software version line.
			Assert.Contains(text + "\r\n(software version ", received);
		}
	}
}
