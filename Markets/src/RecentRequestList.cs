/*
 * Serializable containers for a request sent to the local quote server: a list of requests, each
 * pairing a symbol with a date. A default request has an empty symbol and the current time.
 */
using System;
using System.Collections;

using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace Markets
{
	[Serializable]
	public class RecentRequestList
	{
		public ArrayList Requests
		{
			get { return m_requests; }
			set { m_requests = value; }
		}

		ArrayList m_requests = new ArrayList();

	}

	[Serializable]
	public class RecentRequest
	{
		public RecentRequest()
		{
			m_symbol = string.Empty;
			m_date = DateTime.Now;
		}

		public RecentRequest(string symbol, DateTime date)
		{
			m_symbol = symbol;
			m_date = date;
		}

		public string Symbol
		{
			get { return m_symbol; }
			set { m_symbol = value; }
		}

		public DateTime Date
		{
			get { return m_date; }
			set { m_date = value; }
		}
		
		string m_symbol;
		DateTime m_date;
	}
}
