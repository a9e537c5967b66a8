using System;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using Markets;
using Trading;
using MarketUpdater.Controls;
using MarketUpdater.Forms;

namespace MarketUpdater
{
	/// <summary>
	/// The main window: the menu, the symbol tree, beside it the strategy and distribution trees,
	/// the detail pane that shows what is selected, the test queue and the status bar that the
	/// actions report to.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu m_mainMenu;
		private System.Windows.Forms.MenuItem m_fileMenuItem;
		private System.Windows.Forms.MenuItem m_settingsMenuItem;
		private System.Windows.Forms.MenuItem m_separatorMenuItem;
		private System.Windows.Forms.MenuItem m_exitMenuItem;
		private System.Windows.Forms.MenuItem m_viewMenuItem;
		private System.Windows.Forms.MenuItem m_chartMenuItem;
		private System.Windows.Forms.MenuItem m_tabularMenuItem;
		private System.Windows.Forms.MenuItem m_histogramMenuItem;
		private System.Windows.Forms.MenuItem m_overviewMenuItem;
		private System.Windows.Forms.MenuItem m_insertMenuItem;
		private System.Windows.Forms.MenuItem m_newFolderMenuItem;
		private System.Windows.Forms.MenuItem m_newIndexFolderMenuItem;
		private System.Windows.Forms.MenuItem m_helpMenuItem;
		private System.Windows.Forms.MenuItem m_gettingStartedMenuItem;
		private System.Windows.Forms.MenuItem m_feedbackMenuItem;
		private System.Windows.Forms.MenuItem m_aboutMenuItem;
		private System.Windows.Forms.StatusBar m_statusBar;
		private MarketUpdater.Controls.TestQueueControl m_testQueue;
		private MarketUpdater.Controls.SymbolTree m_symbolTree;
		private MarketUpdater.Controls.DetailControl m_detailControl;
		private System.Windows.Forms.TabControl m_strategyTabControl;
		private System.Windows.Forms.TabPage m_strategiesTabPage;
		private System.Windows.Forms.TabPage m_distributionTabPage;
		private MarketUpdater.Controls.StrategyTree m_strategyTree;
		private MarketUpdater.Controls.DistributionTree m_distributionTree;
		private System.Windows.Forms.Timer m_nightlyTimer;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The local hour after which the nightly update runs, a while after the market's close.
		/// </summary>
		private static readonly int m_nightlyUpdateHour = 18;

		#region static access

		private static StatusBar m_theStatusBar;
		private static TestQueueControl m_theTestQueue;

		/// <summary>
		/// The status bar of the open window; the test queue's worker thread sets its text too.
		/// </summary>
		public static StatusBar StatusBar
		{
			get { return m_theStatusBar; }
		}

		public static TestQueueControl TestQueue
		{
			get { return m_theTestQueue; }
		}

		#endregion

		public MainForm()
		{
			InitializeComponent();
			m_theStatusBar = m_statusBar;
			m_theTestQueue = m_testQueue;
			m_symbolTree.SymbolFolderList = App.SymbolFolderList;
			m_strategyTree.SymbolFolderList = m_symbolTree.SymbolFolderList;
			m_strategyTree.StrategyFolderList = App.StrategyFolderList;
			m_distributionTree.Strategies = m_strategyTree.StrategyFolderList;
			// Folder nodes have no image index of their own. Mono's TreeView then draws none,
			// where Windows draws the tree's first image, the folder.
			m_symbolTree.TreeView.ImageIndex = 0;
			m_symbolTree.TreeView.MouseDown += new MouseEventHandler(m_symbolTreeView_MouseDown);
			m_strategyTree.TreeView.MouseDown += new MouseEventHandler(m_symbolTreeView_MouseDown);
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_mainMenu = new System.Windows.Forms.MainMenu();
			this.m_fileMenuItem = new System.Windows.Forms.MenuItem();
			this.m_settingsMenuItem = new System.Windows.Forms.MenuItem();
			this.m_separatorMenuItem = new System.Windows.Forms.MenuItem();
			this.m_exitMenuItem = new System.Windows.Forms.MenuItem();
			this.m_viewMenuItem = new System.Windows.Forms.MenuItem();
			this.m_chartMenuItem = new System.Windows.Forms.MenuItem();
			this.m_tabularMenuItem = new System.Windows.Forms.MenuItem();
			this.m_histogramMenuItem = new System.Windows.Forms.MenuItem();
			this.m_overviewMenuItem = new System.Windows.Forms.MenuItem();
			this.m_insertMenuItem = new System.Windows.Forms.MenuItem();
			this.m_newFolderMenuItem = new System.Windows.Forms.MenuItem();
			this.m_newIndexFolderMenuItem = new System.Windows.Forms.MenuItem();
			this.m_helpMenuItem = new System.Windows.Forms.MenuItem();
			this.m_gettingStartedMenuItem = new System.Windows.Forms.MenuItem();
			this.m_feedbackMenuItem = new System.Windows.Forms.MenuItem();
			this.m_aboutMenuItem = new System.Windows.Forms.MenuItem();
			this.m_statusBar = new System.Windows.Forms.StatusBar();
			this.m_testQueue = new MarketUpdater.Controls.TestQueueControl();
			this.m_symbolTree = new MarketUpdater.Controls.SymbolTree();
			this.m_detailControl = new MarketUpdater.Controls.DetailControl();
			this.m_strategyTabControl = new System.Windows.Forms.TabControl();
			this.m_strategiesTabPage = new System.Windows.Forms.TabPage();
			this.m_distributionTabPage = new System.Windows.Forms.TabPage();
			this.m_strategyTree = new MarketUpdater.Controls.StrategyTree();
			this.m_distributionTree = new MarketUpdater.Controls.DistributionTree();
			this.m_nightlyTimer = new System.Windows.Forms.Timer(this.components);
			this.m_strategyTabControl.SuspendLayout();
			this.m_strategiesTabPage.SuspendLayout();
			this.m_distributionTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_mainMenu
			// 
			this.m_mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.m_fileMenuItem,
				this.m_viewMenuItem,
				this.m_insertMenuItem,
				this.m_helpMenuItem});
			// 
			// m_fileMenuItem
			// 
			this.m_fileMenuItem.Index = 0;
			this.m_fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.m_settingsMenuItem,
				this.m_separatorMenuItem,
				this.m_exitMenuItem});
			this.m_fileMenuItem.Text = "&File";
			// 
			// m_settingsMenuItem
			// 
			this.m_settingsMenuItem.Index = 0;
			this.m_settingsMenuItem.Text = "&Settings...";
			this.m_settingsMenuItem.Click += new System.EventHandler(this.m_settingsMenuItem_Click);
			// 
			// m_separatorMenuItem
			// 
			this.m_separatorMenuItem.Index = 1;
			this.m_separatorMenuItem.Text = "-";
			// 
			// m_exitMenuItem
			// 
			this.m_exitMenuItem.Index = 2;
			this.m_exitMenuItem.Text = "E&xit";
			this.m_exitMenuItem.Click += new System.EventHandler(this.m_exitMenuItem_Click);
			// 
			// m_viewMenuItem
			// 
			this.m_viewMenuItem.Index = 1;
			this.m_viewMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.m_chartMenuItem,
				this.m_tabularMenuItem,
				this.m_histogramMenuItem,
				this.m_overviewMenuItem});
			this.m_viewMenuItem.Text = "&View";
			// 
			// m_chartMenuItem
			// 
			this.m_chartMenuItem.Index = 0;
			this.m_chartMenuItem.Text = "&Chart";
			this.m_chartMenuItem.Click += new System.EventHandler(this.m_chartMenuItem_Click);
			// 
			// m_tabularMenuItem
			// 
			this.m_tabularMenuItem.Index = 1;
			this.m_tabularMenuItem.Text = "&Tabular";
			this.m_tabularMenuItem.Click += new System.EventHandler(this.m_tabularMenuItem_Click);
			// 
			// m_histogramMenuItem
			// 
			this.m_histogramMenuItem.Index = 2;
			this.m_histogramMenuItem.Text = "&Histogram";
			this.m_histogramMenuItem.Click += new System.EventHandler(this.m_histogramMenuItem_Click);
			// 
			// m_overviewMenuItem
			// 
			this.m_overviewMenuItem.Index = 3;
			this.m_overviewMenuItem.Text = "&Overview";
			this.m_overviewMenuItem.Click += new System.EventHandler(this.m_overviewMenuItem_Click);
			// 
			// m_insertMenuItem
			// 
			this.m_insertMenuItem.Index = 2;
			this.m_insertMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.m_newFolderMenuItem,
				this.m_newIndexFolderMenuItem});
			this.m_insertMenuItem.Text = "&Insert";
			// 
			// m_newFolderMenuItem
			// 
			this.m_newFolderMenuItem.Index = 0;
			this.m_newFolderMenuItem.Text = "New &Folder...";
			this.m_newFolderMenuItem.Click += new System.EventHandler(this.m_newFolderMenuItem_Click);
			// 
			// m_newIndexFolderMenuItem
			// 
			this.m_newIndexFolderMenuItem.Index = 1;
			this.m_newIndexFolderMenuItem.Text = "New &Index Folder...";
			this.m_newIndexFolderMenuItem.Click += new System.EventHandler(this.m_newIndexFolderMenuItem_Click);
			// 
			// m_helpMenuItem
			// 
			this.m_helpMenuItem.Index = 3;
			this.m_helpMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.m_gettingStartedMenuItem,
				this.m_feedbackMenuItem,
				this.m_aboutMenuItem});
			this.m_helpMenuItem.Text = "&Help";
			// 
			// m_gettingStartedMenuItem
			// 
			this.m_gettingStartedMenuItem.Index = 0;
			this.m_gettingStartedMenuItem.Text = "&Getting Started";
			this.m_gettingStartedMenuItem.Click += new System.EventHandler(this.m_gettingStartedMenuItem_Click);
			// 
			// m_feedbackMenuItem
			// 
			this.m_feedbackMenuItem.Index = 1;
			this.m_feedbackMenuItem.Text = "Send &Feedback...";
			this.m_feedbackMenuItem.Click += new System.EventHandler(this.m_feedbackMenuItem_Click);
			// 
			// m_aboutMenuItem
			// 
			this.m_aboutMenuItem.Index = 2;
			this.m_aboutMenuItem.Text = "&About";
			this.m_aboutMenuItem.Click += new System.EventHandler(this.m_aboutMenuItem_Click);
			// 
			// m_statusBar
			// 
			this.m_statusBar.Location = new System.Drawing.Point(0, 551);
			this.m_statusBar.Name = "m_statusBar";
			this.m_statusBar.Size = new System.Drawing.Size(792, 22);
			this.m_statusBar.TabIndex = 0;
			this.m_statusBar.Text = "Ready";
			// 
			// m_testQueue
			// 
			this.m_testQueue.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_testQueue.Location = new System.Drawing.Point(0, 503);
			this.m_testQueue.Name = "m_testQueue";
			this.m_testQueue.Size = new System.Drawing.Size(792, 48);
			this.m_testQueue.TabIndex = 1;
			// 
			// m_symbolTree
			// 
			this.m_symbolTree.Dock = System.Windows.Forms.DockStyle.Left;
			this.m_symbolTree.Location = new System.Drawing.Point(0, 0);
			this.m_symbolTree.Name = "m_symbolTree";
			this.m_symbolTree.Size = new System.Drawing.Size(232, 503);
			this.m_symbolTree.TabIndex = 2;
			this.m_symbolTree.RegistrationFailed += new System.EventHandler(this.m_symbolTree_RegistrationFailed);
			this.m_symbolTree.SymbolSelected += new System.EventHandler(this.m_symbolTree_SymbolSelected);
			this.m_symbolTree.FolderSelected += new System.EventHandler(this.m_symbolTree_FolderSelected);
			// 
			// m_detailControl
			// 
			this.m_detailControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_detailControl.Location = new System.Drawing.Point(488, 0);
			this.m_detailControl.Name = "m_detailControl";
			this.m_detailControl.Size = new System.Drawing.Size(304, 503);
			this.m_detailControl.TabIndex = 3;
			// 
			// m_strategyTabControl
			// 
			this.m_strategyTabControl.Controls.Add(this.m_strategiesTabPage);
			this.m_strategyTabControl.Controls.Add(this.m_distributionTabPage);
			this.m_strategyTabControl.Dock = System.Windows.Forms.DockStyle.Left;
			this.m_strategyTabControl.Location = new System.Drawing.Point(232, 0);
			this.m_strategyTabControl.Name = "m_strategyTabControl";
			this.m_strategyTabControl.SelectedIndex = 0;
			this.m_strategyTabControl.Size = new System.Drawing.Size(256, 503);
			this.m_strategyTabControl.TabIndex = 3;
			this.m_strategyTabControl.SelectedIndexChanged += new System.EventHandler(this.m_strategyTabControl_SelectedIndexChanged);
			// 
			// m_strategiesTabPage
			// 
			this.m_strategiesTabPage.Controls.Add(this.m_strategyTree);
			this.m_strategiesTabPage.Location = new System.Drawing.Point(4, 22);
			this.m_strategiesTabPage.Name = "m_strategiesTabPage";
			this.m_strategiesTabPage.Size = new System.Drawing.Size(248, 477);
			this.m_strategiesTabPage.TabIndex = 0;
			this.m_strategiesTabPage.Text = "Strategies";
			// 
			// m_distributionTabPage
			// 
			this.m_distributionTabPage.Controls.Add(this.m_distributionTree);
			this.m_distributionTabPage.Location = new System.Drawing.Point(4, 22);
			this.m_distributionTabPage.Name = "m_distributionTabPage";
			this.m_distributionTabPage.Size = new System.Drawing.Size(248, 477);
			this.m_distributionTabPage.TabIndex = 1;
			this.m_distributionTabPage.Text = "Distribution";
			// 
			// m_strategyTree
			// 
			this.m_strategyTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_strategyTree.Location = new System.Drawing.Point(0, 0);
			this.m_strategyTree.Name = "m_strategyTree";
			this.m_strategyTree.Size = new System.Drawing.Size(248, 477);
			this.m_strategyTree.TabIndex = 0;
			this.m_strategyTree.Enter += new System.EventHandler(this.m_strategyTree_Enter);
			this.m_strategyTree.FolderSelected += new System.EventHandler(this.m_strategyTree_FolderSelected);
			this.m_strategyTree.StrategySelected += new System.EventHandler(this.m_strategyTree_StrategySelected);
			this.m_strategyTree.TransactionsSelected += new System.EventHandler(this.m_strategyTree_TransactionsSelected);
			// 
			// m_distributionTree
			// 
			this.m_distributionTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_distributionTree.Location = new System.Drawing.Point(0, 0);
			this.m_distributionTree.Name = "m_distributionTree";
			this.m_distributionTree.Size = new System.Drawing.Size(248, 477);
			this.m_distributionTree.TabIndex = 0;
			this.m_distributionTree.SelectedDistribution += new MarketUpdater.Controls.SelectedDistributionEventHandler(this.m_distributionTree_SelectedDistribution);
			// 
			// m_nightlyTimer
			// 
			this.m_nightlyTimer.Enabled = true;
			this.m_nightlyTimer.Interval = 60000;
			this.m_nightlyTimer.Tick += new System.EventHandler(this.m_nightlyTimer_Tick);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(792, 573);
			this.Controls.Add(this.m_detailControl);
			this.Controls.Add(this.m_strategyTabControl);
			this.Controls.Add(this.m_symbolTree);
			this.Controls.Add(this.m_testQueue);
			this.Controls.Add(this.m_statusBar);
			this.Menu = this.m_mainMenu;
			this.Name = "MainForm";
			this.Text = "Market Updater";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Closed += new System.EventHandler(this.MainForm_Closed);
			this.m_strategyTabControl.ResumeLayout(false);
			this.m_strategiesTabPage.ResumeLayout(false);
			this.m_distributionTabPage.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region menu handlers

		private void m_settingsMenuItem_Click(object sender, System.EventArgs e)
		{
			SettingsForm settingsForm = new SettingsForm();
			settingsForm.Settings = App.Settings;
			settingsForm.ShowDialog(this);
		}

		private void m_exitMenuItem_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void m_newFolderMenuItem_Click(object sender, System.EventArgs e)
		{
			NewFolderDialog dlg = new NewFolderDialog();
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				m_symbolTree.AddSymbolFolder(dlg.SymbolFolder);
				m_strategyTree.SymbolFolderList = m_symbolTree.SymbolFolderList;
			}
		}

		/// <summary>
		/// Fetches the members of the chosen index and opens them as a new folder, which still
		/// needs its destination.
		/// </summary>
		private void m_newIndexFolderMenuItem_Click(object sender, System.EventArgs e)
		{
			SelectIndexForm form = new SelectIndexForm();
			if (form.ShowDialog(this) != DialogResult.OK)
			{
				return;
			}

			ArrayList members;
			Cursor = Cursors.WaitCursor;
			try
			{
				members = YahooComponents.GetComponents(form.Index);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "The members of " + form.Index + " could not be fetched:\n" + ex.Message, "New index folder");
				return;
			}
			finally
			{
				Cursor = Cursors.Default;
			}

			SymbolFolder folder = new SymbolFolder(form.Index.ToString());
			folder.SymbolsAsStrings = (string[])members.ToArray(typeof(string));
			NewFolderDialog dlg = new NewFolderDialog();
			dlg.Text = "New index folder...";
			dlg.SymbolFolder = folder;
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				m_symbolTree.AddSymbolFolder(dlg.SymbolFolder);
				m_strategyTree.SymbolFolderList = m_symbolTree.SymbolFolderList;
			}
		}

		private void m_gettingStartedMenuItem_Click(object sender, System.EventArgs e)
		{
			new GettingStarted().ShowDialog(this);
		}

		private void m_feedbackMenuItem_Click(object sender, System.EventArgs e)
		{
			new FeedbackForm().ShowDialog(this);
		}

		private void m_aboutMenuItem_Click(object sender, System.EventArgs e)
		{
			new About().ShowDialog(this);
		}

		private void m_chartMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowStyle(DetailControlStyles.Chart);
		}

		private void m_tabularMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowStyle(DetailControlStyles.Tabular);
		}

		private void m_histogramMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowStyle(DetailControlStyles.Histogram);
		}

		private void m_overviewMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowStyle(DetailControlStyles.Overview);
		}

		/// <summary>
		/// The detail pane only stores a new style, so what it shows is drawn again here.
		/// </summary>
		private void ShowStyle(DetailControlStyles style)
		{
			m_detailControl.Style = style;
			m_detailControl.ShowDetails();
		}

		#endregion

		#region detail pane

		/// <summary>
		/// Reads the symbol's history from its folder each time, so the pane shows what the last
		/// update wrote. The pane's text is the chart's title.
		/// </summary>
		private void m_symbolTree_SymbolSelected(object sender, System.EventArgs e)
		{
			DataElement symbol = m_symbolTree.SelectedSymbol;
			DiskHistory history = new DiskHistory(symbol.Parent.Destination, symbol.Name, symbol.Parent.Format);
			history.Read();
			m_detailControl.Text = symbol.Name;
			m_detailControl.Object = new DayListSubset(history.Days);
		}

		private void m_symbolTree_FolderSelected(object sender, System.EventArgs e)
		{
			m_detailControl.Object = m_symbolTree.SelectedFolder;
		}

		private void m_strategyTree_FolderSelected(object sender, System.EventArgs e)
		{
			ShowStrategyFolder(m_strategyTree.SelectedFolder);
		}

		private void m_strategyTree_StrategySelected(object sender, System.EventArgs e)
		{
			ShowStrategy(m_strategyTree.SelectedStrategy);
		}

		private void m_strategyTree_TransactionsSelected(object sender, System.EventArgs e)
		{
			ShowTransactions(m_strategyTree.SelectedTransactions);
		}

		private void m_distributionTree_SelectedDistribution(object sender, SelectedDistributionEventArgs args)
		{
			ShowDistribution(args.StrategyDistribution);
		}

		private void ShowStrategyFolder(StrategyFolder folder)
		{
			m_detailControl.Object = folder;
		}

		private void ShowStrategy(TestHarness harness)
		{
			m_detailControl.Object = harness;
		}

		/// <summary>
		/// One symbol's trades over the history they were made on, read from where the test read it.
		/// </summary>
		private void ShowTransactions(TradeResults results)
		{
			DiskHistory history = new DiskHistory(results.Path, results.Symbol, DiskFormat.Parse(results.DiskFormatAsString));
			history.Read();
			m_detailControl.Text = results.Symbol;
			m_detailControl.Object = new BuysAndSells(new DayListSubset(history.Days), results);
		}

		private void ShowDistribution(StrategyDistribution distribution)
		{
			m_detailControl.Object = distribution;
		}

		#endregion

		#region trees and nightly update

		private void m_symbolTree_RegistrationFailed(object sender, System.EventArgs e)
		{
			new InitialRegistrationForm().ShowDialog(this);
		}

		/// <summary>
		/// Serves the symbol and strategy trees.
		/// Runs after the tree's own handler, whose context menu has closed by then. Mono's
		/// TreeView takes a right click on a node that had not the focus for the start of a
		/// selection by dragging, which the menu's mouse-up never ends; when the menu removed that
		/// node, the next mouse move over the tree throws. Elsewhere the field does not exist.
		/// </summary>
		private void m_symbolTreeView_MouseDown(object sender, MouseEventArgs e)
		{
			FieldInfo selectionByDragging = typeof(TreeView).GetField("select_mmove", BindingFlags.NonPublic | BindingFlags.Instance);
			if (e.Button == MouseButtons.Right && selectionByDragging != null)
			{
				selectionByDragging.SetValue(sender, false);
			}
		}

		/// <summary>
		/// The strategy tree tests on the symbol folders; it is given them as the symbol tree holds
		/// them whenever it is entered, so folders added, edited or deleted there count.
		/// </summary>
		private void m_strategyTree_Enter(object sender, System.EventArgs e)
		{
			m_strategyTree.SymbolFolderList = m_symbolTree.SymbolFolderList;
		}

		/// <summary>
		/// The distribution tree is built again from the strategy tree's folders whenever its tab
		/// is shown.
		/// </summary>
		private void m_strategyTabControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (m_strategyTabControl.SelectedTab == m_distributionTabPage)
			{
				m_distributionTree.Strategies = m_strategyTree.StrategyFolderList;
			}
		}

		/// <summary>
		/// Once a day, on weekdays after m_nightlyUpdateHour, while UpdateNightly is set: the
		/// calendar is read again, since the program may have run since an earlier day, every
		/// folder is updated, and then every strategy is tested, reported and improved on the
		/// updated histories.
		/// </summary>
		private void m_nightlyTimer_Tick(object sender, System.EventArgs e)
		{
			DateTime now = DateTime.Now;
			if (!App.Settings.UpdateNightly ||
				App.Settings.LastNightlyUpdate.Date >= now.Date ||
				now.Hour < m_nightlyUpdateHour ||
				now.DayOfWeek == DayOfWeek.Saturday || now.DayOfWeek == DayOfWeek.Sunday)
			{
				return;
			}
			App.Settings.LastNightlyUpdate = now;
			MarketCalendar.UpdateCalendar();
			m_symbolTree.PerformDailyUpdate();
			m_strategyTree.SymbolFolderList = m_symbolTree.SymbolFolderList;
			m_strategyTree.PerformDailyUpdate();
		}

		/// <summary>
		/// The symbol tree lays out its buttons when its size changes. Under Mono the form's
		/// font scaling then moves them again (the Update button out of sight), so the tree is
		/// made to lay them out once more.
		/// </summary>
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			m_symbolTree.Width++;
			m_symbolTree.Width--;
		}

		/// <summary>
		/// Runs before App saves, so the folders as the trees hold them are saved.
		/// </summary>
		private void MainForm_Closed(object sender, System.EventArgs e)
		{
			App.SymbolFolderList = m_symbolTree.SymbolFolderList;
			App.StrategyFolderList = m_strategyTree.StrategyFolderList;
		}

		#endregion
	}
}
