using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using MarketUpdater.Controls;
using MarketUpdater.Forms;

namespace MarketUpdater
{
	/// <summary>
	/// The main window: the menu, the test queue and the status bar that the actions report to.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu m_mainMenu;
		private System.Windows.Forms.MenuItem m_fileMenuItem;
		private System.Windows.Forms.MenuItem m_settingsMenuItem;
		private System.Windows.Forms.MenuItem m_separatorMenuItem;
		private System.Windows.Forms.MenuItem m_exitMenuItem;
		private System.Windows.Forms.MenuItem m_helpMenuItem;
		private System.Windows.Forms.MenuItem m_gettingStartedMenuItem;
		private System.Windows.Forms.MenuItem m_feedbackMenuItem;
		private System.Windows.Forms.MenuItem m_aboutMenuItem;
		private System.Windows.Forms.StatusBar m_statusBar;
		private MarketUpdater.Controls.TestQueueControl m_testQueue;
		private System.ComponentModel.Container components = null;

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
			this.m_mainMenu = new System.Windows.Forms.MainMenu();
			this.m_fileMenuItem = new System.Windows.Forms.MenuItem();
			this.m_settingsMenuItem = new System.Windows.Forms.MenuItem();
			this.m_separatorMenuItem = new System.Windows.Forms.MenuItem();
			this.m_exitMenuItem = new System.Windows.Forms.MenuItem();
			this.m_helpMenuItem = new System.Windows.Forms.MenuItem();
			this.m_gettingStartedMenuItem = new System.Windows.Forms.MenuItem();
			this.m_feedbackMenuItem = new System.Windows.Forms.MenuItem();
			this.m_aboutMenuItem = new System.Windows.Forms.MenuItem();
			this.m_statusBar = new System.Windows.Forms.StatusBar();
			this.m_testQueue = new MarketUpdater.Controls.TestQueueControl();
			this.SuspendLayout();
			// 
			// m_mainMenu
			// 
			this.m_mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.m_fileMenuItem,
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
			// m_helpMenuItem
			// 
			this.m_helpMenuItem.Index = 1;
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
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(792, 573);
			this.Controls.Add(this.m_testQueue);
			this.Controls.Add(this.m_statusBar);
			this.Menu = this.m_mainMenu;
			this.Name = "MainForm";
			this.Text = "Market Updater";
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

		#endregion
	}
}
