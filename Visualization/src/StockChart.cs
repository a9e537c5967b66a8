/*
 * A chart control holding an underlying symbol and a start time. Setting either calls ReadData,
 * then WatchFile, then Invalidate. File change events only request a repaint. Disposal releases
 * the designer container and the file watcher.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;

using Markets;

using Trading;

using Utilities;

namespace Visualization
{
	/// <summary>
	/// Summary description for Stockchart.
	/// </summary>
	public class StockChart : Chart
	{

        public string Underlying
        {
            get{return Symbol;}
            // Invalidate comes last so the queued repaint follows ReadData and WatchFile.
            set
            {
                Symbol = value;
                ReadData();
                WatchFile();
                Invalidate();
            }
        }

        /// <summary>
        /// Write-only; each assignment runs the same read, watch, repaint sequence as Underlying.
        /// </summary>
        public DateTime StartTime
        {
            set
            {
                m_startTime = value;
                ReadData();
                WatchFile();
                Invalidate();
            }
        }


        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Holds the construction time until StartTime is assigned.
        /// </summary>
        DateTime m_startTime = DateTime.Now;

        FileSystemWatcher m_watcher = new FileSystemWatcher();

		public StockChart()
		{
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The watcher is created with the control, so it needs no null check here.
				m_watcher.Dispose();
			}
			base.Dispose( disposing );
		}

        private void WatchFile()
        {
        }

        private void ReadData()
        {
        }

        /// <summary>
        /// Handler for watcher events; it only requests a repaint.
        /// </summary>
        private void OnFileChanged(object sender, FileSystemEventArgs args)
        {
            Invalidate();
        }
	}
}
