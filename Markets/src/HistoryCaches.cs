/*
 * Hands out one HistoryCache per symbol, creating and loading it on the first request. The table
 * is static, so every HistoryCaches instance shares the same caches.
 */
using System.Collections;

namespace Markets
{
    public class HistoryCaches
    {
        public HistoryCache GetHistoryCache(string symbol)
        {
            if (!m_cacheFromSymbol.ContainsKey(symbol))
            {
                m_cacheFromSymbol.Add(symbol, new HistoryCache(symbol));
            }
            return m_cacheFromSymbol[symbol] as HistoryCache;
        }

        private static Hashtable m_cacheFromSymbol = new Hashtable();
    }
}
