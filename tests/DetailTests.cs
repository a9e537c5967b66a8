/*
 * These tests drive the main window's detail pane and check what it shows for symbol folders,
 * symbols, strategy folders, strategies, symbol results and distribution settings. Each test
 * writes day histories to a new directory or replays them into TestHarness results, then passes a
 * script to Ui.RunMainWindow, which runs it on the window's thread. The script changes the
 * selection through the symbol tree or a non-public MainForm show-method, picks a pane through a
 * View menu item, and reads the visible list view rows, histogram bars or chart. Any other form
 * that opens during a run is recorded and closed, so several tests can assert that none appeared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Evolution;
using Markets;
using MarketUpdater;
using MarketUpdater.Controls;
using MarketUpdater.Forms;
using Stubs;
using Trading;
using Visualization;
using Xunit;
using Day = Markets.Day;

namespace Tests
{
	/// <summary>
	/// The detail pane as the main window joins it: each test runs a script on the main window's
	/// thread, selecting through the symbol tree, the View menu and the show-methods the strategy
	/// trees will call, and reads what the pane shows.
	/// </summary>
	[Collection("registry")]
	public class DetailTests
	{
		readonly StandIn m_s = StandInHost.Instance;
		/// <summary>
		/// Every form other than the main window that opens during a run, closed at once and kept
		/// so a test can assert the list is empty.
		/// </summary>
		readonly List<Form> m_others = new List<Form>();
		MainForm m_main;
		DetailControl m_detail;

		/// <summary>
		/// The setup callback captures the main form and its m_detailControl field before the
		/// script starts, which is what lets Show, View, Pane and Rows work inside the script.
		/// </summary>
		void RunMainWindow(SymbolFolderList folders, Action script) =>
			Ui.RunMainWindow(folders, main => { m_main = main; m_detail = Ui.Field<DetailControl>(main, "m_detailControl"); }, script,
				form => { m_others.Add(form); form.Close(); });

		/// <summary>
		/// Calls a non-public MainForm instance method by name with one argument, taking the path a
		/// strategy tree selection takes; a misspelled name makes GetMethod return null and the
		/// call throw.
		/// </summary>
		void Show(string method, object selection) =>
			typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_main, new[] { selection });
		void View(string item) => Ui.Field<MenuItem>(m_main, item).PerformClick();
		/// <summary>
		/// Fetches a detail-control field and asserts it is visible, so every read also checks
		/// which pane the last selection or menu click switched to.
		/// </summary>
		T Pane<T>(string name) where T : Control { T c = Ui.Field<T>(m_detail, name); Assert.True(c.Visible, name); return c; }
		/// <summary>
		/// One string array per list view item, holding the texts of all of its subitems, including
		/// the first column.
		/// </summary>
		string[][] Rows() => Pane<ListView>("m_listView").Items.Cast<ListViewItem>()
			.Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
		float[] Bars() => Ui.Field<float[]>(Pane<Histogram>("m_histogram"), "m_data");

		static string NewDirectory() => Ui.NewDirectory("detail-");

		/// <summary>Closes rise four days and fall four, from 20 to 24; 34 days end on a rise after a fall.</summary>
		static void WriteHistory(string folder, string symbol, int days = 34)
		{
			DiskHistory history = new DiskHistory(folder, symbol, DiskFormat.GetDefaultFormat());
			for (int i = 0; i < days; i++)
			{
				// i % 8 of 0 to 3 gives closes 20 to 23, 4 gives 24, and 5 to 7 give 23, 22, 21.
				// With 40 days the last day is i = 39, on 11 Feb 2005 with a close of 21. With 34
				// days, i = 33 closes at 21 after 20. With 38 days, i = 37 closes at 23 after 24.
				float close = 20 + (i % 8 < 4 ? i % 8 : 8 - i % 8);
				// Dates run over consecutive calendar days, weekends included, starting on 3 Jan
				// 2005.
				history.Days.Days.Add(new Day { Date = new DateTime(2005, 1, 3).AddDays(i), Open = close, High = close + 0.5f, Low = close - 0.5f, Close = close, Volume = 1e6f });
			}
			history.Write();
		}

		/// <summary>Buys after a rise and sells after a fall, without stops, as the tester replays a history.</summary>
		static TestHarness Harness(string folder, params string[] symbols)
		{
			TestHarness harness = new TestHarness(Strategy.FromTokens("0|0|x|x|x|sign dx"));
			foreach (string symbol in symbols)
			{
				DiskHistory history = new DiskHistory(folder, symbol, DiskFormat.GetDefaultFormat());
				history.Read();
				Trader trader = new Trader(10000);
				// Reset before each symbol so that no strategy state carries over from the
				// previous symbol's closes.
				harness.Strategy.Reset();
				foreach (Day day in history.Days.Days)
					trader.Decide(symbol, harness.Strategy.Evaluate(new PricingData(day.Close, 1, 0, 0)), day, 0, 0, 0, 0, 0);
				// Closing on the last day ends any open position before Value and GrossProfit go
				// into the results.
				trader.Close(symbol, history.Days.Last, false);
				TradeResults results = new TradeResults(symbol, folder, history.Format, history.Days.First.Date, history.Days.Last.Date, 10000, trader.Value, trader.GrossProfit);
				results.Transactions.AddRange(trader.Trades);
				harness.Results.TradeResults.Add(results);
			}
			return harness;
		}

		static Trade[] Trades(TestHarness harness) =>
			harness.Results.TradeResults.Cast<TradeResults>().SelectMany(r => r.Transactions.Cast<Trade>()).ToArray();
		/// <summary>
		/// The profits of SellLong trades are the values the strategy and symbol-result histograms
		/// are expected to hold, in the same order.
		/// </summary>
		static float[] SellProfits(IEnumerable<Trade> trades) =>
			trades.Where(t => t.Type == Trade.TradeType.SellLong).Select(t => (float)t.Profit).ToArray();

		[Fact]
		public void ASymbolFolderShowsEachSymbolsDateCloseAndChangeSinceThePreviousClose()
		{
			SymbolFolder folder = new SymbolFolder("Summary", NewDirectory());
			folder.SymbolsAsStrings = new[] { "UP", "DOWN", "NEW" };
			DateTime date = new DateTime(2005, 3, 4);
			// Only UP and DOWN get a date and closes; NEW keeps its defaults, so its row shows
			// "?".
			float[][] closes = { new[] { 10.5f, 10f }, new[] { 10f, 10.5f } };  // latest, the one before
			for (int i = 0; i < 2; i++)
			{
				DataElement symbol = (DataElement)folder.Symbols[i];
				symbol.LatestDate = date;
				symbol.LatestClose = closes[i][0];
				symbol.NextLatestClose = closes[i][1];
			}
			SymbolFolderList folders = new SymbolFolderList();
			folders.AddFolder(folder);
			RunMainWindow(folders, () =>
			{
				SymbolTree tree = Ui.Field<SymbolTree>(m_main, "m_symbolTree");
				// Selecting the folder node itself, rather than a symbol under it, shows the
				// folder summary in the list view.
				tree.TreeView.SelectedNode = tree.TreeView.Nodes[0];
				string[][] rows = Rows();
				// For UP, the change is 10.5 - 10 = 0.5, and 0.5 / 10 gives 5%. For DOWN, the
				// change is -0.5, and -0.5 / 10.5 gives -4.76%, shown as -4.8.
				Assert.Equal(new[] { date.ToShortDateString(), "UP", "10.5", "0.5", "5" }, rows[0]);
				Assert.Equal(new[] { date.ToShortDateString(), "DOWN", "10", "-0.5", "-4.8" }, rows[1]);
				Assert.Equal(new[] { "NEW", "?", "?", "?" }, rows[2].Skip(1));
				ListView list = Pane<ListView>("m_listView");
				// The change column of a rise is green, and the percent column of a fall is red.
				Assert.Equal(System.Drawing.Color.Green, list.Items[0].SubItems[3].ForeColor);
				Assert.Equal(System.Drawing.Color.Red, list.Items[1].SubItems[4].ForeColor);
			});
		}

		[Fact]
		public void ASymbolsHistoryIsChartedInEachStyleAndSpanAndListedDayByDay()
		{
			SymbolFolder folder = new SymbolFolder("Chart", NewDirectory());
			folder.SymbolsAsStrings = new[] { "ZIG" };
			WriteHistory(folder.Destination, "ZIG", 40);
			SymbolFolderList folders = new SymbolFolderList();
			folders.AddFolder(folder);
			RunMainWindow(folders, () =>
			{
				SymbolTree tree = Ui.Field<SymbolTree>(m_main, "m_symbolTree");
				tree.TreeView.SelectedNode = tree.TreeView.Nodes[0].Nodes[0];
				DailyChartControl control = Pane<DailyChartControl>("m_chart");
				ChartStack stack = control.Chart;
				Assert.Equal("ZIG", stack.DailyChart.Text);
				Assert.Equal(40, stack.DailyChart.Days.AllDays.Count);
				ComboBox style = Ui.Field<ComboBox>(control, "m_chartStyleComboBox");
				ChartStyles[] styles = { ChartStyles.Candlestick, ChartStyles.OpenHighLowClose, ChartStyles.Line };
				for (int i = 0; i < 3; i++)
				{
					// Combo indexes 0, 1 and 2 map to candlestick, OHLC and line, in that order.
					style.SelectedIndex = i;
					Assert.Equal(styles[i], stack.DailyChart.Format.ChartStyle);
				}
				// Setting the span to 10 narrows the selected days to 10 and relabels the span.
				Ui.Field<TrackBar>(control, "m_spanTrackBar").Value = 10;
				Assert.Equal("10 days", Ui.Field<Label>(control, "m_domainLabel").Text);
				Assert.Equal(10, stack.DailyChart.Days.SelectedDays.Count);
				CheckBox volume = Ui.Field<CheckBox>(control, "m_volumeCheckBox");
				volume.Checked = false;
				Assert.Null(stack.VolumeChart);
				// Rechecking volume builds a new volume chart that takes the same 10-day span.
				volume.Checked = true;
				Assert.Equal(10, stack.VolumeChart.Days.SelectedDays.Count);

				View("m_tabularMenuItem");
				string[][] rows = Rows();
				Assert.Equal(40, rows.Length);
				// The first row is the newest day, i = 39, on 11 Feb: close 21, high 21.5, low
				// 20.5, and volume 1e6 shown with group separators.
				Assert.Equal(new[] { new DateTime(2005, 2, 11).ToShortDateString(), "21", "21.5", "20.5", "21", "1,000,000", "" }, rows[0]);
				View("m_chartMenuItem");
				Pane<DailyChartControl>("m_chart");
			});
			Assert.Empty(m_others);
		}

		[Fact]
		public void ASymbolsDaysListedBeforeAnyOtherListShowTheirColumns()
		{
			SymbolFolder folder = new SymbolFolder("Days", NewDirectory());
			folder.SymbolsAsStrings = new[] { "ZIG" };
			WriteHistory(folder.Destination, "ZIG");
			SymbolFolderList folders = new SymbolFolderList();
			folders.AddFolder(folder);
			RunMainWindow(folders, () =>
			{
				// The tabular view is picked before any symbol is selected, so the test checks
				// that the first list built in that mode still uses the Details layout.
				View("m_tabularMenuItem");
				SymbolTree tree = Ui.Field<SymbolTree>(m_main, "m_symbolTree");
				tree.TreeView.SelectedNode = tree.TreeView.Nodes[0].Nodes[0];
				Assert.Equal(System.Windows.Forms.View.Details, Pane<ListView>("m_listView").View);
			});
		}

		[Fact]
		public void AStrategyFolderIsSummedUpListedByTradeAndHistogrammedByAverageTrade()
		{
			string folder = NewDirectory();
			WriteHistory(folder, "ZIG");
			// ZAG's 38 days end on a fall, unlike ZIG's 34, so the two symbols trade differently.
			WriteHistory(folder, "ZAG", 38);
			StrategyFolder strategies = new StrategyFolder("Strategies");
			// Two tests: one on ZIG alone and one on both symbols. The overview shows one row for
			// each.
			strategies.Tests = new[] { Harness(folder, "ZIG"), Harness(folder, "ZIG", "ZAG") };
			RunMainWindow(new SymbolFolderList(), () =>
			{
				Show("ShowStrategyFolder", strategies);
				View("m_overviewMenuItem");
				string[][] rows = Rows();
				Assert.Equal(2, rows.Length);
				// From column 7 on, every row shows the same fixed text in place of the formula.
				Assert.All(rows, r => Assert.Equal(new[] { "0 0", "purchase license for actual formula" }, r.Skip(7)));
				Assert.Equal("$" + Math.Round(strategies.Tests[1].Results.ProfitDollars, 2), rows[1][1]);

				View("m_tabularMenuItem");
				// Only trades with StrategyOrder set are listed, newest first, across both tests.
				Trade[] ordered = strategies.Tests.SelectMany(Trades).Where(t => t.StrategyOrder).OrderByDescending(t => t.Time).ToArray();
				rows = Rows();
				Assert.Equal(ordered.Length, rows.Length);
				Assert.Equal(new[] { ordered[0].Time.ToShortDateString(), "purchase license for details", ordered[0].Type.ToString() }, rows[0].Take(3));

				View("m_histogramMenuItem");
				Assert.Equal(3, Bars().Length);
			});
		}

		[Fact]
		public void AStrategyIsListedBySymbolAndByTradeAndHistogrammedBySale()
		{
			string folder = NewDirectory();
			WriteHistory(folder, "ZIG");
			WriteHistory(folder, "ZAG", 38);
			TestHarness harness = Harness(folder, "ZIG", "ZAG");
			RunMainWindow(new SymbolFolderList(), () =>
			{
				Show("ShowStrategy", harness);
				View("m_overviewMenuItem");
				string[][] rows = Rows();
				TradeResults zag = (TradeResults)harness.Results.TradeResults[1];
				// One overview row for each symbol, in the order the harness added its results.
				// ProfitPercent is a fraction, shown times 100 and rounded to one decimal place.
				Assert.Equal(new[] { "ZIG", "ZAG" }, rows.Select(r => r[0]));
				Assert.Equal(new[] { "ZAG", "$" + Math.Round(zag.ProfitDollars, 2), Math.Round(zag.ProfitPercent * 100, 1) + "%", zag.NumberOfTrades.ToString() }, rows[1].Take(4));

				View("m_tabularMenuItem");
				Assert.Equal(Trades(harness).Count(t => t.StrategyOrder), Rows().Length);

				View("m_histogramMenuItem");
				float[] sells = SellProfits(Trades(harness));
				Assert.NotEmpty(sells);
				Assert.Equal(sells, Bars());
			});
		}

		[Fact]
		public void ASymbolsResultIsChartedWithItsTradesListedAndHistogrammed()
		{
			string folder = NewDirectory();
			WriteHistory(folder, "ZIG");
			TradeResults results = (TradeResults)Harness(folder, "ZIG").Results.TradeResults[0];
			RunMainWindow(new SymbolFolderList(), () =>
			{
				// The chart view is chosen before the result is shown, so ShowTransactions lands
				// on the chart pane.
				View("m_chartMenuItem");
				Show("ShowTransactions", results);
				ChartStack stack = Pane<DailyChartControl>("m_chart").Chart;
				Assert.Equal("ZIG", stack.DailyChart.Text);
				Assert.Equal(34, stack.DailyChart.Days.AllDays.Count);
				// Exactly one price overlay is expected, carrying the result's trades in their own
				// order.
				Assert.Equal(results.Transactions.ToArray(), ((PriceOverlay)stack.PriceOverlays.Cast<object>().Single()).Overlays.ToArray());

				View("m_tabularMenuItem");
				Assert.Equal(results.Transactions.Cast<Trade>().Select(t => new[] { t.Time.ToShortDateString(), "ZIG", t.Type.ToString(), "$" + Math.Round(t.Price, 2) }),
					Rows().Select(r => r.Take(4).ToArray()));

				View("m_histogramMenuItem");
				Assert.Equal(SellProfits(results.Transactions.Cast<Trade>()), Bars());
			});
			Assert.Empty(m_others);
		}

		[Fact]
		public void TheDistributionSettingsMailTheReportToTheCheckedRecipients()
		{
			string folder = NewDirectory();
			WriteHistory(folder, "ZIG");
			TestHarness harness = Harness(folder, "ZIG");
			// A random local part keeps each run's address distinct; the finally block removes it
			// from the remembered addresses.
			string address = Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
			string[] before = Directory.GetFiles(m_s.MailDir);
			App.Settings.SmtpServer = "localhost";
			try
			{
				RunMainWindow(new SymbolFolderList(), () =>
				{
					Show("ShowDistribution", new StrategyDistribution(harness));
					DistributionControl control = Pane<DistributionControl>("m_distribution");
					// OnClick is invoked through reflection because setting Checked alone raises
					// CheckedChanged but not Click.
					typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Ui.Field<CheckBox>(control, "m_sendEmailCheckBox"), new object[] { EventArgs.Empty });
					Assert.True(harness.Distribution.Enabled);
					Ui.Field<TextBox>(control, "m_newRecipientTextBox").Text = address;
					Ui.Field<Button>(control, "m_addRecipientButton").PerformClick();
					CheckedListBox recipients = Ui.Field<CheckedListBox>(control, "m_recipientListBox");
					// Checking the added entry is what places the address in
					// Distribution.Recipients.
					recipients.SetItemChecked(recipients.Items.IndexOf(address), true);
					Assert.Equal(new object[] { address }, harness.Distribution.Recipients.ToArray());

					Ui.Field<Button>(control, "m_sendNowButton").PerformClick();
					// Polls for up to 60 seconds, pumping messages so that work the send posts to
					// this thread can run, and stops as soon as the file count changes.
					DateTime end = DateTime.Now.AddSeconds(60);
					while (Directory.GetFiles(m_s.MailDir).Length == before.Length && DateTime.Now < end)
					{
						Application.DoEvents();
						Thread.Sleep(50);
					}
				});
			}
			finally
			{
				App.Settings.KnownEmails.Remove(address);
			}
			Assert.Empty(m_others);
			// Exactly one new file must have appeared since the send.
			string mail = File.ReadAllText(Directory.GetFiles(m_s.MailDir).Except(before).Single());
			// Each potential buy is expected in the report under the day after its trade date.
			string[] pending = Trades(harness).Where(t => t.Type == Trade.TradeType.PotentialBuyLong).Select(t => t.Time.AddDays(1).ToShortDateString()).ToArray();
			Assert.NotEmpty(pending);
			// Removing "=\r\n" undoes quoted-printable soft line breaks, so text split across
			// lines still matches.
			foreach (string part in new[] { "To: <" + address + ">", "Automated Strategy Report", "<TD>" + pending[0] + "</TD>", "<TD>Buy</TD>", "<TD>SellLong</TD>", "filename=\"trades" })
				Assert.Contains(part, mail.Replace("=\r\n", ""));
		}

		[Fact]
		public void AddingWhileTheBoxStillShowsItsPlaceholderAddsNoAddress()
		{
			TestHarness harness = new TestHarness();
			harness.Distribution.Enabled = true;
			try
			{
				RunMainWindow(new SymbolFolderList(), () =>
				{
					Show("ShowDistribution", new StrategyDistribution(harness));
					DistributionControl control = Pane<DistributionControl>("m_distribution");
					// The recipient box still holds its placeholder text when Add is clicked.
					Ui.Field<Button>(control, "m_addRecipientButton").PerformClick();
					Assert.DoesNotContain("<enter email address>", Ui.Field<CheckedListBox>(control, "m_recipientListBox").Items.Cast<string>());
				});
			}
			finally
			{
				// Removes the placeholder from the remembered addresses in case it was stored
				// anyway, so it cannot leak into later tests.
				App.Settings.KnownEmails.Remove("<enter email address>");
			}
		}

		[Fact]
		public void HoldingCtrlWhileASymbolIsChartedOpensTheQuoteWindow()
		{
			SymbolFolder folder = new SymbolFolder("Quotes", NewDirectory());
			folder.SymbolsAsStrings = new[] { "ZIG", "ZAG" };
			WriteHistory(folder.Destination, "ZIG");
			WriteHistory(folder.Destination, "ZAG");
			SymbolFolderList folders = new SymbolFolderList();
			folders.AddFolder(folder);
			RunMainWindow(folders, () =>
			{
				// Mono keeps the keyboard's state in its X11 driver; Control.ModifierKeys reads it.
				Assembly forms = typeof(Form).Assembly;
				// Reaches Mono's X11 keyboard state table through reflection. Setting the high
				// bit, 0x80, of a key's entry makes that key read as held down.
				byte[] keys = (byte[])forms.GetType("System.Windows.Forms.X11Keyboard").GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance)
					.GetValue(forms.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
				SymbolTree tree = Ui.Field<SymbolTree>(m_main, "m_symbolTree");
				tree.TreeView.SelectedNode = tree.TreeView.Nodes[0].Nodes[0];
				Assert.Empty(Application.OpenForms.OfType<TestForm>());
				// Ctrl is marked as down only around the second selection, so only that change of
				// symbol sees the modifier.
				keys[(int)Keys.ControlKey] = 0x80;
				try
				{
					Assert.Equal(Keys.Control, Control.ModifierKeys);
					tree.TreeView.SelectedNode = tree.TreeView.Nodes[0].Nodes[1];
				}
				finally
				{
					// Cleared in finally so that no later test sees Ctrl still held.
					keys[(int)Keys.ControlKey] = 0;
				}
				// The Ctrl selection opens exactly one quote window, drawn as a line chart, while
				// the detail pane still moves on to chart ZAG.
				TestForm form = Application.OpenForms.OfType<TestForm>().Single();
				Assert.Equal(ChartStyles.Line, form.Chart.Format.ChartStyle);
				Assert.Equal("ZAG", Pane<DailyChartControl>("m_chart").Chart.DailyChart.Text);
				form.Close();
			});
		}
	}
}
