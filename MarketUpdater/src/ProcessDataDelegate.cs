/*
 * Declares a callback type that takes no arguments and returns a bool.
 */
namespace MarketUpdater
{
	public delegate bool ProcessDataDelegate();
}
