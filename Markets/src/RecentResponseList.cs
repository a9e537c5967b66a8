/*
 * Serializable reply to a recent-data request: a list of responses, each with a status and a Day.
 * The status starts as Unknown and the Day as null until set. RequestRecent deserializes only the
 * types it lists, so any new field type here must be added there too.
 */
using System;
using System.Collections;

using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace Markets
{
	[Serializable]
	public class RecentResponseList
	{
		public ArrayList Responses
		{
			get { return m_responses; }
			set { m_responses = value; }
		}

		ArrayList m_responses = new ArrayList();
	}

	[Serializable]
	public class RecentResponse
	{
		public enum Status 
		{
			Unknown,
			Success,
			Failure,
			NotYetAvailable
		}

		public RecentResponse()
		{
			m_status = Status.Unknown;
		}

		public Status ResponseStatus
		{
			get { return m_status; }
			set { m_status = value; }
		}

		public Day Day
		{
			get { return m_day; }
			set { m_day = value; }
		}

		Status m_status = Status.Unknown;
		Day m_day = null;
	}
}
