/*
 * Holds the outcome of one trading run on a symbol: start and end days, account values, profit,
 * the list of Trade records and a distance-from-low statistic. Stored fields are exposed through
 * read/write properties so the object can be XML serialized. Derived figures and the DiskFormat
 * object are marked XmlIgnore, and the format travels instead as the text DiskFormatAsString.
 * Clone gives a copy with its own format and cloned trades. Until ComputeAverageDaysFromMinimum
 * runs against a price history, or the property is set, AverageDaysFromMinimum stays at positive
 * infinity.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using Markets;

namespace Trading
{
	[Serializable]	
	public class TradeResults : ICloneable
	{
		public TradeResults()
		{
		}
		public TradeResults(string symbol, string path, DiskFormat format, DateTime initialDay, DateTime finalDay, double initialValue, double finalValue, double profit)
		{
			m_symbol		= symbol;
			m_path			= path;
			m_format		= format;
			m_initialDay	=	initialDay;
			m_finalDay		=	finalDay;
			m_initialValue	=	initialValue;
			m_finalValue	=	finalValue;
			m_profit		= profit;
		}

		/// <summary>
		/// Copies the format through its own Clone and each trade through Trade.Clone into a new
		/// list, so changing the copy's format or trade list leaves this instance untouched; the
		/// other fields are assigned directly.
		/// </summary>
		public object Clone()
		{
			TradeResults results = new TradeResults();
			results.m_symbol		= m_symbol;
			results.m_path			= m_path;
			results.m_format		= (Markets.DiskFormat) m_format.Clone();
			results.m_initialDay	= m_initialDay;
			results.m_finalDay		= m_finalDay;
			results.m_initialValue	= m_initialValue;
			results.m_finalValue	= m_finalValue;
			results.m_profit		= m_profit;
			results.m_transactions	= new ArrayList();
			foreach (Trade trade in m_transactions)
			{
				results.m_transactions.Add( trade.Clone() );
			}
			results.m_averageDaysFromMinimum	= m_averageDaysFromMinimum;

			return results;
		}
		
		private string					m_symbol;
		public	string					Symbol
		{
			get
			{
				return m_symbol;
			}
			set
			{
				m_symbol = value;
			}
		}
		private string				    m_path;
		public	string					Path
		{
			get
			{
				return m_path;
			}
			set
			{
				m_path = value;
			}
		}
		private Markets.DiskFormat		m_format;
		[System.Xml.Serialization.XmlIgnore]
		public 	Markets.DiskFormat			Format
		{
			get
			{
				return m_format;
			}
			set
			{
				m_format = value;
			}
		}
		
		/// <summary>
		/// Stands in for Format during XML serialization because Format is XmlIgnore; the getter
		/// calls ToString on m_format and the setter replaces m_format with DiskFormat.Parse of the
		/// text.
		/// </summary>
		public	string		DiskFormatAsString
		{
			get
			{
				return m_format.ToString();
			}
			set
			{
				m_format = DiskFormat.Parse(value);
			}
		}
		private DateTime			    m_initialDay;
		private DateTime			    m_finalDay;
		public DateTime				InitialDay    
		{
			get
			{
				return m_initialDay;
			}
			set
			{
				m_initialDay    = value;
			}
		}
		public DateTime				FinalDay    
		{
			get
			{
				return m_finalDay;
			}
			set
			{
				m_finalDay       = value;
			}
		}

		private double				m_initialValue;
		public	double				InitialValue
		{
			get
			{
				return m_initialValue;
			}
			set
			{
				m_initialValue = value;
			}
		}
		private double				m_finalValue;
		public	double				FinalValue
		{
			get
			{
				return m_finalValue;
			}
			set
			{
				m_finalValue = value;
			}
		}
		private double				m_profit;
		public	double				Profit
		{
			get
			{
				return m_profit;
			}
			set
			{
				m_profit = value;
			}
		}
		/// <summary>
		/// Profit as a fraction of InitialValue, not multiplied by 100: a profit of 500 on 1000
		/// gives 0.5.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public	double				ProfitPercent
		{
			get
			{
				return m_profit / m_initialValue;
			}
		}
		/// <summary>
		/// Compounds ProfitPercent over the span between the two days, measured in 365.25-day
		/// years: 0.5 over 730.5 days gives sqrt(1.5) - 1, about 0.2247.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public	double				AnnualizedProfitPercent
		{
			get
			{
				TimeSpan	diff	= FinalDay - InitialDay;
				double		years	= diff.TotalDays / 365.25;
				return Math.Pow(1.0 + ProfitPercent, 1.0 / years) - 1.0;
			}
		}

		/// <summary>
		/// Only SellLong trades contribute their profit; every other trade type is skipped.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public	double				AverageTradeProfit
		{
			get
			{
				ArrayList	profits	= new ArrayList();
				foreach (Trade trade in m_transactions)
					if (trade.Type == Trade.TradeType.SellLong)
						profits.Add(trade.Profit);
				return Utilities.Statistics.GetAverage(profits);
			}
		}
		/// <summary>
		/// Takes the same SellLong profits as AverageTradeProfit and returns
		/// Statistics.GetStandardDeviation of them.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public	double				VarianceTradeProfit
		{
			get
			{
				ArrayList	profits	= new ArrayList();
				foreach (Trade trade in m_transactions)
					if (trade.Type == Trade.TradeType.SellLong)
						profits.Add(trade.Profit);
				return Utilities.Statistics.GetStandardDeviation(profits);
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public	double				ProfitDollars
		{
			get
			{
				return m_profit;
			}
		}

		/// <summary>
		/// Counts every entry in the transaction list, whatever its type.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public	int					NumberOfTrades
		{
			get
			{
				return m_transactions.Count;
			}
		}
		private ArrayList				m_transactions	= new ArrayList();
		/// <summary>
		/// Serialized as a TransactionList element whose children are Trade elements.
		/// </summary>
		[XmlArray("TransactionList")]
		[XmlArrayItem("Trade",typeof(Trade))]
		public ArrayList Transactions
		{
			get
			{
				return m_transactions;
			}
			set
			{
				m_transactions = value;
			}
		}
		private double m_averageDaysFromMinimum = double.PositiveInfinity;
		public	double	AverageDaysFromMinimum
		{
			get
			{
				return m_averageDaysFromMinimum;
			}
			set
			{
				m_averageDaysFromMinimum = value;
			}
		}
		/// <summary>
		/// For each trade, finds the history index whose date matches the trade's date (the last
		/// match if several), then scans up to 99 days before and after it for the lowest close.
		/// The distance in days from the trade day to that lowest close is averaged over the trades
		/// that matched a day; if none matched, the result is positive infinity. Example: a trade
		/// at index 150 whose window low sits at index 140 adds 10.
		/// </summary>
		public	void	ComputeAverageDaysFromMinimum(DiskHistory history)
		{
			int totalDayDiffs		= 0;
			int numTrades			= 0;
			for (int i = 0; i < m_transactions.Count; i++)
			{
				Trade trade			= m_transactions[i] as Trade;
				int tradeDayNumber	= -1;
				for (int j = 0; j < history.Days.Count; j++)
				{
					Day day = history.Days.Days[j] as Day;
					if (day.Date.Date == trade.Time.Date)
						tradeDayNumber = j;
				}
				if (tradeDayNumber != -1)
				{
					double	min			= (history.Days.Days[tradeDayNumber] as Day).Close;
					int		minIndex	= tradeDayNumber;
					// Scanning outward with a strict less-than keeps the nearest of tied lows on
					// the earlier side; the later side replaces it only with a strictly lower
					// close.
					for (int k = tradeDayNumber - 1; k >= 0 && k > tradeDayNumber - 100; k--)
					{
						Day day			= history.Days.Days[k] as Day;
						if (day.Close < min)
						{
							min			= day.Close;
							minIndex	= k;
						}
					}
					for (int k = tradeDayNumber + 1; k < history.Days.Count && k < tradeDayNumber + 100; k++)
					{
						Day day			= history.Days.Days[k] as Day;
						if (day.Close < min)
						{
							min			= day.Close;
							minIndex	= k;
						}
					}
					int		diff		= Math.Abs(tradeDayNumber - minIndex);
					totalDayDiffs		+= diff;
					numTrades			++;
				}
			}
			m_averageDaysFromMinimum = (numTrades == 0) ? double.PositiveInfinity : (double) totalDayDiffs / (double) numTrades;
		}
	}
}
