/*
 * Shows an OptimizationSettings object as numeric spinners on an Optimization tab and an SMTP host
 * text box on an Email tab, and writes the edited values back through m_settings when OK is
 * clicked. The Settings setter fills the controls and keeps the object, so it must be assigned
 * before the OK button is clicked, or the handler dereferences a null field. CurrentPage chooses
 * which tab is selected.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Utilities;
using Trading;

namespace MarketUpdater.Forms
{
	public class SettingsForm : Form
	{
		/// <summary>
		/// Each member corresponds to a tab of m_optimizationTab: Optimization to index 0 and Email
		/// to index 1.
		/// </summary>
		public enum SettingsPages
		{
			Optimization,
			Email
		}

		/// <summary>
		/// Null until Settings is assigned; the OK handler writes its results into it.
		/// </summary>
		private OptimizationSettings        m_settings;
		private Button                      m_okButton;
		private Label                       label1;
		private NumericUpDown               m_numberGenerations;
		private Label                       label2;
		private NumericUpDown               m_generationSize;
		private NumericUpDown               m_numberInitialTests;
		private Label                       label3;
		private Label                       label4;
		private NumericUpDown               m_minimumAnnualReturn;
		private NumericUpDown               m_numberFinalTests;
		private Label                       label5;
		private NumericUpDown               m_minimumAnnualTrades;
		private Label                       label6;
		private NumericUpDown               m_minimumSharePrice;
		private Label                       label7;
		private TabControl                  m_optimizationTab;
		private TabPage                     m_optimizationTabPage;
		private TabPage                     m_emailTabPage;
		private TextBox						m_smtpTextBox;
		private Label                       label8;
		private Label                       label9;
		private NumericUpDown               m_initialAllocationPerStock;

		public OptimizationSettings Settings
		{
			set 
			{
				m_settings = value;
				// NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum,
				// so incoming values must fit the designer ranges, e.g. a SizeOfGeneration of 5
				// throws because the minimum is 10.
				m_generationSize.Value      = (decimal)m_settings.SizeOfGeneration;
				m_numberGenerations.Value   = (decimal)m_settings.NumberOfGenerations;
				m_numberInitialTests.Value  = (decimal)m_settings.NumberInitialTrials;
				m_numberFinalTests.Value    = (decimal)m_settings.NumberFinalTrials;
				m_minimumAnnualReturn.Value = (decimal)m_settings.MinimumPercentUsable;
				m_minimumAnnualTrades.Value = (decimal)m_settings.MinimumAnnualTrades;
				m_minimumSharePrice.Value   = (decimal)m_settings.MinimumSharePrice;
                m_initialAllocationPerStock.Value = (decimal)m_settings.InitialAllocationPerStock;
				m_smtpTextBox.Text = m_settings.SmtpServer;
			}
		}

		public SettingsPages CurrentPage
		{
			set
			{
				// Any other enum value leaves the current tab unchanged.
				if (value == SettingsPages.Optimization)
					m_optimizationTab.SelectedIndex = 0;
				else if (value == SettingsPages.Email)
					m_optimizationTab.SelectedIndex = 1;
			}
		}
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SettingsForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.m_okButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_numberGenerations = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.m_generationSize = new System.Windows.Forms.NumericUpDown();
            this.m_numberInitialTests = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.m_minimumAnnualReturn = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.m_numberFinalTests = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.m_minimumAnnualTrades = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.m_minimumSharePrice = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.m_optimizationTab = new System.Windows.Forms.TabControl();
            this.m_optimizationTabPage = new System.Windows.Forms.TabPage();
            this.m_initialAllocationPerStock = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.m_emailTabPage = new System.Windows.Forms.TabPage();
            this.label8 = new System.Windows.Forms.Label();
            this.m_smtpTextBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_numberGenerations)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_generationSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numberInitialTests)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_minimumAnnualReturn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numberFinalTests)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_minimumAnnualTrades)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_minimumSharePrice)).BeginInit();
            this.m_optimizationTab.SuspendLayout();
            this.m_optimizationTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_initialAllocationPerStock)).BeginInit();
            this.m_emailTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_okButton
            // 
            this.m_okButton.Location = new System.Drawing.Point(176, 264);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.TabIndex = 0;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(136, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Number of generations:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_numberGenerations
            // 
            this.m_numberGenerations.Location = new System.Drawing.Point(160, 16);
            this.m_numberGenerations.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_numberGenerations.Name = "m_numberGenerations";
            this.m_numberGenerations.Size = new System.Drawing.Size(56, 20);
            this.m_numberGenerations.TabIndex = 2;
            this.m_numberGenerations.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(136, 23);
            this.label2.TabIndex = 3;
            this.label2.Text = "Size of generation:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_generationSize
            // 
            this.m_generationSize.Location = new System.Drawing.Point(160, 44);
            this.m_generationSize.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.m_generationSize.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.m_generationSize.Name = "m_generationSize";
            this.m_generationSize.Size = new System.Drawing.Size(56, 20);
            this.m_generationSize.TabIndex = 4;
            this.m_generationSize.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // m_numberInitialTests
            // 
            this.m_numberInitialTests.Location = new System.Drawing.Point(160, 72);
            this.m_numberInitialTests.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.m_numberInitialTests.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_numberInitialTests.Name = "m_numberInitialTests";
            this.m_numberInitialTests.Size = new System.Drawing.Size(56, 20);
            this.m_numberInitialTests.TabIndex = 6;
            this.m_numberInitialTests.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 72);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(136, 23);
            this.label3.TabIndex = 5;
            this.label3.Text = "Number of initial tests:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_minimumAnnualReturn
            // 
            this.m_minimumAnnualReturn.DecimalPlaces = 2;
            this.m_minimumAnnualReturn.Location = new System.Drawing.Point(160, 128);
            this.m_minimumAnnualReturn.Name = "m_minimumAnnualReturn";
            this.m_minimumAnnualReturn.Size = new System.Drawing.Size(56, 20);
            this.m_minimumAnnualReturn.TabIndex = 8;
            this.m_minimumAnnualReturn.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(16, 128);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(136, 23);
            this.label4.TabIndex = 7;
            this.label4.Text = "Minimum % annual return:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_numberFinalTests
            // 
            this.m_numberFinalTests.Location = new System.Drawing.Point(160, 100);
            this.m_numberFinalTests.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.m_numberFinalTests.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_numberFinalTests.Name = "m_numberFinalTests";
            this.m_numberFinalTests.Size = new System.Drawing.Size(56, 20);
            this.m_numberFinalTests.TabIndex = 10;
            this.m_numberFinalTests.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(16, 100);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(136, 23);
            this.label5.TabIndex = 9;
            this.label5.Text = "Number of final tests:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_minimumAnnualTrades
            // 
            this.m_minimumAnnualTrades.DecimalPlaces = 2;
            this.m_minimumAnnualTrades.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.m_minimumAnnualTrades.Location = new System.Drawing.Point(160, 156);
            this.m_minimumAnnualTrades.Maximum = new decimal(new int[] {
            250,
            0,
            0,
            0});
            this.m_minimumAnnualTrades.Name = "m_minimumAnnualTrades";
            this.m_minimumAnnualTrades.Size = new System.Drawing.Size(56, 20);
            this.m_minimumAnnualTrades.TabIndex = 12;
            this.m_minimumAnnualTrades.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(16, 156);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(136, 23);
            this.label6.TabIndex = 11;
            this.label6.Text = "Minimum # trades/year:";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_minimumSharePrice
            // 
            this.m_minimumSharePrice.DecimalPlaces = 2;
            this.m_minimumSharePrice.Location = new System.Drawing.Point(160, 184);
            this.m_minimumSharePrice.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.m_minimumSharePrice.Name = "m_minimumSharePrice";
            this.m_minimumSharePrice.Size = new System.Drawing.Size(56, 20);
            this.m_minimumSharePrice.TabIndex = 14;
            this.m_minimumSharePrice.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(16, 184);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(136, 23);
            this.label7.TabIndex = 13;
            this.label7.Text = "Minimum share price:";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_optimizationTab
            // 
            this.m_optimizationTab.Controls.Add(this.m_optimizationTabPage);
            this.m_optimizationTab.Controls.Add(this.m_emailTabPage);
            this.m_optimizationTab.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_optimizationTab.Location = new System.Drawing.Point(0, 0);
            this.m_optimizationTab.Name = "m_optimizationTab";
            this.m_optimizationTab.SelectedIndex = 0;
            this.m_optimizationTab.Size = new System.Drawing.Size(442, 256);
            this.m_optimizationTab.TabIndex = 16;
            // 
            // m_optimizationTabPage
            // 
            this.m_optimizationTabPage.Controls.Add(this.m_initialAllocationPerStock);
            this.m_optimizationTabPage.Controls.Add(this.label9);
            this.m_optimizationTabPage.Controls.Add(this.m_numberInitialTests);
            this.m_optimizationTabPage.Controls.Add(this.label3);
            this.m_optimizationTabPage.Controls.Add(this.m_minimumSharePrice);
            this.m_optimizationTabPage.Controls.Add(this.label2);
            this.m_optimizationTabPage.Controls.Add(this.m_generationSize);
            this.m_optimizationTabPage.Controls.Add(this.m_numberGenerations);
            this.m_optimizationTabPage.Controls.Add(this.label1);
            this.m_optimizationTabPage.Controls.Add(this.m_minimumAnnualReturn);
            this.m_optimizationTabPage.Controls.Add(this.label4);
            this.m_optimizationTabPage.Controls.Add(this.m_numberFinalTests);
            this.m_optimizationTabPage.Controls.Add(this.label5);
            this.m_optimizationTabPage.Controls.Add(this.m_minimumAnnualTrades);
            this.m_optimizationTabPage.Controls.Add(this.label6);
            this.m_optimizationTabPage.Controls.Add(this.label7);
            this.m_optimizationTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_optimizationTabPage.Name = "m_optimizationTabPage";
            this.m_optimizationTabPage.Size = new System.Drawing.Size(434, 230);
            this.m_optimizationTabPage.TabIndex = 0;
            this.m_optimizationTabPage.Text = "Optimization";
            // 
            // m_initialAllocationPerStock
            // 
            this.m_initialAllocationPerStock.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.m_initialAllocationPerStock.Location = new System.Drawing.Point(368, 16);
            this.m_initialAllocationPerStock.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.m_initialAllocationPerStock.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_initialAllocationPerStock.Name = "m_initialAllocationPerStock";
            this.m_initialAllocationPerStock.Size = new System.Drawing.Size(56, 20);
            this.m_initialAllocationPerStock.TabIndex = 16;
            this.m_initialAllocationPerStock.Value = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(232, 16);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(128, 23);
            this.label9.TabIndex = 15;
            this.label9.Text = "Initial allocation/stock:";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_emailTabPage
            // 
            this.m_emailTabPage.Controls.Add(this.label8);
            this.m_emailTabPage.Controls.Add(this.m_smtpTextBox);
            this.m_emailTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_emailTabPage.Name = "m_emailTabPage";
            this.m_emailTabPage.Size = new System.Drawing.Size(434, 230);
            this.m_emailTabPage.TabIndex = 1;
            this.m_emailTabPage.Text = "Email";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(16, 18);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(168, 16);
            this.label8.TabIndex = 1;
            this.label8.Text = "SMTP server hostname:";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_smtpTextBox
            // 
            this.m_smtpTextBox.Location = new System.Drawing.Point(192, 16);
            this.m_smtpTextBox.Name = "m_smtpTextBox";
            this.m_smtpTextBox.Size = new System.Drawing.Size(128, 20);
            this.m_smtpTextBox.TabIndex = 0;
            this.m_smtpTextBox.Text = "textBox1";
            // 
            // SettingsForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(442, 296);
            this.Controls.Add(this.m_optimizationTab);
            this.Controls.Add(this.m_okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowInTaskbar = false;
            this.Text = "Choose settings...";
            ((System.ComponentModel.ISupportInitialize)(this.m_numberGenerations)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_generationSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numberInitialTests)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_minimumAnnualReturn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numberFinalTests)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_minimumAnnualTrades)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_minimumSharePrice)).EndInit();
            this.m_optimizationTab.ResumeLayout(false);
            this.m_optimizationTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_initialAllocationPerStock)).EndInit();
            this.m_emailTabPage.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		private void m_okButton_Click(object sender, EventArgs e)
		{
			// Setting DialogResult before Close() makes ShowDialog report OK to the caller.
			DialogResult = DialogResult.OK;
			// The count spinners keep their default of zero decimal places, so these uint casts
			// drop no fraction, and their minimums keep every count at least 1.
			m_settings.SizeOfGeneration	                = (uint)m_generationSize.Value;
			m_settings.NumberOfGenerations              = (uint)m_numberGenerations.Value;
			m_settings.NumberInitialTrials              = (uint)m_numberInitialTests.Value;
			m_settings.NumberFinalTrials                = (uint)m_numberFinalTests.Value;
			// These spinners show two decimal places, so the value can be fractional, e.g. 0.5
			// trades per year, and the cast to float keeps it.
			m_settings.MinimumPercentUsable             = (float)m_minimumAnnualReturn.Value;
			m_settings.MinimumAnnualTrades              = (float)m_minimumAnnualTrades.Value;
			m_settings.MinimumSharePrice                = (float)m_minimumSharePrice.Value;
		    m_settings.InitialAllocationPerStock        = (float)m_initialAllocationPerStock.Value;
			m_settings.SmtpServer = m_smtpTextBox.Text;
			Close();
		}
	}
}
