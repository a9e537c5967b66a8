using System;

using Trading;

namespace MarketUpdater
{
	/// <summary>
	/// The default order: the average profit of the closed trades over their spread
	/// (VarianceTradeProfit, a standard deviation).
	/// </summary>
	public class CompareRiskAdjustedReturnsByTrade : TestHarnessComparer
	{
		public override double GetFitness(TestHarness harness)
		{
			return harness.AverageTradeProfit / harness.VarianceTradeProfit;
		}
	}
}
