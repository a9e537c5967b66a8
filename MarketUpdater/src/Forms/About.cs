/*
 * Shows a window with a background image, the running product version and a link that opens the
 * vendor web site through the shell. Clicking the form background closes it, since the control box
 * is turned off.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace MarketUpdater.Forms
{
	public class About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.LinkLabel m_websiteLink;
		private System.Windows.Forms.Label m_versionLabel;
		private System.ComponentModel.Container components = null;

		public About()
		{
			InitializeComponent();
			
			// The designer's "X.X.X" placeholder is replaced with the real product version. This
			// must come after InitializeComponent, because the label is created there.
			m_versionLabel.Text = String.Format("software version {0}",
				System.Windows.Forms.Application.ProductVersion);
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
		
		///<summary> 
		///Required method for Designer support - do not modify 
		///the contents of this method with the code editor.
		///</summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(About));
			this.m_websiteLink = new System.Windows.Forms.LinkLabel();
			this.m_versionLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// m_websiteLink
			// 
			this.m_websiteLink.BackColor = System.Drawing.Color.Transparent;
			this.m_websiteLink.Location = new System.Drawing.Point(216, 160);
			this.m_websiteLink.Name = "m_websiteLink";
			this.m_websiteLink.Size = new System.Drawing.Size(232, 24);
			this.m_websiteLink.TabIndex = 0;
			this.m_websiteLink.TabStop = true;
			this.m_websiteLink.Text = "www.vendor-site.example";
			this.m_websiteLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.m_websiteLink.VisitedLinkColor = System.Drawing.Color.Blue;
			this.m_websiteLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_websiteLink_LinkClicked);
			// 
			// m_versionLabel
			// 
			this.m_versionLabel.Location = new System.Drawing.Point(216, 128);
			this.m_versionLabel.Name = "m_versionLabel";
			this.m_versionLabel.Size = new System.Drawing.Size(232, 23);
			this.m_versionLabel.TabIndex = 1;
			this.m_versionLabel.Text = "software version X.X.X";
			this.m_versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// About
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(472, 317);
			this.ControlBox = false;
			this.Controls.Add(this.m_versionLabel);
			this.Controls.Add(this.m_websiteLink);
			this.Name = "About";
			this.Opacity = 0.9;
			this.Click += new System.EventHandler(this.About_Click);
			this.ResumeLayout(false);
		}
		#endregion

		private void About_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void m_websiteLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start("www.vendor-site.example");
		}
	}
}
