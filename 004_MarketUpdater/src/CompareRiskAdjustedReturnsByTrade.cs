using System;
using System.Collections;

using Trading;

namespace MarketUpdater
{
	/// <summary>
	/// Orders test harnesses best first by their risk-adjusted return per trade: the average profit
	/// of their sells over the standard deviation of those profits.
	/// </summary>
	public class CompareRiskAdjustedReturnsByTrade : IComparer
	{
		public int Compare(object x, object y)
		{
			return GetFitness((TestHarness)y).CompareTo(GetFitness((TestHarness)x));
		}

		private double GetFitness(TestHarness harness)
		{
			return harness.AverageTradeProfit / Math.Sqrt(harness.VarianceTradeProfit);
		}
	}
}
