/*
 * Borderless splash-style form that reports the user's registration state and walks an
 * unregistered user through a two-step email registration. Each time the form is activated it
 * shows a status message and calls ShowStatus, which reads the registration level and invocation
 * count. Registered and full users see a message for four seconds before the form closes with OK.
 * Unregistered users can request a password by email, then paste it to be checked and stored, or
 * leave through the register-later button, whose DialogResult depends on whether their run limit
 * has been exceeded.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace MarketUpdater.Forms
{
	public class InitialRegistrationForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label m_label1;
		private System.Windows.Forms.Button m_stepOneButton;
		private System.Windows.Forms.TextBox m_emailAddress;
		private System.Windows.Forms.Button m_stepTwoButton;
		private System.Windows.Forms.GroupBox m_stepOneGroupBox;
		private System.Windows.Forms.GroupBox m_stepTwoGroupBox;
		private System.Windows.Forms.TextBox m_passwordTextBox;
		private System.Windows.Forms.Button m_registerLaterButton;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Starts true and is cleared only when an unregistered user has exceeded the allowed runs;
		/// it decides whether register-later returns OK or Cancel.
		/// </summary>
		private bool m_okToProceed = true;

		public InitialRegistrationForm()
		{
			InitializeComponent();
			
			// Prefills both boxes from stored registration data before the TextChanged handlers
			// are attached, so the prefill itself does not enable Step 1 or reveal Step 2.
			this.m_emailAddress.Text = Registration.GetUsername();
			this.m_passwordTextBox.Text = Registration.GetPassword();

			this.m_emailAddress.TextChanged += new EventHandler(m_emailAddress_TextChanged);
			this.m_passwordTextBox.TextChanged += new EventHandler(m_passwordTextBox_TextChanged);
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(InitialRegistrationForm));
			this.m_label1 = new System.Windows.Forms.Label();
			this.m_stepOneButton = new System.Windows.Forms.Button();
			this.m_emailAddress = new System.Windows.Forms.TextBox();
			this.m_stepOneGroupBox = new System.Windows.Forms.GroupBox();
			this.m_stepTwoGroupBox = new System.Windows.Forms.GroupBox();
			this.m_passwordTextBox = new System.Windows.Forms.TextBox();
			this.m_stepTwoButton = new System.Windows.Forms.Button();
			this.m_registerLaterButton = new System.Windows.Forms.Button();
			this.m_stepOneGroupBox.SuspendLayout();
			this.m_stepTwoGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_label1
			// 
			this.m_label1.BackColor = System.Drawing.Color.Transparent;
			this.m_label1.Location = new System.Drawing.Point(216, 96);
			this.m_label1.Name = "m_label1";
			this.m_label1.Size = new System.Drawing.Size(232, 56);
			this.m_label1.TabIndex = 0;
			this.m_label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// m_stepOneButton
			// 
			this.m_stepOneButton.Enabled = false;
			this.m_stepOneButton.Location = new System.Drawing.Point(168, 16);
			this.m_stepOneButton.Name = "m_stepOneButton";
			this.m_stepOneButton.Size = new System.Drawing.Size(64, 23);
			this.m_stepOneButton.TabIndex = 1;
			this.m_stepOneButton.Text = "Step 1";
			this.m_stepOneButton.Click += new EventHandler(m_stepOneButton_Click);
			// 
			// m_emailAddress
			// 
			this.m_emailAddress.Location = new System.Drawing.Point(8, 16);
			this.m_emailAddress.Name = "m_emailAddress";
			this.m_emailAddress.Size = new System.Drawing.Size(152, 20);
			this.m_emailAddress.TabIndex = 2;
			this.m_emailAddress.Text = "<enter email here>";
			// 
			// m_stepOneGroupBox
			// 
			this.m_stepOneGroupBox.BackColor = System.Drawing.Color.Transparent;
			this.m_stepOneGroupBox.Controls.Add(this.m_emailAddress);
			this.m_stepOneGroupBox.Controls.Add(this.m_stepOneButton);
			this.m_stepOneGroupBox.Location = new System.Drawing.Point(216, 192);
			this.m_stepOneGroupBox.Name = "m_stepOneGroupBox";
			this.m_stepOneGroupBox.Size = new System.Drawing.Size(240, 48);
			this.m_stepOneGroupBox.TabIndex = 4;
			this.m_stepOneGroupBox.TabStop = false;
			this.m_stepOneGroupBox.Text = "Step 1. Register for free by email:";
			// 
			// m_stepTwoGroupBox
			// 
			this.m_stepTwoGroupBox.BackColor = System.Drawing.Color.Transparent;
			this.m_stepTwoGroupBox.Controls.Add(this.m_passwordTextBox);
			this.m_stepTwoGroupBox.Controls.Add(this.m_stepTwoButton);
			this.m_stepTwoGroupBox.Location = new System.Drawing.Point(216, 248);
			this.m_stepTwoGroupBox.Name = "m_stepTwoGroupBox";
			this.m_stepTwoGroupBox.Size = new System.Drawing.Size(240, 48);
			this.m_stepTwoGroupBox.TabIndex = 5;
			this.m_stepTwoGroupBox.TabStop = false;
			this.m_stepTwoGroupBox.Text = "Step 2. Check email and paste password:";
			this.m_stepTwoGroupBox.Visible = false;
			// 
			// m_passwordTextBox
			// 
			this.m_passwordTextBox.Location = new System.Drawing.Point(8, 16);
			this.m_passwordTextBox.Name = "m_passwordTextBox";
			this.m_passwordTextBox.Size = new System.Drawing.Size(152, 20);
			this.m_passwordTextBox.TabIndex = 2;
			this.m_passwordTextBox.Text = "<paste password here>";
			// 
			// m_stepTwoButton
			// 
			this.m_stepTwoButton.Enabled = false;
			this.m_stepTwoButton.Location = new System.Drawing.Point(168, 16);
			this.m_stepTwoButton.Name = "m_stepTwoButton";
			this.m_stepTwoButton.Size = new System.Drawing.Size(64, 23);
			this.m_stepTwoButton.TabIndex = 1;
			this.m_stepTwoButton.Text = "Step 2";
			this.m_stepTwoButton.Click += new EventHandler(m_stepTwoButton_Click);
			// 
			// m_registerLaterButton
			// 
			this.m_registerLaterButton.BackColor = System.Drawing.Color.Transparent;
			this.m_registerLaterButton.Location = new System.Drawing.Point(280, 160);
			this.m_registerLaterButton.Name = "m_registerLaterButton";
			this.m_registerLaterButton.Size = new System.Drawing.Size(104, 23);
			this.m_registerLaterButton.TabIndex = 6;
			this.m_registerLaterButton.Text = "I\'ll register later";
			this.m_registerLaterButton.Visible = false;
			this.m_registerLaterButton.Click += new System.EventHandler(this.m_registerLaterButton_Click);
			// 
			// InitialRegistrationForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(472, 318);
			this.Controls.Add(this.m_registerLaterButton);
			this.Controls.Add(this.m_stepTwoGroupBox);
			this.Controls.Add(this.m_stepOneGroupBox);
			this.Controls.Add(this.m_label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "InitialRegistrationForm";
			this.Text = "Step 1. Register by email:";
			this.Activated += new EventHandler(InitialRegistrationForm_Activated);
			this.m_stepOneGroupBox.ResumeLayout(false);
			this.m_stepTwoGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Called from the Activated handler; chooses the message and visible controls by
		/// registration level, and for registered levels also ends the dialog with OK.
		/// </summary>
		void ShowStatus()
		{
			switch ( Registration.RegistrationLevel )
			{
				case Registration.RegistrationLevels.Unregistered:
				{
					int numLoads = Registration.GetNumInvocations();

					// With an allowance of 10, a count of 7 shows "you may run 3 more times" and a
					// count of 11 blocks; a count equal to the allowance still takes the else
					// branch and reports 0 remaining.
					if ( numLoads > Registration.NumUnregisteredInvocationsAllowed )
					{
						this.m_label1.Text = String.Format("You have exceeded the limit of unregistered runs ({0}) of this software. Please register to continue.", Registration.NumUnregisteredInvocationsAllowed);
						m_okToProceed = false; // the application is blocked for unregistered users at this point
						this.m_registerLaterButton.Visible = true;
						Thread.Sleep(4000);
					}
					else
					{
						this.m_label1.Text = String.Format("Unregistered software: you may run {0} more times before you must register.", Registration.NumUnregisteredInvocationsAllowed - numLoads);
						this.m_registerLaterButton.Visible = true;
					}
				}
					break;

				case Registration.RegistrationLevels.RegisteredUser:
				{
					this.m_label1.Text = String.Format("You are a registered user; thank you for registering and using this product {0} times. Consider upgrading to the full version to get advance notice of recommendations.", Registration.GetNumInvocations());
					this.m_registerLaterButton.Visible = false;
					this.m_stepOneGroupBox.Visible = false;
					this.m_stepTwoGroupBox.Visible = false;
					// Forces the label and hidden group boxes to repaint now, since the sleep
					// below blocks the UI thread and nothing would be drawn during it.
					this.Refresh();
					Thread.Sleep(4000);
					this.DialogResult = DialogResult.OK;
					Close();
				}
					break;

				case Registration.RegistrationLevels.FullUser:
				{
					this.m_label1.Text = String.Format("You are a full registered user. Thank you for using torvoRia {0} times. Please send your feedback to improve our product.", Registration.GetNumInvocations());
					this.m_registerLaterButton.Visible = false;
					this.m_stepOneGroupBox.Visible = false;
					this.m_stepTwoGroupBox.Visible = false;
					this.Refresh();
					Thread.Sleep(4000);
					this.DialogResult = DialogResult.OK;
					Close();
				}
					break;

				default:
					// Any level not handled above stops the form with an exception naming that
					// level.
					throw new ApplicationException(String.Format("unknown registration level ({0})!", Registration.RegistrationLevel.ToString()));
			}
		}

		private void m_stepOneButton_Click(object sender, EventArgs e)
		{
			// The message shown depends only on the boolean returned for the typed address.
			if ( Registration.RequestPassword(this.m_emailAddress.Text) )
			{
				MessageBox.Show(this, "A password has been successfully mailed to your inbox.\nPlease check your mail, copy the registration code,\nand paste into the box in Step 2.", "Success!", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show(this, "The server was unable to provide a password at this time.\nPlease email support@torvoria.example directly for a registration code.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void m_stepTwoButton_Click(object sender, EventArgs e)
		{
			// Checked against the RegisteredUser level; only on success are the address and
			// password stored, so a failed attempt leaves stored data unchanged.
			if ( Registration.CheckRegistration(this.m_emailAddress.Text, this.m_passwordTextBox.Text, Registration.RegistrationLevels.RegisteredUser ))
			{
				MessageBox.Show(this, "Your registration has been processed.\nYou will not have to log in again.\nThank you and enjoy using the software!", "Success!", MessageBoxButtons.OK, MessageBoxIcon.Information);
				Registration.StoreRegistration(this.m_emailAddress.Text, this.m_passwordTextBox.Text, Registration.RegistrationLevels.RegisteredUser);

				this.DialogResult = DialogResult.OK;
				Close();
			}
			else
			{
				MessageBox.Show(this, "Invalid login.\nPlease email support@torvoria.example directly for assistance.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void m_registerLaterButton_Click(object sender, System.EventArgs e)
		{
			// Unregistered users still within their run allowance continue with OK; those over the
			// limit get Cancel.
			this.DialogResult = m_okToProceed ? DialogResult.OK : DialogResult.Cancel;
			Close();
		}

		private void m_emailAddress_TextChanged(object sender, EventArgs e)
		{
			// Any edit of the address enables Step 1 and reveals the Step 2 group, which stays
			// hidden until then.
			this.m_stepOneButton.Enabled = true;
			this.m_stepTwoGroupBox.Visible = true;
			
		}

		private void m_passwordTextBox_TextChanged(object sender, EventArgs e)
		{
			this.m_stepTwoButton.Enabled = true; 
		}

		/// <summary>
		/// Activated can fire more than once, for example after a message box closes, and each time
		/// the status check and message update run again.
		/// </summary>
		private void InitialRegistrationForm_Activated(object sender, EventArgs e)
		{
			this.m_label1.Text = "Retrieving registration status from server...";
			this.Refresh();
			ShowStatus();
		}
	}
}
