/*
 * Edits a symbol folder through copies of its fields. The SymbolFolder setter fills the controls
 * and clones the folder's disk format, and the destination and format buttons change only those
 * copies. OK checks the name, the symbols and the destination, then writes everything back into
 * the folder at once. Symbols become a new array in the order typed: a name the folder already had
 * reuses its DataElement, so its state and dates carry over, and names no longer listed are
 * dropped. Cancel leaves the given folder untouched.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using Markets;
using Utilities;

namespace MarketUpdater.Forms
{
	/// <summary>
	/// Creates or edits a symbol folder: its name, its symbols (the first word of each line of any
	/// pasted text), the directory its histories are written to and their format on disk. OK
	/// writes into the folder given to SymbolFolder, or into a new one; symbols that stay keep
	/// their state.
	/// </summary>
	public class NewFolderDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label m_nameLabel;
		private System.Windows.Forms.TextBox m_nameTextBox;
		private System.Windows.Forms.Label m_symbolsLabel;
		private System.Windows.Forms.TextBox m_symbolsTextBox;
		private System.Windows.Forms.Label m_destinationLabel;
		private System.Windows.Forms.TextBox m_destinationTextBox;
		private System.Windows.Forms.Button m_destinationButton;
		private System.Windows.Forms.Label m_formatLabel;
		private System.Windows.Forms.TextBox m_formatTextBox;
		private System.Windows.Forms.Button m_formatButton;
		private System.Windows.Forms.Button m_okButton;
		private System.Windows.Forms.Button m_cancelButton;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Null until the setter is used; OK then creates a new folder in its place.
		/// </summary>
		private SymbolFolder m_symbolFolder = null;
		/// <summary>
		/// The format the dialog edits. A new folder gets the default, and the setter replaces it
		/// with a clone, so the folder's own format changes only when OK assigns this one back.
		/// </summary>
		private DiskFormat m_format = DiskFormat.GetDefaultFormat();

		/// <summary>
		/// Set it before showing the dialog to edit a folder; after OK it is the folder as edited
		/// (the same object), or the new folder when none was set.
		/// </summary>
		public SymbolFolder SymbolFolder
		{
			get { return m_symbolFolder; }
			set
			{
				m_symbolFolder = value;
				// The value must not be null, since its fields are read straight into the
				// controls.
				m_nameTextBox.Text = value.Name;
				m_symbolsTextBox.Lines = value.SymbolsAsStrings;
				m_destinationTextBox.Text = value.Destination;
				m_format = (DiskFormat)value.Format.Clone();
				m_formatTextBox.Text = m_format.ToString();
			}
		}

		public NewFolderDialog()
		{
			InitializeComponent();
			// Shows the default format for a new folder; the setter overwrites it when a folder is
			// given.
			m_formatTextBox.Text = m_format.ToString();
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
			this.m_nameLabel = new System.Windows.Forms.Label();
			this.m_nameTextBox = new System.Windows.Forms.TextBox();
			this.m_symbolsLabel = new System.Windows.Forms.Label();
			this.m_symbolsTextBox = new System.Windows.Forms.TextBox();
			this.m_destinationLabel = new System.Windows.Forms.Label();
			this.m_destinationTextBox = new System.Windows.Forms.TextBox();
			this.m_destinationButton = new System.Windows.Forms.Button();
			this.m_formatLabel = new System.Windows.Forms.Label();
			this.m_formatTextBox = new System.Windows.Forms.TextBox();
			this.m_formatButton = new System.Windows.Forms.Button();
			this.m_okButton = new System.Windows.Forms.Button();
			this.m_cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_nameLabel
			// 
			this.m_nameLabel.Location = new System.Drawing.Point(8, 12);
			this.m_nameLabel.Name = "m_nameLabel";
			this.m_nameLabel.Size = new System.Drawing.Size(72, 16);
			this.m_nameLabel.TabIndex = 0;
			this.m_nameLabel.Text = "Name:";
			// 
			// m_nameTextBox
			// 
			this.m_nameTextBox.Location = new System.Drawing.Point(88, 8);
			this.m_nameTextBox.Name = "m_nameTextBox";
			this.m_nameTextBox.Size = new System.Drawing.Size(232, 20);
			this.m_nameTextBox.TabIndex = 1;
			this.m_nameTextBox.Text = "";
			// 
			// m_symbolsLabel
			// 
			this.m_symbolsLabel.Location = new System.Drawing.Point(8, 40);
			this.m_symbolsLabel.Name = "m_symbolsLabel";
			this.m_symbolsLabel.Size = new System.Drawing.Size(72, 64);
			this.m_symbolsLabel.TabIndex = 2;
			this.m_symbolsLabel.Text = "Symbols (first word of each line):";
			// 
			// m_symbolsTextBox
			// 
			this.m_symbolsTextBox.AcceptsReturn = true;
			this.m_symbolsTextBox.Location = new System.Drawing.Point(88, 36);
			this.m_symbolsTextBox.Multiline = true;
			this.m_symbolsTextBox.Name = "m_symbolsTextBox";
			this.m_symbolsTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.m_symbolsTextBox.Size = new System.Drawing.Size(232, 200);
			this.m_symbolsTextBox.TabIndex = 3;
			this.m_symbolsTextBox.Text = "";
			// 
			// m_destinationLabel
			// 
			this.m_destinationLabel.Location = new System.Drawing.Point(8, 252);
			this.m_destinationLabel.Name = "m_destinationLabel";
			this.m_destinationLabel.Size = new System.Drawing.Size(72, 16);
			this.m_destinationLabel.TabIndex = 4;
			this.m_destinationLabel.Text = "Destination:";
			// 
			// m_destinationTextBox
			// 
			this.m_destinationTextBox.Location = new System.Drawing.Point(88, 248);
			this.m_destinationTextBox.Name = "m_destinationTextBox";
			this.m_destinationTextBox.Size = new System.Drawing.Size(192, 20);
			this.m_destinationTextBox.TabIndex = 5;
			this.m_destinationTextBox.Text = "";
			// 
			// m_destinationButton
			// 
			this.m_destinationButton.Location = new System.Drawing.Point(288, 247);
			this.m_destinationButton.Name = "m_destinationButton";
			this.m_destinationButton.Size = new System.Drawing.Size(32, 22);
			this.m_destinationButton.TabIndex = 6;
			this.m_destinationButton.Text = "...";
			this.m_destinationButton.Click += new System.EventHandler(this.m_destinationButton_Click);
			// 
			// m_formatLabel
			// 
			this.m_formatLabel.Location = new System.Drawing.Point(8, 280);
			this.m_formatLabel.Name = "m_formatLabel";
			this.m_formatLabel.Size = new System.Drawing.Size(72, 16);
			this.m_formatLabel.TabIndex = 7;
			this.m_formatLabel.Text = "Format:";
			// 
			// m_formatTextBox
			// 
			this.m_formatTextBox.Location = new System.Drawing.Point(88, 276);
			this.m_formatTextBox.Name = "m_formatTextBox";
			this.m_formatTextBox.ReadOnly = true;
			this.m_formatTextBox.Size = new System.Drawing.Size(192, 20);
			this.m_formatTextBox.TabIndex = 8;
			this.m_formatTextBox.Text = "";
			// 
			// m_formatButton
			// 
			this.m_formatButton.Location = new System.Drawing.Point(288, 275);
			this.m_formatButton.Name = "m_formatButton";
			this.m_formatButton.Size = new System.Drawing.Size(32, 22);
			this.m_formatButton.TabIndex = 9;
			this.m_formatButton.Text = "...";
			this.m_formatButton.Click += new System.EventHandler(this.m_formatButton_Click);
			// 
			// m_okButton
			// 
			this.m_okButton.Location = new System.Drawing.Point(168, 312);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new System.Drawing.Size(72, 24);
			this.m_okButton.TabIndex = 10;
			this.m_okButton.Text = "OK";
			this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_cancelButton.Location = new System.Drawing.Point(248, 312);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new System.Drawing.Size(72, 24);
			this.m_cancelButton.TabIndex = 11;
			this.m_cancelButton.Text = "Cancel";
			// 
			// NewFolderDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new System.Drawing.Size(328, 344);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.m_formatButton);
			this.Controls.Add(this.m_formatTextBox);
			this.Controls.Add(this.m_formatLabel);
			this.Controls.Add(this.m_destinationButton);
			this.Controls.Add(this.m_destinationTextBox);
			this.Controls.Add(this.m_destinationLabel);
			this.Controls.Add(this.m_symbolsTextBox);
			this.Controls.Add(this.m_symbolsLabel);
			this.Controls.Add(this.m_nameTextBox);
			this.Controls.Add(this.m_nameLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewFolderDialog";
			this.ShowInTaskbar = false;
			this.Text = "New folder...";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The first word of each line, so symbols can be pasted from a table or a web page with
		/// the company names beside them; a symbol given twice is taken once.
		/// </summary>
		private ArrayList GetSymbols()
		{
			// Example: the lines "MSFT Microsoft Corp", "  AAPL, Apple" and "MSFT" give MSFT and
			// AAPL. Leading separators yield empty words, which are skipped, and the break stops
			// at the first real word of each line. Contains compares exactly, so "msft" would be
			// kept as a second symbol.
			ArrayList symbols = new ArrayList();
			foreach (string line in m_symbolsTextBox.Lines)
			{
				foreach (string word in line.Split(new char[] { ' ', '\t', '\r', ',', ';', '"' }))
				{
					if (word.Length > 0)
					{
						if (!symbols.Contains(word))
						{
							symbols.Add(word);
						}
						break;
					}
				}
			}
			return symbols;
		}

		private void m_okButton_Click(object sender, System.EventArgs e)
		{
			string name = m_nameTextBox.Text.Trim();
			// The same names the tree accepts when a folder is renamed in place.
			if (name.Length == 0 || name.IndexOfAny(new char[] { '@', '.', ',', '!' }) != -1)
			{
				MessageBox.Show(this, "Please give the folder a name without '@', '.', ',' or '!'.", Text);
				return;
			}
			// The checks run in this order and each stops at its first failure, so nothing in the
			// folder changes until all three pass.
			ArrayList symbols = GetSymbols();
			if (symbols.Count == 0)
			{
				MessageBox.Show(this, "Please give the folder at least one symbol.", Text);
				return;
			}
			string destination = m_destinationTextBox.Text.Trim();
			if (destination.Length == 0 || !Directory.Exists(destination))
			{
				MessageBox.Show(this, "Please choose an existing directory as the destination.", Text);
				return;
			}

			if (m_symbolFolder == null)
			{
				m_symbolFolder = new SymbolFolder();
			}
			// Histories already checked were checked at the old destination and format, so a
			// complete symbol is checked again on disk when either changes.
			bool moved = destination != m_symbolFolder.Destination ||
				m_format.ToString() != m_symbolFolder.Format.ToString() ||
				m_format.HeaderRow != m_symbolFolder.Format.HeaderRow;

			// Keyed by name, so a symbol kept in the text reuses its element; an element whose
			// name is no longer listed is simply not copied into the new array.
			Hashtable existing = new Hashtable();
			foreach (DataElement element in m_symbolFolder.Symbols)
			{
				existing[element.Name] = element;
			}
			DataElement [] elements = new DataElement[symbols.Count];
			for (int i=0; i<symbols.Count; i++)
			{
				DataElement element = existing[symbols[i]] as DataElement;
				if (element == null)
				{
					element = new DataElement();
					element.Name = (string)symbols[i];
				}
				else if (moved && element.State == DataElement.States.Complete)
				{
					// Only Complete is lowered; Invalid and Unknown elements keep their state.
					element.State = DataElement.States.Incomplete;
				}
				// Every element in the result points back at this folder, new ones included.
				element.Parent = m_symbolFolder;
				elements[i] = element;
			}

			m_symbolFolder.Name = name;
			m_symbolFolder.Destination = destination;
			m_symbolFolder.Format = m_format;
			m_symbolFolder.Symbols = elements;

			DialogResult = DialogResult.OK;
			Close();
		}

		private void m_destinationButton_Click(object sender, System.EventArgs e)
		{
			string description = "Choose the directory the histories are written to";
			try
			{
				DirectoryBrowser browser = new DirectoryBrowser();
				browser.Description = description;
				if (browser.ShowDialog() == DialogResult.OK)
				{
					m_destinationTextBox.Text = browser.ReturnPath;
				}
			}
			catch (NotImplementedException)
			{
				// Mono's System.Design has no FolderNameEditor.FolderBrowser, which
				// DirectoryBrowser is built on.
				FolderBrowserDialog dialog = new FolderBrowserDialog();
				dialog.Description = description;
				// Starts the fallback dialog at the destination already typed.
				dialog.SelectedPath = m_destinationTextBox.Text;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					m_destinationTextBox.Text = dialog.SelectedPath;
				}
			}
		}

		private void m_formatButton_Click(object sender, System.EventArgs e)
		{
			FormatForm form = new FormatForm();
			// FormatForm gets the dialog's working copy, not the folder's format, and the text box
			// is refreshed only when it returns OK.
			form.DiskFormat = m_format;
			if (form.ShowDialog(this) == DialogResult.OK)
			{
				m_format = form.DiskFormat;
				m_formatTextBox.Text = m_format.ToString();
			}
		}
	}
}
