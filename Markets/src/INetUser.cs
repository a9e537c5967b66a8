/*
 * Holds the quote service token and the user's hit counters, which INetQuote.GetQuotes overwrites
 * from each reply that carries them; MaxAllowedHits is 100000 until then.
 */
namespace Markets
{
	/// <summary>
	/// Summary description for INetUser.
	/// </summary>
	public class INetUser
	{
		public static string Token
		{
			get
			{
				return "YOUR_QUOTE_SERVICE_TOKEN";
			}
		}

		private static long m_todaysHits = 0;
		public static long TodaysHits
		{
			get
			{
				return m_todaysHits;
			}
			set
			{
				m_todaysHits = value;
			}
		}

		private static long m_maxAllowedHits = 100000;
		public static long MaxAllowedHits
		{
			get
			{
				return m_maxAllowedHits;
			}
			set
			{
				m_maxAllowedHits = value;
			}
		}
	}
}
