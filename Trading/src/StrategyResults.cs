using System;
using System.Collections;
using Utilities;

namespace Trading
{
/// <summary>
/// This class is a container of strategy results and provides a mechanism
/// to get multiple results on the same strategies and combine the results
/// as well as various other measures
/// </summary>
[Serializable]
public class StrategyResults : System.ICloneable
{
	private ArrayList m_tradeResults = new ArrayList();

	public StrategyResults() 
	{
	}

	/// <summary>
	/// Gets the profit in dollars (iterates through all of the results to get a
	/// total)
	/// </summary>
	public double ProfitDollars
	{
		get
		{
			double sum = 0;
			foreach(TradeResults result in m_tradeResults)
			{
				sum += result.ProfitDollars;
			}

			return sum;
		}
	}
	/// <summary>
	/// Gets the profit in percent (total profit relative to the total
	/// initial value of all of the results)
	/// </summary>
	public double ProfitPercent
	{
		get
		{
			double sumDollars = 0;
			foreach(TradeResults result in m_tradeResults)
			{
				sumDollars += result.InitialValue;
			}

			// The total of profits divided by the total of initial values, so larger accounts
			// weigh more; with no results this is 0 divided by 0.
			return ProfitDollars / sumDollars;
		}
	}
	/// <summary>
	/// Gets the profit in percent annualized (driven from ProfitPercent)
	/// </summary>
	[System.Xml.Serialization.XmlIgnore]
	public double AnnualizedProfitPercent
	{
		get 
		{
			double timePeriod = AverageDays / 365.25;
			// Compounds the total return over the average test length in years; e.g. a 21% gain
			// over 730.5 days gives 1.21^(1/2)-1, or 10% a year.
			return Math.Pow(1 + ProfitPercent, 1.0 / timePeriod) - 1;
		}
	}
	/// <summary>
	/// Gets the number of trades (iterates through all results and returns
	/// the total
	/// </summary>
	public uint NumberOfTrades
	{
		get
		{
			uint sum = 0;
			foreach(TradeResults result in m_tradeResults)
			{
				sum += (uint)result.NumberOfTrades;
			}

			return sum;
		}
	}
	/// <summary>
	/// Gets the number of trades per stock per year
	/// </summary>
	[System.Xml.Serialization.XmlIgnore]
	public double AnnualizedNumberOfTradesPerStock
	{
		get 
		{
			double timePeriod = AverageDays / 365.25;
			// Trades per stock per year; e.g. 40 trades over 4 stocks and 2 years gives 5.
			return NumberOfTrades / timePeriod / TradeResults.Count;
		}
	}
	/// <summary>
	/// Gets the indiviudal trade results (used for display)
	/// </summary>
	[System.Xml.Serialization.XmlArray("Details"),System.Xml.Serialization.XmlArrayItem("TradeResults", typeof(TradeResults))]
	public ArrayList TradeResults
	{
		get { return m_tradeResults; }
		set { m_tradeResults = value; }
	}
	/// <summary>
	/// Gets the average days between the first entry and the low entry
	/// used to determine the value of the strategy in catching falling stocks
	/// Marked with MinimumFinder in quality measure
	/// </summary>
	[System.Xml.Serialization.XmlIgnore]
	public double AverageDaysFromMinimum
	{
		get
		{
			double sum=0;
			foreach(TradeResults result in m_tradeResults)
			{
				sum += result.AverageDaysFromMinimum;
			}

			if (m_tradeResults.Count != 0)
			{
				return sum / m_tradeResults.Count;
			}
			else
			{
				// With no results this returns MaxValue, so QualityMinimumFinder's 1/sqrt comes
				// out near zero.
				return Double.MaxValue;
			}
		}
	}

	/// <summary>
	/// Property to get the sum of the intial account balance across all tests
	/// </summary>
	[System.Xml.Serialization.XmlIgnore]
	public double InitialValue
	{
		get
		{
			double sum=0;
			foreach(TradeResults result in m_tradeResults)
			{
				sum += result.InitialValue;
			}

			return sum;
		}
	}

	/// <summary>
	/// Property to get the sum of the final account balance across all tests
	/// </summary>
	[System.Xml.Serialization.XmlIgnore]
	public double FinalValue
	{
		get
		{
			double sum=0;
			foreach(TradeResults result in m_tradeResults)
			{
				sum += result.FinalValue;
			}

			return sum;
		}
	}
	/// <summary>
	/// Property to get the average number of days it took to perform all of the strategy tests
	/// </summary>
	[System.Xml.Serialization.XmlIgnore]
	public double AverageDays
	{
		get
		{
			double sum=0;
			foreach(TradeResults result in m_tradeResults)
			{
				sum += (result.FinalDay - result.InitialDay).TotalDays;
			}

			if (m_tradeResults.Count != 0)
			{
				return sum / m_tradeResults.Count;
			}
			else
			{
				return 0;
			}
		}
	}

	public object Clone()
	{
		StrategyResults result = new StrategyResults();

		foreach(TradeResults tradeResults in m_tradeResults)
		{
			// A deep copy, so changing the clone's trade results leaves this instance unchanged.
			result.m_tradeResults.Add(tradeResults.Clone());
		}

		return result;
	}
}
}
