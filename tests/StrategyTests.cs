/*
 * Tests of the strategy tree as hosted in the main window. Each test writes fresh daily histories
 * for two symbols, sets the App lists and opens MainForm through Ui.Run. The script then runs on a
 * thread of its own, which sends every tree action to the UI thread with Invoke and calls the
 * tree's private handlers by reflection. Every form shown is recorded in m_dialogs and confirmed.
 * Jobs on the shared test queue are awaited with WaitFor and halted with StopQueue, which Drive
 * also calls before it closes the window. Some tests call the tester, the report action or the
 * static improve step directly, with no window at all.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Evolution;
using MarketUpdater;
using MarketUpdater.Controls;
using MarketUpdater.Forms;
using Markets;
using Stubs;
using Trading;
using Xunit;
using Day = Markets.Day;

namespace Tests
{
	/// <summary>
	/// The strategy side as the main window joins it, each job started through the strategy tree's
	/// own handlers and keys, on IBM's and MSFT's 2004 histories as the stand-in serves them.
	/// </summary>
	[Collection("registry")]
	public class StrategyTests
	{
		/// <summary>
		/// One flag set reaches private instance handlers and private statics such as
		/// ThreadImproveStrategy.
		/// </summary>
		const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		// Full when the close rose, flat when it fell: it trades every few days.
		const string Follower = "0|0|+ x dx|+ x dx|+ x dx|sign dx";
		/// <summary>
		/// Mail sent by the report tests is read back from its MailDir, by comparing the files
		/// there before and after.
		/// </summary>
		readonly StandIn m_s = StandInHost.Instance;
		/// <summary>
		/// Set by Drive's form handler on the UI thread before the script thread starts, so every
		/// script can rely on them.
		/// </summary>
		MainForm m_main;
		StrategyTree m_tree;
		/// <summary>
		/// Each form in the order shown: a message box as its text, any other form as its type.
		/// </summary>
		ArrayList m_dialogs = new ArrayList();

		static SymbolFolderList Histories()
		{
			// A GUID in the name gives each call its own folder, so runs never read each other's
			// files.
			SymbolFolder folder = new SymbolFolder("Dow", Path.Combine(Path.GetTempPath(), "strategies-" + Guid.NewGuid().ToString("N")));
			folder.SymbolsAsStrings = new[] { "IBM", "MSFT" };
			Directory.CreateDirectory(folder.Destination);
			foreach (string symbol in folder.SymbolsAsStrings)
			{
				DiskHistory h = new DiskHistory(folder.Destination, symbol, folder.Format);
				// The whole calendar year of 2004 from Store; prices are narrowed from double to
				// float for Day.
				foreach (StoreDay d in Store.Range(symbol, new DateTime(2004, 1, 1), new DateTime(2004, 12, 31)))
					h.Days.Days.Add(new Day { Date = d.Date, Open = (float)d.Open, High = (float)d.High, Low = (float)d.Low, Close = (float)d.Close, Volume = d.Volume });
				h.Write();
			}
			SymbolFolderList list = new SymbolFolderList();
			list.AddFolder(folder);
			return list;
		}

		static StrategyFolderList Folders(params TestHarness[][] folders)
		{
			StrategyFolderList list = new StrategyFolderList();
			foreach (TestHarness[] tests in folders)
				list.AddFolder(new StrategyFolder("f" + list.Folders.Length) { Tests = tests });
			return list;
		}

		static TestHarness[] Fresh(int n) => Enumerable.Range(0, n).Select(i => new TestHarness()).ToArray();

		static TestHarness Harness(string tokens) => new TestHarness(Strategy.FromTokens(tokens));

		/// <summary>A year from 1000 on one symbol: sells with these profits, then some buys.</summary>
		static TradeResults Result(string symbol, double[] sells, int buys = 0)
		{
			// Starts at 1000 and ends at 1000 plus the sum of sells, with that sum as the profit.
			// For example, sells of 50 and -20 end at 1030 with a profit of 30.
			TradeResults r = new TradeResults(symbol, "p", DiskFormat.GetDefaultFormat(), new DateTime(2004, 1, 1), new DateTime(2005, 1, 1), 1000, 1000 + sells.Sum(), sells.Sum());
			foreach (double p in sells)
				r.Transactions.Add(new Trade(symbol, Trade.TradeType.SellLong, new DateTime(2004, 6, 1), 1, p, true));
			for (int i = 0; i < buys; i++)
				r.Transactions.Add(new Trade(symbol, Trade.TradeType.BuyLong, new DateTime(2004, 5, 1), 1, 0, true));
			return r;
		}

		static TestHarness Tested(params TradeResults[] results)
		{
			TestHarness h = new TestHarness();
			// Results are attached directly, so sorting and fitness can be tested without running
			// the tester.
			h.Results.TradeResults.AddRange(results);
			return h;
		}

		/// <summary>About 20% a year on two symbols; its fitness is 1 + 200 / spread.</summary>
		static TestHarness Good(double spread) => Tested(Result("A", new[] { 100, 100 + spread }), Result("B", new[] { 100, 100 + spread }));

		/// <summary>Runs body with these minimums for the return (%) and trades a year.</summary>
		static void WithMinimums(double percent, double trades, Action body)
		{
			// App.Settings is shared by all tests, so the old minimums are put back in finally
			// even when body throws.
			OptimizationSettings s = App.Settings;
			double p = s.MinimumPercentUsable, t = s.MinimumAnnualTrades;
			s.MinimumPercentUsable = percent;
			s.MinimumAnnualTrades = trades;
			try { body(); }
			finally { s.MinimumPercentUsable = p; s.MinimumAnnualTrades = t; }
		}

		/// <summary>Runs script on a thread of its own against the main window; dialogs are confirmed.</summary>
		void Drive(StrategyFolderList strategies, ThreadStart script)
		{
			App.SymbolFolderList = Histories();
			// Null stands for an empty strategy list.
			App.StrategyFolderList = strategies ?? new StrategyFolderList();
			Exception failure = null;
			Ui.Run(() => Application.Run(new MainForm()), form =>
			{
				// The message box type is matched by name, and its text is read from the private
				// field msgbox_text.
				m_dialogs.Add(form.GetType().Name == "MessageBoxForm" ? Ui.Field<string>(form, "msgbox_text") : (object)form.GetType());
				if (form is MainForm)
				{
					m_main = (MainForm)form;
					m_tree = Ui.Field<StrategyTree>(form, "m_strategyTree");
					// A thread of its own lets the script sleep and Invoke while the UI thread
					// keeps pumping messages; run inside the tick, it would block the window it
					// drives.
					new Thread(() =>
					{
						try { script(); }
						catch (Exception e) { failure = e; }
						finally { StopQueue(); form.BeginInvoke((MethodInvoker)form.Close); }
					}).Start();
				}
				else if (form is SettingsForm)
					Ui.Field<Button>(form, "m_okButton").PerformClick();
				else
					form.DialogResult = DialogResult.Yes;
			});
			if (failure != null)
				throw new Exception("script failed", failure);
		}

		/// <summary>
		/// Invoke blocks until the delegate has run on the UI thread and returns its result.
		/// </summary>
		T OnUi<T>(Func<T> f) => (T)m_main.Invoke(f);
		void OnUi(MethodInvoker a) => m_main.Invoke(a);
		/// <summary>
		/// With no args, a handler gets the tree as sender and EventArgs.Empty, which suits click
		/// handlers; args that are given are passed as they stand.
		/// </summary>
		void Call(string handler, params object[] args) => OnUi(() => { typeof(StrategyTree).GetMethod(handler, Any).Invoke(m_tree, args.Length > 0 ? args : new object[] { m_tree, EventArgs.Empty }); });
		void Key(Keys keys) => Call("m_treeView_KeyDown", m_tree.TreeView, new KeyEventArgs(keys));
		void Select(TreeNode node) => OnUi(() => { m_tree.TreeView.SelectedNode = node; });
		/// <summary>
		/// A strategy index of -1 returns the folder node itself.
		/// </summary>
		TreeNode Node(int folder, int strategy = -1) => OnUi(() => strategy < 0 ? m_tree.TreeView.Nodes[folder] : m_tree.TreeView.Nodes[folder].Nodes[strategy]);
		StrategyFolder Folder(int i) => (StrategyFolder)Node(i).Tag;
		static object[] Tags(TreeNode node) => node.Nodes.Cast<TreeNode>().Select(n => n.Tag).ToArray();
		/// <summary>The folder's nodes hold its strategies in its order, as deleting relies on.</summary>
		void InStep(int i) => Assert.Equal(Folder(i).Tests, OnUi(() => Tags(Node(i))));
		/// <summary>
		/// The number of jobs still waiting on the private queue of MainForm.TestQueue.
		/// </summary>
		int Queued() => Ui.Field<Queue>(MainForm.TestQueue, "m_testQueue").Count;

		/// <summary>
		/// Polls the condition on the UI thread every 100 ms, failing the test after 40 s.
		/// </summary>
		void WaitFor(Func<bool> done)
		{
			DateTime until = DateTime.Now.AddSeconds(40);
			while (!OnUi(done))
			{
				Assert.True(DateTime.Now < until, "timed out");
				Thread.Sleep(100);
			}
		}

		void WaitIdle() => WaitFor(() => Queued() == 0 && !Ui.Field<Button>(MainForm.TestQueue, "m_stopButton").Enabled);

		/// <summary>Stops the worker between actions, then empties the queue as Stop does.</summary>
		void StopQueue()
		{
			// Null when no job has been started yet, so nothing needs stopping.
			object worker = Ui.Field<object>(MainForm.TestQueue, "m_myWorkerThreadHandler");
			if (worker != null)
				worker.GetType().GetProperty("KeepWorking").SetValue(worker, false, null);
			// Waits at most 20 s; ?. skips the wait when no thread was made.
			Ui.Field<Thread>(MainForm.TestQueue, "m_thread")?.Join(20000);
			OnUi(() => MainForm.TestQueue.Clear());
		}

		[Fact]
		public void NewFolder_AfterTheSettingsIsARandomGenerationOfTheirSize()
		{
			Drive(null, () =>
			{
				// Opens SettingsForm, which Drive confirms, and then builds a folder of
				// SizeOfGeneration strategies.
				Call("m_newStrategyButton_Click");
				Assert.Contains(typeof(SettingsForm), m_dialogs.ToArray());
				TestHarness[] tests = Folder(0).Tests;
				// Counting distinct token strings checks that no two generated strategies are the
				// same.
				Assert.Equal((int)App.Settings.SizeOfGeneration, tests.Select(t => t.Strategy.ToTokens()).Distinct().Count());
				InStep(0);
				Assert.Equal("untested strategy", Node(0, 0).Text);
			});
		}

		[Fact]
		public void InsertAdds_DeleteRemovesTheSelectedStrategy_OrAllBelowIt()
		{
			Drive(Folders(Fresh(4)), () =>
			{
				Select(Node(0));
				Key(Keys.Insert);
				TestHarness[] before = Folder(0).Tests;
				// Four fresh strategies plus the inserted one.
				Assert.Equal(5, before.Length);
				Select(Node(0, 1));
				Key(Keys.Delete);
				Assert.Equal(before.Where((t, i) => i != 1), Folder(0).Tests);
				// After the first delete the folder is before[0], [2], [3], [4]; deleting what
				// follows index 1 keeps before[0] and before[2].
				Select(Node(0, 1));
				Call("m_deleteFollowingStrategyMenuItem_Click");
				Assert.Equal(new[] { before[0], before[2] }, Folder(0).Tests);
				InStep(0);
			});
		}

		[Fact]
		public void CtrlVPastesACopiedFormula_AnythingElseIsRefused_CtrlCGivesNoFormulaUnlessFullUser()
		{
			// Only a full user gets the real formula from Ctrl+C, which the copied text checked
			// below depends on.
			Assert.NotEqual(Registration.RegistrationLevels.FullUser, Registration.RegistrationLevel);
			Drive(Folders(Fresh(1)), () =>
			{
				// The clipboard needs an STA thread, so it is set on the UI thread; true keeps the
				// data there after the call.
				OnUi(() => Clipboard.SetDataObject(Follower, true));
				Select(Node(0));
				Key(Keys.Control | Keys.V);
				// The pasted strategy is appended after the one already in the folder.
				Assert.Equal(Follower, Folder(0).Tests[1].Strategy.ToTokens());
				InStep(0);

				Select(Node(0, 0));
				Key(Keys.Control | Keys.C);
				string copied = OnUi(() => (string)Clipboard.GetDataObject().GetData(DataFormats.Text));
				Assert.Equal("Please purchase license for actual formula", copied);
				// not six parts, or a part that does not read: FromTokens gives no strategy, and nothing is added
				foreach (string bad in new[] { copied, "0|0|bogus|x|x|x" })
				{
					OnUi(() => Clipboard.SetDataObject(bad, true));
					Select(Node(0));
					Key(Keys.Control | Keys.V);
					Assert.Equal(2, Folder(0).Tests.Length);
					// Each refusal shows a message box naming the text that was refused.
					Assert.Contains("Bad strategy string: " + bad, m_dialogs.ToArray());
				}
			});
		}

		[Fact]
		public void RenameFolder_RefusesWhatTheSymbolTreeRefuses_AndEndsItsEditEvenWhenCancelled()
		{
			Drive(Folders(Fresh(2)), () =>
			{
				TreeNode folder = Node(0);
				Select(folder);
				Key(Keys.F2);
				Assert.True(OnUi(() => folder.IsEditing));
				// AfterLabelEdit is raised by hand, with null as the label a cancelled edit gives.
				Action<string> edited = label => Call("m_treeView_AfterLabelEdit", m_tree.TreeView, new NodeLabelEditEventArgs(folder, label));
				// cancelled: label editing must not stay on, or a strategy's label could be edited next
				edited(null);
				Assert.False(OnUi(() => m_tree.TreeView.LabelEdit));
				OnUi(() => folder.EndEdit(true));

				// A dot, an at sign and an empty label are each refused with a message, so the
				// name stays f0.
				foreach (string bad in new[] { "a.b", "x@y", "" })
					edited(bad);
				Assert.Equal("f0", Folder(0).Name);
				Assert.Equal(3, m_dialogs.OfType<string>().Count(t => t.StartsWith("Invalid tree node label")));

				// in place: a second click on the selected folder
				Rectangle at = OnUi(() => folder.Bounds);
				// A left click two pixels inside the bounds of the selected folder turns label
				// editing on.
				Call("m_treeView_MouseDown", m_tree.TreeView, new MouseEventArgs(MouseButtons.Left, 1, at.X + 2, at.Y + 2, 0));
				Assert.True(OnUi(() => m_tree.TreeView.LabelEdit));
				edited("Growth");
				Assert.Equal("Growth", Folder(0).Name);
			});
		}

		[Fact]
		public void DeleteFolder_AndCoalesceFolders()
		{
			TestHarness[] b = Fresh(3), c = Fresh(1);
			Drive(Folders(Fresh(2), b, c), () =>
			{
				Select(Node(0));
				Call("m_deleteFolderMenuItem_Click");
				// Deleting f0 leaves f1 and f2 in their order.
				Assert.Equal(new[] { "f1", "f2" }, m_tree.StrategyFolderList.Folders.Select(f => f.Name));
				Call("m_coalesceFoldersMenuItem_Click");
				Assert.Equal("all strategies", Assert.Single(m_tree.StrategyFolderList.Folders).Name);
				// Coalescing puts b's strategies before c's in one folder.
				Assert.Equal(b.Concat(c), Folder(0).Tests);
				InStep(0);
			});
		}

		[Fact]
		public void DraggingAStrategyOntoAFolder_AddsACopyThere()
		{
			// Its one result has a profit of 5, which the copy must carry.
			TestHarness dragged = Tested(Result("IBM", new double[] { 5 }));
			Drive(Folders(Fresh(1), new[] { dragged }), () =>
			{
				// DragEventArgs carries screen coordinates, so the node's bounds are converted
				// with PointToScreen.
				Point target = OnUi(() => m_tree.TreeView.PointToScreen(Node(0).Bounds.Location + new Size(2, 2)));
				// The data is the source TreeNode itself; DragOver runs before DragDrop, as in a
				// real drag.
				DragEventArgs drag = new DragEventArgs(new DataObject(Node(1, 0)), 0, target.X, target.Y, DragDropEffects.Copy, DragDropEffects.Copy);
				Call("m_treeView_DragOver", m_tree.TreeView, drag);
				Call("m_treeView_DragDrop", m_tree.TreeView, drag);
				TestHarness copy = Folder(0).Tests[1];
				Assert.NotSame(dragged, copy);
				Assert.Equal(new object[] { dragged.Strategy.ToTokens(), 5.0 }, new object[] { copy.Strategy.ToTokens(), ((TradeResults)copy.Results.TradeResults[0]).Profit });
				// A copy is made, so the source folder still holds the original object.
				Assert.Equal(new object[] { dragged }, Folder(1).Tests);
				InStep(0);
			});
		}

		[Fact]
		public void DroppingOntoAStrategy_OrDraggingTextIn_ChangesNothing()
		{
			Drive(Folders(Fresh(2)), () =>
			{
				// Expanding gives the strategy nodes bounds that can be targeted.
				OnUi(() => Node(0).Expand());
				Point target = OnUi(() => m_tree.TreeView.PointToScreen(Node(0, 1).Bounds.Location + new Size(2, 2)));
				DragEventArgs drag = new DragEventArgs(new DataObject(Node(0, 0)), 0, target.X, target.Y, DragDropEffects.Copy, DragDropEffects.Copy);
				Call("m_treeView_DragOver", m_tree.TreeView, drag);
				Call("m_treeView_DragDrop", m_tree.TreeView, drag);
				Assert.Equal(2, Folder(0).Tests.Length);
				Assert.Empty(OnUi(() => Node(0, 1).Nodes.Cast<TreeNode>().ToArray()));

				// Text is offered with every effect allowed, and entering must leave the effect at
				// None.
				DragEventArgs text = new DragEventArgs(new DataObject(DataFormats.Text, "0|0|x|x|x|sign dx"), 0, target.X, target.Y, DragDropEffects.All, DragDropEffects.None);
				Call("m_treeView_DragEnter", m_tree.TreeView, text);
				Assert.Equal(DragDropEffects.None, text.Effect);
			});
		}

		[Fact]
		public void TheTreeAndItsButtonsStayInsideTheControlWhereverItSits()
		{
			// No window is made; the tree sits at (40, 30) in a 300 x 400 area.
			StrategyTree tree = new StrategyTree();
			tree.Location = new Point(40, 30);
			tree.Size = new Size(300, 400);
			Assert.Equal(Point.Empty, tree.TreeView.Location);
			// 400 - 43 + 10 = 367: the button is placed from the control's own height, not from
			// its Location.
			Assert.Equal(new Point(10, 400 - 43 + 10), Ui.Field<Button>(tree, "m_newStrategyButton").Location);
		}

		[Fact]
		public void TheFiveSortsOrderTheFittestFirst_EqualFitnessIsADuplicate()
		{
			// sells on two symbols; h2 also has five buys, which count as trades
			TestHarness h1 = Tested(Result("A", new double[] { 10, 12 }), Result("B", new double[] { 10, 12, 11, 9 }));
			// h2 counts 2 + 5 + 1 = 8 trades, but only its three sells enter the average trade:
			// (100 - 20 + 40) / 3 = 40.
			TestHarness h2 = Tested(Result("A", new double[] { 100, -20 }, 5), Result("B", new double[] { 40 }));
			// Total return: 60 on A is 6% and 70 on B is 7%, so 6.5% on average, ahead of h2's 8%
			// and 4%.
			TestHarness h3 = Tested(Result("A", new double[] { 30, 30 }), Result("B", new double[] { -10, 80 }));
			Drive(Folders(new[] { h1, h2, h3 }), () =>
			{
				Select(Node(0));
				foreach (var sort in new[] {
					Tuple.Create("m_sortRiskAdjustedAverageReturnMenuItem_Click", new[] { h1, h3, h2 }),  // 9.6, 1.02, 0.82
					Tuple.Create("m_sortAverageTradeReturnMenuItem_Click", new[] { h2, h3, h1 }),        // $40, $32.5, $10.7
					Tuple.Create("m_sortRiskAdjustedTotalReturnMenuItem_Click", new[] { h3, h1, h2 }),   // 13, 3.2, 3
					Tuple.Create("m_sortTotalReturnMenuItem_Click", new[] { h3, h2, h1 }),               // 6.5%, 6%, 3.2%
					Tuple.Create("m_sortNumberTradesMenuItem_Click", new[] { h2, h1, h3 }) })            // 8, 6, 4
				{
					Call(sort.Item1);
					Assert.Equal(sort.Item2, Folder(0).Tests);
					InStep(0);
				}
			});
			// h1's trades in another order compare as equal, so fitness does not depend on the
			// order of trades.
			Assert.Equal(0, new CompareRiskAdjustedReturnsByTrade().Compare(h1, Tested(Result("A", new double[] { 12, 10 }), Result("B", new double[] { 9, 10, 12, 11 }))));
		}

		[Fact]
		public void F5TestsEachStrategyOnEveryHistory_SelectingOneListsItsSymbols()
		{
			// Follower trades; the default strategy is tested too, and both must get a result for
			// each symbol.
			TestHarness follower = Harness(Follower), other = new TestHarness();
			Drive(Folders(new[] { follower, other }), () =>
			{
				Select(Node(0));
				Key(Keys.F5);
				WaitIdle();
				foreach (TestHarness h in new[] { follower, other })
					Assert.Equal(new[] { "IBM", "MSFT" }, h.Results.TradeResults.Cast<TradeResults>().Select(r => r.Symbol));

				// Test strategy: the one strategy, afresh
				Select(Node(0, 0));
				// F5 on a strategy node tests only that strategy; the count stays at 2, so old
				// results are replaced, not added to.
				Key(Keys.F5);
				WaitIdle();
				Assert.Equal(2, follower.Results.TradeResults.Count);

				// Handlers are added on the UI thread; the three selections below raise one event
				// each, in order.
				ArrayList events = new ArrayList();
				OnUi(() =>
				{
					m_tree.StrategySelected += (s, e) => events.Add(m_tree.SelectedStrategy);
					m_tree.TransactionsSelected += (s, e) => events.Add(m_tree.SelectedTransactions);
					m_tree.FolderSelected += (s, e) => events.Add(m_tree.SelectedFolder);
				});
				Select(Node(0));
				Select(Node(0, 0));
				string[] listed = OnUi(() => Node(0, 0).Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
				// Each transaction node reads as the symbol, its yearly return and its trade
				// count.
				Assert.Matches(@"^IBM -?\d+% / yr, \d+ trades$", listed[0]);
				// the results of the last test, not those listed when it was selected before
				Select(Node(0, 0).Nodes[1]);
				Assert.Same(follower, OnUi(() => m_tree.StrategyOfSelectedTransactions));
				Assert.Equal(new object[] { Folder(0), follower, follower.Results.TradeResults[1] }, events.ToArray());
			});
		}

		[Fact]
		public void CtrlInsertAddsGoodStrategiesOnly_UntilStopped()
		{
			// With both minimums at zero, the assertion checks that every added strategy still
			// made a profit and traded.
			WithMinimums(0, 0, () => Drive(Folders(new TestHarness[0]), () =>
			{
				Select(Node(0));
				Key(Keys.Control | Keys.Insert);
				// Ctrl+Insert keeps adding until StopQueue, so the test waits for two and then
				// stops it.
				WaitFor(() => Folder(0).Tests.Length >= 2);
				StopQueue();
				Assert.All(Folder(0).Tests, h => Assert.True(h.Results.AnnualizedProfitPercent > 0 && h.Results.AnnualizedNumberOfTradesPerStock > 0));
				InStep(0);
			}));
		}

		[Fact]
		public void ImproveRule_TakesTheMinimumReturnInPercent_AndKeepsTheTreeInStep()
		{
			// A generation of 10 makes the ten strategies below a full folder.
			App.Settings.SizeOfGeneration = 10;
			// a full folder, the least fit first
			TestHarness[] tests = Enumerable.Range(1, 10).Reverse().Select(i => Good(i)).ToArray();
			// A bare TreeView holds the folder, and the static improve step is called directly; a
			// null source offers a new strategy, a given one a mutation of it.
			TreeView view = new TreeView();
			TreeNode node = view.Nodes.Add("full");
			StrategyFolder folder = new StrategyFolder("full") { Tests = tests.ToArray() };
			node.Tag = folder;
			foreach (TestHarness h in tests)
				node.Nodes.Add(new TreeNode { Tag = h });
			Action<TestHarness, TestHarness> offer = (candidate, source) => typeof(StrategyTree).GetMethod("ThreadImproveStrategy", Any)
				.Invoke(null, new object[] { view, new TestActionImprovedStrategy(node, new TreeNode { Tag = candidate }, null, source, null) });

			WithMinimums(10, 1, () =>
			{
				// 20% a year passes a minimum of 10%; less fit than the worst, it is left out, but the folder is sorted
				offer(Good(100), null);
				Assert.Equal(Enumerable.Reverse(tests), folder.Tests);
				Assert.Equal(folder.Tests, Tags(node));

				// Good(1.5) scores about 134, between Good(1) at 201 and Good(2) at 101, so it
				// goes to index 1 and Good(10) drops out.
				TestHarness better = Good(1.5), worst = folder.Tests[9];
				offer(better, null);
				Assert.Same(better, folder.Tests[1]);
				Assert.DoesNotContain(worst, folder.Tests);

				// a mutation fitter than its source takes its place, in the tree too
				TestHarness mutant = Good(0.5);
				// Index 5 now holds Good(5) at 41; the mutant scores 401 and takes that same slot
				// without a new sort.
				offer(mutant, folder.Tests[5]);
				Assert.Same(mutant, folder.Tests[5]);
				Assert.Equal(folder.Tests, Tags(node));
			});
			TestHarness low = Good(0.1);
			// Scoring 2001, it is still refused, since it makes only about 20% a year, under 25%.
			WithMinimums(25, 1, () => offer(low, null));
			Assert.DoesNotContain(low, folder.Tests);
		}

		[Fact]
		public void ImproveStrategies_ImproveAll_AndImproveStrategy_RunUntilStopped()
		{
			// One trade a year is required, so only strategies that trade are kept.
			WithMinimums(0, 1, () => Drive(Folders(Fresh(3), Fresh(2)), () =>
			{
				Select(Node(0));
				Call("m_improveStrategiesMenuItem_Click");
				WaitFor(() => Folder(0).Tests.Length > 3);
				StopQueue();
				InStep(0);

				// The button improves every folder, so the second folder grows as well.
				Call("m_improveButton_Click");
				WaitFor(() => Folder(1).Tests.Length > 2);
				StopQueue();
				InStep(1);

				int last = Folder(1).Tests.Length - 1;
				TestHarness old = Folder(1).Tests[last];
				Select(Node(1, last));
				Call("m_improveStrategyMenuItem_Click");
				// The node's Tag changes once a fitter mutation replaces the strategy.
				WaitFor(() => Node(1, last).Tag != old);
				StopQueue();
				// the fitter mutation replaces it in its folder as well as on its node
				InStep(1);
			}));
		}

		[Fact]
		public void OptimizeStrategies_BreedsTheFolderAgain_KeepingItsName()
		{
			Drive(null, () =>
			{
				Call("m_newStrategyButton_Click");
				StrategyFolder first = Folder(0);
				Select(Node(0));
				Call("m_optimizeFolderMenuItem_Click");
				// Optimizing puts a new folder object in place of the old one.
				WaitFor(() => Folder(0) != first);
				StopQueue();
				Assert.Equal(new object[] { first.Name, first.Tests.Length }, new object[] { Folder(0).Name, Folder(0).Tests.Length });
				InStep(0);
			});
		}

		[Fact]
		public void OptimizeStrategy_AndMutateStrategy_TestMutationsOfItInNewFolders()
		{
			Drive(Folders(new[] { Harness(Follower) }), () =>
			{
				foreach (string item in new[] { "m_optimizeStrategyMenuItem_Click", "m_mutateStrategyMenuItem_Click" })
				{
					// The new folder is appended, so its index is the folder count before the
					// call.
					int folders = OnUi(() => m_tree.TreeView.Nodes.Count);
					Select(Node(0, 0));
					Call(item);
					StrategyFolder made = Folder(folders);
					Assert.Equal(item.StartsWith("m_opt") ? "optimized strategy" : "mutated strategy", made.Name);
					Assert.Equal((int)App.Settings.SizeOfGeneration, made.Tests.Length);
					// The source strategy itself is the first member of the new folder.
					Assert.Equal(Follower, made.Tests[0].Strategy.ToTokens());
					// once they are tested, the best is mutated into a folder of its own, and so on
					WaitFor(() => m_tree.TreeView.Nodes.Count > folders + 1);
					StopQueue();
					Assert.All(made.Tests, t => Assert.Equal(2, t.Results.TradeResults.Count));
					Assert.Equal("optimized strategy", Folder(folders + 1).Name);
				}
			});
		}

		[Fact]
		public void SKey_MakesANewGeneration_AndShowsTheSourceAsItIsLeft()
		{
			TestHarness[] tests = Enumerable.Range(1, 10).Select(i => Good(i)).ToArray();
			// Good(1) again, so its fitness equals that of index 0.
			tests[3] = Good(1);  // a duplicate of the first
			Drive(Folders(tests), () =>
			{
				Select(Node(0));
				// The 's' key goes through KeyPress, not KeyDown.
				Call("m_treeView_KeyPress", m_tree.TreeView, new KeyPressEventArgs('s'));
				Assert.Equal(new object[] { "optimized generation", 10 }, new object[] { Folder(1).Name, Folder(1).Tests.Length });
				// the elite copied over keeps its mail settings
				Assert.Same(Folder(0).Tests[0].Distribution, Folder(1).Tests[0].Distribution);
				// the source is sorted and its duplicate replaced by a new strategy
				Assert.Single(Folder(0).Tests, t => t.Results.TradeResults.Count == 0);
				InStep(0);
			});
			// too few for an elite: the best is the mutations' parent
			Assert.Equal(5, new StrategyFolder("small") { Tests = tests.Take(5).ToArray() }.MakeNewGeneration().Tests.Length);
		}

		[Fact]
		public void PerformanceReport_IsMailedWithItsHistogram()
		{
			TradeResults r = Result("IBM", new double[] { 50, -20 });
			// The two potential trades must show up in the report as Sell and Buy rows.
			r.Transactions.Add(new Trade("IBM", Trade.TradeType.PotentialSellLong, new DateTime(2004, 12, 31), 0.5, 0, true));
			r.Transactions.Add(new Trade("MSFT", Trade.TradeType.PotentialBuyLong, new DateTime(2004, 12, 31), 1, 0, true));
			TestHarness h = Tested(r);
			h.Distribution.Enabled = true;
			h.Distribution.Recipients.Add("report@example.com");
			string[] before = Directory.GetFiles(m_s.MailDir);
			App.Settings.SmtpServer = "localhost";

			// MessageBoxes returns the boxes shown while the action runs; none are expected.
			Assert.Empty(StandInHost.MessageBoxes(() => new TestActionDistributePerformance(h).Execute()));

			string mail = File.ReadAllText(Assert.Single(Directory.GetFiles(m_s.MailDir).Except(before)));
			Assert.Contains("To: <report@example.com>", mail);
			// 1030 from 1000 in a year: 3% a year
			Assert.Contains("Annual performance to date:</TD><TD align=\"left\" bgcolor=\"beige\">3%", mail);
			Assert.Contains("<TD>Sell</TD>", mail);
			Assert.Contains("<TD>Buy</TD>", mail);
			// Three pieces mean exactly two SellLong cells, one for each sell.
			Assert.Equal(3, mail.Split(new[] { "<TD>SellLong</TD>" }, StringSplitOptions.None).Length);
			Assert.Matches("Content-Disposition: attachment; filename=\"trades\\d+.png\"", mail);
		}

		[Fact]
		public void ABackTestStillHoldingShares_IsWorthThemInTheReport()
		{
			// closes 10, 9, 10, 11, 12: sign dx arms the trader, which buys on the fourth day and holds
			DiskHistory history = new DiskHistory("p", "TEST", DiskFormat.GetDefaultFormat());
			foreach (float close in new float[] { 10, 9, 10, 11, 12 })
				history.Days.Days.Add(new Day { Date = new DateTime(2004, 1, 5 + history.Days.Count), Open = close, High = close + 0.5f, Low = close - 0.5f, Close = close, Volume = 1e6f });
			TestHarness h = Harness("0|0|x|x|x|sign dx");
			TradeResults r = (TradeResults)Tester.ExecuteTest(history, h, "TEST", "p").TradeResults[0];
			// Only one BuyLong and no SellLong, so the shares are still held at the end.
			Assert.Equal("BuyLong", string.Join(" ", r.Transactions.Cast<Trade>().Select(t => t.Type).Where(t => t == Trade.TradeType.BuyLong || t == Trade.TradeType.SellLong)));
			// Held shares count at their value, so the final value is within 5 below the initial
			// value.
			Assert.InRange(r.FinalValue, r.InitialValue - 5, r.InitialValue);  // less the commission only
		}

		[Fact]
		public void TheNightlyRun_TestsReportsAndImprovesTheStrategies()
		{
			OptimizationSettings settings = App.Settings;
			TestHarness reported = Harness(Follower);
			reported.Distribution.Enabled = true;
			reported.Distribution.Recipients.Add("nightly@example.com");
			string[] before = Directory.GetFiles(m_s.MailDir);
			DateTime now = DateTime.Now;
			// The same weekday-after-18:00 test the assertion below takes the timer to use.
			bool due = now.Hour >= 18 && now.DayOfWeek != DayOfWeek.Saturday && now.DayOfWeek != DayOfWeek.Sunday;
			settings.UpdateNightly = true;
			// A day back, so the run is not blocked by one already made today.
			settings.LastNightlyUpdate = now.AddDays(-1);
			try
			{
				Drive(Folders(new[] { reported }), () =>
				{
					// the window's timer runs it on weekdays after the close; at other times it is run here
					typeof(MainForm).GetMethod("m_nightlyTimer_Tick", Any).Invoke(m_main, new object[] { null, EventArgs.Empty });
					// Only a run that is due records today as the last update.
					Assert.Equal(due, settings.LastNightlyUpdate.Date == now.Date);
					if (!due)
						OnUi(() => m_tree.PerformDailyUpdate());
					WaitFor(() => Directory.GetFiles(m_s.MailDir).Except(before).Any(f => File.ReadAllText(f).Contains("nightly@example.com")));
					// The nightly test covered both symbols.
					Assert.Equal(2, reported.Results.TradeResults.Count);
					WaitFor(() => Queued() > 0);  // the improvement goes on
				});
			}
			finally
			{
				// Turned off in finally so the timer cannot start a run in later tests.
				settings.UpdateNightly = false;
			}
		}

		[Fact]
		public void StrategyFolders_AreSavedAndLoadedWithResultsAndDistribution()
		{
			// Sells of 50 and -20 with one buy give a profit of 30 and 3 trades.
			TestHarness h = Tested(Result("IBM", new double[] { 50, -20 }, 1));
			h.Distribution.Enabled = true;
			h.Distribution.Recipients.Add("ann@example.com");
			App.StrategyFolderList = Folders(new[] { h, new TestHarness() });
			App.Save();
			App.Load();

			StrategyFolder folder = Assert.Single(App.StrategyFolderList.Folders);
			TestHarness loaded = folder.Tests[0];
			TradeResults r = (TradeResults)loaded.Results.TradeResults[0];
			// The buy is transaction 2, after the two sells; the average trade of 15 is 30 over
			// the two sells.
			Assert.Equal(new object[] { "f0", 2, h.Strategy.ToTokens(), true, "ann@example.com", "IBM", 30.0, 3, Trade.TradeType.BuyLong, 15.0 },
				new object[] { folder.Name, folder.Tests.Length, loaded.Strategy.ToTokens(), loaded.Distribution.Enabled, loaded.Distribution.Recipients[0],
					r.Symbol, r.Profit, r.NumberOfTrades, ((Trade)r.Transactions[2]).Type, loaded.AverageTradeProfit });
		}

		[Fact]
		public void TheOtherTreesAreKeptCurrent()
		{
			Drive(Folders(Fresh(1)), () =>
			{
				// A folder added through the symbol tree must reach the strategy tree's symbol
				// list.
				SymbolFolder added = new SymbolFolder("More", Path.GetTempPath()) { SymbolsAsStrings = new[] { "KO" } };
				OnUi(() =>
				{
					Ui.Field<SymbolTree>(m_main, "m_symbolTree").AddSymbolFolder(added);
					m_tree.TreeView.Focus();
				});
				// Polled, since the test does not take the change to be in place at once.
				WaitFor(() => Ui.Field<SymbolFolderList>(m_tree, "m_symbolFolderList").Folders.Contains(added));

				Select(Node(0));
				Key(Keys.Insert);
				// Tab 1 shows the distribution tree, whose first node must list the folder's
				// strategies, the inserted one included.
				OnUi(() => { Ui.Field<TabControl>(m_main, "m_strategyTabControl").SelectedIndex = 1; });
				Assert.Equal(Folder(0).Tests, OnUi(() => Tags(Ui.Field<DistributionTree>(m_main, "m_distributionTree").Nodes[0])));
			});
		}
	}
}
