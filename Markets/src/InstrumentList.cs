/*
 * Keeps a list of instruments read from an XML file. A FileSystemWatcher reports changes to the
 * file; each change reloads the list and then raises Modified. The constructor starts watching
 * before the first load.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Collections;

namespace Markets
{
	public class InstrumentList
	{
		#region Private Data Members
		
		private ArrayList m_instruments = new ArrayList();

		private string m_instrumentListDirectory = "G:\\Documents and Settings\\Jordan\\My Documents\\Finance\\";
		private string m_instrumentListFilename = "InstrumentList.xml";
		private FileSystemWatcher m_watcher = new FileSystemWatcher();
		
		#endregion
		
		public event EventHandler Modified;

		public InstrumentList()
		{
			m_watcher.Path = m_instrumentListDirectory;
			m_watcher.Filter = m_instrumentListFilename;
			m_watcher.Changed += new FileSystemEventHandler(OnChanged);
			m_watcher.EnableRaisingEvents = true;
			RefreshList();
		}

		private void RefreshList()
		{
			FileStream stream = null;
			const int maxAttempts = 10;
			bool opened = false;
			// The writer may still hold the file, so opening is tried up to 10 times, 200 ms
			// apart, about two seconds in all. If every attempt fails, the old list is kept.
			for (int i = 0; !opened && i < maxAttempts; ++i)
			{
				try
				{
					stream = new FileStream(
						m_instrumentListDirectory + m_instrumentListFilename, 
						FileMode.Open, 
						FileAccess.Read,
						FileShare.Read);
					opened = true;
				}
				catch
				{
					Thread.Sleep(200);
				}
			}
			if (opened)
			{
				// Cleared before parsing, so an XML error partway through leaves only the
				// instruments read up to that point.
				m_instruments.Clear();
				XmlTextReader reader = new XmlTextReader(stream);
				// No resolver is set, so the reader fetches no external entities or DTDs.
				reader.XmlResolver = null;
				try
				{
					// Steps past the first node before the loop starts.
					reader.Read();
					while (reader.Read())
					{
						reader.MoveToElement();
						if (reader.LocalName == "instrument")
						{
							reader.Read();
							reader.MoveToElement();
							// Only an instrument element whose first child is text adds an entry,
							// and that text becomes its symbol.
							if (reader.NodeType == XmlNodeType.Text)
							{
								Instrument instrument = new Instrument(reader.Value.ToString());
								m_instruments.Add(instrument);
							}
						}
					}
				}
				finally
				{
					stream.Close();
				}
			}
		}

		public ArrayList Instruments
		{
			get { return m_instruments; }
		}

		/// <summary>
		/// Called by the watcher, which raises events on a thread-pool thread, so Modified handlers
		/// run off the UI thread.
		/// </summary>
		public void OnChanged(object source, FileSystemEventArgs e)
		{
			try
			{
				RefreshList();
			}
			catch (XmlException)
			{
				// A list still being written is read again at the change that ends the writing.
				return;
			}
			if (Modified != null)
			{
				Modified(this, EventArgs.Empty);
			}
		}
	}
}
