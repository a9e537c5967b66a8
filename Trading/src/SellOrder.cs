namespace Trading
{
/// <summary>
/// Represents an order to sell.  This allows for canceling puts when
/// the overriding constraints at the current state dictate that
/// one should
/// </summary>
public class SellOrder : Order
{
	public SellOrder()
	{
	}
	/// <summary>
	/// The percentage applies to shares held; small percentages can round to zero shares, which
	/// SellShares ignores.
	/// </summary>
	public SellOrder(double percentOfAccount)
	{
		m_percentOfAccount = percentOfAccount;
	}
}
}
