/*
 * Fetches current quotes for several symbols from the quote service in one XML request and turns
 * each returned stock node into an INetQuote. GetQuotes builds the request, copies the user's hit
 * counters into INetUser, and hands each stock node to FromXml. FromXml returns null when a needed
 * part is missing, and these nulls stay in the result for the caller to skip.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace Markets
{
	public class INetQuote
	{
		private double m_matchPrice;
		public double MatchPrice
		{
			get
			{
				return m_matchPrice;
			}
			set
			{
				m_matchPrice = value;
			}
		}
		
		private string m_symbol = string.Empty;
		public string Symbol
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
		
		private long m_volume;
		public long Volume
		{
			get
			{
				return m_volume;
			}
			set
			{
				m_volume = value;
			}
		}
		
		private DateTime m_time = DateTime.MinValue;
		public DateTime Time
		{
			get
			{
				return m_time;
			}
			set
			{
				m_time = value;
			}
		}
		
		public INetQuote( string symbol, double matchPrice, long volume, DateTime time )
		{
			m_symbol = symbol;
			m_matchPrice = matchPrice;
			m_volume = volume;
			m_time = time;
		}

		/// <summary>
		/// Reads the symbol attribute, last match price, matched share total and last match time;
		/// the time takes today's date from TimeFromXml.
		/// </summary>
		private static INetQuote FromXml( XmlNode node )
		{
			XmlNode symbolNode = node.Attributes["symbol"];
			if( symbolNode == null )
			{
				return null;
			}
			string symbol = symbolNode.InnerText;

			XmlNode matchPriceNode = node.SelectSingleNode( "matched/lastMatch/matchPrice" );
			if( matchPriceNode == null )
			{
				return null;
			}
			// handle the case when last match is N/A
			double matchPrice = matchPriceNode.InnerText == "N/A"? 0: Double.Parse( matchPriceNode.InnerText, CultureInfo.InvariantCulture );
			
			XmlNode matchedSharesNode = node.SelectSingleNode( "matched/matchedShares" );
			if( matchedSharesNode == null )
			{
				return null;
			}
			long shares = Int64.Parse( matchedSharesNode.InnerText );

			XmlNode matchTimeNode = node.SelectSingleNode( "matched/lastMatch/matchTime" );
			if( matchTimeNode == null )
			{
				return null;
			}
			DateTime matchTime = INetMatch.TimeFromXml( matchTimeNode );

			return new INetQuote( symbol, matchPrice, shares, matchTime );
		}

		public static ArrayList GetQuotes( ArrayList symbolList )
		{
			ArrayList ret = new ArrayList();

			// An empty list returns at once without any request.
			if( symbolList.Count == 0 )
			{
				return ret;
			}

			// Joins symbols with '+' and then drops the leading one, so [A, B] gives "A+B".
			string combinedList = string.Empty;
			foreach( string symbol in symbolList )
			{
				combinedList = combinedList + '+' + symbol;
			}
			combinedList = combinedList.Substring( 1 );

			string url = string.Format( "http://xml.island.com/ws/xml/quote.xml?token={0}&symbol={1}", INetUser.Token, combinedList );
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load( url );

			System.Xml.XmlNode todaysHits = xmlDoc.SelectSingleNode( "islandData/userData/todaysHits" );
			System.Xml.XmlNode maxAllowedHits = xmlDoc.SelectSingleNode( "islandData/userData/maxAllowedHits" );
			
			// Counters are updated only when both are present, so a reply without them keeps the
			// previous values.
			if( todaysHits != null && maxAllowedHits != null )
			{
				INetUser.TodaysHits = Int64.Parse( todaysHits.InnerText );
				INetUser.MaxAllowedHits = Int64.Parse( maxAllowedHits.InnerText );
			}

			System.Xml.XmlNodeList nl = xmlDoc.SelectNodes( "islandData/stock" );

			if( nl == null )
			{
				return ret;
			}

			foreach( XmlNode node in nl )
			{
				// One entry per stock node in reply order, which may differ from symbolList and
				// may include nulls.
				ret.Add( FromXml( node ) );
			}

			return ret;
		}
	}
}
