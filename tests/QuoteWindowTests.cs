/*
 * Drives the quote list and the charting form through their handlers, calling private ones by
 * reflection, and checks results against what Store returns. Reading StandInHost.Instance in every
 * test instance starts the server before a test body runs. Tests that need a message loop
 * (selection, dialogs, a running form) go through Ui.Run, whose callback receives each form that
 * appears. Until polls while background refreshes complete. Chart tests select a symbol through
 * TestForm's selection handler, wait for the chart title to change, and read the bars from the
 * chart's first subgraph element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MarketUpdater.Controls;
using MarketUpdater.Forms;
using Markets;
using Stubs;
using Visualization;
using Xunit;

namespace Tests
{
	/// <summary>The quote window (TestForm): its quote list against the stand-ins, and its chart.</summary>
	public class QuoteWindowTests
	{
		/// <summary>
		/// Touching the lazy Instance runs StandIn.Start and the proxy setup before this test's
		/// body.
		/// </summary>
		readonly StandIn m_s = StandInHost.Instance;

		/// <summary>
		/// Finds an instance method by name, public or not, so protected overrides such as OnKeyUp
		/// and private handlers run without window messages. An exception thrown inside arrives
		/// wrapped in TargetInvocationException.
		/// </summary>
		static object Call(object o, string method, params object[] args) =>
			o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);

		/// <summary>
		/// Polls every 100 ms, up to 250 times (about 25 seconds), then asserts once more, so a
		/// timeout fails with the condition still false.
		/// </summary>
		static void Until(Func<bool> done)
		{
			for (int i = 0; i < 250 && !done(); i++) Thread.Sleep(100);
			Assert.True(done());
		}

		/// <summary>
		/// Rows are found by their QuoteItem's symbol in the case the list stores ("msft"), while
		/// the first cell shows it uppercased ("MSFT"). First throws if no row matches.
		/// </summary>
		static ListViewItem Row(QuoteList list, string symbol) =>
			list.Items.Cast<ListViewItem>().First(i => ((QuoteItem)i.Tag).Symbol == symbol);

		/// <summary>
		/// The first seven cells are symbol, price, time, high, low, volume and source, the order
		/// the assertions compare.
		/// </summary>
		static string[] Cells(ListViewItem item) =>
			item.SubItems.Cast<ListViewItem.ListViewSubItem>().Take(7).Select(s => s.Text).ToArray();

		static string[] Symbols(QuoteList list) =>
			list.Items.Cast<ListViewItem>().Select(i => ((QuoteItem)i.Tag).Symbol).ToArray();

		static void Select(QuoteList list, string symbol) => Row(list, symbol).Selected = true;

		// A list with its window, which selection needs.
		static QuoteList Created()
		{
			QuoteList list = new QuoteList();
			list.CreateControl();
			return list;
		}

		[Fact]
		public void Quotes_OfEquitiesAndPairsFillFromTheirSourcesCaches()
		{
			using (QuoteList list = new QuoteList())
			{
				list.RefreshQuotes();
				// The test waits for the pair's source after one refresh and for its price after a
				// second, so the price is not expected from the first refresh.
				Until(() => Cells(Row(list, "usd/jpy"))[6] == "FOREX");
				list.RefreshQuotes();
				Until(() => Cells(Row(list, "usd/jpy"))[1] != "-");

				StoreDay day = Store.LastDay("MSFT");
				StoreMatch last = Store.Matches("MSFT", day).Last();
				// An equity row shows the last match's price and time, dashes for high and low,
				// the day's total volume, and INET as its source.
				Assert.Equal(new[] { "MSFT", last.Price.ToString(), last.Time.ToString("HH:mm:ss"), "-", "-", day.Volume.ToString(), "INET" },
					Cells(Row(list, "msft")));
				ForexCandle c = (ForexCandle)ForexCache.QuoteCache["USD/JPY"];
				Assert.Equal(new[] { "USD/JPY", c.m_close.ToString(), c.m_time.ToString("HH:mm:ss"), c.m_high.ToString(), c.m_low.ToString(), c.m_volume.ToString(), "FOREX" },
					Cells(Row(list, "usd/jpy")));
				// A symbol with no source fills every value cell with a dash and reads UNKNOWN.
				Assert.Equal(new[] { "KLAC", "-", "-", "-", "-", "-", "UNKNOWN" }, Cells(Row(list, "klac")));
			}
		}

		[Fact]
		public void InsertSymbol_PutsTheCheckedPairsAboveTheSelectedRow()
		{
			QuoteList list = null;
			List<string> offered = null;
			// The start action selects KLAC and opens the insert dialog. The callback gets that
			// dialog, records the pairs it offers, checks EUR/USD and clicks OK.
			Ui.Run(() =>
			{
				list = Created();
				Select(list, "klac");
				list.OnInsertSymbol(list, EventArgs.Empty);
			}, form =>
			{
				CheckedListBox box = Ui.Field<CheckedListBox>(form, "m_listBox");
				offered = box.Items.Cast<string>().ToList();
				box.SetItemChecked(box.Items.IndexOf("EUR/USD"), true);
				Ui.Field<Button>(form, "m_okButton").PerformClick();
			});
			// The dialog must offer every pair Store knows, in any order.
			Assert.Equal(Store.Pairs.Select(p => p.Name).OrderBy(n => n), offered.OrderBy(n => n));
			string[] symbols = Symbols(list);
			Assert.Equal("EUR/USD", symbols[Array.IndexOf(symbols, "klac") - 1]);
			list.Dispose();
		}

		[Fact]
		public void InsertLabelRow_GoesAboveTheSelection_OrAtTheEndWhenTheSelectionIsProtected()
		{
			using (QuoteList list = Created())
			{
				Select(list, "klac");
				list.OnInsertLabelRow(list, EventArgs.Empty);
				// The new label row sits directly above KLAC and carries the placeholder text.
				ListViewItem label = list.Items[Array.IndexOf(Symbols(list), "klac") - 1];
				Assert.Equal("(type new label)", label.Text);
				Assert.True(((QuoteItem)label.Tag).LabelRow);

				Select(list, "spy");  // inside the protected indices
				list.OnInsertLabelRow(list, EventArgs.Empty);
				// Because the selected row is protected, the label goes to the end of the list.
				Assert.True(((QuoteItem)list.Items[list.Items.Count - 1].Tag).LabelRow);
			}
		}

		[Fact]
		public void InsertBlankRow_GoesAboveTheSelection()
		{
			using (QuoteList list = Created())
			{
				Select(list, "adbe");
				list.OnInsertBlankRow(list, EventArgs.Empty);
				string[] symbols = Symbols(list);
				// A blank row shows "---" as its symbol, directly above the selected row.
				Assert.Equal("---", symbols[Array.IndexOf(symbols, "adbe") - 1]);
			}
		}

		[Fact]
		public void DeleteRow_RemovesTheSelectedRowAndSelectsTheNext_ButNotAProtectedOne()
		{
			using (QuoteList list = Created())
			{
				int count = list.Items.Count;
				Select(list, "klac");
				list.OnDeleteRow(list, EventArgs.Empty);
				Assert.DoesNotContain("klac", Symbols(list));
				// Deleting KLAC selects PIXR, the row that followed it, as the only selection.
				Assert.Equal("pixr", ((QuoteItem)Assert.Single(list.SelectedItems.Cast<ListViewItem>()).Tag).Symbol);

				// DIA is protected, so deleting it does nothing and the count stays one below the
				// starting count.
				Select(list, "dia");
				list.OnDeleteRow(list, EventArgs.Empty);
				Assert.Equal(count - 1, list.Items.Count);
			}
		}

		[Fact]
		public void SelectingAnotherRow_ReplacesTheSelection_SoDeleteAndTheChartTakeTheRowPickedLast()
		{
			using (QuoteList list = Created())
			{
				// Selecting a second row clears the first, so exactly one row stays selected.
				Select(list, "msft");
				Select(list, "adbe");
				Assert.Equal("adbe", ((QuoteItem)Assert.Single(list.SelectedItems.Cast<ListViewItem>()).Tag).Symbol);
				list.OnDeleteRow(list, EventArgs.Empty);
				Assert.DoesNotContain("adbe", Symbols(list));
			}
		}

		[Fact]
		public void RenamingARow_LoadsTheNewSymbol_WhileARenamedLabelRowStaysALabel()
		{
			using (QuoteList list = new QuoteList())
			{
				// The indices are taken once, before the edits, because neither edit moves rows.
				int klac = Array.IndexOf(Symbols(list), "klac"), label = Array.IndexOf(Symbols(list), "Domestic Equities");
				Call(list, "OnAfterLabelEdit", new LabelEditEventArgs(klac, "aapl"));
				// Renaming an equity row resets every shown cell to "Loading..." until the next
				// refresh.
				Assert.All(Cells(list.Items[klac]), text => Assert.Equal("Loading...", text));
				Call(list, "OnAfterLabelEdit", new LabelEditEventArgs(label, "Stocks"));
				Assert.True(((QuoteItem)list.Items[label].Tag).LabelRow);

				list.RefreshQuotes();
				Until(() => Cells(list.Items[klac])[6] == "INET");
				Assert.Equal("AAPL", Cells(list.Items[klac])[0]);
				Assert.Equal(Store.LastDay("AAPL").Volume.ToString(), Cells(list.Items[klac])[5]);
				// The renamed label row still has only its text cell, so the refresh gave it no
				// quote cells.
				Assert.Single(list.Items[label].SubItems);
			}
		}

		[Fact]
		public void Refresh_FillsTheRowsOfAShownListOnItsOwnThread()
		{
			QuoteList list = null;
			Thread ui = null;
			List<Thread> painters = new List<Thread>();
			// The start action runs the form's message loop on its own thread and records that
			// thread.
			Ui.Run(() =>
			{
				ui = Thread.CurrentThread;
				Form form = new Form();
				list = new QuoteList { Dock = DockStyle.Fill };
				form.Controls.Add(list);
				Application.Run(form);
			}, form =>
			{
				// Invalidated is hooked on the list and each child control, and every raising
				// thread is recorded under a lock.
				foreach (Control c in list.Controls.Cast<Control>().Concat(new[] { list }))
					c.Invalidated += (s, e) => { lock (painters) painters.Add(Thread.CurrentThread); };
				list.RefreshQuotes();
				// A Windows Forms timer ticks on the UI thread, so the cells are read there, and
				// the form closes once MSFT shows INET.
				System.Windows.Forms.Timer poll = new System.Windows.Forms.Timer { Interval = 100 };
				poll.Tick += (s, e) => { if (Cells(Row(list, "msft"))[6] == "INET") form.Close(); };
				poll.Start();
			});
			// At least one repaint happened, and each came from the UI thread, so updates from the
			// fetch reach the controls through that thread.
			Assert.NotEmpty(painters);
			Assert.All(painters, t => Assert.Same(ui, t));
		}

		[Fact]
		public void F5_RefreshesAtOnce()
		{
			using (QuoteList list = new QuoteList())
			{
				// OnKeyUp is called directly with F5, so no window or focus is needed.
				Call(list, "OnKeyUp", new KeyEventArgs(Keys.F5));
				Thread.Sleep(3000);  // the timer alone first refreshes after ten seconds
				Assert.Equal("INET", Cells(Row(list, "msft"))[6]);
			}
		}

		/// <summary>
		/// Raises the form's selection handler as if a row with the given source had been picked.
		/// Passing an existing form charts the new symbol in that form.
		/// </summary>
		static TestForm Charting(string symbol, QuoteSources source, TestForm form = null)
		{
			form = form ?? new TestForm();
			Call(form, "m_quotes_SymbolSelected", form, new SelectionEventArgs(new QuoteItem(symbol) { Source = source }));
			return form;
		}

		/// <summary>
		/// Clicks the item in the interval drop-down whose text matches. First throws if the text
		/// is not offered.
		/// </summary>
		static void ChooseInterval(TestForm form, string text)
		{
			ToolBarButton interval = Ui.Field<ToolBarButton>(Ui.Field<ChartToolBar>(form, "m_toolBar"), "m_formatPeriod");
			interval.DropDownMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == text).PerformClick();
		}

		/// <summary>
		/// Bars are read from the first subgraph element's stream, the one the chart draws from.
		/// </summary>
		static List<Bar> Bars(BarChart chart) =>
			((SubGraphElementDataStream)Ui.Field<ArrayList>(chart, "m_subgraphElements")[0]).DataStream.BarHistory.Bars.Cast<Bar>().ToList();

		static void Close(TestForm form)
		{
			form.Chart.ClearElements();
			form.Dispose();
		}

		/// <summary>
		/// Title of MSFT's minute chart: symbol, period and source, then the four averages added to
		/// it.
		/// </summary>
		const string MinutesOfMsft = "MSFT - OneMinute (INet), SMA(5), SMA(15), EMA(0.1), EMA(0.2)";

		[Fact]
		public void CtrlSelectingAnEquity_ChartsItsDayByTheMinuteWithFourAverages_AndAPairThenReplacesIt()
		{
			StoreDay day = Store.LastDay("MSFT");
			TestForm form = Charting("msft", QuoteSources.INet);
			Until(() => form.Chart.Text == MinutesOfMsft);
			// From 9:30 to 15:59 there are 6 × 60 + 30 = 390 one-minute bars, and together they
			// hold the day's whole volume.
			List<Bar> minutes = Bars(form.Chart);
			Assert.Equal(390, minutes.Count);  // the whole day, 9:30 to 15:59
			Assert.Equal(day.Volume, minutes.Sum(b => b.Volume));
			// the averages' first bars, which have no value yet, stay off the price scale
			using (Bitmap bitmap = new Bitmap(form.Chart.Width, form.Chart.Height))
			using (Graphics g = Graphics.FromImage(bitmap))
				Call(form.Chart, "OnPaint", new PaintEventArgs(g, form.Chart.ClientRectangle));
			// ComputePriceBounds is chosen by its single int parameter and called for subgraph 0
			// after painting to an off-screen bitmap. With a low of 10 and a high of 12, the
			// expected minimum is 10 − 0.05 × 2 = 9.9.
			Bounds prices = (Bounds)typeof(BarChart).GetMethod("ComputePriceBounds", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(int) }, null)
				.Invoke(form.Chart, new object[] { 0 });
			StandInHost.Near(day.Low - 0.05 * (day.High - day.Low), prices.Minimum, 0.01);  // padded by 5%

			// Selecting a pair in the same form replaces the MSFT chart with daily Forex bars.
			Charting("usd/jpy", QuoteSources.Forex, form);
			Until(() => form.Chart.Text == "USD/JPY - OneDay (Forex)");
			List<Bar> days = Bars(form.Chart);
			// There are 1000 daily bars, and the last two are exactly one day apart.
			Assert.Equal(1000, days.Count);
			Assert.Equal(TimeSpan.FromDays(1), days[999].Time - days[998].Time);
			Close(form);
		}

		[Fact]
		public void RefreshButton_FetchesQuotes_AndTheIntervalDropDownRebuildsTheBars()
		{
			TestForm form = new TestForm();
			ToolBar toolBar = Ui.Field<ChartToolBar>(form, "m_toolBar");
			// Buttons[1] is passed to OnButtonClick directly. Afterwards ADBE's row must show
			// INET.
			Call(toolBar, "OnButtonClick", new ToolBarButtonClickEventArgs(toolBar.Buttons[1]));
			Thread.Sleep(3000);
			Assert.Equal("INET", Cells(Row(Ui.Field<QuoteList>(form, "m_quotes"), "adbe"))[6]);

			Charting("msft", QuoteSources.INet, form);
			Until(() => form.Chart.Text == MinutesOfMsft);
			List<StoreMatch> m = Store.Matches("MSFT", Store.LastDay("MSFT"));
			// the bars are built again from the whole day
			ChooseInterval(form, "60 Minutes");
			Until(() => form.Chart.Text.StartsWith("MSFT - OneHour"));
			List<Bar> hours = Bars(form.Chart);
			Assert.Equal(7, hours.Count);
			for (int i = 0; i < 7; i++)
				StandInHost.Near(m.Last(x => x.Time.Hour <= 9 + i).Price, hours[i].Close);
			// one trade a minute: a ten-second bar with none carries the last close
			ChooseInterval(form, "10 Seconds");
			Until(() => form.Chart.Text.StartsWith("MSFT - TenSeconds"));
			List<Bar> tens = Bars(form.Chart);
			// The count of bars with volume equals the trade count, so no two trades fall in one
			// ten-second bar.
			Assert.Equal(m.Count, tens.Count(b => b.Volume > 0));
			// Each empty bar is flat at the previous bar's close, carried forward through any run
			// of empty bars.
			for (int i = 1; i < tens.Count; i++)
				if (tens[i].Volume == 0)
					Assert.Equal(new[] { tens[i - 1].Close, tens[i - 1].Close, tens[i - 1].Close, tens[i - 1].Close }, new[] { tens[i].Open, tens[i].High, tens[i].Low, tens[i].Close });
			Close(form);
		}

		[Fact]
		public void ChartKeysZoomAndPan_AndTheCrosshairShowsThePriceAndTheBars()
		{
			TestForm form = Charting("msft", QuoteSources.INet);
			ChooseInterval(form, "1 Tick");
			Until(() => form.Chart.Text.StartsWith("MSFT - OneTick"));
			BarChart chart = form.Chart;
			// Two 'z' presses and a '.' leave the spacing at 9, and 'a' lowers it to 8. The first
			// bar index must also have left its initial value.
			foreach (char key in "zz.")
				Call(chart, "OnKeyPress", new KeyPressEventArgs(key));
			Assert.Equal(9, chart.Format.BarSpacing);
			Assert.NotEqual(int.MaxValue, Ui.Field<int>(chart, "m_firstBar"));
			Call(chart, "OnKeyPress", new KeyPressEventArgs('a'));
			Assert.Equal(8, chart.Format.BarSpacing);

			// A left press at (10, 10) followed by a paint fills the data tip: the price first,
			// then the stream's title and date, then each average's value.
			Call(chart, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
			using (Bitmap bitmap = new Bitmap(chart.Width, chart.Height))
			using (Graphics g = Graphics.FromImage(bitmap))
				Call(chart, "OnPaint", new PaintEventArgs(g, chart.ClientRectangle));
			string tip = Ui.Field<ToolTip>(chart, "m_dataTip").GetToolTip(chart);
			Assert.StartsWith("Price=", tip);
			Assert.Contains("MSFT - OneTick (INet)\nDate=", tip);
			Assert.Contains("\nSMA(5)=", tip);
			// Releasing the button removes the tip, so the field is null again.
			Call(chart, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
			Assert.Null(Ui.Field<ToolTip>(chart, "m_dataTip"));
			Close(form);
		}

		[Fact]
		public void Test_ReturnsTheFeedsTranscript()
		{
			// The transcript joins lines with '|': the feed's greeting, the connect command, the
			// EUR/USD subscription, the quote lines, and finally the disconnect.
			string transcript = QuoteList.Test();
			string head = DukascopyFeed.Greeting + "|>>> $connect|EUR/USD:1|", tail = ">>> $disconnect|EUR/USD|";
			Assert.StartsWith(head, transcript);
			Assert.EndsWith(tail, transcript);
			string lines = transcript.Substring(head.Length, transcript.Length - head.Length - tail.Length);
			DateTime last = DateTime.Parse(lines.Split('|')[37]);  // the tenth line's time
			// The middle must equal the quote lines the feed produces for EUR/USD up to that last
			// time, each followed by '|'.
			Assert.Equal(string.Join("|", DukascopyFeed.QuoteLines(Store.Pair("EUR/USD"), last)) + "|", lines);
		}

		[Fact]
		public void INetTimeBars_OneBarPerPeriodOfTheDay_EachTimedAtItsStart()
		{
			List<StoreMatch> m = Store.Matches("IBM", Store.LastDay("IBM"));
			INetHistory h = INetHistory.GetHistory("IBM");
			// ExtendHistory is called until it returns false, so all of the day's matches are
			// loaded before bars are built.
			while (h.ExtendHistory()) { }
			foreach (int size in new[] { 1, 5, 60 })
			{
				TimePeriods period = size == 1 ? TimePeriods.OneMinute : size == 5 ? TimePeriods.FiveMinutes : TimePeriods.OneHour;
				List<Bar> bars = h.GetBarHistory(period).Bars.Cast<Bar>().ToList();
				// For size 5 this is 959 / 5 − 570 / 5 + 1 = 191 − 114 + 1 = 78 bars; for size 60
				// it is 15 − 9 + 1 = 7.
				Assert.Equal(959 / size - 570 / size + 1, bars.Count);  // trades from 9:30 to 15:59
				for (int b = 0; b < bars.Count; b++)
				{
					// A bar starts at its period boundary but never before minute 570. The first
					// hour bar therefore starts at max(570, 540) = 570 and ends at 600, while
					// later bars start on the hour.
					TimeSpan start = TimeSpan.FromMinutes(Math.Max(570, (570 / size + b) * size)), end = TimeSpan.FromMinutes((570 / size + b + 1) * size);
					Assert.Equal(start, bars[b].Time.TimeOfDay);
					List<StoreMatch> inBar = m.Where(x => x.Time.TimeOfDay >= start && x.Time.TimeOfDay < end).ToList();
					Assert.Equal(inBar.Sum(x => x.Shares), bars[b].Volume);
					StandInHost.Near(inBar.Last().Price, bars[b].Close);
				}
			}
		}
	}
}
