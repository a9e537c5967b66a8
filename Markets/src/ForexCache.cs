/*
 * Holds process-wide forex state: one Forex client, the symbol-to-id table loaded from it, and a
 * cache of the latest ForexCandle per symbol, which RetrieveQuotes refreshes.
 */
using System.Collections;

namespace Markets
{
	/// <summary>
	/// Summary description for ForexCache.
	/// </summary>
	public class ForexCache
	{
		private static Forex m_forex;
		private static Hashtable m_quoteCache;
		private static Hashtable m_idFromSymbol;
		public static Hashtable IdFromSymbol
		{ get { return m_idFromSymbol; } }

		public static Forex Forex
		{
			get
			{
				return m_forex;
			}
			set
			{
				m_forex = value;
			}
		}

		public static Hashtable QuoteCache
		{
			get
			{
				return m_quoteCache;
			}
			set
			{
				m_quoteCache = value;
			}
		}

		/// <summary>
		/// Runs on first use of the class and contacts the service there; if GetList throws, the
		/// class fails to initialise.
		/// </summary>
		static ForexCache()
		{
			m_forex = new Forex();
			m_quoteCache = new Hashtable();
			m_idFromSymbol = new Hashtable();

			m_idFromSymbol = m_forex.GetList();
		}

		public static void RetrieveQuotes(ArrayList symbolList)
		{
			ArrayList idList = new ArrayList();
			ArrayList foundSymbols = new ArrayList();

			foreach(string symbol in symbolList)
			{
				if (m_idFromSymbol[symbol] != null)
				{
					idList.Add(m_idFromSymbol[symbol]);
					foundSymbols.Add(symbol);
				}
			}
			
			ArrayList resultList = m_forex.GetLast(idList);

			// resultList follows idList, which was filled in step with foundSymbols, so index i
			// names its symbol; unknown symbols and missing quotes leave old cache entries
			// untouched.
			for (int i = 0; i < resultList.Count; i++)
			{
				if (resultList[i] != null)
				{
					string symbol = foundSymbols[i] as string;

					m_quoteCache[symbol] = (ForexCandle)resultList[i];
				}
			}
		}
	}
}
