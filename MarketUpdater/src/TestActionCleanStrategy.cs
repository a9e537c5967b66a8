/*
 * A queued action that clears the test results of the strategy harness stored in a tree node's
 * Tag, replacing them with an empty StrategyResults.
 */
using System.Windows.Forms;

using Trading;

namespace MarketUpdater
{
	public class TestActionCleanStrategy : ITestAction
	{
		public TreeNode m_nodeToClean;

		public TestActionCleanStrategy(TreeNode nodeToClean)
		{
			m_nodeToClean = nodeToClean;
		}

		#region ITestAction Members

		public void Execute()
		{
			(m_nodeToClean.Tag as TestHarness).Results = new StrategyResults();
		}

		public string GetDescription()
		{
			return "Cleaning strategy " + (m_nodeToClean.Tag as TestHarness).GetStrategyText();
		}

		#endregion
	}
}
