/*
 * Lists the names of the Indices values in a list box and turns the selected name back into an
 * enum value through Index. OK and a double-click on the list both close the dialog with OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Markets;

namespace MarketUpdater.Forms
{
	/// <summary>
	/// Picks one of the market indices whose members make a new index folder.
	/// </summary>
	public class SelectIndexForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox m_listBox;
		private System.Windows.Forms.Button m_okButton;
		private System.Windows.Forms.Button m_cancelButton;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The index selected when OK was clicked.
		/// </summary>
		public Indices Index
		{
			// Enum.Parse turns the displayed name back into its value, so the list can hold plain
			// strings.
			get { return (Indices)Enum.Parse(typeof(Indices), (string)m_listBox.SelectedItem); }
		}

		public SelectIndexForm()
		{
			InitializeComponent();

			// By name, since Maximum is only another name for the last index.
			foreach (string name in Enum.GetNames(typeof(Indices)))
			{
				if (name != "Maximum")
				{
					m_listBox.Items.Add(name);
				}
			}
			// Selecting the first entry up front gives Index an item to parse even when OK is
			// pressed without a click.
			m_listBox.SelectedIndex = 0;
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
			this.m_listBox = new System.Windows.Forms.ListBox();
			this.m_okButton = new System.Windows.Forms.Button();
			this.m_cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_listBox
			// 
			this.m_listBox.Location = new System.Drawing.Point(8, 8);
			this.m_listBox.Name = "m_listBox";
			this.m_listBox.Size = new System.Drawing.Size(224, 225);
			this.m_listBox.TabIndex = 0;
			this.m_listBox.DoubleClick += new System.EventHandler(this.m_okButton_Click);
			// 
			// m_okButton
			// 
			this.m_okButton.Location = new System.Drawing.Point(80, 240);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new System.Drawing.Size(72, 24);
			this.m_okButton.TabIndex = 1;
			this.m_okButton.Text = "OK";
			this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_cancelButton.Location = new System.Drawing.Point(160, 240);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new System.Drawing.Size(72, 24);
			this.m_cancelButton.TabIndex = 2;
			this.m_cancelButton.Text = "Cancel";
			// 
			// SelectIndexForm
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new System.Drawing.Size(240, 272);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.m_listBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectIndexForm";
			this.ShowInTaskbar = false;
			this.Text = "New index folder...";
			this.ResumeLayout(false);

		}
		#endregion

		private void m_okButton_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
