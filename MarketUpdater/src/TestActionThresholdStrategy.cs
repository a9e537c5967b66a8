/*
 * A self-renewing queued action that searches for strategies passing the profit and trade
 * thresholds. Each run checks the candidate that the actions queued before it have tested. A
 * passing candidate is added to the folder and, through the tree's add delegate on the UI thread,
 * to the tree. The action then queues tests of a fresh harness against every history, followed by
 * another instance of itself.
 */
using System.Windows.Forms;
using System.Collections;

using Markets;

using Trading;

using MarketUpdater.Controls;

namespace MarketUpdater
{
	public class TestActionThresholdStrategy : ITestAction
	{
		public TreeNode m_folderNode;
		public TreeNode m_strategyNode;
		public ArrayList m_histories;
		public StrategyTree m_strategyTree;

		public TestActionThresholdStrategy(TreeNode folderNode, TreeNode strategyNode, ArrayList histories, StrategyTree strategyTree)
		{
			m_folderNode = folderNode;
			m_strategyNode = strategyNode;
			m_histories = histories;
			m_strategyTree = strategyTree;
		}

		#region ITestAction Members

		public void Execute()
		{
			TestHarness harness = m_strategyNode.Tag as TestHarness;
			// These are the same thresholds TestActionTestStrategy applies; both comparisons are
			// strict, so a value equal to a threshold is rejected.
			if 	(	harness.Results.AnnualizedProfitPercent > App.Settings.MinimumPercentUsable/100 
				&&	harness.Results.AnnualizedNumberOfTradesPerStock > App.Settings.MinimumAnnualTrades
				)
			{
				// harness is a keeper...

				// add harness to folder
				StrategyFolder folder = m_folderNode.Tag as StrategyFolder;
				folder.AddStrategy(m_strategyNode.Tag as TestHarness);
				object [] parms = new object[]{ m_folderNode, m_strategyNode };
				m_strategyTree.Invoke(m_strategyTree.TheMarshalledFuncAdd, parms);
			}

			TestHarness newHarness = new TestHarness();
			TreeNode newStrategyNode = new TreeNode();
			newStrategyNode.Text = newHarness.GetStrategyText();
			newStrategyNode.Tag = newHarness;
			Queue queue = new Queue();
			foreach (DiskHistory history in m_histories)
				queue.Enqueue(new TestActionTestStrategy(newStrategyNode, history, m_strategyTree.SynchronizeTreeView));
			queue.Enqueue(new TestActionThresholdStrategy(m_folderNode, newStrategyNode, m_histories, m_strategyTree));

			MainForm.TestQueue.StartProcessing(queue);
		}

		public string GetDescription()
		{
			return "Searching for a good strategy";
		}

		#endregion
	}
}
