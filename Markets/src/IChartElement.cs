namespace Markets
{
	/// <summary>
	/// IChartElement is the interface used by object that can be displayed on a graphical chart.
	/// </summary>
	public interface IChartElement
	{
		/// <summary>
		/// The index ranges from 0 to Count minus 1 and selects one occurrence of the element.
		/// </summary>
		double GetMinimum(int index);
		double GetMaximum(int index);
		int Count { get; }	// get how many times this item exists in the chart.
		bool AlwaysVisible(int index);
		string Description{ get; }
		string GetPointDetails(int index);
	}
}
