/*
 * A queued action that runs one strategy harness, taken from a tree node's Tag, against one disk
 * history and puts the updated strategy text on the node. An empty history is skipped.
 */
using System.Windows.Forms;
using System.IO;

using Markets;

using Trading;

namespace MarketUpdater
{
	public class TestActionTestStrategy : ITestAction
	{
		public TreeNode m_node;
		public DiskHistory m_history;
		public object m_synchronizeTreeView;

		public TestActionTestStrategy(TreeNode node, DiskHistory history, object synchronizeTreeView)
		{
			m_node = node;
			m_history = history;
			m_synchronizeTreeView = synchronizeTreeView;
		}

		#region ITestAction Members

		public void Execute()
		{
			if (m_history.Days.Count > 0)
			{
				TestHarness harness = m_node.Tag as TestHarness;
				// A strategy is tested when it has no results, has fewer than 30 trades, or still
				// passes both thresholds; once it has 30 trades and fails either threshold, it is
				// not tested again.
				if (harness.Results == null 
					|| harness.Results.TradeResults.Count<30
					|| (
							harness.Results.AnnualizedProfitPercent > App.Settings.MinimumPercentUsable/100 
						&&	harness.Results.AnnualizedNumberOfTradesPerStock > App.Settings.MinimumAnnualTrades
						)
					)
				{
					FileInfo info = new FileInfo(m_history.Path);
					// Locking the shared object keeps this test and node update from overlapping
					// with other code that locks the same object.
					lock (m_synchronizeTreeView)
					{
						Tester.ExecuteTest(m_history, harness, m_history.Symbol, info.DirectoryName);
						harness.SetDirty();
						m_node.Text = harness.GetStrategyText();
					}
				}
			}
		}

		public string GetDescription()
		{
			return "Computing " + m_history.Path;
		}

		#endregion
	}
}
