using System;
using System.Collections;
using Utilities;

using Evolution;

namespace Trading
{
/// <summary>
/// A TestHarness is composed of a Strategy and Results which can be filled
/// in by performing Run(). The harness does not hold tick histories but
/// a Strategy's Results does and a value can be calculated with the Strategy.
/// This is the main data structure used in the simulation and basically
/// bundles the strategy and results together
/// </summary>
[Serializable]
public class TestHarness : System.ICloneable
{
	private static double m_initialAccountBalance = 10000;
	private StrategyResults m_results = new StrategyResults();
	private Strategy m_strategy = new Strategy();
	private bool m_dirty = true;
	private static Random m_random = new Random();
	private double m_averageTradeProfit;
	private double m_averageTradeProfitVariance;

	public TestHarness()
	{
		Randomize();
	}

	/// <summary>
	/// Unlike the default constructor this does not call Randomize, so the strategy passed in is
	/// kept.
	/// </summary>
	public TestHarness(Strategy strategy)
	{
		m_strategy = strategy;
	}
	/// <summary>
	/// Generates a mutation of this instance by randomly changing
	/// the Strategy to a perturbation of the existing one
	/// </summary>
	/// <returns>A test harness with both a Strategy and Results</returns>
	public TestHarness GenerateMutation()
	{
		return new TestHarness(m_strategy.GetMutation());
	}

	/// <summary>
	/// Replaces the strategy with a new one
	/// </summary>
	public void Randomize()
	{
		m_strategy = new Strategy();
	}

	/// <summary>
	/// Gets the initial account balance used in the tests
	/// </summary>
	public static double InitialAccountBalance
	{ get { return m_initialAccountBalance; } }

	/// <summary>
	/// Gets or Sets the results of the Run() operation
	/// </summary>
	public StrategyResults Results
	{
		get { return m_results; }
		set { m_results = value; }
	}
	/// <summary>
	/// Gets or Sets the strategy which dictates when to buy and sell stocks
	/// </summary>
	[System.Xml.Serialization.XmlIgnore]
	public Strategy Strategy
	{
		get { return m_strategy; }
		set { m_strategy = value; }
	}
	public string StrategyTokens
	{
		set { m_strategy = Strategy.FromTokens(value); }
	}
	public string StrategyTokensEncrypted
	{
		// The round trip only works if Decrypt reverses Encrypt and FromTokens reads ToTokens
		// output.
		get { return Encryption.Encrypt(m_strategy.ToTokens()); }
		set { m_strategy = Strategy.FromTokens(Encryption.Decrypt(value)); }
	}

	/// <summary>
	/// A way to determine the quality of a strategy based upon its results
	/// (higher is better)
	/// </summary>
	[System.Xml.Serialization.XmlIgnore]
	public  double Quality1
	{
		get
		{
			if (Results == null)
				return 0;
			if (Results.TradeResults.Count == 0)
				return 0;

			//average trade score
			double SymbolCountScore = 1 - Math.Abs(1 - (float)Results.NumberOfTrades / (Results.TradeResults.Count * 2));
			if (SymbolCountScore < 0)
				SymbolCountScore = 0;
			//profit score
			double profit = Results.ProfitPercent;

			//create composite
			double quality = profit + 0.02 * SymbolCountScore;

			//unless there is only one trade per stock
			if (Results.NumberOfTrades == Results.TradeResults.Count)
				quality = 0;
			
			return quality;
		}
	}


	[System.Xml.Serialization.XmlIgnore]
	public double Quality2
	{
		get
		{
			if (Results == null)
				return 0;
			if (Results.TradeResults.Count == 0)
				return 0;

			double aggregateStockProfit = 0;
			int stockCount = 0;
			foreach(TradeResults result in Results.TradeResults)
			{
				if (result.NumberOfTrades > 1)
				{
					stockCount++;
					aggregateStockProfit += result.ProfitPercent * 100;
				}
			}
			if (stockCount==0)
				return 0;
			double averageStockProfit = aggregateStockProfit / stockCount;

			// The share of symbols traded scales the average down when fewer symbols traded.
			double ratioOfTradedStocks = ((double)stockCount / (double)Results.TradeResults.Count);

			return averageStockProfit * ratioOfTradedStocks;
		}
	}


	[System.Xml.Serialization.XmlIgnore]
	public double Quality3
	{
		get
		{
			if (Results == null)
				return 0;

			if (Results.TradeResults.Count == 0)
				return 0;

			double aggregateStockProfit = 0;
			int stockCount = 0;
			foreach(TradeResults result in Results.TradeResults)
			{
				if (result.NumberOfTrades > 1)
				{
					stockCount++;
					aggregateStockProfit += result.ProfitPercent * 100;
				}
			}
			if (stockCount==0)
				return 0;
			double averageStockProfit = aggregateStockProfit / stockCount;

			double ratioOfTradedStocks = ((double)stockCount / (double)Results.TradeResults.Count);

			return averageStockProfit * ratioOfTradedStocks;
		}
	}

	/// <summary>
	/// Gets the annualized return of the strategy based upon its results
	/// (higher is better)
	/// </summary>
	[System.Xml.Serialization.XmlIgnore]
	public double AnnualizedReturn
	{
		get
		{
			// Uses final over initial value instead of ProfitPercent; if AverageDays is 0 the
			// exponent is infinite.
			double timePeriod = m_results.AverageDays / 365.25;
			return Math.Pow(m_results.FinalValue / 
				m_results.InitialValue, 1.0 / timePeriod) - 1;
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	public double QualityOfReturn
	{
		get
		{
			double targetReturn = 0.40;
			double offSet = 0.399;
			double qualityFactor = 0;
			double annualReturn = AnnualizedReturn;
			// A triangle peaking at 1 for a 40% annual return and reaching 0 at 0.1% and 79.9%;
			// outside that range it is 0.
			if (annualReturn > targetReturn - offSet && annualReturn <= targetReturn)
				qualityFactor = Interpolation.Interpolate(targetReturn-offSet, annualReturn,
					targetReturn, 0, 1);
			else if (annualReturn > targetReturn && annualReturn < targetReturn + offSet)
				qualityFactor = Interpolation.Interpolate(targetReturn, annualReturn,
					targetReturn + offSet, 1, 0);
			return qualityFactor;
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	public double QualityMinimumFinder
	{
		get
		{
			if (Results == null)
				return 0;

			if (Results.TradeResults.Count == 0)
				return 0;

			// Needs at least two trades per symbol, a buy and a sell, before the minimum finder is
			// scored.
			if (Results.NumberOfTrades < Results.TradeResults.Count * 2)
				return 0;
				
			// find the distance between first and minimum value for
			// each sub-strategy

			double averageDays = Results.AverageDaysFromMinimum;

			double result = 1;
			if (averageDays != 0)
			{
				result = 1 / Math.Sqrt(averageDays);
			}

			return result;
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	public double ReturnVariance
	{
		get
		{
			ArrayList returns = new ArrayList();
			foreach(TradeResults tradeResults in m_results.TradeResults)
				returns.Add(tradeResults.ProfitPercent);
			return Statistics.GetStandardDeviation(returns);
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	public double QualityStableReturns
	{
		get
		{
			if (Results == null)
				return 0;

			if (Results.TradeResults.Count == 0)
				return 0;

			double variance = ReturnVariance;

			if (variance == Double.PositiveInfinity)
				return 0;

			// Maps a variance of 0 to 1 and 5 to 0, then scales by QualityOfReturn, so high but
			// erratic returns score lower.
			double scalar = Interpolation.Interpolate(0, variance, 5, 1, 0);

			return scalar * QualityOfReturn;
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	public double AverageTradeProfit
	{
		get
		{
			UpdateQuantities();
			return m_averageTradeProfit;
		}
	}

	
	[System.Xml.Serialization.XmlIgnore]
	public double VarianceTradeProfit
	{
		get
		{
			UpdateQuantities();
			return m_averageTradeProfitVariance;
		}
	}

	public void
		SetDirty()
	{
		// Call this after the results change; the trade profit average and variance are cached and
		// only recomputed while dirty.
		m_dirty = true;
	}

	private void
		UpdateQuantities()
	{
		if (m_dirty)
		{
			m_dirty = false;

			// find profit in each trade and place into a list
			ArrayList profits = new ArrayList();
			foreach(TradeResults subResult in m_results.TradeResults)
			{
				foreach(Trade trade in subResult.Transactions)
				{
					// Only sells carry a realized profit, so buys are left out of the statistics.
					if (trade.Type == Trade.TradeType.SellLong)
					{
						profits.Add(trade.Profit);
					}
				}
			}

			//find average and variance of profits
			m_averageTradeProfit = Statistics.GetAverage(profits);
			m_averageTradeProfitVariance = Statistics.GetStandardDeviation(profits);
		}
	}

	public string GetStrategyText()
	{
		if (Results != null && Results.TradeResults.Count > 0)
			return "profit: " + Math.Round(Results.AnnualizedProfitPercent*100,1) +
				"% / yr ± " + Math.Round(ReturnVariance*100,1) + "%";
		else
			return "untested strategy";
	}

	/// <summary>
	/// Duplicates the strategy and keeps its distribution but doesn't duplicate the results
	/// </summary>
	public TestHarness GetDuplicateStrategyClone()
	{
		TestHarness result = new TestHarness((Strategy)m_strategy.Clone());
		result.m_distribution = m_distribution;
		return result;
	}
	public object Clone()
	{
		TestHarness result = GetDuplicateStrategyClone();
		result.m_results = (StrategyResults)m_results.Clone();
		// The copied results may differ from what a clone's cache holds, so it is marked dirty to
		// be recomputed.
		result.m_dirty = true;

		return result;
	}

	public Distribution Distribution
	{
		get { return m_distribution; }
		set { m_distribution = value; }
	}
	private Distribution m_distribution = new Distribution();
}
}
