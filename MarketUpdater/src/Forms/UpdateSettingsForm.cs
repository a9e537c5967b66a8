/*
 * Edits the date range and the nightly flag in the OptimizationSettings object that App holds. The
 * constructor copies them into paired radio buttons and date pickers, and only OK writes them
 * back, so Cancel needs no undo. Each end of the range is either the maximum available or a fixed
 * day, and a picker is enabled only while its fixed choice is selected.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace MarketUpdater.Forms
{
	/// <summary>
	/// Shown before an update: the range of dates to download and whether to update every night.
	/// OK writes them into App.Settings and computes the market calendar again, and the update
	/// runs; Cancel changes nothing and stops it.
	/// </summary>
	public class UpdateSettingsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox m_startGroupBox;
		private System.Windows.Forms.RadioButton m_maximumStartRadioButton;
		private System.Windows.Forms.RadioButton m_fixedStartRadioButton;
		private System.Windows.Forms.DateTimePicker m_fixedStartDateTimePicker;
		private System.Windows.Forms.GroupBox m_endGroupBox;
		private System.Windows.Forms.RadioButton m_maximumEndRadioButton;
		private System.Windows.Forms.RadioButton m_fixedEndRadioButton;
		private System.Windows.Forms.DateTimePicker m_fixedEndDateTimePicker;
		private System.Windows.Forms.CheckBox m_updateNightlyCheckBox;
		private System.Windows.Forms.Button m_okButton;
		private System.Windows.Forms.Button m_cancelButton;
		private System.ComponentModel.Container components = null;

		public UpdateSettingsForm()
		{
			InitializeComponent();

			OptimizationSettings settings = App.Settings;
			m_maximumStartRadioButton.Checked = settings.MaximumStartDate;
			m_fixedStartRadioButton.Checked = !settings.MaximumStartDate;
			m_fixedStartDateTimePicker.Value = settings.FixedStartDate;
			m_maximumEndRadioButton.Checked = settings.MaximumEndDate;
			m_fixedEndRadioButton.Checked = !settings.MaximumEndDate;
			m_fixedEndDateTimePicker.Value = settings.FixedEndDate;
			m_updateNightlyCheckBox.Checked = settings.UpdateNightly;
			// Set here as well as in the handler, because CheckedChanged fires only when Checked
			// actually changes, and a fixed button may stay at its default false.
			m_fixedStartDateTimePicker.Enabled = m_fixedStartRadioButton.Checked;
			m_fixedEndDateTimePicker.Enabled = m_fixedEndRadioButton.Checked;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			this.m_startGroupBox = new System.Windows.Forms.GroupBox();
			this.m_maximumStartRadioButton = new System.Windows.Forms.RadioButton();
			this.m_fixedStartRadioButton = new System.Windows.Forms.RadioButton();
			this.m_fixedStartDateTimePicker = new System.Windows.Forms.DateTimePicker();
			this.m_endGroupBox = new System.Windows.Forms.GroupBox();
			this.m_maximumEndRadioButton = new System.Windows.Forms.RadioButton();
			this.m_fixedEndRadioButton = new System.Windows.Forms.RadioButton();
			this.m_fixedEndDateTimePicker = new System.Windows.Forms.DateTimePicker();
			this.m_updateNightlyCheckBox = new System.Windows.Forms.CheckBox();
			this.m_okButton = new System.Windows.Forms.Button();
			this.m_cancelButton = new System.Windows.Forms.Button();
			this.m_startGroupBox.SuspendLayout();
			this.m_endGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_startGroupBox
			// 
			this.m_startGroupBox.Controls.Add(this.m_fixedStartDateTimePicker);
			this.m_startGroupBox.Controls.Add(this.m_fixedStartRadioButton);
			this.m_startGroupBox.Controls.Add(this.m_maximumStartRadioButton);
			this.m_startGroupBox.Location = new System.Drawing.Point(8, 8);
			this.m_startGroupBox.Name = "m_startGroupBox";
			this.m_startGroupBox.Size = new System.Drawing.Size(280, 72);
			this.m_startGroupBox.TabIndex = 0;
			this.m_startGroupBox.TabStop = false;
			this.m_startGroupBox.Text = "Start date";
			// 
			// m_maximumStartRadioButton
			// 
			this.m_maximumStartRadioButton.Location = new System.Drawing.Point(16, 18);
			this.m_maximumStartRadioButton.Name = "m_maximumStartRadioButton";
			this.m_maximumStartRadioButton.Size = new System.Drawing.Size(248, 20);
			this.m_maximumStartRadioButton.TabIndex = 0;
			this.m_maximumStartRadioButton.Text = "Earliest available";
			// 
			// m_fixedStartRadioButton
			// 
			this.m_fixedStartRadioButton.Location = new System.Drawing.Point(16, 42);
			this.m_fixedStartRadioButton.Name = "m_fixedStartRadioButton";
			this.m_fixedStartRadioButton.Size = new System.Drawing.Size(96, 20);
			this.m_fixedStartRadioButton.TabIndex = 1;
			this.m_fixedStartRadioButton.Text = "From:";
			this.m_fixedStartRadioButton.CheckedChanged += new System.EventHandler(this.m_fixedRadioButton_CheckedChanged);
			// 
			// m_fixedStartDateTimePicker
			// 
			this.m_fixedStartDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.m_fixedStartDateTimePicker.Location = new System.Drawing.Point(120, 42);
			this.m_fixedStartDateTimePicker.Name = "m_fixedStartDateTimePicker";
			this.m_fixedStartDateTimePicker.Size = new System.Drawing.Size(144, 20);
			this.m_fixedStartDateTimePicker.TabIndex = 2;
			// 
			// m_endGroupBox
			// 
			this.m_endGroupBox.Controls.Add(this.m_fixedEndDateTimePicker);
			this.m_endGroupBox.Controls.Add(this.m_fixedEndRadioButton);
			this.m_endGroupBox.Controls.Add(this.m_maximumEndRadioButton);
			this.m_endGroupBox.Location = new System.Drawing.Point(8, 88);
			this.m_endGroupBox.Name = "m_endGroupBox";
			this.m_endGroupBox.Size = new System.Drawing.Size(280, 72);
			this.m_endGroupBox.TabIndex = 1;
			this.m_endGroupBox.TabStop = false;
			this.m_endGroupBox.Text = "End date";
			// 
			// m_maximumEndRadioButton
			// 
			this.m_maximumEndRadioButton.Location = new System.Drawing.Point(16, 18);
			this.m_maximumEndRadioButton.Name = "m_maximumEndRadioButton";
			this.m_maximumEndRadioButton.Size = new System.Drawing.Size(248, 20);
			this.m_maximumEndRadioButton.TabIndex = 0;
			this.m_maximumEndRadioButton.Text = "Latest available";
			// 
			// m_fixedEndRadioButton
			// 
			this.m_fixedEndRadioButton.Location = new System.Drawing.Point(16, 42);
			this.m_fixedEndRadioButton.Name = "m_fixedEndRadioButton";
			this.m_fixedEndRadioButton.Size = new System.Drawing.Size(96, 20);
			this.m_fixedEndRadioButton.TabIndex = 1;
			this.m_fixedEndRadioButton.Text = "Until:";
			this.m_fixedEndRadioButton.CheckedChanged += new System.EventHandler(this.m_fixedRadioButton_CheckedChanged);
			// 
			// m_fixedEndDateTimePicker
			// 
			this.m_fixedEndDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.m_fixedEndDateTimePicker.Location = new System.Drawing.Point(120, 42);
			this.m_fixedEndDateTimePicker.Name = "m_fixedEndDateTimePicker";
			this.m_fixedEndDateTimePicker.Size = new System.Drawing.Size(144, 20);
			this.m_fixedEndDateTimePicker.TabIndex = 2;
			// 
			// m_updateNightlyCheckBox
			// 
			this.m_updateNightlyCheckBox.Location = new System.Drawing.Point(24, 168);
			this.m_updateNightlyCheckBox.Name = "m_updateNightlyCheckBox";
			this.m_updateNightlyCheckBox.Size = new System.Drawing.Size(256, 20);
			this.m_updateNightlyCheckBox.TabIndex = 2;
			this.m_updateNightlyCheckBox.Text = "Update every night after the close";
			// 
			// m_okButton
			// 
			this.m_okButton.Location = new System.Drawing.Point(136, 200);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new System.Drawing.Size(72, 24);
			this.m_okButton.TabIndex = 3;
			this.m_okButton.Text = "OK";
			this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_cancelButton.Location = new System.Drawing.Point(216, 200);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new System.Drawing.Size(72, 24);
			this.m_cancelButton.TabIndex = 4;
			this.m_cancelButton.Text = "Cancel";
			// 
			// UpdateSettingsForm
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new System.Drawing.Size(296, 232);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.m_updateNightlyCheckBox);
			this.Controls.Add(this.m_endGroupBox);
			this.Controls.Add(this.m_startGroupBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdateSettingsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Update settings";
			this.m_startGroupBox.ResumeLayout(false);
			this.m_endGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void m_fixedRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			// Wired only to the fixed buttons; choosing a maximum button unchecks the fixed one in
			// the same group, which raises this event too.
			m_fixedStartDateTimePicker.Enabled = m_fixedStartRadioButton.Checked;
			m_fixedEndDateTimePicker.Enabled = m_fixedEndRadioButton.Checked;
		}

		private void m_okButton_Click(object sender, System.EventArgs e)
		{
			// Compares whole days, and only when both ends are fixed. The same day for both ends
			// is rejected too, since the start must be strictly earlier.
			if (m_fixedStartRadioButton.Checked && m_fixedEndRadioButton.Checked &&
				m_fixedStartDateTimePicker.Value.Date >= m_fixedEndDateTimePicker.Value.Date)
			{
				MessageBox.Show(this, "The start date must come before the end date.", Text);
				return;
			}

			// This is the object App saves when the main window closes, so the changes persist
			// without further calls.
			OptimizationSettings settings = App.Settings;
			settings.MaximumStartDate = m_maximumStartRadioButton.Checked;
			// The fixed dates are saved even when the maximum is chosen, so the picked days come
			// back next time; .Date drops the time of day.
			settings.FixedStartDate = m_fixedStartDateTimePicker.Value.Date;
			settings.MaximumEndDate = m_maximumEndRadioButton.Checked;
			settings.FixedEndDate = m_fixedEndDateTimePicker.Value.Date;
			settings.UpdateNightly = m_updateNightlyCheckBox.Checked;

			// The calendar was read with the old dates, and perhaps on an earlier day.
			Cursor = Cursors.WaitCursor;
			MarketCalendar.UpdateCalendar();
			Cursor = Cursors.Default;

			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
