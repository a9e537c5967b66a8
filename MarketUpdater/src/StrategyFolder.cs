/*
 * Holds a named array of strategy test harnesses and builds new generations from it for the
 * optimizer. Adding or removing a harness swaps in a new array instead of resizing the old one.
 * MakeNewGeneration and MutateBest first sort the current array in place with
 * CompareRiskAdjustedReturnsByTrade, so the comparer's order decides which harnesses are cloned
 * and mutated, and each returns a new folder. MakeRandomGeneration keeps only the size.
 */
using System;
using System.Collections;

using Trading;

namespace MarketUpdater
{
	public class StrategyFolder
	{
		#region Public Access

		public string Name
		{
			get { return m_name; }
			set	{ m_name = value; }
		}
		public TestHarness [] Tests
		{
			get { return m_tests; }
			set { m_tests = value; }
		}

		#endregion // Public Access

		#region Public Implementation

		public StrategyFolder() {}
		public StrategyFolder(string name)
		{
			m_name = name;
		}
		public void AddStrategy(TestHarness harness)
		{
			TestHarness [] newTests = new TestHarness[m_tests.Length+1];
			m_tests.CopyTo(newTests, 0);
			newTests[newTests.Length-1] = harness;
			m_tests = newTests;
		}
		/// <summary>
		/// The index must lie within the array, or ArrayList.RemoveAt throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void RemoveAt(int index)
		{
			ArrayList testList = new ArrayList();
			foreach (TestHarness harness in m_tests)
				testList.Add(harness);
			testList.RemoveAt(index);
			m_tests = new TestHarness[testList.Count];
			testList.CopyTo(m_tests);
		}
		public static StrategyFolder CreateNewFolder(int numStrategies)
		{
			StrategyFolder folder = new StrategyFolder("a set of strategies");
			TestHarness [] newTests = new TestHarness[numStrategies];
			for (int i=0; i<numStrategies; i++)
				newTests[i] = new TestHarness();
			folder.Tests = newTests;
			return folder;
		}
		public StrategyFolder MakeNewGeneration()
		{
			Array.Sort(m_tests, new CompareRiskAdjustedReturnsByTrade());
			int numStrategies = m_tests.Length;
			int numElites = (int)(App.Settings.PercentElite*numStrategies);
			int numMutations = (int)(App.Settings.PercentMutate*numStrategies);
			// Counts are truncated fractions of the size: 20 strategies with 0.25 elite and 0.5
			// mutate give 5 elites, 10 mutations and 5 new harnesses.
			int numNew = numStrategies-numElites-numMutations;

			// A harness the comparer rates equal to one already kept is dropped, so repeated
			// scores do not fill the elite slice; the tail freed by the copy below is refilled
			// with new harnesses, so the array keeps its length.
			ArrayList collapsedTests = new ArrayList();
			collapsedTests.Add(m_tests[0]);
			IComparer comparer = new CompareRiskAdjustedReturnsByTrade();
			for (int j=1; j<m_tests.Length; j++)
			{
				bool unique = true;
				foreach (TestHarness harness in collapsedTests)
					if (comparer.Compare(m_tests[j], harness)==0)
						unique = false;
				if (unique)
					collapsedTests.Add(m_tests[j]);
			}

			collapsedTests.CopyTo(m_tests);
			for (int i=collapsedTests.Count; i<numStrategies; i++)
				m_tests[i] = new TestHarness();

			TestHarness [] newTests = new TestHarness[numStrategies];
			int newTestIndex = 0;
			for (int i=0; i<numElites; i++)
				newTests[newTestIndex++] = m_tests[i].GetDuplicateStrategyClone();
			for (int i=0; i<numMutations; i++)
			{
				// Mutation parents are drawn from the elite slice; with no elites, the best is the
				// parent.
				TestHarness mutationSource = m_tests[m_random.Next(numElites)];
				newTests[newTestIndex++] = mutationSource.GenerateMutation();
			}
			for (int i=0; i<numNew; i++)
				newTests[newTestIndex++] = new TestHarness();

			StrategyFolder newFolder = new StrategyFolder("optimized generation");
			newFolder.Tests = newTests;
			return newFolder;
		}
		public StrategyFolder MutateBest()
		{
			Array.Sort(m_tests, new CompareRiskAdjustedReturnsByTrade());
			int numStrategies = m_tests.Length;

			TestHarness [] newTests = new TestHarness[numStrategies];
			// Slot 0 holds an unchanged clone of the head harness, and every other slot holds a
			// separate mutation of it.
			TestHarness mutationSource = m_tests[0];
			newTests[0] = mutationSource.GetDuplicateStrategyClone();
			for (int i=1; i<numStrategies; i++)
				newTests[i] = mutationSource.GenerateMutation();

			StrategyFolder mutatedFolder = new StrategyFolder("mutated generation");
			mutatedFolder.Tests = newTests;
			return mutatedFolder;
		}
		public StrategyFolder MakeRandomGeneration()
		{
			// The current harnesses count here only for their number.
			int numStrategies = m_tests.Length;
			TestHarness [] newTests = new TestHarness[numStrategies];
			for (int i=0; i<numStrategies; i++)
				newTests[i] = new TestHarness();

			StrategyFolder newFolder = new StrategyFolder("random generation");
			newFolder.Tests = newTests;
			return newFolder;
		}

		#endregion // Public Implementation

		#region Private Instances

		/// <summary>
		/// A single Random, shared by all folders, picks the mutation parents.
		/// </summary>
		static Random m_random = new Random();
		string m_name = string.Empty;
		TestHarness [] m_tests = new TestHarness[0];

		#endregion // Private Instances
	}
}
