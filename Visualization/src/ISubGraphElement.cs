/*
 * Contract for a disposable chart element placed on a numbered sub-graph and time period,
 * signalling new data.
 */
using System;

using Markets;

namespace Visualization
{
	/// <summary>
	/// Summary description for ISubGraphElement.
	/// </summary>
	public interface ISubGraphElement : IDisposable
	{
		event EventHandler NewDataAvailable;
		IChartElement ChartElement{get;}
		int SubGraph{get; set;}
        TimePeriods TimePeriod{get; set;}
	}
}
