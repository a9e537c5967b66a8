using System;
using System.Windows.Forms;

using Markets;
using Day = Markets.Day;

namespace MarketUpdater
{
    /// <summary>
    /// Queued action that brings one symbol's stored history up to the market calendar, downloading
    /// when it is stale.
    /// </summary>
    public class TestActionRetrieveHistory : ITestAction
    {
        public TreeNode m_treeNode;
        public TestActionRetrieveHistory(TreeNode treeNode)
        {
            m_treeNode = treeNode;
        }

        public void Execute()
        {
            DataElement element = m_treeNode.Tag as DataElement;

            // Invalid elements are skipped entirely, so a delisted symbol is not requested again.
            if (element.State != DataElement.States.Invalid)
            {
                // The pause happens only after a real download; current histories are processed
                // without delay.
                if (!RetrieveData(m_treeNode.Tag as DataElement))
                {
                    // slow down just a touch to avoid overrunning Yahoo's server and IP
                    System.Threading.Thread.Sleep(2000);
                }

                ShowState(m_treeNode);
            }
        }

        /// <summary>
        /// Shows a symbol's state in its node's image, on the tree's thread, as the retrievals
        /// run on the queue's worker thread. Image indexes: 3 invalid, 4 complete, 1 incomplete
        /// or unknown.
        /// </summary>
        internal static void ShowState(TreeNode treeNode)
        {
            DataElement element = treeNode.Tag as DataElement;
            MethodInvoker showState = delegate
            {
                switch (element.State)
                {
                    case DataElement.States.Invalid:
                        treeNode.ImageIndex = 3;
                        break;
                    case DataElement.States.Complete:
                        treeNode.ImageIndex = 4;
                        break;
                    case DataElement.States.Incomplete:
                    case DataElement.States.Unknown:
                        treeNode.ImageIndex = 1;
                        break;
                }
            };
            if (treeNode.TreeView != null && treeNode.TreeView.InvokeRequired)
            {
                treeNode.TreeView.BeginInvoke(showState);
            }
            else
            {
                showState();
            }
        }

        public string GetDescription()
        {
            DataElement element = m_treeNode.Tag as DataElement;
            return "Processing " + element.Name;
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
                // An element marked Complete is rechecked, because the calendar's latest date
                // moves forward each trading day.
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

                    // Returning here skips the final Complete assignment, keeping Invalid for
                    // delisted symbols.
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

            // Reached only when no download was needed.
            element.State = DataElement.States.Complete;

            return true;
        }
    }
}
