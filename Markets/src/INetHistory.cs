using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace Markets
{
	/// <summary>
	/// Summary description for INetHistory.
	/// </summary>
	public class INetHistory
	{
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
		
		/// <summary>
		/// ExtendHistory and GetBarHistory assume matches run newest first, with reference numbers
		/// falling toward the end of the list.
		/// </summary>
		private ArrayList m_matches = new ArrayList();
		public ArrayList Matches
		{
			get
			{
				return m_matches;
			}
			set
			{
				m_matches = value;
			}
		}

		public static INetHistory GetHistory( string symbol )
		{
			// An empty symbol returns null without a request. Each request asks for up to 100
			// matches.
			if( symbol == string.Empty )
			{
				return null;
			}
			string url = string.Format( "http://xml.island.com/ws/xml/timeandsales.xml?token={0}&symbol={1}&recNumb={2}", INetUser.Token, symbol, 100 );
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load( url );

			System.Xml.XmlNodeList nl = xmlDoc.SelectNodes( "islandData/stock/matched/matchList/match" );

			if( nl == null )
			{
				return null;
			}

			INetHistory ret = new INetHistory();
			ret.Symbol = symbol;
			foreach( XmlNode node in nl )
			{
				// A match node missing a part gives null, and is left out.
				INetMatch match = INetMatch.FromXml( node );
				if( match != null )
				{
					ret.Matches.Add( match );
				}
			}

			return ret;
		}

		/// <summary>
		/// Fetches up to 100 matches before the oldest one held, using its reference number as the
		/// anchor, and throws when nothing is held yet.
		/// </summary>
		public bool ExtendHistory()
		{
			if( m_matches.Count == 0 )
			{
				throw new System.ApplicationException( "No history to extend!" );
			}

			int refNumb = (m_matches[m_matches.Count-1] as INetMatch).ReferenceNumber;

			string url = string.Format( "http://xml.island.com/ws/xml/timeandsales.xml?token={0}&symbol={1}&ref={2}&recNumb={3}", INetUser.Token, m_symbol, refNumb, 100 );
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load( url );

			System.Xml.XmlNodeList nl = xmlDoc.SelectNodes( "islandData/stock/matched/matchList/match" );

			if( nl == null )
			{
				return false;
			}

			bool added = false;
			foreach( XmlNode node in nl )
			{
				INetMatch match = INetMatch.FromXml( node );

				// Only matches older than the anchor are added, which drops any overlap with what
				// is already held, and a node missing a part (null) is left out. Returns true only
				// if at least one match was added.
				if( match != null && match.ReferenceNumber < refNumb )
				{
					Matches.Add( match );
					added = true;
				}
			}

			return added;
		}

		public BarHistory GetBarHistory( TimePeriods period )
		{
			// The list is cloned before reversing so the stored list keeps its order, and bars are
			// built oldest first.
			ArrayList matchList = (ArrayList)m_matches.Clone();
			matchList.Reverse();

			BarHistory ret = new BarHistory();
			ret.DecimalsPrecision = 2;
			
			// Periods not handled below yield an empty history.
			if( period == TimePeriods.OneTick )
			{
				foreach( INetMatch match in matchList )
				{
					Bar add = new Bar();
					add.Open = match.Price;
					add.High = match.Price;
					add.Low = match.Price;
					add.Close = match.Price;
					add.Volume = match.Shares;
					add.Time = match.Time;
					ret.Bars.Add( add );
				}
			}
			else if( period == TimePeriods.TenTicks || period == TimePeriods.TwentyFiveTicks )
			{
				// Consecutive matches are grouped by count, not by time. For example, 23 matches
				// at ten ticks make bars of 10, 10 and 3 matches, and each bar's volume is the sum
				// of its shares.
				int barSize = period == TimePeriods.TenTicks ? 10 : 25;

				for( int i = 0; i < matchList.Count;  )
				{
					Bar add = new Bar();
					for( int j = 0; j < barSize && i + j < matchList.Count; j++ )
					{
						INetMatch match = matchList[i+j] as INetMatch;

						if( j == 0 )
						{
							add.Open = add.Low = add.High = match.Price;
						}
						// The last match of a bar, or of the list for a short last bar, closes it.
						if( j == barSize - 1 || i + j == matchList.Count - 1 )
						{
							add.Close = match.Price;
							add.Time = match.Time;
						}

						add.Low = Math.Min( add.Low, match.Price );
						add.High = Math.Max( add.High, match.Price );
						add.Volume += match.Shares;
					}
					ret.Bars.Add( add );
					i += barSize;
				}
			}
			else if( period == TimePeriods.TenSeconds ||
					 period == TimePeriods.OneMinute ||
					 period == TimePeriods.TwoMinutes ||
					 period == TimePeriods.ThreeMinutes ||
					 period == TimePeriods.FourMinutes ||
					 period == TimePeriods.FiveMinutes ||
					 period == TimePeriods.TenMinutes ||
					 period == TimePeriods.FifteenMinutes ||
					 period == TimePeriods.TwentyMinutes ||
					 period == TimePeriods.ThirtyMinutes ||
					 period == TimePeriods.OneHour )
			{
				int barSizeInSeconds = (int)TimePeriodUtilites.TimePeriodsToTimeSpan( period ).TotalSeconds;

				// With no matches, no bars are produced.
				if( matchList.Count > 0 )
				{
					INetMatch firstMatch = matchList[0] as INetMatch;
					Bar add = new Bar();

					// current time in terms of seconds through the current day
					int currentSeconds = firstMatch.Time.Hour * 3600 + firstMatch.Time.Minute * 60 + firstMatch.Time.Second;

					// the current bar in seconds through the current day
					int currentBarBySeconds = currentSeconds / barSizeInSeconds;
	
					// this section calcuates what numbers to start at (i.e. 10:30:35 = 10:30:30 for
					// a 30 second bar)

					// the number of minutes since the start of the base interval
					int currentMinutes = currentSeconds / 60;
					// the remainder of seconds since the start of the base interval
					int remainderSeconds = currentSeconds - currentMinutes * 60;
					// the number of base intervals since the start of the minute
					int currentBase = remainderSeconds / barSizeInSeconds;
					// the remainder of seconds after you take out the base
					int remainder = ( remainderSeconds - currentBase * barSizeInSeconds );

					DateTime base_time = new DateTime( firstMatch.Time.Year, firstMatch.Time.Month, firstMatch.Time.Day, firstMatch.Time.Hour, currentMinutes % 60, remainderSeconds - remainder );
					add.Time = base_time;

					add.Open = add.Low = add.High = firstMatch.Price;

					foreach( INetMatch match in matchList )
					{
						int seconds = match.Time.Hour * 3600 + match.Time.Minute * 60 + match.Time.Second;
						while( currentBarBySeconds < seconds / barSizeInSeconds )
						{
							ret.Bars.Add( add );
							add = new Bar();
							// A bar with no trade carries the previous close, with volume 0.
							add.Open = add.High = add.Low = add.Close = ((Bar)ret.Bars[ret.Bars.Count-1]).Close;
							add.Time = base_time.Date.AddSeconds( barSizeInSeconds * (currentBarBySeconds + 1) );
							currentBarBySeconds++;
						}
						// A bar with no volume yet takes its first trade as open, high and low.
						if( add.Volume == 0 )
						{
							add.Open = add.High = add.Low = match.Price;
						}
						else
						{
							add.High = Math.Max( add.High, match.Price );
							add.Low = Math.Min( add.Low, match.Price );
						}
						// Close is always the last trade that falls into the bar.
						add.Close = match.Price;
						add.Volume += match.Shares;
					}
					ret.Bars.Add( add );
				}
			}

			return ret;
		}
	}

	/// <summary>
	/// One matched trade, identified by its reference number.
	/// </summary>
	public class INetMatch
	{
		int m_referenceNumber;
		public int ReferenceNumber
		{
			get
			{
				return m_referenceNumber;
			}
			set
			{
				m_referenceNumber = value;
			}
		}
		
		long m_shares;
		public long Shares
		{
			get
			{
				return m_shares;
			}
			set
			{
				m_shares = value;
			}
		}
		
		float m_price;
		public float Price
		{
			get
			{
				return m_price;
			}
			set
			{
				m_price = value;
			}
		}
		
		DateTime m_time = DateTime.MinValue;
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

		public INetMatch( int referenceNumber, long shares, float price, DateTime time )
		{
			m_referenceNumber = referenceNumber;
			m_shares= shares;
			m_price = price;
			m_time = time;
		}

        public static DateTime TimeFromXml( XmlNode dateTimeNode )
		{
			// Only the text before the first dash is read, as hours:minutes:seconds with
			// fractional seconds, and the date is today's local date. Without a dash the result is
			// DateTime.MinValue.
			int dash = dateTimeNode.InnerText.IndexOf( '-' );
			if( dash == -1 )
			{
				return DateTime.MinValue;
			}
			string s_time = dateTimeNode.InnerText.Substring( 0, dash );
			string[] pieces = s_time.Split(':');
			int hour =  Int32.Parse( pieces[0] );
			int minute = Int32.Parse( pieces[1] );
			double seconds = Double.Parse( pieces[2], CultureInfo.InvariantCulture );
			int second = (int)seconds;
			// The fraction is rounded to whole milliseconds, so 5.2504 seconds gives 5 s and 250
			// ms, and 5.9996 seconds gives 6 s.
			int millisecond = (int)(1000*( seconds - second ) + 0.5);
			DateTime now = DateTime.Now;
			return new DateTime( now.Year, now.Month, now.Day, hour, minute, second ).AddMilliseconds( millisecond );
		}

		public static INetMatch FromXml( XmlNode node )
		{
			// Returns null if any of the four parts is missing. Malformed numbers make Parse
			// throw.
			XmlNode refNumbNode = node.Attributes["refNumb"];
			if( refNumbNode == null )
			{
				return null;
			}
			int refNumb = Int32.Parse( refNumbNode.InnerText );
			
			XmlNode matchPriceNode = node.SelectSingleNode( "matchPrice" );
			if( matchPriceNode == null )
			{
				return null;
			}
			float matchPrice = Single.Parse( matchPriceNode.InnerText, CultureInfo.InvariantCulture );
			
			XmlNode matchedSharesNode = node.SelectSingleNode( "matchedShares" );
			if( matchedSharesNode == null )
			{
				return null;
			}
			long shares = Int64.Parse( matchedSharesNode.InnerText );

			XmlNode matchTimeNode = node.SelectSingleNode( "matchTime" );
			if( matchTimeNode == null )
			{
				return null;
			}
			DateTime matchTime = TimeFromXml( matchTimeNode );

			return new INetMatch( refNumb, shares, matchPrice, matchTime );
		}
	}
}
