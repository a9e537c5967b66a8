using Markets;

namespace MarketUpdater
{
	/// <summary>
	/// An action that processes a quote item and returns a string result.
	/// </summary>
	public interface IAction
	{
		// name of the action
		string Name
		{
			get;
		}

		// item to process
		string Process(QuoteItem item);
	}
}
