using System;

namespace Markets
{
	/// <summary>
	/// Represents a manner in which we would like to see a quote item evolve
	/// </summary>
	public class DataStream : IDisposable
	{
		#region members

		/// <summary>
		/// Increases every time the bars change, so a holder can tell whether its copy is stale.
		/// </summary>
		private int m_referenceNumber							= 0;
		public int ReferenceNumber
		{
			get
			{
				return m_referenceNumber;
			}
		}

		private QuoteItem m_quoteItem = null;
		public QuoteItem QuoteItem
		{
			get
			{
				return m_quoteItem;
			}
		}

		private BarHistory m_barHistory							= new BarHistory();
		public BarHistory BarHistory
		{
			get
			{
				return m_barHistory;
			}
		}

		/// <summary>
		/// The whole INet history loaded at construction, from which bars are built while there
		/// are none.
		/// </summary>
		private INetHistory m_inetHistory						= null;

		private DateTime m_expiration							= DateTime.MinValue;
		public DateTime Expiration
		{
			get
			{
				return m_expiration;
			}
		}

		public TimePeriods TimePeriod
		{
			get
			{
				return m_barHistory.TimePeriod;
			}
			set
			{
				// Changing the period drops all bars, since they were built for the old period,
				// then expires the stream and bumps the reference number so listeners reload.
				if(value != m_barHistory.TimePeriod)
				{
					m_barHistory.TimePeriod = value;
					m_barHistory.Bars.Clear();
					UpdateDescription();
					// 100 ticks in the past, so the stream counts as already expired.
					m_expiration = DateTime.Now.Subtract(new TimeSpan(100));
					m_referenceNumber++;
					if(NewDataAvailable != null)
					{
						NewDataAvailable(this, EventArgs.Empty);
					}
				}
			}
		}

		#endregion members

		#region events

		public event EventHandler NewDataAvailable;

		#endregion events

		#region construction

		public DataStream(QuoteItem quoteItem, TimePeriods period)
		{
			m_quoteItem = quoteItem;
			m_barHistory.TimePeriod = period;
			if(quoteItem.Source == QuoteSources.INet)
			{
				m_barHistory.DecimalsPrecision = 2;
			}
			else if(quoteItem.Source == QuoteSources.Forex)
			{
				m_barHistory.DecimalsPrecision = 3;
			}
			m_expiration = DateTime.Now;
			UpdateDescription();

			if(quoteItem.Source == QuoteSources.INet)
			{
				// make sure we have all the history:
				INetHistory hist = INetHistory.GetHistory(this.QuoteItem.Symbol);
				// ExtendHistory is repeated until it returns false, so construction blocks until
				// the whole INet history is loaded.
				while(hist.ExtendHistory())
				{
				}
				m_inetHistory = hist;
			}
			// Registers with UpdateEngine once the history is loaded; Dispose must be called to
			// remove it again.
			UpdateEngine.AddDataStream(this);
		}

		#endregion construction

		#region public methods

		/// <summary>
		/// False only for a source that is neither INet nor Forex. Both fetch paths return true
		/// even when nothing new arrives.
		/// </summary>
		public bool UpdateData()
		{	// return true if the fetch did ok (it won't add anything new, but it's still good)
			if(this.QuoteItem.Source == QuoteSources.INet)
			{
				return UpdateDataINet();
			}
			else if(this.QuoteItem.Source == QuoteSources.Forex)
			{
				return UpdateDataForex();
			}
			return false;
		}

		private void UpdateDescription()
		{	// set the chart description
			m_barHistory.Description = String.Format("{0} - {1} ({2})", m_quoteItem.Symbol.ToUpper(), m_barHistory.TimePeriod.ToString(), m_quoteItem.Source.ToString());
		}

		#endregion public methods

		#region private methods

		private bool UpdateDataINet()
		{	// fetch new bars from an INet cache:
			INetHistory hist = m_barHistory.Bars.Count == 0 ? m_inetHistory : INetHistory.GetHistory(this.QuoteItem.Symbol);
			BarHistory newBars = hist.GetBarHistory(m_barHistory.TimePeriod);
			int numBars = 0;
			foreach(Bar bar in newBars.Bars)
			{
				// Only bars later than the current last bar are appended, so this relies on the
				// fetched bars being in time order.
				if(m_barHistory.Bars.Count == 0 || bar.Time > ((Bar)m_barHistory.Bars[m_barHistory.Bars.Count - 1]).Time)
				{
					m_barHistory.Bars.Add(bar);
					numBars++;
				}
			}
			if(numBars > 0)
			{
				m_referenceNumber++;
				if(NewDataAvailable != null)
				{
					NewDataAvailable(this, new EventArgs());
				}
			}
			return true;
		}

		private bool UpdateDataForex()
		{
			// since forex doesn't really have a space for downloading *all* history, we do
			// something a little different.  The first time we view it, we ask for a large 
			// amount (1000).  Subsequent passes, we only ask for approximately what we need.
			int numRequested = (m_barHistory.Bars.Count == 0 ? 1000 : 20);

			// The symbol is matched upper-cased; an unknown symbol throws instead of returning
			// false.
			object idObj = ForexCache.IdFromSymbol[m_quoteItem.Symbol.ToUpper()];
			if(idObj == null)
			{
				throw new ApplicationException(String.Format("Unable to locate symbol: {0}", m_quoteItem.Symbol));
			}
			BarHistory newBars = ForexCache.Forex.GetHistory((int)idObj, m_barHistory.TimePeriod, numRequested);

			int numBars = 0;
			foreach(Bar bar in newBars.Bars)
			{
				if(m_barHistory.Bars.Count == 0 || bar.Time > ((Bar)m_barHistory.Bars[m_barHistory.Bars.Count - 1]).Time)
				{
					m_barHistory.Bars.Add(bar);
					numBars++;
				}
			}
			if(numBars > 0)
			{
				m_referenceNumber++;
				if(NewDataAvailable != null)
				{
					NewDataAvailable(this, new EventArgs());
				}
			}
			return true;
		}

		/// <summary>
		/// Sets the next expiry one period from now, e.g. a five-minute period expires five minutes
		/// after this call.
		/// </summary>
		public void ResetExpiration()
		{	// fully exposed so we have precise control
			m_expiration = DateTime.Now.AddSeconds(TimePeriodUtilites.TimePeriodsToTimeSpan(m_barHistory.TimePeriod).TotalSeconds);
		}

		#endregion private methods

		#region IDisposable Members
		public void Dispose()
		{
			UpdateEngine.RemoveDataStream(this);
		}
		#endregion
	}
}
