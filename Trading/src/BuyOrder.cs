using System.Collections;
namespace Trading
{
/// <summary>
/// This order represents a buy order (causes automatic shares to purchase
/// at a certain price)
/// </summary>
public class BuyOrder : Order, IComparer
{
	public BuyOrder()
	{
	}
	public BuyOrder(double percentOfAccount)
	{
		m_percentOfAccount = percentOfAccount;
	}

	#region IComparer Members

	public int Compare(object x, object y)
	{
		// Scaled by 100000 before truncating to int, so percentages closer than 0.00001 compare as
		// equal.
		return (int)(((x as BuyOrder).PercentOfAccount -
			(y as BuyOrder).PercentOfAccount) * 100000);
	}
	#endregion
}
}
