using System;
using System.Collections;

using Trading;

namespace MarketUpdater
{
	/// <summary>
	/// Orders test harnesses by a fitness figure, the fittest first. Harnesses whose fitness is
	/// equal compare as 0, which StrategyFolder takes for duplicates. A fitness that is not a
	/// number (no results to divide) sorts last.
	/// </summary>
	public abstract class TestHarnessComparer : IComparer
	{
		/// <summary>
		/// Higher is fitter.
		/// </summary>
		public abstract double GetFitness(TestHarness harness);

		public int Compare(object x, object y)
		{
			return GetFitness((TestHarness)y).CompareTo(GetFitness((TestHarness)x));
		}
	}

	/// <summary>
	/// The average profit of the closed trades.
	/// </summary>
	public class CompareAverageTradeReturn : TestHarnessComparer
	{
		public override double GetFitness(TestHarness harness)
		{
			return harness.AverageTradeProfit;
		}
	}

	/// <summary>
	/// The total profit over the spread of the symbols' profits (ReturnVariance, a standard
	/// deviation).
	/// </summary>
	public class CompareRiskAdjustedTotalReturn : TestHarnessComparer
	{
		public override double GetFitness(TestHarness harness)
		{
			return harness.Results.ProfitPercent / harness.ReturnVariance;
		}
	}

	/// <summary>
	/// The total profit relative to the total initial value.
	/// </summary>
	public class CompareTotalReturn : TestHarnessComparer
	{
		public override double GetFitness(TestHarness harness)
		{
			return harness.Results.ProfitPercent;
		}
	}

	/// <summary>
	/// The number of recorded trades.
	/// </summary>
	public class CompareNumberOfTrades : TestHarnessComparer
	{
		public override double GetFitness(TestHarness harness)
		{
			return harness.Results.NumberOfTrades;
		}
	}
}
