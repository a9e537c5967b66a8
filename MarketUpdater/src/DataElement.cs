using System;
using System.Xml.Serialization;

namespace MarketUpdater
{
	/// <summary>
	/// One symbol of a symbol folder: its name, what is known of its history on disk, and the last
	/// two closes shown in the folder summary. It is XML-serializable with its folder; Parent is
	/// not serialized and has to be set again when folders are loaded.
	/// </summary>
	[Serializable]
	public class DataElement
	{
		#region States

		/// <summary>
		/// Invalid: the symbol could not be downloaded (delisted). Complete: the history on disk
		/// covers the market calendar. Incomplete: it does not. Unknown: not checked yet.
		/// </summary>
		public enum States { Invalid, Complete, Incomplete, Unknown };

		#endregion // States

		#region Public Access

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
		[XmlIgnoreAttribute]
		public SymbolFolder Parent
		{
			get { return m_parent; }
			set { m_parent = value; }
		}
		public States State
		{
			get { return m_state; }
			set { m_state = value; }
		}
		public DateTime EarliestDate
		{
			get { return m_earliestDate; }
			set { m_earliestDate = value; }
		}
		public DateTime LatestDate
		{
			get { return m_latestDate; }
			set { m_latestDate = value; }
		}
		public float LatestClose
		{
			get { return m_latestClose; }
			set { m_latestClose = value; }
		}
		public float NextLatestClose
		{
			get { return m_nextLatestClose; }
			set { m_nextLatestClose = value; }
		}

		#endregion // Public Access

		#region Public Implementation

		public DataElement() {}

		#endregion // Public Implementation

		#region Private Instances

		string m_name = string.Empty;
		SymbolFolder m_parent = null;
		States m_state = States.Unknown;
		DateTime m_earliestDate;
		DateTime m_latestDate;
		float m_latestClose;
		float m_nextLatestClose;

		#endregion // Private Instances
	}
}
