namespace Trading
{
/// <summary>
/// This order represents a buy order (causes automatic shares to purchase
/// at a certain price)
/// </summary>
public class Purchase
{
	private double m_price;
	/// <summary>
	/// Stays false unless a price is given, so a Purchase made with the default constructor is an
	/// empty order.
	/// </summary>
	private bool m_valid = false;

	public Purchase()
	{
	}

	public Purchase(double price)
	{
		m_valid = true;
		m_price = price;
	}

	public bool Valid
	{
		get { return m_valid; }
	}
	public double Price
	{
		get { return m_price; }
	}
}
}
