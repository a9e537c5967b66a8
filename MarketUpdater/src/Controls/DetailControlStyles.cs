namespace MarketUpdater.Controls
{
	/// <summary>
	/// Types of detail control styles we can create.
	/// </summary>
	public enum DetailControlStyles
	{
		Chart = 0, 
		Tabular, 
		Histogram, 
		Overview
	}
}
