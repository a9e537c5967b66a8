/*
 * Adapts a market data stream to the chart: its bar history is the chart data, its time period is
 * read and written straight through, and its new-data event is raised again with this element as
 * sender. Dispose detaches that handler and disposes the stream as well.
 */
using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Utilities;

using Markets;

namespace Visualization
{
	/// <summary>
	/// A concrete implementation that returns bars from a DataStream
	/// </summary>
	public class SubGraphElementDataStream : ISubGraphElement
	{
		Markets.DataStream m_dataStream;
		private int m_subgraph = 0;


		public event EventHandler NewDataAvailable;
		public Markets.DataStream DataStream
		{
			get { return m_dataStream; }
			set { m_dataStream = value; }
		}

		#region [ Public properties ]

		#region ISubGraphElement Members

		public IChartElement ChartElement => m_dataStream.BarHistory;

        public int SubGraph
		{
			get { return m_subgraph; }
			set { m_subgraph = value; }
		}

        public TimePeriods TimePeriod
		{
			get { return m_dataStream.TimePeriod; }
			set { m_dataStream.TimePeriod = value; }
		}



        #endregion


        #endregion

		#region [ Constructors ]
		public SubGraphElementDataStream(Markets.DataStream stream, int subgraph)
		{
			m_dataStream = stream;
			m_subgraph = subgraph;
			// Subscribed here and removed in Dispose, which the chart calls from ClearElements.
			m_dataStream.NewDataAvailable += new EventHandler(this.stream_NewDataAvailable);
		}
		#endregion

		#region [ Event handlers ]
		private void stream_NewDataAvailable(object sender, EventArgs args)
		{
			NewDataAvailable?.Invoke(this, EventArgs.Empty);
		}
		#endregion


		#region ISubGraphElement Members




		#region IDisposable Members

		public void Dispose()
		{
			m_dataStream.NewDataAvailable -= new EventHandler(this.stream_NewDataAvailable);
			m_dataStream.Dispose();
		}

		#endregion
		#endregion
	}
}
