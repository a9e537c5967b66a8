/*
 * Drives the main window's symbol folders end to end. Each test builds a SymbolFolderList and
 * hands it to Ui.RunMainWindow with a script, which clicks menu items and buttons found by field
 * name and calls private handlers by reflection. Every form the script opens goes through one
 * callback. Message boxes have their text recorded in m_boxes and are closed; other forms take the
 * next action queued in m_dialogs, and are closed if the queue is empty. So a test must enqueue
 * its dialog answers in the order the command opens them, before it clicks. Background updates are
 * awaited with WaitFor, which pumps messages until the status bar reads Ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Markets;
using MarketUpdater;
using MarketUpdater.Controls;
using MarketUpdater.Forms;
using Stubs;
using Xunit;
using Day = Markets.Day;

namespace Tests
{
	/// <summary>
	/// The symbol side as the main window joins it, against the stand-in: each test runs a script
	/// on the main window's thread while a timer answers the dialogs and message boxes it opens.
	/// </summary>
	[Collection("registry")]
	public class SymbolTests
	{
		/// <summary>
		/// Its ProxyUrl forwards price requests in the dividend test, and its LogLines show which
		/// requests an update made.
		/// </summary>
		readonly StandIn m_s = StandInHost.Instance;
		/// <summary>
		/// Texts of each message box in the order shown; tests assert on them by index, so an extra
		/// box shifts every later check.
		/// </summary>
		readonly List<string> m_boxes = new List<string>();
		/// <summary>
		/// One handler is consumed per non-message-box form, in the order the forms open.
		/// </summary>
		readonly Queue<Action<Form>> m_dialogs = new Queue<Action<Form>>();
		/// <summary>
		/// Set by the setup callback of RunMainWindow, so it can be used only inside a script.
		/// </summary>
		MainForm m_main;
		SymbolTree m_tree;

		static string NewDirectory() => Ui.NewDirectory("folder-");

		/// <summary>
		/// The setup callback pulls the tree out of the main window's private m_symbolTree field
		/// before the script runs.
		/// </summary>
		void RunMainWindow(SymbolFolderList folders, Action script) =>
			Ui.RunMainWindow(folders, main => { m_main = main; m_tree = Ui.Field<SymbolTree>(main, "m_symbolTree"); }, script, form =>
			{
				// Message boxes are recognised by runtime type name and never consume an entry
				// from m_dialogs, so queued answers line up only with real dialogs.
				if (form.GetType().Name == "MessageBoxForm")
				{
					m_boxes.Add(Ui.Field<string>(form, "msgbox_text"));
					form.Close();
				}
				else if (m_dialogs.Count > 0)
					m_dialogs.Dequeue()(form);
				else
					form.Close();
			});

		/// <summary>
		/// The tests assert right after a click, relying on the queued dialog answers having run by
		/// the time the click returns.
		/// </summary>
		static void Click(object owner, string item) => Ui.Field<MenuItem>(owner, item).PerformClick();

		/// <summary>
		/// symbols is one block of text; the first test shows how the dialog splits it into lines
		/// and treats tabs, blank lines and duplicates.
		/// </summary>
		static void FillFolder(Form dialog, string name, string symbols, string destination)
		{
			Ui.Field<TextBox>(dialog, "m_nameTextBox").Text = name;
			Ui.Field<TextBox>(dialog, "m_symbolsTextBox").Text = symbols;
			Ui.Field<TextBox>(dialog, "m_destinationTextBox").Text = destination;
			Ui.Field<Button>(dialog, "m_okButton").PerformClick();
		}

		/// <summary>
		/// Only top-level nodes are searched, and null comes back when no folder has that text.
		/// </summary>
		TreeNode FolderNode(string name) => m_tree.TreeView.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == name);
		static string[] Children(TreeNode node) => node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();

		/// <summary>Types the label into the tree's edit box and ends the edit, as Enter does.</summary>
		void Rename(TreeNode node, string label)
		{
			m_tree.TreeView.SelectedNode = node;
			// An edit can still be open from an earlier call, in which case its box is reused
			// instead of beginning a new one.
			if (!node.IsEditing)
			{
				m_tree.TreeView.LabelEdit = true;
				node.BeginEdit();
			}
			// Writes into the tree view's private edit box field, so the text reaches the
			// label-edit handler the way typed text would.
			Ui.Field<TextBox>(m_tree.TreeView, "edit_text_box").Text = label;
			// Passing false commits rather than cancels, so the label-edit handler gets to accept
			// or refuse the name.
			node.EndEdit(false);
		}

		/// <summary>Keeps the window responsive until the condition holds or the time is up.</summary>
		static void WaitFor(Func<bool> condition, int seconds = 60)
		{
			// Polls every 50 ms while pumping the message queue, so work posted back to this
			// thread keeps running; the final assert turns a timeout into a failure instead of a
			// silent return.
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!condition() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(50);
			}
			Assert.True(condition(), "timed out");
		}

		[Fact]
		public void FoldersAreMadeEditedRenamedSearchedAndDeleted()
		{
			string destination = NewDirectory();
			RunMainWindow(new SymbolFolderList(), () =>
			{
				// Four lines: IBM with a name, msft after a tab, a blank line and IBM again. Only
				// the first word of each line is kept, blanks and duplicates are dropped, and case
				// is left as typed.
				m_dialogs.Enqueue(d => FillFolder(d, "Tech", "IBM International Business Machines\nmsft\tMicrosoft\n\nIBM again", destination));
				Click(m_main, "m_newFolderMenuItem");
				TreeNode folder = FolderNode("Tech");
				Assert.Equal(new[] { "IBM", "msft" }, Children(folder));

				// editing keeps the state of the symbols that stay
				((DataElement)folder.Nodes[0].Tag).State = DataElement.States.Complete;
				// The edit command acts on whichever folder node is selected.
				m_tree.TreeView.SelectedNode = folder;
				m_dialogs.Enqueue(d => FillFolder(d, "Computers", "IBM\nAAPL", destination));
				Click(m_tree, "m_editFolderMenuItem");
				Assert.Equal("Computers", folder.Text);
				Assert.Equal(new[] { "IBM", "AAPL" }, Children(folder));
				SymbolFolder edited = (SymbolFolder)folder.Tag;
				// IBM stays from the old list and keeps its Complete state, while AAPL is new and
				// must still get the edited folder as its parent.
				Assert.Equal(DataElement.States.Complete, ((DataElement)edited.Symbols[0]).State);
				Assert.Same(edited, ((DataElement)edited.Symbols[1]).Parent);

				// A blank name and a name with a dot are both refused with a message box and leave
				// the name unchanged. The asserts on m_boxes[0] and m_boxes[1] depend on this
				// order.
				Rename(folder, "");
				Rename(folder, "a.b");
				Assert.Equal("Computers", edited.Name);
				Rename(folder, "Hardware");
				Assert.Equal("Hardware", edited.Name);
				Assert.Equal(2, m_boxes.Count);

				TextBox search = Ui.Field<TextBox>(m_tree, "m_searchTextBox");
				search.Text = "aapl";
				Ui.Field<Button>(m_tree, "m_findButton").PerformClick();
				Assert.Equal("AAPL", m_tree.SelectedSymbol.Name);
				search.Text = "ibm";
				// Enter is simulated by invoking the private KeyPress handler with a carriage
				// return, and must search like the Find button does; lower-case text still finds
				// the upper-case symbol.
				typeof(SymbolTree).GetMethod("m_searchTextBox_KeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(m_tree, new object[] { search, new KeyPressEventArgs('\r') });
				Assert.Equal("IBM", m_tree.SelectedSymbol.Name);

				// Removes IBM, selected by the search above, from both the folder and its node.
				Click(m_tree, "m_deleteSymbolMenuItem");
				Assert.Equal(new[] { "AAPL" }, edited.SymbolsAsStrings);
				Assert.Equal(new[] { "AAPL" }, Children(folder));
				m_tree.TreeView.SelectedNode = folder;
				Click(m_tree, "m_deleteFolderMenuItem");
				Assert.Empty(m_tree.SymbolFolderList.Folders);
			});
			// These run after RunMainWindow has returned, so they read the boxes collected during
			// the whole script.
			Assert.Contains("cannot be blank", m_boxes[0]);
			Assert.Contains("invalid characters", m_boxes[1]);
		}

		[Fact]
		public void TheTreeAndItsButtonsStayInsideTheControlWhereverItSits()
		{
			SymbolTree tree = new SymbolTree();
			tree.Location = new System.Drawing.Point(40, 30);
			tree.Size = new System.Drawing.Size(300, 400);
			// The tree view sits at the control's own origin, not at its Location (40, 30).
			Assert.Equal(System.Drawing.Point.Empty, tree.TreeView.Location);
			// Width 300 gives 300 - 56 - 10 = 234 across and height 400 gives 400 - 43 + 10 = 367
			// down, so the button follows the control's size.
			Assert.Equal(new System.Drawing.Point(300 - 56 - 10, 400 - 43 + 10), Ui.Field<Button>(tree, "m_updateButton").Location);
		}

		/// <summary>Through a proxy that passes the stand-in's prices on and fails the dividends.</summary>
		[Fact]
		public void ASymbolWhoseDividendsFailToDownloadIsDelisted()
		{
			_ = MarketCalendar.LatestDate; // the calendar reads IBM through the stand-in first
			// Port 0 lets the system pick a free port, read back from LocalEndpoint when the proxy
			// URL is built.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			new Thread(() =>
			{
				// Serves exactly two requests, the prices and the dividends the history asks for.
				for (int i = 0; i < 2; i++)
					using (TcpClient client = listener.AcceptTcpClient())
					{
						NetworkStream stream = client.GetStream();
						// A request sent to a proxy carries the full URL as the second word of its
						// request line.
						string url = new StreamReader(stream).ReadLine().Split(' ')[1];
						// Any URL containing g=v gets a 404. All others are fetched through m_s's
						// proxy and returned after a bare 200 header.
						string reply = url.Contains("g=v") ? "HTTP/1.0 404 Not Found\r\n\r\n"
							: "HTTP/1.0 200 OK\r\n\r\n" + new WebClient { Proxy = new WebProxy(m_s.ProxyUrl) }.DownloadString(url);
						stream.Write(Encoding.ASCII.GetBytes(reply), 0, reply.Length);
					}
			}).Start();
			// The default proxy is process-wide, so the old one is kept and put back in finally.
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
			try
			{
				Assert.True(new YahooHistory("MSFT", DateTime.Today.AddDays(-30)).Delisted);
			}
			finally
			{
				WebRequest.DefaultWebProxy = proxy;
				listener.Stop();
			}
		}

		[Fact]
		public void IndexFoldersHoldTheIndexMembers()
		{
			// The private static first-run factory is called by reflection with no arguments.
			MethodInfo firstRun = typeof(App).GetMethod("CreateDefaultSymbolFolders", BindingFlags.NonPublic | BindingFlags.Static);
			SymbolFolder nasdaq = (SymbolFolder)((SymbolFolderList)firstRun.Invoke(null, null)).Folders[0];
			Assert.Equal("Nasdaq 100", nasdaq.Name);
			Assert.Equal(Store.Indices["^NDX"], nasdaq.SymbolsAsStrings);
			Assert.True(Directory.Exists(nasdaq.Destination));

			string destination = NewDirectory();
			RunMainWindow(new SymbolFolderList(), () =>
			{
				// Two dialogs open in turn: the index picker, answered with the Dow Jones entry
				// matched by its text, then the folder dialog, given only a destination.
				m_dialogs.Enqueue(d =>
				{
					ListBox list = Ui.Field<ListBox>(d, "m_listBox");
					list.SelectedItem = list.Items.Cast<object>().First(i => i.ToString() == Indices.DowJonesIndustrials.ToString());
					Ui.Field<Button>(d, "m_okButton").PerformClick();
				});
				m_dialogs.Enqueue(d => { Ui.Field<TextBox>(d, "m_destinationTextBox").Text = destination; Ui.Field<Button>(d, "m_okButton").PerformClick(); });
				Click(m_main, "m_newIndexFolderMenuItem");
				SymbolFolder folder = (SymbolFolder)m_tree.SymbolFolderList.Folders[0];
				Assert.Equal(Store.Indices["^DJI"], folder.SymbolsAsStrings);
				Assert.Equal(destination, folder.Destination);
			});
		}

		[Fact]
		public void UpdateWarnsThenFetchesHistoriesAndQuotesIntoTheFolderFormat()
		{
			// App.Settings is shared between tests, so the date options the update dialog changes
			// are saved here and restored in finally, along with a calendar refresh.
			OptimizationSettings settings = App.Settings;
			bool maxStart = settings.MaximumStartDate, maxEnd = settings.MaximumEndDate;
			DateTime fixedStart = settings.FixedStartDate;
			SymbolFolder folder = new SymbolFolder("Update", NewDirectory());
			// NOSUCH has no data and is there to give a failed node and something for Clean folder
			// to remove.
			folder.SymbolsAsStrings = new[] { "IBM", "MSFT", "NOSUCH" };
			folder.Format = DiskFormat.Parse("Date,Close,Volume");
			SymbolFolderList folders = new SymbolFolderList();
			folders.AddFolder(folder);
			DateTime start = Store.LastTradingDay.AddDays(-20);
			try
			{
				RunMainWindow(folders, () =>
				{
					m_dialogs.Enqueue(d => d.Close());  // the registration form the expiry warning opens
					// The second dialog picks a fixed start 20 days back and the maximum end, and
					// OK starts the update.
					m_dialogs.Enqueue(d =>
					{
						Ui.Field<RadioButton>(d, "m_fixedStartRadioButton").Checked = true;
						Ui.Field<DateTimePicker>(d, "m_fixedStartDateTimePicker").Value = start;
						Ui.Field<RadioButton>(d, "m_maximumEndRadioButton").Checked = true;
						Ui.Field<Button>(d, "m_okButton").PerformClick();
					});
					Ui.Field<Button>(m_tree, "m_updateButton").PerformClick();
					// Single also proves the expiry warning was the only message box.
					Assert.Contains("expired", m_boxes.Single());
					// The calendar should then span from IBM's first day on or after start up to
					// the last trading day.
					Assert.Equal(Store.Range("IBM", start, Store.LastTradingDay).First().Date, MarketCalendar.EarliestDate);
					Assert.Equal(Store.LastTradingDay, MarketCalendar.LatestDate);

					TreeNode[] nodes = FolderNode("Update").Nodes.Cast<TreeNode>().ToArray();
					// NOSUCH is the third node; once it shows icon 3 and the status bar reads
					// Ready, IBM and MSFT should both show icon 4.
					WaitFor(() => nodes[2].ImageIndex == 3 && MainForm.StatusBar.Text == "Ready");
					Assert.Equal(new[] { 4, 4, 3 }, nodes.Select(n => n.ImageIndex));
					DiskHistory ibm = new DiskHistory(folder.Destination, "IBM", folder.Format);
					ibm.Read();
					Assert.Equal(Store.Range("IBM", start, Store.LastTradingDay).Select(d => d.Date), ibm.Days.Days.Cast<Day>().Select(d => d.Date));
					// The file is written in the folder's own format with its header row, and no
					// file is made for the failed symbol.
					Assert.StartsWith("Date,Close,Volume", File.ReadAllText(Path.Combine(folder.Destination, "IBM.txt")));
					Assert.False(File.Exists(Path.Combine(folder.Destination, "NOSUCH.txt")));

					// a symbol one trading day behind takes the bulk quote path
					ibm.Days.Days.RemoveAt(ibm.Days.Count - 1);
					// The file loses its last day and the tree element's LatestDate is set to
					// match, so the next update sees IBM exactly one trading day behind.
					ibm.Write();
					DataElement element = (DataElement)nodes[0].Tag;
					element.LatestDate = ibm.Days.LatestDate;
					// Only log lines written after this count belong to the second update.
					int logged = m_s.LogLines.Length;
					// As before, the registration form is closed and the update dialog is accepted
					// with its current settings.
					m_dialogs.Enqueue(d => d.Close());
					m_dialogs.Enqueue(d => Ui.Field<Button>(d, "m_okButton").PerformClick());
					Ui.Field<Button>(m_tree, "m_updateButton").PerformClick();
					WaitFor(() => element.LatestDate == Store.LastTradingDay && MainForm.StatusBar.Text == "Ready");
					string[] requests = m_s.LogLines.Skip(logged).ToArray();
					Assert.Contains(requests, l => l.Contains("quotes.csv") && l.Contains("IBM"));
					// A table.csv request for IBM carrying c=1900 comes from the calendar and is
					// allowed; any other would mean IBM took the history path.
					Assert.DoesNotContain(requests, l => l.Contains("table.csv") && l.Contains("s=IBM") && !l.Contains("c=1900"));  // but the calendar's

					// the unknown symbol is gone after Clean folder
					m_tree.TreeView.SelectedNode = FolderNode("Update");
					// Clean folder drops the symbol that failed and keeps order for the rest.
					Click(m_tree, "m_cleanFolderMenuItem");
					Assert.Equal(new[] { "IBM", "MSFT" }, folder.SymbolsAsStrings);
				});
			}
			finally
			{
				// Restores the three date settings and rebuilds the calendar, since the update
				// changed both.
				settings.MaximumStartDate = maxStart; settings.MaximumEndDate = maxEnd; settings.FixedStartDate = fixedStart;
				MarketCalendar.UpdateCalendar();
			}
		}

		[Fact]
		public void UpdateFolderQueuesEveryHistoryAndCancelStopsIt()
		{
			SymbolFolder folder = new SymbolFolder("One", NewDirectory());
			folder.SymbolsAsStrings = new[] { "AAPL" };
			SymbolFolderList folders = new SymbolFolderList();
			folders.AddFolder(folder);
			RunMainWindow(folders, () =>
			{
				m_tree.TreeView.SelectedNode = FolderNode("One");
				// The form after the first one is cancelled, so no history file may appear.
				m_dialogs.Enqueue(d => d.Close());
				m_dialogs.Enqueue(d => Ui.Field<Button>(d, "m_cancelButton").PerformClick());
				Click(m_tree, "m_updateFolderMenuItem");
				Assert.False(File.Exists(Path.Combine(folder.Destination, "AAPL.txt")));

				m_dialogs.Enqueue(d => d.Close());
				m_dialogs.Enqueue(d => Ui.Field<Button>(d, "m_okButton").PerformClick());
				Click(m_tree, "m_updateFolderMenuItem");
				// The file appearing and the status bar returning to Ready mark the end of the
				// queued work.
				WaitFor(() => File.Exists(Path.Combine(folder.Destination, "AAPL.txt")) && MainForm.StatusBar.Text == "Ready");
				Assert.Equal(DataElement.States.Complete, ((DataElement)folder.Symbols[0]).State);
			});
		}

		/// <summary>
		/// Each action takes 300 ms and counts itself in the static Done; Interlocked keeps the
		/// count right whichever thread runs it.
		/// </summary>
		class SlowAction : ITestAction
		{
			public static int Done;
			public void Execute() { Thread.Sleep(300); Interlocked.Increment(ref Done); }
			public string GetDescription() => "slow";
		}

		[Fact]
		public void TheTestQueuePausesResumesAndStops()
		{
			RunMainWindow(new SymbolFolderList(), () =>
			{
				// Done is static, so it is reset before each run.
				SlowAction.Done = 0;
				Queue queue = new Queue();
				for (int i = 0; i < 20; i++)
					queue.Enqueue(new SlowAction());
				TestQueueControl control = MainForm.TestQueue;
				control.StartProcessing(queue);
				Assert.True(Ui.Field<ProgressBar>(control, "m_progressBar").Visible);
				WaitFor(() => SlowAction.Done >= 1);

				Button pause = Ui.Field<Button>(control, "m_pauseResumeButton");
				pause.PerformClick();
				Assert.Equal("Resume", pause.Text);
				// Waiting 800 ms, more than two actions' length, lets an action that was running
				// when pause was pressed finish before the count is taken.
				Thread.Sleep(800);
				int paused = SlowAction.Done;
				// Each poll sleeps 400 ms, longer than one action, and succeeds only when nothing
				// finished during that sleep.
				WaitFor(() => { Thread.Sleep(400); return SlowAction.Done == paused; });
				pause.PerformClick();
				WaitFor(() => SlowAction.Done > paused);

				Ui.Field<Button>(control, "m_stopButton").PerformClick();
				// As after pause, an action already running may still finish, so the count is
				// taken only after 800 ms and must then stay put.
				Thread.Sleep(800);
				int stopped = SlowAction.Done;
				Thread.Sleep(800);
				Assert.Equal(stopped, SlowAction.Done);
				// Twenty actions would take about 6 seconds, so fewer than 20 done shows stop
				// ended the queue.
				Assert.True(stopped < 20);
				Assert.Equal("Ready", MainForm.StatusBar.Text);
			});
		}

		[Fact]
		public void TheNightlyUpdateRunsOnceADayAfterTheClose()
		{
			OptimizationSettings settings = App.Settings;
			SymbolFolder folder = new SymbolFolder("Night", NewDirectory());
			folder.SymbolsAsStrings = new[] { "IBM" };
			SymbolFolderList folders = new SymbolFolderList();
			folders.AddFolder(folder);
			DateTime now = DateTime.Now;
			// The tick is expected to act only at 18:00 or later on a weekday; with
			// LastNightlyUpdate set to yesterday, a tick then must stamp today's date.
			bool due = now.Hour >= 18 && now.DayOfWeek != DayOfWeek.Saturday && now.DayOfWeek != DayOfWeek.Sunday;
			settings.UpdateNightly = true;
			settings.LastNightlyUpdate = now.AddDays(-1);
			try
			{
				RunMainWindow(folders, () =>
				{
					MethodInfo tick = typeof(MainForm).GetMethod("m_nightlyTimer_Tick", BindingFlags.NonPublic | BindingFlags.Instance);
					// The private timer handler is invoked directly with a null sender.
					tick.Invoke(m_main, new object[] { null, EventArgs.Empty });
					Assert.Equal(due, settings.LastNightlyUpdate.Date == now.Date);
					if (due)
						WaitFor(() => File.Exists(Path.Combine(folder.Destination, "IBM.txt")) && MainForm.StatusBar.Text == "Ready");
					DateTime last = settings.LastNightlyUpdate;
					settings.UpdateNightly = false;
					// With UpdateNightly off, a second tick must leave the stamp unchanged.
					tick.Invoke(m_main, new object[] { null, EventArgs.Empty });
					Assert.Equal(last, settings.LastNightlyUpdate);
				});
			}
			finally
			{
				// Turned off again so the setting does not carry into other tests.
				settings.UpdateNightly = false;
			}
		}

		[Fact]
		public void SymbolFoldersAreSavedAndLoadedAgain()
		{
			SymbolFolder folder = new SymbolFolder("Saved", NewDirectory());
			folder.SymbolsAsStrings = new[] { "IBM", "MSFT" };
			folder.Format = DiskFormat.Parse("Date,Open,Close");
			folder.Format.HeaderRow = false;
			((DataElement)folder.Symbols[1]).State = DataElement.States.Invalid;
			SymbolFolderList folders = new SymbolFolderList();
			folders.AddFolder(folder);
			// Save writes App.SymbolFolderList and Load replaces it, so the loaded folder is read
			// from App rather than from folders.
			App.SymbolFolderList = folders;
			App.Save();
			App.Load();

			SymbolFolder loaded = (SymbolFolder)App.SymbolFolderList.Folders[0];
			Assert.Equal(new object[] { "Saved", folder.Destination, "Date,Open,Close", false }, new object[] { loaded.Name, loaded.Destination, loaded.Format.ToString(), loaded.Format.HeaderRow });
			Assert.Equal(new[] { "IBM", "MSFT" }, loaded.SymbolsAsStrings);
			Assert.Equal(DataElement.States.Invalid, ((DataElement)loaded.Symbols[1]).State);
			// Loaded symbols must point back to their new folder, not to the one that was saved.
			Assert.Same(loaded, ((DataElement)loaded.Symbols[0]).Parent);
		}
	}
}
