using System;
using System.Collections;
using System.Windows.Forms;

using Markets;
using Day = Markets.Day;
using Markets.Yahoo;

namespace MarketUpdater
{
	/// <summary>
	/// Fetches one bulk quote per selected symbol and appends it to the stored history; symbols
	/// with no quote fall back to a full history download.
	/// </summary>
	public class TestActionRetrieveQuotes : ITestAction
	{
		public ArrayList m_treeNodes;

		public TestActionRetrieveQuotes(ArrayList treeNodes)
		{
			m_treeNodes = treeNodes;
		}

		public void Execute()
		{
			Queue queue = new Queue();

			ArrayList symbols = new ArrayList();

			foreach (TreeNode treeNode in m_treeNodes)
			{
				DataElement element = treeNode.Tag as DataElement;
				symbols.Add(element.Name);
			}

			// Execute runs on the queue's worker thread, so the status bar and the nodes are set on
			// their own thread.
			MainForm.StatusBar.BeginInvoke(new MethodInvoker(delegate { MainForm.StatusBar.Text = "Downloading bulk quotes"; }));

			// fetch the stocks
			Hashtable quotes = YahooQuotes.GetQuotes(symbols);

			// add quotes to database

			foreach (TreeNode treeNode in m_treeNodes)
			{
				DataElement element = treeNode.Tag as DataElement;

				MainForm.StatusBar.BeginInvoke(new MethodInvoker(delegate { MainForm.StatusBar.Text = "Processing " + element.Name.ToUpper(); }));

				// Quote keys are looked up upper-cased, so element names match whatever their case
				// on disk.
				if (quotes.ContainsKey(element.Name.ToUpper()))
				{
					DiskHistory history = new DiskHistory(element.Parent.Destination, element.Name, element.Parent.Format);
					history.Read();

					Day day = quotes[element.Name.ToUpper()] as Day;

					// we only want to save histories which have new data in them
					if (history.Days.LatestDate < day.Date.Date)
					{
						history.Days.Days.Add(day);
						history.Write();

						// update element tooltip data
						element.State = DataElement.States.Complete;
						element.EarliestDate = history.Days.EarliestDate;
						element.LatestDate = history.Days.LatestDate;
						if (history.Days.Count > 0)
						{
							element.LatestClose = history.Days.Last.Close;
						}

						if (history.Days.Count > 1)
						{
							// The previous day's close is kept so the tooltip can show the last
							// change; it needs at least two days.
							element.NextLatestClose = (history.Days.Days[history.Days.Count - 2] as Day).Close;
						}
					}

					TestActionRetrieveHistory.ShowState(treeNode);
				}
				else
				{
					queue.Enqueue(new TestActionRetrieveHistory(treeNode));
				}
			}

			// Pauses two seconds before handing the queued full downloads to the test queue.
			System.Threading.Thread.Sleep(2000);

			MainForm.TestQueue.StartProcessing(queue);
		}

		public string GetDescription()
		{
			return "Bulk downloading quotes";
		}

		/// <summary>
		/// Fetches data from yahoo
		/// </summary>
		/// <param name="element"></param>
		/// <returns>Boolean indicating no Yahoo refresh was required</returns>
		bool RetrieveData(DataElement element)
		{
			// if we think we know the status of this element, lets just double check it that its current.
			if (element.State == DataElement.States.Complete)
			{
				// A Complete element is rechecked against the market calendar, since the calendar
				// advances while the element's dates do not.
				if (element.LatestDate != MarketCalendar.LatestDate ||
					element.EarliestDate > MarketCalendar.EarliestDate)
				{
					element.State = DataElement.States.Incomplete;
				}
			}

			// resynchronize with yahoo
			if (element.State != DataElement.States.Complete)
			{
				DiskHistory history = new DiskHistory(element.Parent.Destination, element.Name, element.Parent.Format);
				history.Read();

				// if the history is not current, try fetching updated data
				if (history.Days.LatestDate != MarketCalendar.LatestDate ||
					history.Days.EarliestDate > MarketCalendar.EarliestDate)
				{
					YahooHistory yahooHistory = new YahooHistory(element.Name, MarketCalendar.EarliestDate, MarketCalendar.LatestDate);
					if (yahooHistory.Delisted)
					{
						element.State = DataElement.States.Invalid;
					}
					else
					{
						// update element
						history.Days.Days.Clear();
						history.Days.Days.AddRange(yahooHistory.Days.Days);
						history.Write();

						// update element tooltip data
						element.State = DataElement.States.Complete;
						element.EarliestDate = yahooHistory.Days.EarliestDate;
						element.LatestDate = yahooHistory.Days.LatestDate;
						if (yahooHistory.Days.Count > 0)
						{
							element.LatestClose = yahooHistory.Days.Last.Close;
						}

						if (yahooHistory.Days.Count > 1)
						{
							element.NextLatestClose = (yahooHistory.Days.Days[yahooHistory.Days.Count - 2] as Day).Close;
						}
					}

					return false;
				}

				// otherwise just update the tooltip data
				if (history.Days.Count > 0)
				{
					element.LatestClose = history.Days.Last.Close;
				}

				if (history.Days.Count > 1)
				{
					element.NextLatestClose = (history.Days.Days[history.Days.Count - 2] as Day).Close;
				}
			}

			// Reached only when no download was needed, so the history on disk already spans the
			// calendar.
			element.State = DataElement.States.Complete;

			return true;
		}
	}
}
