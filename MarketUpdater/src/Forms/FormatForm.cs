/*
 * A dialog for ordering the column names of a DiskFormat and choosing whether a header line is
 * written. The caller assigns DiskFormat, which fills the list from the format's comma-separated
 * string and sets the checkbox. The up and down buttons move the selected name one place at a
 * time. OK sets an OK result and closes. Reading DiskFormat then joins the names in list order and
 * parses them into a new format.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using Markets;

namespace MarketUpdater.Forms
{
	public class FormatForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button m_okButton;
		private System.Windows.Forms.ListBox m_listBox;
		private System.Windows.Forms.Button m_upButton;
		private System.Windows.Forms.Button m_downButton;
		private System.Windows.Forms.CheckBox m_includeHeaderCheckBox;

		/// <summary>
		/// One column name per list item; their order is the column order.
		/// </summary>
		public DiskFormat DiskFormat
		{
			get
			{
				string columns = String.Empty;
				foreach(string column in m_listBox.Items)
					columns += column + ",";

				// Substring drops the trailing comma, e.g. "Date,Close," becomes "Date,Close". An
				// empty list gives a length of -1 and throws.
				DiskFormat diskFormat = DiskFormat.Parse(columns.Substring(0, columns.Length-1));
				// Assigned after Parse, so the checkbox alone decides HeaderRow on the returned
				// format.
				diskFormat.HeaderRow = m_includeHeaderCheckBox.Checked;
				return diskFormat;
			}
			set
			{
				string columns = value.ToString();
				// Assumes ToString yields the same comma-separated column names that Parse reads.
				System.Collections.ArrayList items = new ArrayList(columns.Split(','));
	
				// Clearing first means a second assignment replaces the list instead of appending
				// to it.
				m_listBox.Items.Clear();
				m_listBox.Items.AddRange(items.ToArray());

				// The header flag travels separately because it is not part of the column string.
				m_includeHeaderCheckBox.Checked = value.HeaderRow;
			}
		}

		private System.ComponentModel.Container components = null;

		public FormatForm()
		{
			InitializeComponent();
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
			this.m_okButton = new System.Windows.Forms.Button();
			this.m_listBox = new System.Windows.Forms.ListBox();
			this.m_upButton = new System.Windows.Forms.Button();
			this.m_downButton = new System.Windows.Forms.Button();
			this.m_includeHeaderCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// m_okButton
			// 
			this.m_okButton.Location = new System.Drawing.Point(72, 232);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new System.Drawing.Size(88, 24);
			this.m_okButton.TabIndex = 0;
			this.m_okButton.Text = "OK";
			this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
			// 
			// m_listBox
			// 
			this.m_listBox.Location = new System.Drawing.Point(120, 40);
			this.m_listBox.Name = "m_listBox";
			this.m_listBox.Size = new System.Drawing.Size(96, 173);
			this.m_listBox.TabIndex = 1;
			// 
			// m_upButton
			// 
			this.m_upButton.Location = new System.Drawing.Point(24, 88);
			this.m_upButton.Name = "m_upButton";
			this.m_upButton.Size = new System.Drawing.Size(72, 24);
			this.m_upButton.TabIndex = 2;
			this.m_upButton.Text = "Move up";
			this.m_upButton.Click += new System.EventHandler(this.m_upButton_Click);
			// 
			// m_downButton
			// 
			this.m_downButton.Location = new System.Drawing.Point(24, 128);
			this.m_downButton.Name = "m_downButton";
			this.m_downButton.Size = new System.Drawing.Size(72, 24);
			this.m_downButton.TabIndex = 3;
			this.m_downButton.Text = "Move down";
			this.m_downButton.Click += new System.EventHandler(this.m_downButton_Click);
			// 
			// m_includeHeaderCheckBox
			// 
			this.m_includeHeaderCheckBox.Location = new System.Drawing.Point(24, 16);
			this.m_includeHeaderCheckBox.Name = "m_includeHeaderCheckBox";
			this.m_includeHeaderCheckBox.Size = new System.Drawing.Size(184, 16);
			this.m_includeHeaderCheckBox.TabIndex = 4;
			this.m_includeHeaderCheckBox.Text = "Include header line";
			// 
			// FormatForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(240, 266);
			this.Controls.Add(this.m_includeHeaderCheckBox);
			this.Controls.Add(this.m_downButton);
			this.Controls.Add(this.m_upButton);
			this.Controls.Add(this.m_listBox);
			this.Controls.Add(this.m_okButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormatForm";
			this.Text = "Format the data on disk";
			this.ResumeLayout(false);
		}
		#endregion

		private void m_okButton_Click(object sender, System.EventArgs e)
		{
			// An OK result tells a ShowDialog caller to read DiskFormat; closing the window any
			// other way leaves a different result.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void m_upButton_Click(object sender, System.EventArgs e)
		{
			if( m_listBox.SelectedItem == null )
			{
				MessageBox.Show( "Please select an item in the list first." );
				return;
			}
			// The null check above means a selection exists, so the index is at least 0.
			int index = m_listBox.SelectedIndex;
			// The first item cannot move higher.
			if(0 == index)
				return;
			
			string selectedItem = (string)m_listBox.Items[index];
			// Remove then insert one place earlier swaps it with its neighbour; reselecting lets
			// repeated clicks keep moving it.
			m_listBox.Items.RemoveAt(index);
			index--;
			m_listBox.Items.Insert(index, selectedItem);
			m_listBox.SelectedIndex = index;
		}

		private void m_downButton_Click(object sender, System.EventArgs e)
		{
			if( m_listBox.SelectedItem == null )
			{
				MessageBox.Show( "Please select an item in the list first." );
				return;
			}
			int index= m_listBox.SelectedIndex;
			// The last item cannot move lower.
			if(m_listBox.Items.Count-1 == index)
				return;

			// Mirrors moving up: with three items, the item at index 1 goes to index 2 and stays
			// selected.
			string selectedItem = (string)m_listBox.Items[index];
			m_listBox.Items.RemoveAt(index);
			index = index+1;
			m_listBox.Items.Insert(index, selectedItem);
			m_listBox.SelectedIndex = index;
		}
	}
}
