/*
 * Lets the user switch e-mail distribution on or off for one strategy, pick its recipients from an
 * application-wide list of known addresses, add addresses to that list and send a test e-mail at
 * once. The Strategy setter stores the strategy, copies its Distribution.Enabled flag onto the
 * controls and rebuilds the checked list from App.Settings.KnownEmails. Ticking items edits the
 * strategy's Recipients, while the add button edits only the shared known list. Handlers that use
 * m_strategy rely on Strategy having been set first.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using Evolution;
using Utilities;

namespace MarketUpdater.Controls
{
	public class DistributionControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.CheckedListBox m_recipientListBox;
		private System.Windows.Forms.CheckBox m_sendEmailCheckBox;
		private System.Windows.Forms.Button m_addRecipientButton;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox m_newRecipientTextBox;
		private System.Windows.Forms.GroupBox m_schedulingGroupBox;
		private System.Windows.Forms.Button m_sendNowButton;
		
		private System.ComponentModel.Container components = null;
		private Trading.TestHarness m_strategy = null;

		public Trading.TestHarness Strategy
		{
			set
			{
				// Stored before UpdateRecipients runs, so the check marks reflect this strategy's
				// recipients.
				m_strategy = value;
				
				m_sendEmailCheckBox.Checked =
				m_schedulingGroupBox.Enabled =
				m_recipientListBox.Enabled =
				m_sendNowButton.Enabled = m_strategy.Distribution.Enabled;

				UpdateRecipients();
			}
		}
		
		public DistributionControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// No strategy is set yet, so every known address is listed unchecked.
			UpdateRecipients();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_recipientListBox = new System.Windows.Forms.CheckedListBox();
			this.m_sendEmailCheckBox = new System.Windows.Forms.CheckBox();
			this.m_schedulingGroupBox = new System.Windows.Forms.GroupBox();
			this.m_newRecipientTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_addRecipientButton = new System.Windows.Forms.Button();
			this.m_sendNowButton = new System.Windows.Forms.Button();
			this.m_schedulingGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_recipientListBox
			// 
			this.m_recipientListBox.CheckOnClick = true;
			this.m_recipientListBox.Location = new System.Drawing.Point(16, 48);
			this.m_recipientListBox.Name = "m_recipientListBox";
			this.m_recipientListBox.Size = new System.Drawing.Size(144, 124);
			this.m_recipientListBox.TabIndex = 0;
			this.m_recipientListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.m_recipientListBox_ItemCheck);
			// 
			// m_sendEmailCheckBox
			// 
			this.m_sendEmailCheckBox.Location = new System.Drawing.Point(8, 8);
			this.m_sendEmailCheckBox.Name = "m_sendEmailCheckBox";
			this.m_sendEmailCheckBox.Size = new System.Drawing.Size(216, 24);
			this.m_sendEmailCheckBox.TabIndex = 1;
			this.m_sendEmailCheckBox.Text = "Send email after every market close";
			this.m_sendEmailCheckBox.Click += new System.EventHandler(this.m_sendEmailCheckBox_Click);
			// 
			// m_schedulingGroupBox
			// 
			this.m_schedulingGroupBox.Controls.Add(this.m_newRecipientTextBox);
			this.m_schedulingGroupBox.Controls.Add(this.label1);
			this.m_schedulingGroupBox.Controls.Add(this.m_addRecipientButton);
			this.m_schedulingGroupBox.Controls.Add(this.m_recipientListBox);
			this.m_schedulingGroupBox.Location = new System.Drawing.Point(8, 40);
			this.m_schedulingGroupBox.Name = "m_schedulingGroupBox";
			this.m_schedulingGroupBox.Size = new System.Drawing.Size(376, 208);
			this.m_schedulingGroupBox.TabIndex = 2;
			this.m_schedulingGroupBox.TabStop = false;
			this.m_schedulingGroupBox.Text = "Configuration";
			// 
			// m_newRecipientTextBox
			// 
			this.m_newRecipientTextBox.Location = new System.Drawing.Point(184, 80);
			this.m_newRecipientTextBox.Name = "m_newRecipientTextBox";
			this.m_newRecipientTextBox.Size = new System.Drawing.Size(168, 20);
			this.m_newRecipientTextBox.TabIndex = 3;
			this.m_newRecipientTextBox.Text = "<enter email address>";
			this.m_newRecipientTextBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_newRecipientTextBox_MouseDown);
			this.m_newRecipientTextBox.TextChanged += new System.EventHandler(this.m_newRecipientTextBox_TextChanged);
			this.m_newRecipientTextBox.Enter += new System.EventHandler(this.m_newRecipientTextBox_Enter);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(160, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Send email to these recipients:";
			// 
			// m_addRecipientButton
			// 
			this.m_addRecipientButton.Location = new System.Drawing.Point(184, 104);
			this.m_addRecipientButton.Name = "m_addRecipientButton";
			this.m_addRecipientButton.Size = new System.Drawing.Size(168, 23);
			this.m_addRecipientButton.TabIndex = 1;
			this.m_addRecipientButton.Text = "Add email address";
			this.m_addRecipientButton.Click += new System.EventHandler(this.m_addRecipientButton_Click);
			// 
			// m_sendNowButton
			// 
			this.m_sendNowButton.Location = new System.Drawing.Point(248, 8);
			this.m_sendNowButton.Name = "m_sendNowButton";
			this.m_sendNowButton.Size = new System.Drawing.Size(128, 23);
			this.m_sendNowButton.TabIndex = 3;
			this.m_sendNowButton.Text = "Send test email now";
			this.m_sendNowButton.Click += new System.EventHandler(this.m_sendNowButton_Click);
			// 
			// DistributionControl
			// 
			this.Controls.Add(this.m_sendNowButton);
			this.Controls.Add(this.m_schedulingGroupBox);
			this.Controls.Add(this.m_sendEmailCheckBox);
			this.Name = "DistributionControl";
			this.Size = new System.Drawing.Size(416, 280);
			this.m_schedulingGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public void UpdateRecipients()
		{
			// The list is rebuilt from scratch, so each known address is checked only if the
			// current strategy already lists it.
			m_recipientListBox.Items.Clear();
			
			foreach (string email in App.Settings.KnownEmails)
			{
				bool ischecked = m_strategy != null && m_strategy.Distribution.Recipients.Contains(email);
				m_recipientListBox.Items.Add(email, ischecked ? CheckState.Checked : CheckState.Unchecked);
			}
		}
		
		private void m_newRecipientTextBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_newRecipientTextBox.SelectAll();
		}
		
		private void m_newRecipientTextBox_Enter(object sender, System.EventArgs args)
		{
			m_newRecipientTextBox.SelectAll();
		}

		private void m_addRecipientButton_Click(object sender, System.EventArgs args)
		{
			// The placeholder is no address, so Add leaves the list as it is.
			if (m_newRecipientTextBox.Text != "<enter email address>" && !App.Settings.KnownEmails.Contains(m_newRecipientTextBox.Text))
				App.Settings.KnownEmails.Add(m_newRecipientTextBox.Text);

			// Resetting to the placeholder raises TextChanged, which leaves the add button
			// enabled.
			m_newRecipientTextBox.Text = "<enter email address>";

			UpdateRecipients();
		}

		private void m_newRecipientTextBox_TextChanged(object sender, System.EventArgs args)
		{
			// Only empty text disables the button; the placeholder text still enables it.
			m_addRecipientButton.Enabled = (m_newRecipientTextBox.Text != String.Empty);
		}

		private void m_sendEmailCheckBox_Click(object sender, System.EventArgs args)
		{
			// The checkbox drives the strategy flag and the enabled state of the other controls,
			// the reverse of what the Strategy setter does.
			m_strategy.Distribution.Enabled =
				m_schedulingGroupBox.Enabled =
				m_recipientListBox.Enabled =
				m_sendNowButton.Enabled =
				m_sendEmailCheckBox.Checked;
		}

		private void m_recipientListBox_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs args)
		{
			// NewValue is the state about to be applied, so the item's current check state is not
			// read.
			string email = m_recipientListBox.Items[args.Index] as string;

			if (args.NewValue == CheckState.Checked)
			{
				// The Contains checks keep Recipients free of duplicates.
				if (!m_strategy.Distribution.Recipients.Contains(email))
					m_strategy.Distribution.Recipients.Add(email);
			}
			else
			{
				if (m_strategy.Distribution.Recipients.Contains(email))
					m_strategy.Distribution.Recipients.Remove(email);
			}
		}

		private void m_sendNowButton_Click(object sender, System.EventArgs e)
		{
			// The single action is queued and handed to the shared test queue.
			Queue actions = new Queue();
			actions.Enqueue(new TestActionDistributePerformance(m_strategy));
			MainForm.TestQueue.StartProcessing(actions);
		}
	}
}
