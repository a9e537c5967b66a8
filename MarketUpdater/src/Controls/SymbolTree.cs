/*
 * A user control that shows symbol folders as a two-level tree, with folder nodes over symbol
 * nodes and each node's SymbolFolder or DataElement kept in its Tag. Callers load and read folders
 * through the SymbolFolderList property, and read the current choice through SelectedSymbol or
 * SelectedFolder when SymbolSelected or FolderSelected is raised. Context menus and the Update
 * button build queues of test actions and hand them to MainForm.TestQueue. UpdateAll splits
 * symbols into batched quote requests and per-symbol history requests. RetrieveData brings one
 * element's history on disk up to the market calendar's date range and updates its state and
 * closing prices.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Markets;
using Day = Markets.Day;
using System.Collections.Generic;

using MarketUpdater.Forms;
using Utilities;

namespace MarketUpdater.Controls
{
    public class SymbolTree : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.TreeView m_treeView;
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ContextMenu m_folderContextMenu;
        private System.Windows.Forms.ContextMenu m_symbolContextMenu;

        private System.Windows.Forms.MenuItem m_deleteFolderMenuItem;
        private System.Windows.Forms.MenuItem m_updateFolderMenuItem;
        private System.Windows.Forms.MenuItem m_newFolderMenuItem;
        private System.Windows.Forms.MenuItem m_editFolderMenuItem;
        private System.Windows.Forms.MenuItem m_cleanFolderMenuItem;
        private System.Windows.Forms.Button m_updateButton;
        private System.Windows.Forms.ImageList m_imageList;
        private System.Windows.Forms.TextBox m_searchTextBox;
        private System.Windows.Forms.Button m_findButton;

        private Markets.Predictor m_predictor = new Predictor();

        /// <summary>
        /// InitializeComponent must run first because the tooltips attach to controls it creates,
        /// and building the ToolTip on components lets Dispose release it.
        /// </summary>
        public SymbolTree()
        {
            InitializeComponent();

            ToolTip newTip = new ToolTip(components);
            newTip.SetToolTip(m_updateButton, "Update all the instruments in all the folders");
            newTip.SetToolTip(m_findButton, "Jump to a specific instrument by symbol name");
            newTip.SetToolTip(m_searchTextBox, "Type a symbol in here and hit button to jump directly to it");

        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The container's components, such as the image list and tooltip, are released only on
            // an explicit dispose, not on the finalizer path.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Maps element state to an index in m_imageList: Invalid gives 3, Complete gives 4,
        /// Unknown and Incomplete share 1, and any other state falls through to 0.
        /// </summary>
        int GetNodeImageIndex(DataElement element)
        {
            if (element.State == DataElement.States.Invalid)
            {
                return 3;
            }
            else if (element.State == DataElement.States.Complete)
            {
                return 4;
            }
            else if (element.State == DataElement.States.Unknown)
            {
                return 1;
            }
            else if (element.State == DataElement.States.Incomplete)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Builds a detached folder node with one child per symbol, in folder order; the folder
        /// node gets no ImageIndex of its own. Both kinds of node keep their model object in Tag,
        /// and the selection and menu handlers test its exact type to tell folders from symbols.
        /// </summary>
        TreeNode CreateTreeNode(SymbolFolder folder)
        {
            TreeNode folderNode = new TreeNode(folder.Name);
            folderNode.Tag = folder;

            foreach (DataElement element in folder.Symbols)
            {
                TreeNode node = new TreeNode();
                node.Text = element.Name;
                node.Tag = element;
                node.ImageIndex = GetNodeImageIndex(element);

                folderNode.Nodes.Add(node);
            }
            return folderNode;
        }

        /// <summary>
        /// Appends the folder after any existing ones without clearing the tree.
        /// </summary>
        public void AddSymbolFolder(SymbolFolder folder)
        {
            m_treeView.Nodes.Add(CreateTreeNode(folder));
        }

        /// <summary>
        /// Compares exact names without regard to case, and only at the symbol level, walking
        /// folders in tree order. The first match is selected and focused, and no match leaves the
        /// selection as it was. For example, 'msft' selects a node labelled 'MSFT'; folder names
        /// are never matched.
        /// </summary>
        public void LocateSymbol(string text)
        {
            foreach (TreeNode folderNode in m_treeView.Nodes)
            {
                foreach (TreeNode symbolNode in folderNode.Nodes)
                {
                    if (text.ToLower() == symbolNode.Text.ToLower())
                    {
                        m_treeView.SelectedNode = symbolNode;
                        m_treeView.Focus();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The getter builds a new list from the folder nodes' Tags, so folders deleted or renamed
        /// in the tree are reflected; the setter discards all existing nodes before adding the
        /// given folders.
        /// </summary>
        public SymbolFolderList SymbolFolderList
        {
            get
            {
                SymbolFolderList list = new SymbolFolderList();
                foreach (TreeNode folderNode in m_treeView.Nodes)
                {
                    // An exact type comparison, so a Tag whose type derives from SymbolFolder is
                    // not added.
                    if (folderNode.Tag.GetType() == typeof(SymbolFolder))
                    {
                        list.AddFolder((SymbolFolder)folderNode.Tag);
                    }
                }
                return list;
            }
            set
            {
                m_treeView.Nodes.Clear();
                foreach (SymbolFolder folder in value.Folders)
                {
                    m_treeView.Nodes.Add(CreateTreeNode(folder));
                }
            }
        }

        public DataElement SelectedSymbol
        {
        	get
            {
                // Returns null when nothing is selected or when the selected node is a folder; the
                // exact type comparison also rejects types derived from DataElement.
                if (m_treeView.SelectedNode == null)
                {
                    return null;
                }
                if (m_treeView.SelectedNode.Tag.GetType() != typeof(DataElement))
                {
                    return null;
                }
                return m_treeView.SelectedNode.Tag as DataElement; 
            }
        }

        public SymbolFolder SelectedFolder
        {
            get
            {
                // Mirrors SelectedSymbol: null for no selection or for a symbol node.
                if (m_treeView.SelectedNode == null)
                {
                    return null;
                }
                if (m_treeView.SelectedNode.Tag.GetType() != typeof(SymbolFolder))
                {
                    return null;
                }
                return m_treeView.SelectedNode.Tag as SymbolFolder; 
            }
        }

        /// <summary>
        /// Exposes the underlying tree; UpdateAll and the update-folder handler also read it
        /// through this property.
        /// </summary>
        public TreeView TreeView
        {
        	get{ return m_treeView;}
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SymbolTree));
            this.m_treeView = new System.Windows.Forms.TreeView();
            this.m_imageList = new System.Windows.Forms.ImageList(this.components);
            this.m_folderContextMenu = new System.Windows.Forms.ContextMenu();
            this.m_newFolderMenuItem = new System.Windows.Forms.MenuItem();
            this.m_editFolderMenuItem = new System.Windows.Forms.MenuItem();
            this.m_cleanFolderMenuItem = new System.Windows.Forms.MenuItem();
            this.m_deleteFolderMenuItem = new System.Windows.Forms.MenuItem();
            this.m_updateFolderMenuItem = new System.Windows.Forms.MenuItem();
            this.m_symbolContextMenu = new System.Windows.Forms.ContextMenu();
            this.m_deleteSymbolMenuItem = new System.Windows.Forms.MenuItem();
            this.m_renameSymbolMenuItem = new System.Windows.Forms.MenuItem();
            this.m_updateButton = new System.Windows.Forms.Button();
            this.m_searchTextBox = new System.Windows.Forms.TextBox();
            this.m_findButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_treeView
            // 
            this.m_treeView.ImageList = this.m_imageList;
            this.m_treeView.LabelEdit = true;
            this.m_treeView.Location = new System.Drawing.Point(40, 40);
            this.m_treeView.Name = "m_treeView";
            this.m_treeView.Size = new System.Drawing.Size(144, 128);
            this.m_treeView.TabIndex = 0;
            this.m_treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_treeView_MouseDown);
            this.m_treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.m_treeView_AfterSelect);
            this.m_treeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.m_treeView_AfterLabelEdit);
            // 
            // m_imageList
            // 
            this.m_imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.m_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList.ImageStream")));
            this.m_imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // m_folderContextMenu
            // 
            this.m_folderContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.m_newFolderMenuItem,
            this.m_editFolderMenuItem,
            this.m_cleanFolderMenuItem,
            this.m_deleteFolderMenuItem,
            this.m_updateFolderMenuItem});
            // 
            // m_newFolderMenuItem
            // 
            this.m_newFolderMenuItem.Index = 0;
            this.m_newFolderMenuItem.Text = "New folder";
            this.m_newFolderMenuItem.Click += new System.EventHandler(this.m_newFolderMenuItem_Click);
            // 
            // m_editFolderMenuItem
            // 
            this.m_editFolderMenuItem.Index = 1;
            this.m_editFolderMenuItem.Text = "Edit folder";
            this.m_editFolderMenuItem.Click += new System.EventHandler(this.m_editFolderMenuItem_Click);
            // 
            // m_cleanFolderMenuItem
            // 
            this.m_cleanFolderMenuItem.Index = 2;
            this.m_cleanFolderMenuItem.Text = "Clean folder";
            this.m_cleanFolderMenuItem.Click += new System.EventHandler(this.m_cleanFolderMenuItem_Click);
            // 
            // m_deleteFolderMenuItem
            // 
            this.m_deleteFolderMenuItem.Index = 3;
            this.m_deleteFolderMenuItem.Text = "Delete folder";
            this.m_deleteFolderMenuItem.Click += new System.EventHandler(this.m_deleteFolderMenuItem_Click);
            // 
            // m_updateFolderMenuItem
            // 
            this.m_updateFolderMenuItem.Index = 4;
            this.m_updateFolderMenuItem.Text = "Update folder";
            this.m_updateFolderMenuItem.Click += new System.EventHandler(this.m_updateFolderMenuItem_Click);
            // 
            // m_symbolContextMenu
            // 
            this.m_symbolContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.m_deleteSymbolMenuItem});
            // 
            // m_deleteSymbolMenuItem
            // 
            this.m_deleteSymbolMenuItem.Index = 0;
            this.m_deleteSymbolMenuItem.Text = "Delete symbol";
            this.m_deleteSymbolMenuItem.Click += new System.EventHandler(this.m_deleteSymbolMenuItem_Click);
            // 
            // m_renameSymbolMenuItem
            // 
            this.m_renameSymbolMenuItem.Index = -1;
            this.m_renameSymbolMenuItem.Text = "Rename symbol";
            // 
            // m_updateButton
            // 
            this.m_updateButton.Location = new System.Drawing.Point(168, 184);
            this.m_updateButton.Name = "m_updateButton";
            this.m_updateButton.Size = new System.Drawing.Size(56, 23);
            this.m_updateButton.TabIndex = 2;
            this.m_updateButton.Text = "Update!";
            this.m_updateButton.Click += new System.EventHandler(this.m_updateButton_Click);
            // 
            // m_searchTextBox
            // 
            this.m_searchTextBox.Location = new System.Drawing.Point(8, 184);
            this.m_searchTextBox.Name = "m_searchTextBox";
            this.m_searchTextBox.Size = new System.Drawing.Size(64, 20);
            this.m_searchTextBox.TabIndex = 13;
            this.m_searchTextBox.Text = "-->type<--";
            this.m_searchTextBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_searchTextBox_MouseDown);
            this.m_searchTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_searchTextBox_KeyPress);
            // 
            // m_findButton
            // 
            this.m_findButton.Location = new System.Drawing.Point(80, 184);
            this.m_findButton.Name = "m_findButton";
            this.m_findButton.Size = new System.Drawing.Size(40, 24);
            this.m_findButton.TabIndex = 14;
            this.m_findButton.Text = "Find";
            this.m_findButton.Click += new System.EventHandler(this.m_findButton_Click);
            // 
            // SymbolTree
            // 
            this.Controls.Add(this.m_searchTextBox);
            this.Controls.Add(this.m_findButton);
            this.Controls.Add(this.m_updateButton);
            this.Controls.Add(this.m_treeView);
            this.Name = "SymbolTree";
            this.Size = new System.Drawing.Size(232, 216);
            this.SizeChanged += new System.EventHandler(this.SymbolTree_SizeChanged);
            this.ResumeLayout(false);

        }
        #endregion

        private void SymbolTree_SizeChanged(object sender, System.EventArgs e)
        {
            // Reserves a strip below the tree equal to the button height plus 20 pixels, split as
            // 10 above the buttons and 10 below them.
            int buttonHeight = 20 + m_updateButton.Height;
            m_treeView.Size = new Size(Width, Height - buttonHeight);
            m_treeView.Location = new Point(0, 0);

            // Bottom strip row: for a 216-high control with a 23-high button, buttonHeight is 43
            // and the row starts 183 below the top.
            int buttonTop = Height - buttonHeight + 10;
            // The Update button is right-aligned with a 10-pixel margin. The search box sits at x
            // 10, and Find starts 10 pixels past the box's right edge, at 20 plus the box width.
            m_updateButton.Location = new Point(Width - m_updateButton.Width-10, buttonTop);
            m_searchTextBox.Location = new Point(10, buttonTop);
            m_findButton.Location = new Point(20 + m_searchTextBox.Width, buttonTop);
        }
		#region event SymbolSelected


        /// <summary>
        /// Raised from AfterSelect when a symbol node becomes selected; it carries empty EventArgs,
        /// so handlers read SelectedSymbol.
        /// </summary>
        public event EventHandler SymbolSelected;
		#endregion

		#region event FolderSelected

        /// <summary>
        /// Raised from AfterSelect for folder nodes; handlers read SelectedFolder.
        /// </summary>
        public event EventHandler FolderSelected;
		#endregion
        private System.Windows.Forms.MenuItem m_deleteSymbolMenuItem;
        private System.Windows.Forms.MenuItem m_renameSymbolMenuItem;

        /// <summary>
        /// A right-click selects the node under the pointer before showing the menu that matches
        /// its Tag type, so the menu handlers can act on SelectedNode. The menu uses the tree's
        /// mouse coordinates relative to this control, which line up once SymbolTree_SizeChanged
        /// has placed the tree at (0, 0). A left-click on the node that is already selected starts
        /// a rename, but only for folders.
        /// </summary>
        private void m_treeView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            TreeNode node = m_treeView.GetNodeAt(e.X, e.Y);
            if (e.Button == MouseButtons.Right)
            {
                if (node != null)
                {
                    m_treeView.SelectedNode = node;
                    if (node.Tag.GetType() == typeof(SymbolFolder))
                    {
                        m_folderContextMenu.Show(this, new Point(e.X, e.Y));
                    }
                    else if (node.Tag.GetType() == typeof(DataElement))
                    {
                        m_symbolContextMenu.Show(this, new Point(e.X, e.Y));
                    }
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                if (m_treeView.SelectedNode == node && node != null)
                {
                    if (node.Tag.GetType() == typeof(SymbolFolder))
                    {
                        m_treeView.LabelEdit = true;
                        if (!m_treeView.SelectedNode.IsEditing)
                        {
                            m_treeView.SelectedNode.BeginEdit();
                        }
                    }
                }
            }

        }
        public ProcessDataDelegate m_processSymbolDataDelegate;

        /// <summary>
        /// Removes the node, then removes the symbol by name from the parent's folder, keeping the
        /// tree and the model in step. The parent is a folder because CreateTreeNode builds symbol
        /// nodes only under folder nodes.
        /// </summary>
        private void m_deleteSymbolMenuItem_Click(object sender, System.EventArgs e)
        {
            SymbolFolder folder = m_treeView.SelectedNode.Parent.Tag as SymbolFolder;
            string symbol = m_treeView.SelectedNode.Text;
            m_treeView.SelectedNode.Remove();
            folder.RemoveSymbol(symbol);
        }

        /// <summary>
        /// Removes only the tree node; because the SymbolFolderList getter rebuilds from the nodes,
        /// the folder drops out of the list it returns.
        /// </summary>
        private void m_deleteFolderMenuItem_Click(object sender, System.EventArgs args)
        {
            m_treeView.SelectedNode.Remove();
        }

        /// <summary>
        /// Queues one history retrieval per child of the selected node once the update settings
        /// dialog returns OK; any other result queues nothing.
        /// </summary>
        private void m_updateFolderMenuItem_Click(object sender, System.EventArgs args)
        {
            if (TreeView.SelectedNode == null)
            {
                return;
            }

            if (!Registration.ValidateTimeLimit())
            {
                MessageBox.Show(
                    "The software license has expired.\nPlease visit www.product-site.example for a new version.");
                if (RegistrationFailed != null)
                {
                    RegistrationFailed(this, new EventArgs());
                }
            }

            UpdateSettingsForm form = new UpdateSettingsForm();
            if (form.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            Queue queue = new Queue();

            // Iterates the selected node's children, so for a symbol node, which has none, the
            // queue is empty.
            foreach (TreeNode node in TreeView.SelectedNode.Nodes)
            {
                queue.Enqueue(new TestActionRetrieveHistory(node));
            }
            MainForm.TestQueue.StartProcessing(queue);
        }

        /// <summary>
        /// Turns label editing on for folders and off for symbols, so only folder names can be
        /// renamed. A symbol's icon, both normal and selected, is refreshed from its current state,
        /// which RetrieveData may have changed since the node was built.
        /// </summary>
        private void m_treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (m_treeView.SelectedNode.Tag.GetType() == typeof(DataElement))
            {
                m_treeView.LabelEdit = false;
                m_treeView.SelectedImageIndex = GetNodeImageIndex(m_treeView.SelectedNode.Tag as DataElement);
                m_treeView.SelectedNode.ImageIndex = GetNodeImageIndex(m_treeView.SelectedNode.Tag as DataElement);
                if (SymbolSelected != null)
                {
                    SymbolSelected(this, new EventArgs());
                    
                }
            }
            else if (m_treeView.SelectedNode.Tag.GetType() == typeof(SymbolFolder))
            {
                m_treeView.LabelEdit = true;
                m_treeView.SelectedImageIndex = 0;
                if (FolderSelected != null)
                {
                    FolderSelected(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// A non-empty label without '@', '.', ',' or '!' is written to the folder's Name. Any
        /// other label cancels the edit, shows a message and reopens editing. A null Label, as on a
        /// cancelled edit, changes nothing.
        /// </summary>
        private void m_treeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Label != null)
            {
                if (e.Label.Length > 0)
                {
                    if (e.Label.IndexOfAny(new char[] { '@', '.', ',', '!' }) == -1)
                    {
                        e.Node.EndEdit(false);
                        (e.Node.Tag as SymbolFolder).Name = e.Label;
                    }
                    else
                    {
                        e.CancelEdit = true;
                        MessageBox.Show("Invalid tree node label.\nThe invalid characters are: '@','.', ',', '!'",
                            "Node Label Edit");
                        e.Node.BeginEdit();
                    }
                }
                else
                {
                    e.CancelEdit = true;
                    MessageBox.Show("Invalid tree node label.\nThe label cannot be blank", "Node Label Edit");
                    e.Node.BeginEdit();
                }

                // Switching LabelEdit off after each attempt means the next rename needs a fresh
                // selection or click to turn it back on.
                m_treeView.LabelEdit = false;
            }
        }

        /// <summary>
        /// On OK, the dialog's SymbolFolder becomes the node's Tag and text, and the child nodes
        /// are rebuilt from it so they match the symbols that folder holds.
        /// </summary>
        private void m_editFolderMenuItem_Click(object sender, System.EventArgs e)
        {
            if (m_treeView.SelectedNode.Tag.GetType() == typeof(SymbolFolder))
            {
                NewFolderDialog dlg = new NewFolderDialog();
                dlg.Text = "Edit folder...";
                dlg.SymbolFolder = m_treeView.SelectedNode.Tag as SymbolFolder;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    m_treeView.SelectedNode.Tag = dlg.SymbolFolder;
                    m_treeView.SelectedNode.Text = dlg.SymbolFolder.Name;
                    m_treeView.SelectedNode.Nodes.Clear();
                    
                    foreach (TreeNode node in CreateTreeNode(dlg.SymbolFolder).Nodes)
                    {
                        m_treeView.SelectedNode.Nodes.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// The new folder is always appended at the top level, whatever node is selected.
        /// </summary>
        private void m_newFolderMenuItem_Click(object sender, System.EventArgs e)
        {
            NewFolderDialog dlg = new NewFolderDialog();
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                SymbolFolder folder = dlg.SymbolFolder;
                m_treeView.Nodes.Add(CreateTreeNode(folder));
            }

        }

        /// <summary>
        /// Removes the symbols marked Invalid, which RetrieveData sets for a delisted symbol, from
        /// both the tree and the folder. The children are copied into an ArrayList so the loop
        /// walks a fixed snapshot while nodes leave the live collection.
        /// </summary>
        private void m_cleanFolderMenuItem_Click(object sender, System.EventArgs e)
        {
            MessageBox.Show("This will remove all items with a red X");
            SymbolFolder folder = m_treeView.SelectedNode.Tag as SymbolFolder;
            foreach (TreeNode node in new ArrayList(m_treeView.SelectedNode.Nodes))
            {
                DataElement element = node.Tag as DataElement;
                if (element.State == DataElement.States.Invalid)
                {
                    string symbol = element.Name;
                    node.Remove();
                    folder.RemoveSymbol(symbol);
                }
            }
            this.m_treeView.Refresh();
        }

        /// <summary>
        /// Asks for update settings and, on OK, updates all folders; DoEvents lets the closed
        /// dialog repaint away before UpdateAll walks the tree.
        /// </summary>
        private void m_updateButton_Click(object sender, System.EventArgs e)
        {
            if (!Registration.ValidateTimeLimit())
            {
                MessageBox.Show(
                    "The software license has expired.\nPlease visit www.product-site.example for a new version.");
                if (RegistrationFailed != null)
                {
                    RegistrationFailed(this, new EventArgs());
                }
            }

            UpdateSettingsForm form = new UpdateSettingsForm();
            if (form.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            Application.DoEvents();
            UpdateAll();
        }

        void UpdateAll()
        {
            ArrayList slowUpdate = new ArrayList();
            ArrayList fastUpdate = new ArrayList();

            // Split the updates into quick and slow groups.
            foreach (TreeNode folderNode in TreeView.Nodes)
            {
                foreach (TreeNode symbolNode in folderNode.Nodes)
                {
                    DataElement element = symbolNode.Tag as DataElement;
                    // Counts the days between the calendar's latest date and the element's, by
                    // date only. For example, a calendar latest of Monday and an element latest of
                    // the previous Friday gives 3 days and a Monday, so the symbol goes to
                    // fastUpdate. A 1-day gap also goes there; any other gap, including 0, goes to
                    // slowUpdate for full history.
                    TimeSpan daysBehind = (MarketCalendar.LatestDate.Date).Subtract(element.LatestDate.Date);
                    if (daysBehind.TotalDays == 1 ||
                    (daysBehind.TotalDays == 3 && (MarketCalendar.LatestDate.Date).DayOfWeek == DayOfWeek.Monday))
                    {
                        fastUpdate.Add(symbolNode);
                    }
                    else
                    {
                        slowUpdate.Add(symbolNode);
                    }
                }
            }

            // Prepare a queue of test actions and run them on the worker thread.
            Queue queue = new Queue();

            // fastUpdate is cut by SplitIntoSubLists with a size argument of 100, giving one quote
            // action per sub-list; the history actions, one per symbol, are queued after all of
            // them.
            foreach (ArrayList list in Utilities.Conversion.SplitIntoSubLists(fastUpdate, 100))
            {
                queue.Enqueue(new TestActionRetrieveQuotes(list));
            }

            foreach (TreeNode node in slowUpdate)
            {
                queue.Enqueue(new TestActionRetrieveHistory(node));
            }
            MainForm.TestQueue.StartProcessing(queue);
        }

        /// <summary>
        /// Runs the same split and queueing as the Update button, without the time-limit check or
        /// the settings dialog.
        /// </summary>
        public void PerformDailyUpdate()
        {
            UpdateAll();
        }

        /// <summary>
        /// Returns true when no download was needed because the element's state or its file on disk
        /// already covered the calendar range. Returns false when a download ran, whether it filled
        /// the data or found the symbol delisted.
        /// </summary>
        public bool RetrieveData(DataElement element)
        {
            if (!Registration.ValidateTimeLimit())
            {
                MessageBox.Show(
                    "The software license has expired.\nPlease visit www.product-site.example for a new version.");
                if (RegistrationFailed != null)
                {
                    RegistrationFailed(this, new EventArgs());
                }
            }

            if (element.State == DataElement.States.Complete)
            {
                // A Complete element is demoted when its stored range no longer matches the
                // calendar: its latest date differs, or its history starts after the calendar's
                // earliest date.
                if (element.LatestDate != MarketCalendar.LatestDate || element.EarliestDate > MarketCalendar.EarliestDate)
                {
                    element.State = DataElement.States.Incomplete;
                }
            }
            if (element.State != DataElement.States.Complete)
            {
                DiskHistory diskHistory = new DiskHistory(element.Parent.Destination, element.Name, element.Parent.Format);
                diskHistory.Read();
                // The disk file is checked against the same range, and the full range is
                // downloaded only when the file falls short.
                if (diskHistory.Days.LatestDate != MarketCalendar.LatestDate ||
                    diskHistory.Days.EarliestDate > MarketCalendar.EarliestDate)
                {
                    YahooHistory history =
                       new YahooHistory(element.Name, MarketCalendar.EarliestDate, MarketCalendar.LatestDate);
                    // A delisted symbol is marked Invalid, which gives it image index 3 and makes
                    // it a target for Clean folder; its disk file is not rewritten.
                    if (history.Delisted)
                    {
                        element.State = DataElement.States.Invalid;
                    }
                    else
                    {
                        // The download replaces the disk days rather than merging with them, and
                        // is written before the element takes on the new range.
                        diskHistory.Days.Days.Clear();
                        diskHistory.Days.Days.AddRange(history.Days.Days);
                        diskHistory.Write();

                        element.State = DataElement.States.Complete;
                        element.EarliestDate = history.Days.EarliestDate;
                        element.LatestDate = history.Days.LatestDate;
                        // LatestClose needs at least one day and NextLatestClose needs at least
                        // two; with fewer, the old values stay.
                        if (history.Days.Count > 0)
                        {
                            element.LatestClose = history.Days.Last.Close;
                        }
                        if (history.Days.Count > 1)
                        {
                            element.NextLatestClose = ((Day)history.Days.Days[history.Days.Count - 2]).Close;
                        }
                    }
                    return false;

                }
                else
                {
                    // The disk data already covers the range, so only the two closing prices are
                    // refreshed from it, under the same day-count guards.
                    if (diskHistory.Days.Count > 0)
                    {
                        element.LatestClose = diskHistory.Days.Last.Close;
                    }
                    if (diskHistory.Days.Count > 1)
                    {
                        element.NextLatestClose = ((Day)diskHistory.Days.Days[diskHistory.Days.Count - 2]).Close;
                    }
                }
            }
            // Reached only when no download happened, so the element is marked Complete from its
            // own state or from the disk data.
            element.State = DataElement.States.Complete;

            return true;
        }

        /// <summary>
        /// Raised with empty EventArgs after the expiry message in the update handlers and
        /// RetrieveData.
        /// </summary>
        public event EventHandler RegistrationFailed;
        private void m_findButton_Click(object sender, System.EventArgs e)
        {
            LocateSymbol(m_searchTextBox.Text);
        }

        private void m_searchTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Enter ('\r') in the search box runs the same lookup as the Find button.
            if (e.KeyChar == '\r')
            {
                LocateSymbol(m_searchTextBox.Text);
            }
        }

        private void m_searchTextBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Selecting all the text on click lets typing replace the placeholder or the previous
            // search.
            m_searchTextBox.SelectAll();
        }

    }
}
