/*
 * A tree view that lists strategy folders as top-level nodes, with each folder's test harnesses
 * beneath them. Assigning Strategies rebuilds the tree at once. Selecting a harness node raises
 * SelectedDistribution with a new StrategyDistribution built from that harness. Selecting a folder
 * node raises nothing.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Trading;

namespace MarketUpdater.Controls
{
    /// <summary>
    /// Event data that hands the chosen StrategyDistribution to SelectedDistribution handlers. The
    /// value is fixed at construction.
    /// </summary>
    public class SelectedDistributionEventArgs : EventArgs
    {
        private StrategyDistribution m_strategyDistribution = null;
        
        public StrategyDistribution StrategyDistribution
        {
            get { return m_strategyDistribution; }
        }

        public SelectedDistributionEventArgs(StrategyDistribution strategyDistribution)
        {
            m_strategyDistribution = strategyDistribution;
        }
    }


	public class DistributionTree : System.Windows.Forms.TreeView
	{
		#region Events
		public event SelectedDistributionEventHandler SelectedDistribution;
		#endregion

		#region Accessors
		/// <summary>
		/// Write-only. Every assignment clears and repopulates the nodes, and assigning null leaves
		/// the tree empty.
		/// </summary>
		public StrategyFolderList Strategies
		{
			set 
			{
				m_strategies = value;
				PopulateTree();
			}
		}
		#endregion

		#region Class variables
		private System.ComponentModel.Container components = null;
		private StrategyFolderList m_strategies = null;
		#endregion

        #region Constructors & Destructors
        public DistributionTree()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region TreeView update functions
		private void PopulateTree() 
		{ 
            // Clearing comes before the null check, so a null list leaves no stale nodes behind.
            Nodes.Clear();

			if(m_strategies == null)
				return;

			foreach(StrategyFolder folder in m_strategies.Folders)
			{
				TreeNode parentNode = new TreeNode(folder.Name);
				// Each node keeps its source object in Tag, so AfterSelect can tell harness nodes
				// from folder nodes by type.
				parentNode.Tag = folder;

				foreach(Trading.TestHarness harness in folder.Tests)
				{
					TreeNode childNode = new TreeNode(harness.GetStrategyText());
					childNode.Tag = harness;
					parentNode.Nodes.Add(childNode);
				}
                
				Nodes.Add(parentNode);
			}
		}
		#endregion

        #region Form specific code
		#region Designer
        private void InitializeComponent() 
		{
			this.Name = "DistributionTree";			
			this.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.DistributionTree_AfterSelect);
		}
        #endregion

		#region Event Handlers
		/// <summary>
		/// Only nodes tagged with a TestHarness raise the event, and each selection builds a fresh
		/// StrategyDistribution. The handler null check skips raising when nobody has subscribed.
		/// </summary>
		private void DistributionTree_AfterSelect(object sender, TreeViewEventArgs args)
		{
			if(SelectedNode == null)
				return;

			if(SelectedNode.Tag is Trading.TestHarness)
			{
				Trading.TestHarness test = (Trading.TestHarness)SelectedNode.Tag;
				if(SelectedDistribution != null)
					SelectedDistribution(this, new SelectedDistributionEventArgs(new StrategyDistribution(test)));
			}
		}
		#endregion
        #endregion
    }
}
