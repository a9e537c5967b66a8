using System;

namespace Trading
{
/// <summary>
/// Account class to keep our account working
/// </summary>
public class Account
{
	private double m_cash;
	private uint m_shares;
	private double m_currentSharePrice;
	private double m_grossProfit;
	private double m_averageOwnedSharePrice;
		
	public Account(double initialDeposit)
	{
		m_cash = initialDeposit;
		m_shares = 0;
		m_grossProfit = 0;
		m_averageOwnedSharePrice = 0;
	}

	public double CurrentSharePrice
	{
		get { return m_currentSharePrice; }
		set { m_currentSharePrice = value; }
	}

	public double Cash
	{
		get { return m_cash; }
	}

	public uint Shares
	{
		get { return m_shares; }
	}

	public double Value
	{
		get { return m_cash + m_shares * m_currentSharePrice; }
	}

	public double GrossProfit
	{
		get { return m_grossProfit; }
	}

	/// <summary>
	/// Buys up to the desired share value
	/// Updates cash and shares
	/// If unable to buy a share at the quoted price/commission it will
	///  not purchase any shares
	/// </summary>
	/// <returns>True if shares were purchased, False if not</returns>
	public bool BuyShares(double desiredShareValue)
	{
		// Rounds down to whole shares, so a desired value below one share price buys nothing; e.g.
		// 1000 at a price of 33 gives 30 shares.
		uint numberShares = (uint)Math.Floor(desiredShareValue / m_currentSharePrice);

		// make sure we purchase at least one share
		if (numberShares == 0)
			return false;

		double shareValue = numberShares * m_currentSharePrice;
		// The commission goes into the cost basis, so the average owned price already includes
		// buying fees and a later sale at the same price shows a loss.
		double commissionValue = GetCommission(numberShares);
		double totalCost = shareValue + commissionValue;

		// make sure we are actually able to purchase the shares
		if (totalCost > m_cash)
			return false;

		//add number of shares purchased and set avg ownership price
		m_averageOwnedSharePrice = ((m_averageOwnedSharePrice * m_shares)
			+ totalCost) / ((double)m_shares + numberShares);

		//check for bad value (divide by zero)
		if (Double.IsNaN(m_averageOwnedSharePrice))
			throw new System.ApplicationException("bad value somewhere in BuyShares");

		//set cash
		m_cash -= totalCost;
		
		//set shares
		m_shares += numberShares;
		return true;
	}
	/// <summary>
	/// Buys as many shares as will fit in the purchase
	/// No real world value but makes testing effective
	/// </summary>
	/// <returns>True if any shares purchased</returns>
	public bool BuyMaxShares()
	{
		if (m_cash < 0)
			return false;

		// Starts from the most shares cash covers without commission, then steps down one share at
		// a time until shares plus commission fit in cash.
		uint numberShares = (uint)Math.Floor(m_cash / m_currentSharePrice);

		//check to see if at least one share can be bought
		numberShares++;
		double shareValue;
		double commissionValue;
		double totalCost;
		do
		{
			numberShares--;
			shareValue = m_currentSharePrice * numberShares;
			commissionValue = GetCommission(numberShares);
			totalCost = shareValue + commissionValue;

		}while (numberShares > 0 && totalCost > m_cash);

		if (numberShares == 0)
			return false;

		//set ownership price
		m_averageOwnedSharePrice = ((m_averageOwnedSharePrice * m_shares)
			+ totalCost) / ((double)m_shares + numberShares);

		//set cash
		m_cash -= totalCost;
		
		//set shares
		m_shares += numberShares;

		return true;
	}
	//sales reduce cash by price*shares+commission and profit if any is
	//realized based on the commission and the number currently owned
	public void SellShares(uint numberShares)
	{
		//this can happen occassionally such as in the case of selling
		//1% which could come up to 0 shares to sell
		if (numberShares == 0 || m_shares == 0)
			return;

		//may not short sell, do not allow this number of shares to be sold
		if (numberShares > m_shares)
			throw new System.Exception("Unable to short sell at this time");

		//realize profits
		//(#shares sold * current price) - (commission on shares sold)
		//	- (equal number of shares originally purchased)
		m_grossProfit += (numberShares * m_currentSharePrice) -
			GetCommission(numberShares) -
			(m_averageOwnedSharePrice * numberShares);

		//check for bad values
		if (Double.IsNaN(m_grossProfit))
			throw new System.ApplicationException("bad value somewhere in SellShares");

		//adjust cash
		m_cash += numberShares * m_currentSharePrice;
		m_cash -= GetCommission(numberShares);

		//adjust number shares
		m_shares -= numberShares;
	}
	public void Close()
	{
		// With no shares held, Close changes nothing, so calling it twice is harmless.
		if (m_shares > 0)
		{
			//realize profits
			//(#shares * current price) - (commission on shares)
			//	- (num shares * original share price)
			m_grossProfit += (m_shares * (m_currentSharePrice - m_averageOwnedSharePrice)
				- GetCommission(m_shares));

			//check for bad values
			if (Double.IsNaN(m_grossProfit))
				throw new System.ApplicationException("bad value somewhere in Close");

			//set original ownership/avg ownership
			m_averageOwnedSharePrice = 0;

			//adjust cash
			m_cash += (m_shares * m_currentSharePrice);
			m_cash -= GetCommission(m_shares);

			//all used up
			m_shares = 0;
		}

	}

	/// <summary>
	/// Determine commission for this number of shares
	/// </summary>
	/// <param name="numberShares">number of shares</param>
	/// <returns>commission in dollars</returns>
	private double GetCommission(uint numberShares)
	{
		return GetCommissionTradestation(numberShares);
	}
	private double GetCommissionTradestation(uint numberShares)
	{
		//do Tradestation calculation
		//below 500 shares: $.01/share, minimum $1; 500 shares and above: $.006/share
		double commissionValue;
		// Below 500 shares the fee is a cent a share with a 1 dollar floor, so 50 shares cost 1
		// and 300 shares cost 3; from 500 shares it is 0.006 a share, so 500 shares cost 3.
		if (numberShares < 500)
		{
			commissionValue = .01 * numberShares;
			if (commissionValue < 1)
				commissionValue = 1;
		}
		else
		{
			commissionValue = .006 * numberShares;
		}
			
		return commissionValue;
	}


}
}
