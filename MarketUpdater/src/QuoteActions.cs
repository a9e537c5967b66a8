using Markets;

namespace MarketUpdater
{
	/// <summary>
	/// The quote window's columns. Each reads the cache of the item's source: INetQuoteCache.Quotes
	/// for INet, ForexCache.QuoteCache for Forex. A value the cache does not hold shows as "-".
	/// </summary>
	public class ActionSymbolName : IAction
	{
		public string Name
		{
			get{return "Symbol";}
		}

		public string Process(QuoteItem item)
		{
			return item.Symbol;
		}
	}

	public class ActionLastExecutionPrice : IAction
	{
		public string Name
		{
			get{return "Last";}
		}

		public string Process(QuoteItem item)
		{
			INetQuote	quote	= QuoteCaches.INet(item);
			object		candle	= QuoteCaches.Forex(item);

			if(quote != null)
			{
				return quote.MatchPrice.ToString();
			}
			if(candle != null)
			{
				return ((ForexCandle)candle).m_close.ToString();
			}
			return "-";
		}
	}

	public class ActionLastExecutionTime : IAction
	{
		public string Name
		{
			get{return "Time";}
		}

		public string Process(QuoteItem item)
		{
			INetQuote	quote	= QuoteCaches.INet(item);
			object		candle	= QuoteCaches.Forex(item);

			if(quote != null)
			{
				return quote.Time.ToString("HH:mm:ss");
			}
			if(candle != null)
			{
				return ((ForexCandle)candle).m_time.ToString("HH:mm:ss");
			}
			return "-";
		}
	}

	/// <summary>
	/// Island quotes carry no high or low, so INet rows show "-" here and in ActionLow.
	/// </summary>
	public class ActionHigh : IAction
	{
		public string Name
		{
			get{return "High";}
		}

		public string Process(QuoteItem item)
		{
			object		candle	= QuoteCaches.Forex(item);

			if(candle != null)
			{
				return ((ForexCandle)candle).m_high.ToString();
			}
			return "-";
		}
	}

	public class ActionLow : IAction
	{
		public string Name
		{
			get{return "Low";}
		}

		public string Process(QuoteItem item)
		{
			object		candle	= QuoteCaches.Forex(item);

			if(candle != null)
			{
				return ((ForexCandle)candle).m_low.ToString();
			}
			return "-";
		}
	}

	public class ActionVolume : IAction
	{
		public string Name
		{
			get{return "Volume";}
		}

		public string Process(QuoteItem item)
		{
			INetQuote	quote	= QuoteCaches.INet(item);
			object		candle	= QuoteCaches.Forex(item);

			if(quote != null)
			{
				return quote.Volume.ToString();
			}
			if(candle != null)
			{
				return ((ForexCandle)candle).m_volume.ToString();
			}
			return "-";
		}
	}

	public class ActionSource : IAction
	{
		public string Name
		{
			get{return "Source";}
		}

		public string Process(QuoteItem item)
		{
			return item.Source.ToString();
		}
	}

	/// <summary>
	/// Finds an item's entry in the cache of its source, by upper-cased symbol as the quote list
	/// fetches them; null when the item has another source or the cache holds nothing for it.
	/// </summary>
	class QuoteCaches
	{
		public static INetQuote INet(QuoteItem item)
		{
			if(item.Source != QuoteSources.INet)
			{
				return null;
			}
			return INetQuoteCache.Quotes[item.Symbol.ToUpper()] as INetQuote;
		}

		public static object Forex(QuoteItem item)
		{
			if(item.Source != QuoteSources.Forex)
			{
				return null;
			}
			return ForexCache.QuoteCache[item.Symbol.ToUpper()];
		}
	}
}
