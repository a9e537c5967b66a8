using System;

namespace Visualization
{
	/// <summary>
	/// Summary description for PriceScales.
	/// </summary>
	[Serializable]
	public enum PriceScales
	{
		/// <summary>
		/// Serializable; reordering members changes stored values.
		/// </summary>
		Visible,
		EntireSeries,
		Fixed
	}
}
