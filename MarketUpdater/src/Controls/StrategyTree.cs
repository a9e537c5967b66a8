/*
 * Shows strategy folders as root nodes of a tree, with one child node per strategy and, under a
 * selected strategy, one node per symbol's trade results; each node's Tag holds that model object,
 * and folder children are kept in the same order as StrategyFolder.Tests. Menu items, keys,
 * buttons and drag-and-drop act on the selected node, and most of them build a Queue of test
 * actions (clean, read history, test strategy, then an optional final action) that is handed to
 * MainForm.TestQueue. The static Thread* methods do the post-processing after a round of tests:
 * they sort folders with the comparer type in m_defaultSorting, keep, replace or regenerate
 * strategies, and rebuild folder nodes through RepopulateFolder. Public delegate fields wrap those
 * static methods, and queued actions are given this control. m_synchronizeTreeView is the lock
 * passed to every TestActionTestStrategy and taken while result nodes are rebuilt.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Evolution;
using Markets;
using Trading;

namespace MarketUpdater.Controls
{
	public class StrategyTree : System.Windows.Forms.UserControl
	{	
		//------------------------------------------------------------------
		// events
		//------------------------------------------------------------------
		public event EventHandler FolderSelected;
		/// <summary>
		/// Raised from AfterSelect when the selected node's Tag is exactly a TestHarness, after its
		/// result nodes have been rebuilt.
		/// </summary>
		public event EventHandler StrategySelected;
		/// <summary>
		/// Raised from AfterSelect when a per-symbol TradeResults node is selected.
		/// </summary>
		public event EventHandler TransactionsSelected;

		//------------------------------------------------------------------
		// properties
		//------------------------------------------------------------------
		public TreeView TreeView
		{
			// Hands out the inner tree itself, so callers can change nodes and selection directly.
			get { return m_treeView; }
		}
		
		public StrategyFolderList StrategyFolderList
		{
			get 
			{ 
				// Built afresh on each read from the root nodes in display order, so a deleted
				// folder node or a Tag replaced by ThreadOptimizeFolder shows up here at once.
				StrategyFolderList folders = new StrategyFolderList();
				foreach (TreeNode rootNode in m_treeView.Nodes)
				{
					// Exact type match: only a root whose Tag is a StrategyFolder itself is
					// collected, not one whose Tag is a subclass.
					if (rootNode.Tag.GetType() == typeof(StrategyFolder))
					{
						folders.AddFolder((StrategyFolder)rootNode.Tag);
					}
				}

				return folders;
			}
			set 
			{ 
				// All existing nodes go, including any result nodes. Strategy nodes are rebuilt
				// without results until each is selected again.
				m_treeView.Nodes.Clear();
				foreach (StrategyFolder folder in value.Folders)
				{
					m_treeView.Nodes.Add(CreateTreeNode(folder));
				}
			}
		}

		public SymbolFolderList SymbolFolderList
		{
			// Write-only. It must be set before any testing, improving or "add good strategies"
			// action, because they all walk its folders.
			set { m_symbolFolderList = value; }
		}

		public TestHarness SelectedStrategy
		{
			get 
			{ 
				// Returns null when nothing is selected, when the Tag is null, or when the Tag is
				// not a TestHarness (the `as` cast fails).
				if (m_treeView.SelectedNode == null)
				{
					return null;
				}

				if (m_treeView.SelectedNode.Tag == null)
				{
					return null;
				}
				return m_treeView.SelectedNode.Tag as TestHarness; 
			}
		}

		public StrategyFolder SelectedFolder
		{
			get 
			{ 
				// Same null rules as SelectedStrategy, but for a folder node.
				if (m_treeView.SelectedNode == null)
				{
					return null;
				}

				if (m_treeView.SelectedNode.Tag == null)
				{
					return null;
				}
				return m_treeView.SelectedNode.Tag as StrategyFolder; 
			}
		}

		public TradeResults SelectedTransactions
		{
			get
			{
				// Same null rules, for a per-symbol result node.
				if (m_treeView.SelectedNode == null)
				{
					return null;
				}

				if (m_treeView.SelectedNode.Tag == null)
				{
					return null;
				}
				return m_treeView.SelectedNode.Tag as TradeResults;
			}

		}

		public TestHarness StrategyOfSelectedTransactions
		{
			// Meant for when a TradeResults node is selected: AfterSelect places those nodes
			// directly under their strategy node, so the parent's Tag is the strategy.
			get { return m_treeView.SelectedNode.Parent.Tag as TestHarness; }
		}

		public object SynchronizeTreeView
		{
			// The same object passed to every TestActionTestStrategy, for callers that must lock
			// against running tests.
			get { return m_synchronizeTreeView; }
		}

		private System.Windows.Forms.ContextMenu m_folderContextMenu;
		private System.Windows.Forms.MenuItem m_renameFolderMenuItem;
		private System.Windows.Forms.ContextMenu m_strategyContextMenu;
		private System.Windows.Forms.MenuItem m_testStrategyMenuItem;
		private System.Windows.Forms.MenuItem m_deleteStrategyMenuItem;
		private System.Windows.Forms.MenuItem m_deleteFollowingStrategyMenuItem;
		private System.Windows.Forms.MenuItem m_testFolderMenuItem;
		private System.Windows.Forms.MenuItem m_pasteIntoFolderMenuItem;
		private System.Windows.Forms.TreeView m_treeView;
		private System.Windows.Forms.MenuItem m_deleteFolderMenuItem;
		private System.Windows.Forms.MenuItem m_addStrategyMenuItem;
		private System.Windows.Forms.MenuItem m_addGoodStrategyMenuItem;
		private System.Windows.Forms.MenuItem m_improveStrategiesMenuItem;
		private System.Windows.Forms.MenuItem m_mutateStrategyMenuItem;
		private System.Windows.Forms.MenuItem m_copyStrategyMenuItem;
		private System.Windows.Forms.MenuItem m_optimizeStrategyMenuItem;
		private System.Windows.Forms.MenuItem m_optimizeFolderMenuItem;
		private System.Windows.Forms.Button m_newStrategyButton;
		private SymbolFolderList m_symbolFolderList;
		private System.Windows.Forms.MenuItem m_coalesceFoldersMenuItem;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.Button m_improveButton;
		private System.Windows.Forms.MenuItem m_improveStrategyMenuItem;
		private System.Windows.Forms.MenuItem m_sortTotalReturnMenuItem;
		private System.Windows.Forms.MenuItem m_sortRiskAdjustedAverageReturnMenuItem;
		private System.Windows.Forms.MenuItem m_sortAverageTradeReturnMenuItem;
		private System.Windows.Forms.MenuItem m_sortRiskAdjustedTotalReturnMenuItem;
		private System.Windows.Forms.MenuItem m_sortNumberTradesMenuItem;
		/// <summary>
		/// Public and not assigned anywhere in this control.
		/// </summary>
		public ProcessDataDelegate m_processStrategyDataDelegate;

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Locked in AfterSelect while a strategy's result nodes are rebuilt. It is passed to every
		/// TestActionTestStrategy created here.
		/// </summary>
		private object m_synchronizeTreeView = new object();

		/// <summary>
		/// Static, so shared by every StrategyTree. It holds up to the last 10 best ProfitPercent
		/// values recorded by ThreadOptimizeFolder.
		/// </summary>
		private static ArrayList m_optimizationResultsQueue = new ArrayList();
		private static System.Random m_random = new Random();
		/// <summary>
		/// Instantiated through Activator.CreateInstance at each use, so the type must derive from
		/// TestHarnessComparer and have a parameterless constructor.
		/// </summary>
		private static System.Type m_defaultSorting = typeof(CompareRiskAdjustedReturnsByTrade);

		public StrategyTree()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Queues three kinds of work in this order: a full retest of each folder, then a
		/// TestActionDistributePerformance for every strategy in every folder, then an improvement
		/// round for each folder. Each of these is passed to MainForm.TestQueue.StartProcessing
		/// separately.
		/// </summary>
		public void PerformDailyUpdate()
		{
			foreach (TreeNode folderNode in m_treeView.Nodes)
			{											 
				TestFolderAsynchronous(folderNode, null);
			}

			Queue testQueue = new Queue();
				
			foreach(TreeNode folderNode in m_treeView.Nodes)
			{
				foreach (TreeNode strategyNode in folderNode.Nodes)
				{
					testQueue.Enqueue(new TestActionDistributePerformance(strategyNode.Tag as TestHarness));
				}
			}
			
			MainForm.TestQueue.StartProcessing(testQueue);

			foreach (TreeNode folderNode in m_treeView.Nodes)
			{
				ImproveStrategiesInFolder(folderNode);
			}
		}

		/// <summary>
		/// Static so the Thread* methods can use it. The child nodes follow the order of
		/// folder.Tests, which the index-based delete and replace code relies on. No result nodes
		/// are added.
		/// </summary>
		private static TreeNode CreateTreeNode(StrategyFolder folder)
		{
			TreeNode folderNode = new TreeNode(folder.Name);
			folderNode.Tag = folder;
			TreeNode strategyNode;
			foreach(TestHarness strategy in folder.Tests)
			{
				strategyNode = new TreeNode();
				strategyNode.Text = strategy.GetStrategyText();				
				strategyNode.Tag = strategy;
				folderNode.Nodes.Add(strategyNode);
			}
			return folderNode;
		}
		
		public void AddStrategyFolder(StrategyFolder folder)
		{
			TreeNode newNode = CreateTreeNode(folder);
			// BeginUpdate/EndUpdate suppress repainting during the add. Expand comes after so the
			// new folder's strategies are visible.
			m_treeView.BeginUpdate();
			m_treeView.Nodes.Add(newNode);
			m_treeView.EndUpdate();
			newNode.Expand();
		}

		/// <summary>
		/// Queue layout: one clean action per strategy, then the histories in batches. For each
		/// batch, every read action comes first, then every strategy is tested against every
		/// history in that batch. Example: with NumberFinalTrials at 250 and 300 symbols, the
		/// batches hold 100, 100 and 50 histories, the last 50 symbols are skipped, and each
		/// strategy gets 250 test actions. Only the runtime type of nextAction matters: a fresh
		/// action is built for this folder node. A null nextAction, or any other type, adds no
		/// final step.
		/// </summary>
		public void TestFolderAsynchronous(TreeNode folderNode, ITestAction nextAction)
		{
			Queue testQueue = new Queue();
			foreach (TreeNode strategyNode in folderNode.Nodes)
			{
				testQueue.Enqueue(new TestActionCleanStrategy(strategyNode));
			}

			// read in all histories
			ArrayList histories = new ArrayList();
			// Starts with one empty batch so that histories[Count-1] always exists. With no
			// symbols at all, that empty batch produces no read or test actions.
			histories.Add(new ArrayList());
			int symbolsRead = 0;
			foreach (SymbolFolder symbolFolder in m_symbolFolderList.Folders)
			{
				foreach (string symbol in symbolFolder.SymbolsAsStrings)
				{
					// The counter runs across all symbol folders and is compared before it is
					// incremented, so exactly the first NumberFinalTrials symbols pass. Later
					// symbols are still iterated but skipped.
					if (symbolsRead++ >= App.Settings.NumberFinalTrials) 
					{
						continue;
					}
					DiskHistory history = new DiskHistory(symbolFolder.Destination, symbol, symbolFolder.Format);
					ArrayList historyList = histories[histories.Count-1] as ArrayList;
					// A batch that already holds 100 histories is closed, and the current symbol
					// starts the next batch.
					if (historyList.Count >= 100)
					{
						histories.Add(new ArrayList());
						historyList = histories[histories.Count-1] as ArrayList;
					}
					historyList.Add(history);
				}
			}

			foreach (ArrayList historyList in histories)
			{
				foreach (DiskHistory history in historyList)
				{
					testQueue.Enqueue(new TestActionReadHistory(history, this));
				}

				foreach (TreeNode strategyNode in folderNode.Nodes)
				{
					foreach (DiskHistory history in historyList)
					{
						testQueue.Enqueue(new TestActionTestStrategy(strategyNode, history, m_synchronizeTreeView));
					}
				}
			}

			// An `is` test on the type only, so the action passed in can be built with null
			// arguments, as the optimize handlers do.
			if (nextAction is TestActionOptimizeFolder)
			{
				testQueue.Enqueue(new TestActionOptimizeFolder(folderNode, this));
			}
			else if (nextAction is TestActionOptimizeStrategy)
			{
				testQueue.Enqueue(new TestActionOptimizeStrategy(folderNode, this));
			}
			MainForm.TestQueue.StartProcessing(testQueue);
		}

		/// <summary>
		/// The new strategy node is not added to the tree. It is tested on the first
		/// NumberInitialTrials symbols, and then TestActionThresholdStrategy receives the folder
		/// node, that node and the histories. Every read action is queued before any test action.
		/// </summary>
		private void AddGoodStrategiesToFolder(TreeNode folderNode)
		{
			Queue testQueue = new Queue();			

			// read in all histories
			ArrayList histories = new ArrayList();
			int symbolsRead = 0;
			foreach (SymbolFolder symbolFolder in m_symbolFolderList.Folders)
			{
				foreach (string symbol in symbolFolder.SymbolsAsStrings)
				{
					if (symbolsRead++ >= App.Settings.NumberInitialTrials) 
					{
						continue;
					}
					DiskHistory history = new DiskHistory(symbolFolder.Destination, symbol, symbolFolder.Format);
					testQueue.Enqueue(new TestActionReadHistory(history, this));
					histories.Add(history);
				}
			}

			// add good strategies
			TestHarness strategy = new TestHarness();
			TreeNode strategyNode = new TreeNode();
			strategyNode.Text = strategy.GetStrategyText();
			strategyNode.Tag = strategy;
			foreach (DiskHistory history in histories)
			{
				testQueue.Enqueue(new TestActionTestStrategy(strategyNode, history, m_synchronizeTreeView));
			}
			
			testQueue.Enqueue(new TestActionThresholdStrategy(folderNode, strategyNode, histories, this));

			MainForm.TestQueue.StartProcessing(testQueue);
		}

		/// <summary>
		/// Same shape as AddGoodStrategiesToFolder, but the final TestActionImprovedStrategy has no
		/// mutation source. ThreadImproveStrategy therefore takes its folder-ranking path instead
		/// of the replace-the-source path.
		/// </summary>
		private void ImproveStrategiesInFolder(TreeNode folderNode)
		{
			Queue testQueue = new Queue();			

			// read in all histories
			ArrayList histories = GetAllReadHistories(testQueue);

			// add good strategies
			TestHarness strategy = new TestHarness();
			TreeNode strategyNode = new TreeNode();
			strategyNode.Text = strategy.GetStrategyText();
			strategyNode.Tag = strategy;
			foreach (DiskHistory history in histories)
			{
				testQueue.Enqueue(new TestActionTestStrategy(strategyNode, history, m_synchronizeTreeView));
			}
			
			testQueue.Enqueue(new TestActionImprovedStrategy(folderNode, strategyNode, histories, null, this));

			MainForm.TestQueue.StartProcessing(testQueue);
		}

		public delegate void ImproveStrategyDelegate(TreeView treeView, TestActionImprovedStrategy improveAction);
		/// <summary>
		/// Wraps the static ThreadImproveStrategy so it can be called through a delegate with the
		/// tree and the finished action.
		/// </summary>
		public ImproveStrategyDelegate TheMarshalledFuncImprove = new ImproveStrategyDelegate(ThreadImproveStrategy);

		/// <summary>
		/// Appends a read action for each of the first NumberInitialTrials symbols, counted across
		/// all symbol folders, to the caller's queue. It returns the same histories in the same
		/// order, so the caller can queue tests after the reads.
		/// </summary>
		private ArrayList GetAllReadHistories(Queue testQueue)
		{
			// read in all histories
			ArrayList histories = new ArrayList();
			int symbolsRead = 0;
			foreach (SymbolFolder symbolFolder in m_symbolFolderList.Folders)
			{
				foreach (string symbol in symbolFolder.SymbolsAsStrings)
				{
					if (symbolsRead++ >= App.Settings.NumberInitialTrials) 
					{
						continue;
					}
					DiskHistory history = new DiskHistory(symbolFolder.Destination, symbol, symbolFolder.Format);
					testQueue.Enqueue(new TestActionReadHistory(history, this));
					histories.Add(history);
				}
			}
			return histories;
		}

		/// <summary>
		/// The selected node's Tag must be a TestHarness. A mutation of it is tested on the
		/// initial-trial histories in a detached node, and then TestActionImproveSingleStrategy
		/// receives both nodes for ThreadImproveSingleStrategy to compare.
		/// </summary>
		private void ImproveSingleStrategy(TreeNode strategyNode)
		{
			Queue testQueue = new Queue();			

			// read in all histories
			ArrayList histories = GetAllReadHistories(testQueue);

			// add good strategies
			TestHarness strategy = (strategyNode.Tag as TestHarness).GenerateMutation();
			TreeNode newStrategyNode = new TreeNode();
			newStrategyNode.Text = strategy.GetStrategyText();
			newStrategyNode.Tag = strategy;
			foreach (DiskHistory history in histories)
			{
				testQueue.Enqueue(new TestActionTestStrategy(newStrategyNode, history, m_synchronizeTreeView));
			}
			
			testQueue.Enqueue(new TestActionImproveSingleStrategy(strategyNode, newStrategyNode, histories, this));

			MainForm.TestQueue.StartProcessing(testQueue);
		}

		public delegate void ImproveSingleStrategyDelegate(TreeView treeView, TestActionImproveSingleStrategy improveAction);
		/// <summary>
		/// Wraps the static ThreadImproveSingleStrategy for delegate invocation.
		/// </summary>
		public ImproveSingleStrategyDelegate TheMarshalledFuncImproveSingle = new ImproveSingleStrategyDelegate(ThreadImproveSingleStrategy);

		/// <summary>
		/// Unlike the folder paths, there is no trial limit: every symbol in every symbol folder is
		/// read and tested. The read and the test are queued in pairs, per symbol.
		/// </summary>
		private void TestStrategy(TreeNode strategyNode)
		{
			if (m_symbolFolderList == null)
			{
				throw new Exception("symbol folder list is empty!");
			}

			// An exact type check, so result nodes and folder nodes are rejected.
			if (strategyNode.Tag.GetType() != typeof(TestHarness))
			{
				throw new Exception("trying to test a bad node!");
			}

			Queue testQueue = new Queue();
			
			testQueue.Enqueue(new TestActionCleanStrategy(strategyNode));
			
			foreach (SymbolFolder symbolFolder in m_symbolFolderList.Folders)
			{
				foreach (string symbol in symbolFolder.SymbolsAsStrings)
				{
					DiskHistory history = new DiskHistory(symbolFolder.Destination, symbol, symbolFolder.Format);
					testQueue.Enqueue(new TestActionReadHistory(history, this));
					testQueue.Enqueue(new TestActionTestStrategy(strategyNode, history, m_synchronizeTreeView));
				}
			}
			
			MainForm.TestQueue.StartProcessing(testQueue);
		}

		/// <summary>
		/// Builds the tree, the folder and strategy context menus, and two buttons. The menu Index
		/// values fix the item order, and the Shortcut values match the keys handled in
		/// m_treeView_KeyDown.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_treeView = new System.Windows.Forms.TreeView();
			this.m_folderContextMenu = new System.Windows.Forms.ContextMenu();
			this.m_improveStrategiesMenuItem = new System.Windows.Forms.MenuItem();
			this.m_testFolderMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.m_sortRiskAdjustedAverageReturnMenuItem = new System.Windows.Forms.MenuItem();
			this.m_sortAverageTradeReturnMenuItem = new System.Windows.Forms.MenuItem();
			this.m_sortRiskAdjustedTotalReturnMenuItem = new System.Windows.Forms.MenuItem();
			this.m_sortTotalReturnMenuItem = new System.Windows.Forms.MenuItem();
			this.m_sortNumberTradesMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.m_addStrategyMenuItem = new System.Windows.Forms.MenuItem();
			this.m_addGoodStrategyMenuItem = new System.Windows.Forms.MenuItem();
			this.m_optimizeFolderMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.m_pasteIntoFolderMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.m_renameFolderMenuItem = new System.Windows.Forms.MenuItem();
			this.m_deleteFolderMenuItem = new System.Windows.Forms.MenuItem();
			this.m_coalesceFoldersMenuItem = new System.Windows.Forms.MenuItem();
			this.m_strategyContextMenu = new System.Windows.Forms.ContextMenu();
			this.m_testStrategyMenuItem = new System.Windows.Forms.MenuItem();
			this.m_mutateStrategyMenuItem = new System.Windows.Forms.MenuItem();
			this.m_improveStrategyMenuItem = new System.Windows.Forms.MenuItem();
			this.m_optimizeStrategyMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.m_copyStrategyMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.m_deleteStrategyMenuItem = new System.Windows.Forms.MenuItem();
			this.m_deleteFollowingStrategyMenuItem = new System.Windows.Forms.MenuItem();
			this.m_newStrategyButton = new System.Windows.Forms.Button();
			this.m_improveButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_treeView
			// 
			this.m_treeView.AllowDrop = true;
			this.m_treeView.ImageIndex = -1;
			this.m_treeView.Location = new System.Drawing.Point(40, 40);
			this.m_treeView.Name = "m_treeView";
			this.m_treeView.SelectedImageIndex = -1;
			this.m_treeView.Size = new System.Drawing.Size(144, 128);
			this.m_treeView.TabIndex = 0;
			this.m_treeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_treeView_KeyDown);
			this.m_treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_treeView_MouseDown);
			this.m_treeView.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_treeView_KeyPress);
			this.m_treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.m_treeView_DragOver);
			this.m_treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.m_treeView_AfterSelect);
			this.m_treeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.m_treeView_AfterLabelEdit);
			this.m_treeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.m_treeView_DragEnter);
			this.m_treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.m_treeView_ItemDrag);
			this.m_treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.m_treeView_DragDrop);
			// 
			// m_folderContextMenu
			// 
			this.m_folderContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								this.m_improveStrategiesMenuItem,
																								this.m_testFolderMenuItem,
																								this.menuItem2,
																								this.menuItem1,
																								this.m_addStrategyMenuItem,
																								this.m_addGoodStrategyMenuItem,
																								this.m_optimizeFolderMenuItem,
																								this.menuItem3,
																								this.m_pasteIntoFolderMenuItem,
																								this.menuItem4,
																								this.m_renameFolderMenuItem,
																								this.m_deleteFolderMenuItem,
																								this.m_coalesceFoldersMenuItem});
			// 
			// m_improveStrategiesMenuItem
			// 
			this.m_improveStrategiesMenuItem.Index = 0;
			this.m_improveStrategiesMenuItem.Text = "Improve strategies";
			this.m_improveStrategiesMenuItem.Click += new System.EventHandler(this.m_improveStrategiesMenuItem_Click);
			// 
			// m_testFolderMenuItem
			// 
			this.m_testFolderMenuItem.Index = 1;
			this.m_testFolderMenuItem.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.m_testFolderMenuItem.Text = "Test strategies";
			this.m_testFolderMenuItem.Click += new System.EventHandler(this.m_testFolderMenuItem_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 2;
			this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.m_sortRiskAdjustedAverageReturnMenuItem,
																					   this.m_sortAverageTradeReturnMenuItem,
																					   this.m_sortRiskAdjustedTotalReturnMenuItem,
																					   this.m_sortTotalReturnMenuItem,
																					   this.m_sortNumberTradesMenuItem});
			this.menuItem2.Text = "Sort folder";
			// 
			// m_sortRiskAdjustedAverageReturnMenuItem
			// 
			this.m_sortRiskAdjustedAverageReturnMenuItem.Index = 0;
			this.m_sortRiskAdjustedAverageReturnMenuItem.Text = "...by risk-adjusted average trade return";
			this.m_sortRiskAdjustedAverageReturnMenuItem.Click += new System.EventHandler(this.m_sortRiskAdjustedAverageReturnMenuItem_Click);
			// 
			// m_sortAverageTradeReturnMenuItem
			// 
			this.m_sortAverageTradeReturnMenuItem.Index = 1;
			this.m_sortAverageTradeReturnMenuItem.Text = "...by average trade return";
			this.m_sortAverageTradeReturnMenuItem.Click += new System.EventHandler(this.m_sortAverageTradeReturnMenuItem_Click);
			// 
			// m_sortRiskAdjustedTotalReturnMenuItem
			// 
			this.m_sortRiskAdjustedTotalReturnMenuItem.Index = 2;
			this.m_sortRiskAdjustedTotalReturnMenuItem.Text = "...by risk-adjusted total return";
			this.m_sortRiskAdjustedTotalReturnMenuItem.Click += new System.EventHandler(this.m_sortRiskAdjustedTotalReturnMenuItem_Click);
			// 
			// m_sortTotalReturnMenuItem
			// 
			this.m_sortTotalReturnMenuItem.Index = 3;
			this.m_sortTotalReturnMenuItem.Text = "...by total return";
			this.m_sortTotalReturnMenuItem.Click += new System.EventHandler(this.m_sortTotalReturnMenuItem_Click);
			// 
			// m_sortNumberTradesMenuItem
			// 
			this.m_sortNumberTradesMenuItem.Index = 4;
			this.m_sortNumberTradesMenuItem.Text = "...by number of trades";
			this.m_sortNumberTradesMenuItem.Click += new System.EventHandler(this.m_sortNumberTradesMenuItem_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 3;
			this.menuItem1.Text = "-";
			// 
			// m_addStrategyMenuItem
			// 
			this.m_addStrategyMenuItem.Index = 4;
			this.m_addStrategyMenuItem.Shortcut = System.Windows.Forms.Shortcut.Ins;
			this.m_addStrategyMenuItem.Text = "Add strategy";
			this.m_addStrategyMenuItem.Click += new System.EventHandler(this.m_addStrategyMenuItem_Click);
			// 
			// m_addGoodStrategyMenuItem
			// 
			this.m_addGoodStrategyMenuItem.Index = 5;
			this.m_addGoodStrategyMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlIns;
			this.m_addGoodStrategyMenuItem.Text = "Add good strategies";
			this.m_addGoodStrategyMenuItem.Click += new System.EventHandler(this.m_addGoodStrategyMenuItem_Click);
			// 
			// m_optimizeFolderMenuItem
			// 
			this.m_optimizeFolderMenuItem.Index = 6;
			this.m_optimizeFolderMenuItem.Text = "Optimize strategies";
			this.m_optimizeFolderMenuItem.Click += new System.EventHandler(this.m_optimizeFolderMenuItem_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 7;
			this.menuItem3.Text = "-";
			// 
			// m_pasteIntoFolderMenuItem
			// 
			this.m_pasteIntoFolderMenuItem.Index = 8;
			this.m_pasteIntoFolderMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.m_pasteIntoFolderMenuItem.Text = "Paste a strategy";
			this.m_pasteIntoFolderMenuItem.Click += new System.EventHandler(this.m_pasteIntoFolderMenuItem_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 9;
			this.menuItem4.Text = "-";
			// 
			// m_renameFolderMenuItem
			// 
			this.m_renameFolderMenuItem.Index = 10;
			this.m_renameFolderMenuItem.Shortcut = System.Windows.Forms.Shortcut.F2;
			this.m_renameFolderMenuItem.Text = "Rename folder";
			this.m_renameFolderMenuItem.Click += new System.EventHandler(this.m_renameFolderMenuItem_Click);
			// 
			// m_deleteFolderMenuItem
			// 
			this.m_deleteFolderMenuItem.Index = 11;
			this.m_deleteFolderMenuItem.Text = "Delete folder";
			this.m_deleteFolderMenuItem.Click += new System.EventHandler(this.m_deleteFolderMenuItem_Click);
			// 
			// m_coalesceFoldersMenuItem
			// 
			this.m_coalesceFoldersMenuItem.Index = 12;
			this.m_coalesceFoldersMenuItem.Text = "Coalesce folders";
			this.m_coalesceFoldersMenuItem.Click += new System.EventHandler(this.m_coalesceFoldersMenuItem_Click);
			// 
			// m_strategyContextMenu
			// 
			this.m_strategyContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								   this.m_testStrategyMenuItem,
																								   this.m_mutateStrategyMenuItem,
																								   this.m_improveStrategyMenuItem,
																								   this.m_optimizeStrategyMenuItem,
																								   this.menuItem6,
																								   this.m_copyStrategyMenuItem,
																								   this.menuItem5,
																								   this.m_deleteStrategyMenuItem,
																								   this.m_deleteFollowingStrategyMenuItem});
			// 
			// m_testStrategyMenuItem
			// 
			this.m_testStrategyMenuItem.Index = 0;
			this.m_testStrategyMenuItem.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.m_testStrategyMenuItem.Text = "Test strategy";
			this.m_testStrategyMenuItem.Click += new System.EventHandler(this.m_testStrategyMenuItem_Click);
			// 
			// m_mutateStrategyMenuItem
			// 
			this.m_mutateStrategyMenuItem.Index = 1;
			this.m_mutateStrategyMenuItem.Text = "Mutate strategy";
			this.m_mutateStrategyMenuItem.Click += new System.EventHandler(this.m_mutateStrategyMenuItem_Click);
			// 
			// m_improveStrategyMenuItem
			// 
			this.m_improveStrategyMenuItem.Index = 2;
			this.m_improveStrategyMenuItem.Text = "Improve strategy";
			this.m_improveStrategyMenuItem.Click += new System.EventHandler(this.m_improveStrategyMenuItem_Click);
			// 
			// m_optimizeStrategyMenuItem
			// 
			this.m_optimizeStrategyMenuItem.Index = 3;
			this.m_optimizeStrategyMenuItem.Text = "Optimize strategy";
			this.m_optimizeStrategyMenuItem.Click += new System.EventHandler(this.m_optimizeStrategyMenuItem_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 4;
			this.menuItem6.Text = "-";
			// 
			// m_copyStrategyMenuItem
			// 
			this.m_copyStrategyMenuItem.Index = 5;
			this.m_copyStrategyMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.m_copyStrategyMenuItem.Text = "Copy strategy formula";
			this.m_copyStrategyMenuItem.Click += new System.EventHandler(this.m_copyStrategyMenuItem_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 6;
			this.menuItem5.Text = "-";
			// 
			// m_deleteStrategyMenuItem
			// 
			this.m_deleteStrategyMenuItem.Index = 7;
			this.m_deleteStrategyMenuItem.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.m_deleteStrategyMenuItem.Text = "Delete strategy";
			this.m_deleteStrategyMenuItem.Click += new System.EventHandler(this.m_deleteStrategyMenuItem_Click);
			// 
			// m_deleteFollowingStrategyMenuItem
			// 
			this.m_deleteFollowingStrategyMenuItem.Index = 8;
			this.m_deleteFollowingStrategyMenuItem.Text = "Delete all strategies below";
			this.m_deleteFollowingStrategyMenuItem.Click += new System.EventHandler(this.m_deleteFollowingStrategyMenuItem_Click);
			// 
			// m_newStrategyButton
			// 
			this.m_newStrategyButton.Location = new System.Drawing.Point(8, 184);
			this.m_newStrategyButton.Name = "m_newStrategyButton";
			this.m_newStrategyButton.Size = new System.Drawing.Size(72, 23);
			this.m_newStrategyButton.TabIndex = 21;
			this.m_newStrategyButton.Text = "New Folder";
			this.m_newStrategyButton.Click += new System.EventHandler(this.m_newStrategyButton_Click);
			// 
			// m_improveButton
			// 
			this.m_improveButton.Location = new System.Drawing.Point(88, 184);
			this.m_improveButton.Name = "m_improveButton";
			this.m_improveButton.TabIndex = 23;
			this.m_improveButton.Text = "Improve All";
			this.m_improveButton.Click += new System.EventHandler(this.m_improveButton_Click);
			// 
			// StrategyTree
			// 
			this.Controls.Add(this.m_improveButton);
			this.Controls.Add(this.m_newStrategyButton);
			this.Controls.Add(this.m_treeView);
			this.Name = "StrategyTree";
			this.Size = new System.Drawing.Size(232, 216);
			this.SizeChanged += new System.EventHandler(this.StrategyTree_SizeChanged);
			this.ResumeLayout(false);

		}

		private void StrategyTree_SizeChanged(object sender, System.EventArgs e)
		{
			// Reserves the button height plus 20 pixels at the bottom. Example: Height 216 and a
			// 23-pixel button give a reserve of 43, a tree 173 high, and buttons at y 183.
			int buttonHeight = 20 + m_improveButton.Height;
			m_treeView.Size = new Size(Width, Height - buttonHeight);
			m_treeView.Location = new Point(0, 0);
			m_newStrategyButton.Location = new Point(10, Height - buttonHeight + 10);
			m_improveButton.Location = new Point(Width-m_improveButton.Width-10, Height - buttonHeight + 10);
		}

		private void m_treeView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The node is found before the button test, because both the right-click and the
			// left-click paths compare against it.
			TreeNode clickedNode = m_treeView.GetNodeAt(e.X, e.Y);
			if (e.Button == MouseButtons.Right)
			{
				if (clickedNode != null)
				{
					// The node is selected first because every menu handler reads
					// m_treeView.SelectedNode rather than the clicked node.
					m_treeView.SelectedNode = clickedNode;
					// The menu is chosen by the Tag's exact type. A TradeResults node gets no
					// menu.
					if (clickedNode.Tag.GetType() == typeof(StrategyFolder))
					{
						m_folderContextMenu.Show(this, new Point(e.X, e.Y));
					}
					else if (clickedNode.Tag.GetType() == typeof(TestHarness))
					{
						m_strategyContextMenu.Show(this, new Point(e.X, e.Y));
					}
				}
			}
			else if (e.Button == MouseButtons.Left && m_treeView.SelectedNode != null
				&& m_treeView.SelectedNode == clickedNode)
			{
				// A left click on the node that is already selected starts a rename. The rename
				// handler ignores anything that is not a folder.
				m_renameFolderMenuItem_Click(this, EventArgs.Empty);
			}
		}

		private void m_testFolderMenuItem_Click(object sender, System.EventArgs e)
		{
			// make sure they aren't testing too massively
			if (!ConfirmSettings()) return;
			// The selected node is assumed to be a folder, since this handler is reached from the
			// folder menu or the folder branch of KeyDown.
			TestFolderAsynchronous(m_treeView.SelectedNode, null);
		}

		private void m_pasteIntoFolderMenuItem_Click(object sender, System.EventArgs e)
		{
			// Expects plain text on the clipboard, in the token form written by the copy handler.
			if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
			{
				string strategyFormula = Clipboard.GetDataObject().GetData(DataFormats.Text) as string;
				TestHarness newStrategy = new TestHarness();
				try
				{
					newStrategy.Strategy = Strategy.FromTokens(strategyFormula);
					// FromTokens gives null, not an exception, for a string it cannot read.
					if (newStrategy.Strategy == null)
					{
						throw new FormatException();
					}
					TreeNode newNode = new TreeNode();
					newNode.Text = newStrategy.GetStrategyText();
					newNode.Tag = newStrategy;
					// The selected node must be a folder node. The node and the folder get the
					// same strategy appended, keeping node index and array index aligned.
					m_treeView.SelectedNode.Nodes.Add(newNode);
					(m_treeView.SelectedNode.Tag as StrategyFolder).AddStrategy(newStrategy);
				}
				catch
				{
					// Any failure inside the try, from parsing or from adding, ends here. The
					// message shows the raw clipboard text.
					MessageBox.Show("Bad strategy string: " + strategyFormula);
				}
			}
			else
			{
				MessageBox.Show("Unknown data format");
			}
		}

		private void m_testStrategyMenuItem_Click(object sender, System.EventArgs e)
		{
			TestStrategy(m_treeView.SelectedNode);
		}

		private void m_deleteStrategyMenuItem_Click(object sender, System.EventArgs e)
		{
			// The index is read before Remove, which detaches the node. The folder array is
			// trimmed at that same position because strategy nodes are built in Tests order.
			int index = m_treeView.SelectedNode.Index;
			StrategyFolder folder = m_treeView.SelectedNode.Parent.Tag as StrategyFolder;
			m_treeView.SelectedNode.Remove();
			folder.RemoveAt(index);
		}

		private void m_deleteFollowingStrategyMenuItem_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show("Do you really wish to delete all strategies below this one?", 
				"Delete multiple strategies", 
				MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				TreeNode parentNode = m_treeView.SelectedNode.Parent;
				int index = m_treeView.SelectedNode.Index;
				StrategyFolder folder = m_treeView.SelectedNode.Parent.Tag as StrategyFolder;
				// Removes from the last entry down to index+1, so earlier positions never shift
				// during the loop. Example: 10 tests with index 3 selected remove positions 9
				// through 4 and keep 0 through 3.
				for (int i = folder.Tests.Length-1; i > index; i--)
				{
					folder.RemoveAt(i);
				}
				// The nodes are rebuilt from the trimmed array rather than removed one by one.
				parentNode.Nodes.Clear();
				RepopulateFolder(parentNode);
			}
		}

		private void m_deleteFolderMenuItem_Click(object sender, System.EventArgs e)
		{
			// Only the node is removed. Because the StrategyFolderList getter is built from root
			// nodes, the folder also drops out of that list.
			m_treeView.SelectedNode.Remove();
		}

		private void m_addGoodStrategyMenuItem_Click(object sender, System.EventArgs e)
		{
			// make sure they aren't adding/testing too massively
			if (!ConfirmSettings()) return;
			AddGoodStrategiesToFolder(m_treeView.SelectedNode);
		}

		private bool ConfirmSettings()
		{
			// The dialog is given App.Settings itself. Only OK returns true, and every caller
			// stops when this returns false.
			using (Forms.SettingsForm settingsForm = new MarketUpdater.Forms.SettingsForm())
			{
				settingsForm.Settings = App.Settings;				
				return (settingsForm.ShowDialog() == DialogResult.OK);
			}
		}

		private void m_improveStrategiesMenuItem_Click(object sender, System.EventArgs e)
		{
			// make sure they aren't testing too massively
			if (!ConfirmSettings()) return;
			ImproveStrategiesInFolder(m_treeView.SelectedNode);
		}

		private void m_addStrategyMenuItem_Click(object sender, System.EventArgs e)
		{
			// A default-constructed TestHarness is appended to both the selected folder node and
			// its StrategyFolder, so the two stay in step.
			TestHarness strategy = new TestHarness();
			TreeNode newNode = new TreeNode();
			newNode.Text = strategy.GetStrategyText();
			newNode.Tag = strategy;
			m_treeView.SelectedNode.Nodes.Add(newNode);
			(m_treeView.SelectedNode.Tag as StrategyFolder).AddStrategy(strategy);
		}

		private void m_treeView_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// pressing "s" makes a new generation from the selected folder
			if (e.KeyChar == 's' 
				&& m_treeView.SelectedNode != null
				&& m_treeView.SelectedNode.Tag.GetType() == typeof(StrategyFolder))
			{
				// Only a folder node reacts. The new generation becomes a separate root node, and
				// the source folder is kept.
				StrategyFolder oldFolder = m_treeView.SelectedNode.Tag as StrategyFolder;
				StrategyFolder newFolder = oldFolder.MakeNewGeneration();
				// That sorted the source and replaced its duplicates; its nodes follow.
				m_treeView.SelectedNode.Nodes.Clear();
				RepopulateFolder(m_treeView.SelectedNode);
				TreeNode newNode = CreateTreeNode(newFolder);
				m_treeView.Nodes.Add(newNode);
				newNode.Expand();
			}
		}

		private void m_mutateStrategyMenuItem_Click(object sender, System.EventArgs e)
		{
			// make sure they aren't testing too massively
			if (!ConfirmSettings()) return;

			// Builds a folder of SizeOfGeneration strategies. Slot 0 is a clone of the selected
			// strategy, and every other slot is a mutation of that clone. Example: a setting of 20
			// gives the clone plus 19 mutations.
			StrategyFolder newFolder = new StrategyFolder("mutated strategy");
			int populationSize = (int)App.Settings.SizeOfGeneration;
			TestHarness[] tests = new TestHarness[populationSize];
			TestHarness duplicateStrategy = (m_treeView.SelectedNode.Tag as TestHarness).GetDuplicateStrategyClone();
			tests[0] = duplicateStrategy;
			for (int i = 1; i < populationSize; i++)
			{
				tests[i] = duplicateStrategy.GenerateMutation();
			}			
			newFolder.Tests = tests;
			
			TreeNode newNode = CreateTreeNode(newFolder);

			m_treeView.Nodes.Add(newNode);
			newNode.Expand();
			// The TestActionOptimizeStrategy type makes TestFolderAsynchronous queue an
			// optimize-strategy step after the tests, which ends in ThreadOptimizeStrategy.
			TestFolderAsynchronous(newNode, new TestActionOptimizeStrategy(null, null));
		}

		private void m_copyStrategyMenuItem_Click(object sender, System.EventArgs e)
		{
			// Only a FullUser registration gets the real token string. Otherwise a fixed notice is
			// put on the clipboard instead. The true argument keeps the data on the clipboard
			// after the application exits.
			if (Registration.RegistrationLevel == Registration.RegistrationLevels.FullUser)
			{
				// get selected node
				TestHarness strategy = m_treeView.SelectedNode.Tag as TestHarness;
				// copy formula to clipboard			
				Clipboard.SetDataObject(strategy.Strategy.ToTokens(), true);
			}
			else
			{
				Clipboard.SetDataObject("Please purchase license for actual formula", true);
			}
		}

		//------------------------------------------------------------------
		// tree node changes
		//------------------------------------------------------------------
		private void m_treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Dispatches on the exact Tag type: strategy, folder or trade results.
			if (m_treeView.SelectedNode.Tag.GetType() == typeof(TestHarness))
			{
				TestHarness strategy = m_treeView.SelectedNode.Tag as TestHarness;
				// The results are listed afresh, since a test since the last selection may have
				// replaced them with as many new ones.
				if (strategy.Results != null)
				{
					// Locked on the same object given to every TestActionTestStrategy, so results
					// are not rebuilt while one of them holds that lock.
					lock(m_synchronizeTreeView)
					{
						// add all the detailed results
						m_treeView.SelectedNode.Nodes.Clear();
						foreach(TradeResults tradeResults in strategy.Results.TradeResults)
						{
							// Symbols with no trades get no node. Example text:
							// AnnualizedProfitPercent 0.237 with 12 trades gives the symbol
							// followed by "24% / yr, 12 trades".
							if (tradeResults.NumberOfTrades > 0)
							{
								string text = tradeResults.Symbol + " ";
								text += System.Math.Round(tradeResults.AnnualizedProfitPercent*100, 0) + "% / yr, ";
								text += tradeResults.NumberOfTrades + " trades";
								TreeNode transactionNode = new TreeNode(text);
								transactionNode.Tag = tradeResults;
								m_treeView.SelectedNode.Nodes.Add(transactionNode);
							}
						}
					}
				}

				if (StrategySelected != null)
				{
					StrategySelected(this, EventArgs.Empty);
				}
			}
			else if (m_treeView.SelectedNode.Tag.GetType() == typeof(StrategyFolder))
			{
				if (FolderSelected != null)
				{
					FolderSelected(this, EventArgs.Empty);
				}
			}
			else if (m_treeView.SelectedNode.Tag.GetType() == typeof(TradeResults))
			{
				if (TransactionsSelected != null)
				{
					TransactionsSelected(this, EventArgs.Empty);
				}
			}
		}

		private void m_optimizeStrategyMenuItem_Click(object sender, System.EventArgs e)
		{
			// make sure they aren't testing too massively
			if (!ConfirmSettings()) return;

			// Same population build as the mutate handler: a clone in slot 0 and mutations after
			// it. The folder is then tested, followed by an optimize-strategy step.
			StrategyFolder newFolder = new StrategyFolder("optimized strategy");
			newFolder.Tests = new TestHarness[(int)App.Settings.SizeOfGeneration];
			TestHarness baseStrategy = (m_treeView.SelectedNode.Tag as TestHarness).GetDuplicateStrategyClone();
			newFolder.Tests[0] = baseStrategy;
			for (int i = 1; i < App.Settings.SizeOfGeneration; i++)
			{
				newFolder.Tests[i] = baseStrategy.GenerateMutation();
			}
			newFolder.Name = "optimized strategy";
			
			TreeNode newNode = CreateTreeNode(newFolder);
			m_treeView.Nodes.Add(newNode);
			newNode.Expand();
			TestFolderAsynchronous(newNode, new TestActionOptimizeStrategy(null, null));
		}

		private void m_optimizeFolderMenuItem_Click(object sender, System.EventArgs e)
		{
			// Does nothing unless a folder is selected. It skips the settings dialog and queues a
			// retest of the folder, followed by TestActionOptimizeFolder, which leads to
			// ThreadOptimizeFolder.
			if  (m_treeView.SelectedNode.Tag.GetType() != typeof(StrategyFolder))
			{
				return;
			}
			TestFolderAsynchronous(m_treeView.SelectedNode, new TestActionOptimizeFolder(null, null));
		}

		private void m_renameFolderMenuItem_Click(object sender, System.EventArgs e)
		{
			if (m_treeView.SelectedNode.Tag.GetType() == typeof(StrategyFolder))
			{
				// LabelEdit is switched on only for this edit. AfterLabelEdit turns it off again.
				m_treeView.LabelEdit = true;
				if(!m_treeView.SelectedNode.IsEditing)
				{
					m_treeView.SelectedNode.BeginEdit();
				}
			}
		}

		private void m_treeView_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			// e.Label is null when the edit ends with no change. In that case only LabelEdit is
			// reset.
			if(e.Label != null)
			{
				if(e.Label.Length > 0)
				{
					// A label with any of the four listed characters is refused. The edit is
					// cancelled and reopened so the user can correct it.
					if(e.Label.IndexOfAny(new char[]{'@','.', ',', '!'}) == -1)
					{
						// The new name is written to the StrategyFolder only on this accepted
						// path.
						e.Node.EndEdit(false);
						(e.Node.Tag as StrategyFolder).Name = e.Label;
					}
					else
					{
						e.CancelEdit = true;
						MessageBox.Show("Invalid tree node label.\nThe invalid characters are: '@','.', ',', '!'",
							"Node Label Edit");
						e.Node.BeginEdit();
					}
				}
				else
				{
					e.CancelEdit = true;
					MessageBox.Show("Invalid tree node label.\nThe label cannot be blank",
						"Node Label Edit");
					e.Node.BeginEdit(); 
				}
			}
			m_treeView.LabelEdit = false;
		}

		private void m_treeView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// With nothing selected, only Insert does anything: it creates a new folder after the
			// settings dialog.
			if (m_treeView.SelectedNode == null)
			{
				if (e.KeyCode == Keys.Insert)
				{
					if (!ConfirmSettings()) return;
					// StrategyFolder.CreateNewFolder builds a folder of SizeOfGeneration
					// strategies, which is added as a new root node and expanded.
					AddStrategyFolder(StrategyFolder.CreateNewFolder((int)App.Settings.SizeOfGeneration));
				}
			}
			else if (m_treeView.SelectedNode.Tag.GetType() == typeof(StrategyFolder))
			{
				if (e.KeyCode == Keys.F2)
				{
					m_renameFolderMenuItem_Click(this, EventArgs.Empty);
				}
				else if (e.KeyCode == Keys.F5)
				{
					m_testFolderMenuItem_Click(this, EventArgs.Empty);
				}
				else if (e.Control && e.KeyCode == Keys.V)
				{
					m_pasteIntoFolderMenuItem_Click(this, EventArgs.Empty);
				}
				else if (e.KeyCode == Keys.Insert)
				{
					if (e.Control)
					{
						m_addGoodStrategyMenuItem_Click(this, EventArgs.Empty);
					}
					else
					{
						m_addStrategyMenuItem_Click(this, EventArgs.Empty);
					}
				}
			}
			else if (m_treeView.SelectedNode.Tag.GetType() == typeof(TestHarness))
			{
				if (e.KeyCode == Keys.Delete)
				{
					m_deleteStrategyMenuItem_Click(this, EventArgs.Empty);
				}
				else if (e.KeyCode == Keys.F5)
				{
					m_testStrategyMenuItem_Click(this, EventArgs.Empty);
				}
				else if (e.Control && e.KeyCode == Keys.C)
				{
					m_copyStrategyMenuItem_Click(this, EventArgs.Empty);
				}
			}
		}


		private void m_newStrategyButton_Click(object sender, System.EventArgs e)
		{
			if (!ConfirmSettings()) return;
			AddStrategyFolder(StrategyFolder.CreateNewFolder((int)App.Settings.SizeOfGeneration));
		}

		/// <summary>
		/// Tests every strategy in every folder against every symbol, with no trial limit. For each
		/// symbol, one read is followed by a test of all strategies.
		/// </summary>
		private void m_testButton_Click(object sender, System.EventArgs e)
		{
			Queue testQueue = new Queue();

			foreach (TreeNode folderNode in m_treeView.Nodes)
			{											 
				foreach (TreeNode strategyNode in folderNode.Nodes)
				{
					testQueue.Enqueue(new TestActionCleanStrategy(strategyNode));
				}
			}

			foreach (SymbolFolder symbolFolder in m_symbolFolderList.Folders)
			{
				foreach (string symbol in symbolFolder.SymbolsAsStrings)
				{
					DiskHistory history = new DiskHistory(symbolFolder.Destination, symbol, symbolFolder.Format);
					testQueue.Enqueue(new TestActionReadHistory(history, this));

					foreach (TreeNode folderNode in m_treeView.Nodes)
					{											 
						foreach (TreeNode strategyNode in folderNode.Nodes)
						{
							testQueue.Enqueue(new TestActionTestStrategy(strategyNode, history, m_synchronizeTreeView));
						}
					}
				}
			}
			MainForm.TestQueue.StartProcessing(testQueue);
		}

		private static void ThreadImproveStrategy(TreeView treeView, TestActionImprovedStrategy improveAction)
		{
			// Post-processing for an improvement round. A candidate that misses the minimum return
			// or the minimum trade count is dropped. With a mutation source set, the candidate
			// replaces that source only if it is fitter. Otherwise it joins the folder if there is
			// room or if it beats the entry that sorts last.
			StrategyFolder folder = improveAction.m_folderNode.Tag as StrategyFolder;
			TestHarness strategy = improveAction.m_strategyNode.Tag as TestHarness;

			// don't let it in if it isn't up to par
			if (strategy.Results.AnnualizedProfitPercent < App.Settings.MinimumPercentUsable/100 ||
				strategy.Results.AnnualizedNumberOfTradesPerStock == 0 ||
				strategy.Results.AnnualizedNumberOfTradesPerStock < App.Settings.MinimumAnnualTrades)
			{
				return;
			}

			// see if we have to do more process than what the mutation did
			if (improveAction.m_mutationSourceStrategy != null)
			{
				TestHarnessComparer comparer = (TestHarnessComparer)Activator.CreateInstance(m_defaultSorting);
				// Every array slot that holds the source object is replaced. The node list is
				// rebuilt only when the candidate is fitter, and the method returns in both cases.
				if (comparer.GetFitness(strategy) > comparer.GetFitness(improveAction.m_mutationSourceStrategy))
				{
					for (int i = 0; i < folder.Tests.Length; i++)
					{
						if (folder.Tests[i] == improveAction.m_mutationSourceStrategy)
						{
							folder.Tests[i] = improveAction.m_strategyNode.Tag as TestHarness;
						}
					}
					improveAction.m_folderNode.Nodes.Clear();
					RepopulateFolder(improveAction.m_folderNode);
				}
				return;
			}
			
			// see if this folder's work is done yet
			Array.Sort(folder.Tests, (TestHarnessComparer)Activator.CreateInstance(m_defaultSorting));
			bool gotBetter = false;
			if (folder.Tests.Length > 0)
			{
				TestHarness worstTest = folder.Tests[folder.Tests.Length-1];
				TestHarnessComparer comparer = (TestHarnessComparer)Activator.CreateInstance(m_defaultSorting);
				gotBetter = (comparer.GetFitness(strategy) > comparer.GetFitness(worstTest));
			}

			// The size is taken before any add, so the trim below restores it. Example: with 20
			// entries and a setting of 20, a fitter candidate is added, the array is re-sorted,
			// and it is cut back to its first 20.
			int folderSize = folder.Tests.Length;
			if (folderSize < App.Settings.SizeOfGeneration || gotBetter)
			{
				folder.AddStrategy(strategy);
				improveAction.m_folderNode.Nodes.Add(improveAction.m_strategyNode);
				// sort again
				Array.Sort(folder.Tests, (TestHarnessComparer)Activator.CreateInstance(m_defaultSorting));
				if (folderSize >= App.Settings.SizeOfGeneration)
				{
					TestHarness[] newTests = new TestHarness[folderSize];
					Array.Copy(folder.Tests, newTests, folderSize);
					folder.Tests = newTests;
				}
			}
			// The folder's nodes are always rebuilt from the array, whether or not the candidate
			// was added.
			treeView.BeginUpdate();
			improveAction.m_folderNode.Nodes.Clear();
			RepopulateFolder(improveAction.m_folderNode);
			treeView.EndUpdate();
		}

		private static void ThreadImproveSingleStrategy(TreeView treeView, TestActionImproveSingleStrategy improveAction)
		{
			TestHarness oldStrategy = improveAction.m_oldStrategyNode.Tag as TestHarness;
			TestHarness newStrategy = improveAction.m_newStrategyNode.Tag as TestHarness;

			TestHarnessComparer comparer = (TestHarnessComparer)Activator.CreateInstance(m_defaultSorting);
			double oldFitness = comparer.GetFitness(oldStrategy);
			double newFitness = comparer.GetFitness(newStrategy);

			// Only a strictly higher fitness wins. The old node keeps its place: its slot in the
			// parent folder's array, found through the node's Index, and its Tag and Text are
			// switched to the new strategy.
			if (newFitness > oldFitness)
			{
				(improveAction.m_oldStrategyNode.Parent.Tag as StrategyFolder).Tests[improveAction.m_oldStrategyNode.Index] = newStrategy;
				improveAction.m_oldStrategyNode.Text = newStrategy.GetStrategyText();
				improveAction.m_oldStrategyNode.Tag = newStrategy;
			}
		}

		public delegate void AddStrategyDelegate(TreeNode parentNode, TreeNode childNode);
		/// <summary>
		/// Wraps the static ThreadAddStrategy, which simply appends a child node.
		/// </summary>
		public AddStrategyDelegate TheMarshalledFuncAdd = new AddStrategyDelegate(ThreadAddStrategy);
		
		private static void ThreadAddStrategy(TreeNode parentNode, TreeNode childNode)
		{
			parentNode.Nodes.Add(childNode);
		}

		public delegate void OptimizeFolderDelegate(TreeView treeView, TreeNode node);
		public OptimizeFolderDelegate TheMarshalledFuncFolder = new OptimizeFolderDelegate(ThreadOptimizeFolder);
		
		private static void ThreadOptimizeFolder(TreeView treeView, TreeNode node)
		{
			// post-process the strategies
			StrategyFolder folder = node.Tag as StrategyFolder;

			// sort and add next generation
			Array.Sort(folder.Tests, (TestHarnessComparer)Activator.CreateInstance(m_defaultSorting));
			// Tests[0] is the first entry after sorting, and its Results must be non-null.
			m_optimizationResultsQueue.Add(folder.Tests[0].Results.ProfitPercent);
			while (m_optimizationResultsQueue.Count > 10)
			{
				m_optimizationResultsQueue.RemoveAt(0);
			}
			// this bit required in order to jump out of some crappy minima
			bool allScoresEqual = true;
			for (int j = 0; j < m_optimizationResultsQueue.Count; j++)
			{
				// Each entry is compared with the first one. Example: ten values all equal to the
				// first give allScoresEqual = true. Nine equal values do not restart, because
				// Count must be 10.
				double score1 = (double)m_optimizationResultsQueue[0];
				double score2 = (double)m_optimizationResultsQueue[j];
				if (score1 != score2)
				{
					allScoresEqual = false;
				}
			}
			bool startOver = (allScoresEqual
				&& m_optimizationResultsQueue.Count == 10);

			StrategyFolder newFolder;
			if (startOver)
			{
				newFolder = folder.MakeRandomGeneration();
			}
			else
			{
				newFolder = folder.MakeNewGeneration();
			}

			treeView.BeginUpdate();
			if (startOver)
			{
				TreeNode newNode = CreateTreeNode(newFolder);
				treeView.Nodes.Add(newNode);
				newNode.Expand();
				treeView.SelectedNode = newNode;
			}
				// otherwise, update the tree
			else
			{
				node.Nodes.Clear();
				newFolder.Name = folder.Name;
				// The node's Tag now points to the new folder object, so the StrategyFolderList
				// getter returns it from here on. The name is carried over from the old folder.
				node.Tag = newFolder;
				foreach(TestHarness strategy in newFolder.Tests)
				{
					TreeNode strategyNode = new TreeNode();
					strategyNode.Text = strategy.GetStrategyText();				
					strategyNode.Tag = strategy;
					node.Nodes.Add(strategyNode);
				}
				// Setting SelectedNode raises AfterSelect, which fires FolderSelected for the
				// folder.
				treeView.SelectedNode = node;
			}
			treeView.EndUpdate();
		}

		public delegate void OptimizeStrategyDelegate(TreeView treeView, TreeNode node);
		public OptimizeStrategyDelegate TheMarshalledFuncStrategy = new OptimizeStrategyDelegate(ThreadOptimizeStrategy);
		
		private static void ThreadOptimizeStrategy(TreeView treeView, TreeNode node)
		{
			// post-process the strategies
			StrategyFolder folder = node.Tag as StrategyFolder;

			// sort and display results
			node.Nodes.Clear();
			Array.Sort(folder.Tests, (TestHarnessComparer)Activator.CreateInstance(m_defaultSorting));
			RepopulateFolder(node);

			// make new folder with mutated best strategy
			StrategyFolder newFolder = folder.MutateBest();
			newFolder.Name = "optimized strategy";
			
			TreeNode newNode = CreateTreeNode(newFolder);
			treeView.Nodes.Add(newNode);
			newNode.Expand();
			treeView.SelectedNode = newNode;
		}

		private void m_coalesceFoldersMenuItem_Click(object sender, System.EventArgs e)
		{
			// add all nodes that are not folders to an ArrayList
			ArrayList listOfNodes = new ArrayList();
			// Only direct children of root nodes are gathered, so result nodes under strategies
			// are left out. The order follows the tree: folder by folder, then position in each
			// folder.
			foreach (TreeNode folderNode in m_treeView.Nodes)
			{
				foreach (TreeNode strategyNode in folderNode.Nodes)
				{
					listOfNodes.Add(strategyNode);
				}
			}
			TestHarness[] strategies = new TestHarness[listOfNodes.Count];
			int count = 0;
			foreach (TreeNode strategyNode in listOfNodes)
			{
				strategies[count++] = strategyNode.Tag as TestHarness;
			}
			StrategyFolder superFolder = new StrategyFolder("all strategies");
			superFolder.Tests = strategies;
			// All folder nodes are replaced by the single combined folder.
			m_treeView.Nodes.Clear();
			m_treeView.Nodes.Add(CreateTreeNode(superFolder));
		}

		private static void RepopulateFolder(TreeNode strategyFolderNode)
		{
			// Appends nodes and does not clear, so every caller clears the folder's children
			// first. Otherwise each strategy would appear twice.
			foreach(TestHarness strategy in (strategyFolderNode.Tag as StrategyFolder).Tests)
			{
				TreeNode strategyNode = new TreeNode();
				strategyNode.Text = strategy.GetStrategyText();				
				strategyNode.Tag = strategy;
				strategyFolderNode.Nodes.Add(strategyNode);
			} 
		}

		private void m_sortTotalReturnMenuItem_Click(object sender, System.EventArgs e)
		{
			// Each sort handler throws when the selection is not a folder, then sorts the folder's
			// array in place and rebuilds the nodes in the new order.
			if (m_treeView.SelectedNode == null)
			{
				throw new Exception("nothing selected");
			}

			if (!(m_treeView.SelectedNode.Tag is StrategyFolder))
			{
				throw new Exception("no folder selected");
			}

			StrategyFolder folder = m_treeView.SelectedNode.Tag as StrategyFolder;
			
			// sort and display results
			m_treeView.SelectedNode.Nodes.Clear();
			Array.Sort(folder.Tests, new CompareTotalReturn());
			RepopulateFolder(m_treeView.SelectedNode);
		}

		private void m_sortRiskAdjustedAverageReturnMenuItem_Click(object sender, System.EventArgs e)
		{
			if (m_treeView.SelectedNode == null)
			{
				throw new Exception("nothing selected");
			}

			if (!(m_treeView.SelectedNode.Tag is StrategyFolder))
			{
				throw new Exception("no folder selected");
			}

			StrategyFolder folder = m_treeView.SelectedNode.Tag as StrategyFolder;

			// sort and display results
			m_treeView.BeginUpdate();
			m_treeView.SelectedNode.Nodes.Clear();
			// This option uses the default comparer type, the same one used by the improve and
			// optimize post-processing.
			Array.Sort(folder.Tests, (TestHarnessComparer)Activator.CreateInstance(m_defaultSorting));
			RepopulateFolder(m_treeView.SelectedNode);
			m_treeView.EndUpdate();
		}

		private void m_sortNumberTradesMenuItem_Click(object sender, System.EventArgs e)
		{
			if (m_treeView.SelectedNode == null)
			{
				throw new Exception("nothing selected");
			}

			if (!(m_treeView.SelectedNode.Tag is StrategyFolder))
			{
				throw new Exception("no folder selected");
			}

			StrategyFolder folder = m_treeView.SelectedNode.Tag as StrategyFolder;
			
			// sort and display results
			m_treeView.SelectedNode.Nodes.Clear();
			Array.Sort(folder.Tests, new CompareNumberOfTrades());
			RepopulateFolder(m_treeView.SelectedNode);
		}

		private void m_sortRiskAdjustedTotalReturnMenuItem_Click(object sender, System.EventArgs e)
		{
			if (m_treeView.SelectedNode == null)
			{
				throw new Exception("nothing selected");
			}

			if (!(m_treeView.SelectedNode.Tag is StrategyFolder))
			{
				throw new Exception("no folder selected");
			}

			StrategyFolder folder = m_treeView.SelectedNode.Tag as StrategyFolder;
			
			// sort and display results
			m_treeView.SelectedNode.Nodes.Clear();
			Array.Sort(folder.Tests, new CompareRiskAdjustedTotalReturn());
			RepopulateFolder(m_treeView.SelectedNode);
		}

		private void m_treeView_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs args)
		{
			// must be dragging node with left mouse button
			if (args.Button != MouseButtons.Left)
			{
				return;
			}

			// cast args.Item to TreeNode instance
			TreeNode dragNode = (TreeNode)args.Item;
			// only strategies (not folders yet)
			if (!(dragNode.Tag is TestHarness)) return;

			// initiate DragAndDrop
			DoDragDrop(args.Item, DragDropEffects.Copy);
		}

		private void m_treeView_DragEnter(object sender, System.Windows.Forms.DragEventArgs args)
		{
			// Only a node dragged within the tree can be dropped; text or files from outside cannot.
			args.Effect = args.Data.GetDataPresent(typeof(TreeNode)) ? args.AllowedEffect : DragDropEffects.None;
		}

		private void m_treeView_DragDrop(object sender, System.Windows.Forms.DragEventArgs args)
		{
			// Retrieve the client co-ords from the drop location.      
			Point clientPoint = m_treeView.PointToClient(new Point(args.X,args.Y));
			// Retrieve the node at the drop location.      
			TreeNode destinationNode = m_treeView.GetNodeAt(clientPoint);

			TreeNode draggedNode = (TreeNode) args.Data.GetData(typeof(TreeNode));

			// no folder at the drop location
			if (destinationNode == null || !(destinationNode.Tag is StrategyFolder)) return;

			// if same node, don't drag
			if (draggedNode.Equals(destinationNode) || ContainsNode(draggedNode, destinationNode)) return;
   
			// ItemDrag offers only Copy, so this is the path a drop takes.
			if (args.Effect == DragDropEffects.Copy)
			{
				TestHarness oldStrategy = (TestHarness) draggedNode.Tag;
				TestHarness newStrategy = (TestHarness) oldStrategy.Clone();
				TreeNode newNode = new TreeNode();
				newNode.Text = newStrategy.GetStrategyText();
				newNode.Tag = newStrategy;
				// SelectedNode is the node under the cursor, because DragOver keeps selecting it.
				// The drop target is a folder node, as checked above. A clone is added, so the
				// dragged strategy stays in its own folder.
				m_treeView.SelectedNode.Nodes.Add(newNode);
				(m_treeView.SelectedNode.Tag as StrategyFolder).AddStrategy(newStrategy);			
			}
			// The target folder is expanded so the new copy is visible.
			destinationNode.Expand();
		}
		
		/// <summary>
		/// Walks up node2's parents and returns true when node1 is one of them. Example: folder F,
		/// strategy S, result R: ContainsNode(F, R) checks R's parent S, then S's parent F, and
		/// returns true.
		/// </summary>
		private bool ContainsNode(TreeNode node1, TreeNode node2)
		{
			// check if node2 is a child of node1

			// if this is a loose node, cannot be a node
			if (node2.Parent == null)
			{
				return false;
			}
			
			// If this is a child of the parent, then it is contained
			if (node2.Parent.Equals(node1))
			{
				return true;
			}
        
			return ContainsNode(node1, node2.Parent);
		}

		private void m_treeView_DragOver(object sender, System.Windows.Forms.DragEventArgs args)
		{
			// Retrieve the client co-ordinates of the mouse position.      
			Point clientPoint = m_treeView.PointToClient(new Point(args.X, args.Y));
			// Select the node at the mouse position.      
			m_treeView.SelectedNode = m_treeView.GetNodeAt(clientPoint);
		}

		private void m_improveButton_Click(object sender, System.EventArgs e)
		{
			// make sure they aren't adding/testing too massively
			if (!ConfirmSettings()) return;
			// One settings confirmation covers an improvement round for every folder.
			foreach (TreeNode folderNode in m_treeView.Nodes)
			{
				ImproveStrategiesInFolder(folderNode);
			}
		}

		private void m_improveStrategyMenuItem_Click(object sender, System.EventArgs e)
		{
			// make sure they aren't testing too massively
			if (!ConfirmSettings()) return;

			// Uses the public TreeView property, which returns m_treeView.
			ImproveSingleStrategy(TreeView.SelectedNode);
		}

		private void m_sortAverageTradeReturnMenuItem_Click(object sender, System.EventArgs e)
		{
			if (m_treeView.SelectedNode == null)
			{
				throw new Exception("nothing selected");
			}

			if (!(m_treeView.SelectedNode.Tag is StrategyFolder))
			{
				throw new Exception("no folder selected");
			}

			StrategyFolder folder = m_treeView.SelectedNode.Tag as StrategyFolder;
			
			// sort and display results
			m_treeView.SelectedNode.Nodes.Clear();
			// Same clear, sort and rebuild steps as the other sort handlers, using the
			// average-trade-return comparer.
			Array.Sort(folder.Tests, new CompareAverageTradeReturn());
			RepopulateFolder(m_treeView.SelectedNode);
		}
	}
}
