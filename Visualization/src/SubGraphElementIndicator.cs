/*
 * Adapts an indicator to the chart: the indicator itself is the chart data, and the period
 * reported is that of the indicator's basis. Assigning a period clears the indicator's data
 * instead of storing the value. Dispose is empty, so the chart never releases the indicator.
 */
using System;
using System.Windows.Forms;
using Utilities;

using Markets.Indicators;
using Markets;

namespace Visualization
{
	/// <summary>
	/// A concrete implementation that returns bars from an Indicator
	/// </summary>
	public class SubGraphElementIndicator : ISubGraphElement
	{
		private int m_subgraph = 0;
		IIndicator m_indicator;


		#region [ Public properties ]


		#region ISubGraphElement Members

		public event EventHandler NewDataAvailable;
		public IIndicator Indicator
		{
			get { return m_indicator; }
			set { m_indicator = value; }
		}

        public IChartElement ChartElement => m_indicator;

        public int SubGraph
		{
			get { return m_subgraph; }
			set { m_subgraph = value; }
		}

        public TimePeriods TimePeriod
		{
			get { return m_indicator.Basis.TimePeriod; }
			// The chart's TimePeriod setter reaches this for each indicator element, and the next
			// paint calls Update on the indicator.
			set { m_indicator.Clear(); }
		}



        #endregion


        #endregion

		#region [ Constructors ]
		public SubGraphElementIndicator(IIndicator indicator, int subgraph)
		{
			m_indicator = indicator;
			m_subgraph = subgraph;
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
		}

		#endregion

		#endregion
	}
}
