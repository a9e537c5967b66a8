/*
 * A queued action that runs the tree's folder delegate on the UI thread for its node, then starts
 * an asynchronous test of the currently selected tree node, passing a new action of this type that
 * has no node or tree.
 */
using System.Windows.Forms;

using Trading;

using MarketUpdater.Controls;

namespace MarketUpdater
{
	public class TestActionOptimizeFolder : ITestAction
	{
		public TreeNode m_node;
		public StrategyTree m_strategyTree;

		public TestActionOptimizeFolder(TreeNode node, StrategyTree strategyTree)
		{
			m_node = node;
			m_strategyTree = strategyTree;
		}

		#region ITestAction Members

		public void Execute()
		{
			m_strategyTree.Invoke(m_strategyTree.TheMarshalledFuncFolder, new object []{ m_strategyTree.TreeView, m_node });
			m_strategyTree.TestFolderAsynchronous(m_strategyTree.TreeView.SelectedNode, new TestActionOptimizeFolder(null, null));
		}

		public string GetDescription()
		{
			return "Optimizing folder";
		}

		#endregion
	}
}
