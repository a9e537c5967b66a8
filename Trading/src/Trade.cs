using System;
using System.Windows.Forms;

namespace Trading
{
/// <summary>
/// Records a logical/simulated trade between units of stock and cash
/// The object holds the state of the trade: symbol, type, time, price
/// and profit
/// </summary>
[Serializable]
public class Trade : System.ICloneable
{
	public enum
		TradeType {BuyLong, SellLong, BuyShort, SellShort, PotentialBuyLong, PotentialSellLong};

	private string m_symbol;
	private TradeType m_tradeType;
	private DateTime m_time;
	private double m_price;
	private double m_profit;
	/// <summary>
	/// Set to false when a stop loss or a constraint placed the trade, not the strategy.
	/// </summary>
	private bool m_strategyOrder;

	/// <summary>
	/// Gets or Sets the symbol of this trade
	/// </summary>
	[System.Xml.Serialization.XmlAttribute]
	public string Symbol
	{
		get { return m_symbol; }
		set { m_symbol = value; }
	}
	/// <summary>
	/// Gets or Sets the type of trade
	/// </summary>
	[System.Xml.Serialization.XmlAttribute]
	public TradeType Type
	{
		get { return m_tradeType; }
		set { m_tradeType = value; }
	}
	/// <summary>
	/// Gets or Sets the time of the trade
	/// </summary>
	[System.Xml.Serialization.XmlAttribute]
	public DateTime Time
	{
		get { return m_time; }
		set { m_time = value; }
	}
	/// <summary>
	/// Gets or Sets the price of the trade
	/// </summary>
	[System.Xml.Serialization.XmlAttribute]
	public double Price
	{
		get { return m_price; }
		set { m_price = value; }
	}
	/// <summary>
	/// Gets or Sets the profit of the trade (calculated at time of sell)
	/// </summary>
	[System.Xml.Serialization.XmlAttribute]
	public double Profit
	{
		get { return m_profit; }
		set { m_profit = value; }
	}
	/// <summary>
	/// Gets or Sets whether the strategy ordered this trade (false means
	/// that a stop loss placed it or was "held" by a constraint)
	/// </summary>
	[System.Xml.Serialization.XmlAttribute]
	public bool StrategyOrder
	{
		get { return m_strategyOrder; }
		set { m_strategyOrder = value; }
	}

	public Trade()
	{
	}
	public Trade(string symbol, TradeType type,
		DateTime currentTime, double price, double profit, bool strategyOrder)
	{
		m_symbol = symbol;
		m_tradeType = type;
		m_time = currentTime;
		m_price = price;
		m_profit = profit;
		m_strategyOrder = strategyOrder;
	}

	public object Clone()
	{
		// Every field is a value type or an immutable string, so a field-by-field copy is fully
		// independent.
		Trade trade = new Trade();

		trade.m_symbol = this.m_symbol;
		trade.m_tradeType = this.m_tradeType;
		trade.m_time = this.m_time;
		trade.m_price = this.m_price;
		trade.m_profit = this.m_profit;
		trade.m_strategyOrder = this.m_strategyOrder;

		return trade;
	}
}
}
