/*
 * Chart element that exposes an ArrayList of data and a BarHistory basis, with Update and Clear.
 */
using System.Collections;

namespace Markets.Indicators
{
	public interface IIndicator : IChartElement
	{
		// read-only property
		ArrayList Data    { get;}
		BarHistory Basis { get;}
		void Update();
		void Clear();
	}
}
