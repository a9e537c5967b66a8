/*
 * Wraps the remote currency datafeed client and returns instrument lists, latest quotes and recent
 * bar histories as the program's own types. The constructor sets credentials once on the shared
 * client, and every method then calls the service through it. GetList builds a name-to-id table,
 * GetLast maps requested ids to their latest candle, and GetHistory turns a period and bar count
 * into a service request whose candles FromCandle converts into Bars. Service failures in GetLast
 * and GetHistory are caught and give null entries or an empty history instead of an exception.
 */
using System;
using System.Collections;
using Markets.com.dukascopy.freeserv;

namespace Markets
{
	/// <summary>
	/// Summary description for Forex.
	/// </summary>
	public class Forex
	{
		DatafeedWS2Service m_datafeed;

		public Forex()
		{
			m_datafeed = new DatafeedWS2Service();
			// PreAuthenticate makes the client send these credentials with the first request
			// instead of waiting for the server to challenge.
			m_datafeed.Credentials = new System.Net.NetworkCredential( "YOUR_DATAFEED_USER", "YOUR_DATAFEED_PASSWORD");
			m_datafeed.PreAuthenticate = true;
		}

		public Hashtable GetList()
		{
			Stock [] stocks = m_datafeed.getStocks();

			Hashtable list = new Hashtable();
			foreach(Stock st in stocks)
			{
				// Hashtable.Add throws if the service returns the same name twice or a null name,
				// so one bad entry fails the whole list.
				list.Add(st.name, st.stockId);
			}

			return list;
		}

		/// <summary>
		/// Returns a list parallel to idList: slot i holds the ForexCandle for idList[i], or null
		/// if the service had none or the call failed.
		/// </summary>
		public ArrayList GetLast( ArrayList idList )
		{
			// create the dummy return value
			ArrayList ret = new ArrayList();

			int i;

			for( i = 0; i < idList.Count; i++ )
			{
				// Pre-filling with null gives every slot an index, so ret[idx] below can be
				// assigned in any order.
				ret.Add(null);
			}

			// get the all the stocks
			Candle[] prices;
			try
			{
				prices = m_datafeed.getLastAll(0);
			}
			catch
			{
				return ret;
			}

			// let's go through them, looking for ones we want
			for( int j = 0; j < prices.Length; j++ )
			{
				Candle cur = prices[j];

				// find the index of the stockId
				int idx = idList.IndexOf( cur.stockId );
				// IndexOf finds only the first match, so a repeated id fills only its first slot;
				// idList [5, 5] gives a candle at 0 and null at 1.
				if( idx != -1 )
				{
					// fill out the value
					ForexCandle newCandle = new ForexCandle();
					newCandle.m_id		= cur.stockId;
					newCandle.m_open	= cur.openPrice;
					newCandle.m_high	= cur.maxPrice;
					newCandle.m_low		= cur.minPrice;
					newCandle.m_close	= cur.closePrice;
					newCandle.m_volume	= cur.volume;
					newCandle.m_time	= TimePeriodUtilites.ConvertFromUnixTime( cur.time );
					ret[idx] = newCandle;
				}

			}
			return ret;
		}

		public BarHistory GetHistory( int id, TimePeriods period, int numBars )
		{
			System.TimeSpan ts = new System.TimeSpan(0);

			// Span covered by numBars bars, e.g. 3 TenMinutes bars give 30 minutes; a month counts
			// as 30.4375 days and is truncated, so 2 months give 60 days.
			switch( period )
			{
				case TimePeriods.TenSeconds:
					ts = new TimeSpan( 0, 0, 0, 10 * numBars );
					break;
				case TimePeriods.OneMinute:
					ts = new TimeSpan( 0, 0, numBars, 0 );
					break;
				case TimePeriods.TenMinutes:
					ts = new TimeSpan( 0, 0, 10 * numBars, 0 );
					break;
				case TimePeriods.OneHour:
					ts = new TimeSpan( 0, numBars, 0, 0 );
					break;
				case TimePeriods.OneDay:
					ts = new TimeSpan( numBars, 0, 0, 0 );
					break;
				case TimePeriods.OneWeek:
					ts = new TimeSpan( 7 * numBars, 0, 0, 0 );
					break;
				case TimePeriods.OneMonth:
					ts = new TimeSpan( (int)(30.4375 * numBars), 0, 0, 0 );
					break;
				default:
					// An unsupported period shows a message box and is treated as ten seconds.
					System.Windows.Forms.MessageBox.Show("Sorry, unsupported period...using 10 seconds instead.");
					ts = new TimeSpan( 0, 0, 0, 10 * numBars );
					break;
			}

			BarHistory hist = new BarHistory();
			hist.DecimalsPrecision = 3;

			int periodType = 0;
			// Translates the period into the integer code getLast expects; unsupported periods
			// fall back to the same code as TenSeconds.
			switch( period )
			{
				// synthetic ticks not supported
				case TimePeriods.TenSeconds:
					periodType = 0;
					break;
				case TimePeriods.OneMinute:
					periodType = 1;
					break;
				case TimePeriods.TenMinutes:
					periodType = 2;
					break;
				case TimePeriods.OneHour:
					periodType = 3;
					break;
				case TimePeriods.OneDay:
					periodType = 4;
					break;
				case TimePeriods.OneWeek:
					periodType = 5;
					break;
				case TimePeriods.OneMonth:
					periodType = 6;
					break;
				default:
					// normally we'd return an invalid one, but in this case
					// we'll just pick a good one
					periodType = 0;
					break;
			}
			
			// The history keeps the requested period even when the default branch chose another
			// code.
			hist.TimePeriod = period;

			try 
			{
				Candle[] candles = m_datafeed.getLast(id, periodType, numBars );
				foreach( Candle candle in candles )
				{
					hist.Bars.Add( FromCandle( candle ) );
				}
			}
			catch
			{
				// Any failure is swallowed, leaving whatever bars were added before it, usually
				// none.
				;		// ignore exception, return empty array
			}

			return hist;
		}

		/// <summary>
		/// Narrows the candle's double prices to float and converts its time with
		/// ConvertFromUnixTime.
		/// </summary>
		private static Bar FromCandle( Candle candle )
		{
			Bar ret = new Bar();
			ret.Open = (float)candle.openPrice;
			ret.High = (float)candle.maxPrice;
			ret.Low = (float)candle.minPrice;
			ret.Close = (float)candle.closePrice;
			ret.Volume = candle.volume;
			ret.Time = TimePeriodUtilites.ConvertFromUnixTime( candle.time );
			return ret;
		}
	}
}
