/*
 * Collects free-text feedback and sends it to a server over TCP. If no SMTP server is set yet, the
 * settings dialog opens first. The message is then sent as BinaryFormatter-serialized strings: a
 * command, the username, and the text tagged with the product version. The code waits for an "ok"
 * reply and then sends "exit". Any failure is shown in a message box, and the form closes
 * afterwards unless the settings dialog was cancelled.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;

namespace MarketUpdater.Forms
{
	public class FeedbackForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button m_sendButton;
		private System.Windows.Forms.TextBox m_feedbackTextBox;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.Container components = null;

		public FeedbackForm()
		{
			InitializeComponent();
			// Selecting the placeholder text lets the first keystroke replace it; the box is the
			// form's active control, as Focus does nothing before the form is shown.
			this.ActiveControl = m_feedbackTextBox;
			m_feedbackTextBox.SelectAll();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if(components != null)
					components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_sendButton = new System.Windows.Forms.Button();
			this.m_feedbackTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// m_sendButton
			// 
			this.m_sendButton.Location = new System.Drawing.Point(224, 312);
			this.m_sendButton.Name = "m_sendButton";
			this.m_sendButton.TabIndex = 0;
			this.m_sendButton.Text = "Send";
			this.m_sendButton.Click += new System.EventHandler(this.m_sendButton_Click);
			// 
			// m_feedbackTextBox
			// 
			this.m_feedbackTextBox.Location = new System.Drawing.Point(16, 72);
			this.m_feedbackTextBox.Multiline = true;
			this.m_feedbackTextBox.Name = "m_feedbackTextBox";
			this.m_feedbackTextBox.Size = new System.Drawing.Size(496, 224);
			this.m_feedbackTextBox.TabIndex = 1;
			this.m_feedbackTextBox.Text = "<enter message here>";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(496, 56);
			this.label1.TabIndex = 2;
			this.label1.Text = "Send us feedback on the software and your experiences with it. Tell us what you l" +
				"ike and don\'t like and what broke or what you love or hate about it. Include your" +
				" email address if you would like a response. This goes to a decent human\'s email" +
				" inbox who answers them personally. Your email will not be spammed or bothered o" +
				"r sold.";
			// 
			// FeedbackForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(528, 350);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.m_feedbackTextBox);
			this.Controls.Add(this.m_sendButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FeedbackForm";
			this.Text = "Send us feedback...";
			this.ResumeLayout(false);
		}
		#endregion

		/// ugly messy synchronous code that is never used for anything apart from sending a feedback string.
		private void m_sendButton_Click(object sender, System.EventArgs args )
		{
			// Cancelling the settings dialog returns early and keeps the form open with the typed
			// message. On OK, sending goes ahead without checking the server again.
			if( App.Settings.SmtpServer == String.Empty )
			{
				SettingsForm settingsForm = new SettingsForm();
				settingsForm.Settings = App.Settings;
				settingsForm.CurrentPage = Forms.SettingsForm.SettingsPages.Email;
				DialogResult result = settingsForm.ShowDialog();
				
				if( result != DialogResult.OK )
					return;	
			}

			TcpClient client = null;
			try
			{
				// send the message
				string username  = MarketUpdater.Registration.GetUsername();
				// The product version goes on its own line so the server sees which build sent the
				// message.
				string feedback = m_feedbackTextBox.Text + "\r\n" +
					"(software version " + System.Windows.Forms.Application.ProductVersion + ")";
			
				client = Registration.ConnectToServer();

				// send the user info			
				NetworkStream stream = client.GetStream();
			
				BinaryFormatter serializer = new BinaryFormatter();

				// The server reads these three strings in this order: the command name, then the
				// username, then the message body.
				serializer.Serialize(stream, "sendFeedback");
				serializer.Serialize(stream, username);
				serializer.Serialize(stream, feedback);
			
				// wait for response that the server got this message
				string response = ReadSerializedString(stream);
				// Any reply other than exactly "ok" throws, so the server's reply text ends up in
				// the error box.
				if( response.CompareTo("ok") != 0 )
					throw new Exception( "The server did not take the feedback: " + response );

				serializer.Serialize(stream, "exit");

				client.Close();

				MessageBox.Show( "Feedback received and will addressed within 24 hours." );	
			}
			catch(Exception ex)
			{
				MessageBox.Show( "Unable to send message: " + ex.ToString() );	
			}
			finally
			{
				// Closes the connection when an exception skipped the close inside the try block.
				if( client != null )
					client.Close();
			}

			// Reached after success and after failure alike, so the typed text is lost when
			// sending fails.
			this.Close();
			return;		
		}

		/// reads a single string written by a BinaryFormatter: header record, string record and end record.
		private static string ReadSerializedString(System.IO.Stream stream)
		{
			// Passing leaveOpen as true keeps the network stream usable for the "exit" write that
			// follows. The layout read here follows the binary format: record 0 is the stream
			// header with four int32 fields, record 6 is a string with an int32 object id and a
			// length-prefixed UTF-8 value, and record 11 ends the message. Any other record type,
			// such as a reference to an earlier string, throws.
			System.IO.BinaryReader reader = new System.IO.BinaryReader(stream, System.Text.Encoding.UTF8, true);

			if( reader.ReadByte() != 0 )
				throw new System.Runtime.Serialization.SerializationException("Unexpected response from server.");
			reader.ReadInt32();
			reader.ReadInt32();
			reader.ReadInt32();
			reader.ReadInt32();

			if( reader.ReadByte() != 6 )
				throw new System.Runtime.Serialization.SerializationException("Unexpected response from server.");
			reader.ReadInt32();
			string value = reader.ReadString();

			if( reader.ReadByte() != 11 )
				throw new System.Runtime.Serialization.SerializationException("Unexpected response from server.");

			return value;
		}
	}
}
