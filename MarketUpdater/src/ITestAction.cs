/*
 * Declares a unit of work that runs through Execute and describes itself through GetDescription.
 */
namespace MarketUpdater
{
	public interface ITestAction
	{
		void Execute();
		string GetDescription();
	}
}
