/*
 * A self-renewing queued action that keeps proposing candidate strategies for a folder. Each run
 * first calls the tree's improve delegate on the UI thread, passing itself. It then builds a new
 * harness, queues a test of it against every history, and queues another instance of itself last,
 * so the candidate's results exist by the time that instance runs. The queue is handed to
 * MainForm.TestQueue.
 */
using System.Windows.Forms;
using System.Collections;

using Markets;

using Trading;

using MarketUpdater.Controls;

namespace MarketUpdater
{
	public class TestActionImprovedStrategy : ITestAction
	{
		public TreeNode m_folderNode;
		public TreeNode m_strategyNode;
		public ArrayList m_histories;
		public TestHarness m_mutationSourceStrategy;
		public StrategyTree m_strategyTree;

		static System.Random m_random = new System.Random();

		public TestActionImprovedStrategy(TreeNode folderNode, TreeNode strategyNode, ArrayList histories, TestHarness mutationSourceStrategy, StrategyTree strategyTree)
		{
			m_folderNode = folderNode;
			m_strategyNode = strategyNode;
			m_histories = histories;
			m_mutationSourceStrategy = mutationSourceStrategy;
			m_strategyTree = strategyTree;
		}

		#region ITestAction Members

		public void Execute()
		{
			m_strategyTree.Invoke(m_strategyTree.TheMarshalledFuncImprove, new object []{ m_strategyTree.TreeView, this });
			TestHarness newHarness = new TestHarness();

			StrategyFolder folder = m_folderNode.Tag as StrategyFolder;
			TestHarness mutationSourceStrategy = null;
			// With probability PercentMutate, and only when the folder already has strategies, the
			// candidate is a mutation of a randomly chosen one; otherwise it stays a fresh
			// harness.
			if (m_random.NextDouble()<App.Settings.PercentMutate && folder.Tests.Length>0)
			{
				mutationSourceStrategy = folder.Tests[m_random.Next(folder.Tests.Length)];
				newHarness = mutationSourceStrategy.GenerateMutation();
			}
			TreeNode newStrategyNode = new TreeNode();
			newStrategyNode.Text = newHarness.GetStrategyText();
			newStrategyNode.Tag = newHarness;
			Queue queue = new Queue();
			foreach (DiskHistory history in m_histories)
				queue.Enqueue(new TestActionTestStrategy(newStrategyNode, history, m_strategyTree.SynchronizeTreeView));
			queue.Enqueue(new TestActionImprovedStrategy(m_folderNode, newStrategyNode, m_histories, mutationSourceStrategy, m_strategyTree));

			MainForm.TestQueue.StartProcessing(queue);
		}

		public string GetDescription()
		{
			return "Searching for an improved strategy";
		}

		#endregion
	}
}
