/*
 * Runs one step of a repeating search for a better strategy. Execute first calls the strategy
 * tree's marshalled function synchronously on the tree's thread, then makes a mutated copy of the
 * old node's harness. It queues one strategy test per history for the mutated copy, and then a
 * fresh improve action holding the same old node. Each run therefore schedules the next one, and
 * the loop continues for as long as the queue keeps processing.
 */
using System;
using System.Collections;
using System.Web;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Markets;
using Trading;
using Visualization;
using MarketUpdater.Controls;

namespace MarketUpdater
{
	public class TestActionImproveSingleStrategy : ITestAction
	{
		public TreeNode m_oldStrategyNode;
		public TreeNode m_newStrategyNode;
		public ArrayList m_histories;
		public StrategyTree m_strategyTree;
		private static Random m_random = new Random();

		public TestActionImproveSingleStrategy(TreeNode oldStrategyNode, TreeNode newStrategyNode, ArrayList histories, StrategyTree strategyTree)
		{
			m_oldStrategyNode = oldStrategyNode;
			m_newStrategyNode = newStrategyNode;
			m_histories = histories;
			m_strategyTree = strategyTree;
		}

		public void Execute()
		{
			// Control.Invoke blocks until the tree's thread has run the function with the tree
			// view and this action, so that call happens before the mutation.
			m_strategyTree.Invoke(
				m_strategyTree.TheMarshalledFuncImproveSingle,
				new object[] {m_strategyTree.TreeView, this});

			// Assumes the old node's Tag holds a TestHarness; any other Tag makes the cast return
			// null.
			TestHarness harness = (m_oldStrategyNode.Tag as TestHarness).GenerateMutation();

			TreeNode strategyNode = new TreeNode();
			strategyNode.Text = harness.GetStrategyText();
			strategyNode.Tag = harness;

			Queue queue = new Queue();

			// test each history with new strategy
			foreach (DiskHistory history in m_histories)
			{
				// Each history gets its own test action, all sharing the one new node, which is
				// not yet added to any tree here.
				queue.Enqueue(new TestActionTestStrategy(strategyNode, history, m_strategyTree.SynchronizeTreeView));
			}

			// re-add action to improve single strategy
			queue.Enqueue(new TestActionImproveSingleStrategy(m_oldStrategyNode, strategyNode, m_histories, m_strategyTree));

			// Starts processing the queue: every test action for the mutation, followed by the
			// next improve step.
			MainForm.TestQueue.StartProcessing(queue);
		}

		public string GetDescription()
		{
			return "Searching for an improvement to a selected strategy";
		}
	}
}
