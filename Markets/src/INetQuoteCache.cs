using System.Collections;

using Markets;


namespace Markets
{
	/// <summary>
	/// Summary description for INetQuoteCache.
	/// </summary>
	public class INetQuoteCache
	{
		private static Hashtable m_quotes = new Hashtable();
		public static Hashtable Quotes
		{
			get
			{
				return m_quotes;
			}
			set
			{
				m_quotes = value;
			}
		}

		public static void RetrieveQuotes( ArrayList symbols )
		{
			ArrayList newQuotes = INetQuote.GetQuotes( symbols );

			foreach( INetQuote quote in newQuotes )
			{
				// Later quotes replace earlier ones per symbol. Symbols missing from the reply,
				// or whose stock node lacked a part (a null entry), keep their old entry.
				if( quote != null )
				{
					m_quotes[quote.Symbol] = quote;
				}
			}
		}
	}
}
