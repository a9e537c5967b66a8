using System;

namespace Visualization
{
	/// <summary>
	/// Summary description for ChartStyles.
	/// </summary>
	[Serializable]
	public enum ChartStyles
	{
		/// <summary>
		/// Serializable, so stored values depend on member order.
		/// </summary>
		Candlestick,
		Line,
		OpenHighLowClose
	}
}
