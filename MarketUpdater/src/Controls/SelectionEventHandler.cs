/*
 * Declares handler signatures for selection and selected-distribution events, each taking a sender
 * and its arguments.
 */
namespace MarketUpdater.Controls
{
	public delegate void SelectionEventHandler(object sender, SelectionEventArgs args);
	public delegate void SelectedDistributionEventHandler(object sender, SelectedDistributionEventArgs args);
}
