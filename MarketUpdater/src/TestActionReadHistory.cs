/*
 * A queued action that loads one disk history from its path, then asks the strategy tree to
 * repaint through BeginInvoke, which posts the call to the UI thread without waiting for it.
 */
using System.Windows.Forms;
using System.IO;

using Markets;

using MarketUpdater.Controls;

namespace MarketUpdater
{
	public class TestActionReadHistory : ITestAction
	{
		public DiskHistory m_history;
		public StrategyTree m_strategyTree;

		public TestActionReadHistory(DiskHistory history, StrategyTree strategyTree)
		{
			m_history = history;
			m_strategyTree = strategyTree;
		}

		#region ITestAction Members

		public void Execute()
		{
			m_history.Read();
			m_strategyTree.BeginInvoke(new MethodInvoker(m_strategyTree.Refresh));
		}

		public string GetDescription()
		{
			return "Reading " + m_history.Path;
		}

		#endregion
	}
}
