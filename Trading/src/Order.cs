namespace Trading
{
/// <summary>
/// These are the two orders which can be placed into the constraints
/// so the constraint equations are like:
/// if (close of day == true) buy orders[0/1/2]
/// with a list of orders to serve as a pool of orders to choose from
/// </summary>
public class Order
{
	/// <summary>
	/// A fraction, where 1 means the whole account and 0.01 means one percent.
	/// </summary>
	protected double m_percentOfAccount = 1;

	/// <summary>
	/// This property represents the percentage of the account (cash or
	/// shares) which should be purchased by this order
	/// </summary>
	public double PercentOfAccount
	{
		get { return m_percentOfAccount; }
		set { m_percentOfAccount = value; }
	}

	public Order()
	{
	}
}
}
