using System.Collections;

namespace Markets
{
    public class HistoryCaches
    {
        public HistoryCache GetHistoryCache(string symbol)
        {
            if (!m_hashtable.ContainsKey(symbol))
            {
                m_hashtable.Add(symbol, new HistoryCache(symbol));
            }
            return m_hashtable[symbol] as HistoryCache;
        }

        private static Hashtable m_hashtable = new Hashtable();
    }
}
