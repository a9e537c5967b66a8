/*
 * Simulates a long-only trader holding an Account that is fed one day at a time through Decide.
 * Each call acts on the gearing chosen on the previous call, so a signal is carried out a day
 * after it is given, and then stores the next target from today's input. Fills are estimated from
 * the day's open, weighted against the high for buys and the low for sells. Each fill is appended
 * to the Trades array. Close sells any holding and logs any gearing change still pending as a
 * Potential trade.
 */
using System;
using System.Collections;

namespace Trading
{
	public class Trader
	{
		private	Account			m_account;
		public	double			Value
		{
			get
			{
				return m_account.Value;
			}
		}
		public	double			CurrentSharePrice
		{
			get
			{
                return m_account.CurrentSharePrice;
			}
			set
			{
				m_account.CurrentSharePrice = value;
			}
		}
		public	Trade[]			Trades
		{
			get
			{
				return m_trades;
			}
		}
		public	Account			Account
		{
			get
			{
				return m_account;
			}
		}
		public Trader(double initialDeposit)
		{
			m_account = new Account(initialDeposit);	
		}
		/// <summary>
		/// Gearing in effect now, one of 0, 0.5 or 1; m_previousGearing holds the target chosen on
		/// the last call, to be acted on by the next one.
		/// </summary>
		private double m_currentGearing = 0.0;

		private Trade[] m_trades = new Trade[0];
		private double  m_previousGearing = 0.0;
		
		/// <summary>
		/// These let the first move into the market and the first move out pass without an order:
		/// no buy or sell order is issued until both are set, though m_currentGearing still follows
		/// the target.
		/// </summary>
		private bool m_boughtOnce = false;
		private bool m_soldOnce = false;

		SellOrder m_nextStop = null;

		public	double			GrossProfit
		{
			get
			{
				return m_account.GrossProfit;
			}
		}

		/// <summary>
		/// Returns a Purchase holding the fill price when shares were bought on this call,
		/// otherwise a default Purchase. The order of steps matters: orders come from the stored
		/// target, stops are checked against today's prices, the new target is computed from
		/// inputGearing, and only then is one sale or one purchase carried out.
		/// </summary>
		public Purchase Decide(string symbol, double inputGearing, Markets.Day todaysPrices, double purchasePrice, double highestSincePurchase, double stopLoss, double stopProfit, double minimumSharePrice)
		{
            ArrayList orders = new ArrayList();

			double gearing = m_previousGearing;

			if (gearing == 0)
			{
				if (m_currentGearing != 0)
				{
					if (m_boughtOnce && m_soldOnce)
					{
						orders.Add(new SellOrder());
					}
					else
					{
						m_soldOnce = true;
					}
				}
			}
            else if (gearing == 1)
            {
                if (m_currentGearing != 1)
                {
                    // The buy price estimate weights the open three to one against the high: open
                    // 10 and high 12 give 10.5.
                    m_account.CurrentSharePrice = (todaysPrices.High + 3.0f * todaysPrices.Open) / 4.0f;
                    if (m_boughtOnce && m_soldOnce)
                        orders.Add(new BuyOrder());
                    else
                        m_boughtOnce = true;
                }
            }
            else if (gearing == 0.5)
            {
                if (m_currentGearing == 0.0)
                {
                    m_account.CurrentSharePrice = (todaysPrices.High + 3.0f * todaysPrices.Open) / 4.0f;
                    if (m_boughtOnce && m_soldOnce)
                        orders.Add(new BuyOrder(0.5));
                    else
                        m_boughtOnce = true;
                }
                else if (m_currentGearing == 1.0)
                {
                    if (m_boughtOnce && m_soldOnce)
                        orders.Add(new SellOrder(0.5));
                    else
                        m_soldOnce = true;
                }
                else if (m_currentGearing != 0.5)
                    throw new Exception("Bad current gearing: " + m_currentGearing);
            }
            else
                throw new Exception("Bad gearing: " + gearing);

            orders.Add(m_nextStop);
            m_nextStop = null;
			// Set when a stop places a sale, so the trade is recorded as no strategy order.
			bool stopOrder = false;
			
			// Stops apply only while shares are held. The loss stop trails from
			// highestSincePurchase: a high of 100 with stopLoss 0.1 fires when the low drops under
			// 90. The profit stop works from purchasePrice: 50 with stopProfit 0.2 fires when the
			// high passes 60. A value of zero or less turns either stop off.
			if (m_account.Shares > 0)
			{
				if (stopLoss > 0 && todaysPrices.Low < highestSincePurchase * (1 - stopLoss))
				{
					orders.Add(new SellOrder(1.0));
					stopOrder = true;
				}

				if (stopProfit > 0 && todaysPrices.High > purchasePrice * (1 + stopProfit))
				{
					orders.Add(new SellOrder(1.0));
					stopOrder = true;
				}
			}
			
			m_currentGearing = gearing;

			m_previousGearing = m_currentGearing;
			try
			{
				// The target for the next call is the rounded input, forced to zero when today's
				// close is under minimumSharePrice; any exception here, such as Math.Sign
				// rejecting a NaN input, is reported as a bad input gearing.
				m_previousGearing = GetDesiredGearing(inputGearing);
				if (todaysPrices.Close < minimumSharePrice)
					m_previousGearing = 0;
			}
			catch
			{
				throw new Exception("Bad input gearing: " + inputGearing);
			}

            double percentOfAccountOfSell = 0;
            double percentOfAccountOfBuy = 0;
            // Orders on each side combine by taking the largest percentage, and a sale takes
            // precedence over a purchase on the same day.
            foreach (Order order in orders)
            {
                if (order is BuyOrder)
                    percentOfAccountOfBuy = Math.Max(percentOfAccountOfBuy, order.PercentOfAccount);
                if (order is SellOrder)
                    percentOfAccountOfSell = Math.Max(percentOfAccountOfSell, order.PercentOfAccount);
            }

            {
                Purchase ret = new Purchase();
                {
                    if (percentOfAccountOfSell > 0)
                    {
                        if (m_account.Shares > 0)
                        {
                            // The sell price weights the open three to one against the low: open
                            // 10 and low 9 give 9.75. The share count is truncated, so selling
                            // half of 7 shares sells 3, and the sale's profit is the change in
                            // GrossProfit across SellShares.
                            m_account.CurrentSharePrice = (todaysPrices.Low + 3.0f * todaysPrices.Open) / 4.0f;
                            uint sharesToSell = (uint)(m_account.Shares * percentOfAccountOfSell);
                            double grossProfit = GrossProfit;
                            m_account.SellShares(sharesToSell);
                            double saleProfit = GrossProfit - grossProfit;
                            this.AddTrade(new Trade(symbol, Trade.TradeType.SellLong, todaysPrices.Date.Date,
                                m_account.CurrentSharePrice, saleProfit, !stopOrder));
                        }
                    }
                    else if (percentOfAccountOfBuy > 0)
                    {
                        m_account.CurrentSharePrice = (todaysPrices.High + 3.0f * todaysPrices.Open) / 4.0f;
                        // Spends the given fraction of cash; the trade is recorded and a fill
                        // price returned only when BuyShares reports success.
                        bool bought = m_account.BuyShares(m_account.Cash * percentOfAccountOfBuy);
                        if (bought)
                        {
                            this.AddTrade(new Trade(symbol, Trade.TradeType.BuyLong, todaysPrices.Date.Date,
                                m_account.CurrentSharePrice, 0, true));
                            ret = new Purchase(m_account.CurrentSharePrice);
                        }
                    }
                    return ret;
                }
            }
		}

        /// <summary>
        /// Grows the array by one element and copies the old entries each time, so Trades always
        /// exposes an array of exactly the recorded length.
        /// </summary>
        private void AddTrade(Trade trade)
        {
            Trade[] trades = new Trade[ m_trades.Length + 1 ];
            m_trades.CopyTo(trades, 0);
            m_trades = trades;
            m_trades[m_trades.Length - 1] = trade;
        }

		/// <summary>
		/// Sells every held share at the low-weighted price and records the profit with the
		/// caller's strategyOrder flag. If the stored target differs from the current gearing, the
		/// difference is then logged, dated the next day, as a PotentialBuyLong or
		/// PotentialSellLong whose price field carries that difference: a target of 1 over a
		/// current 0.5 gives 0.5.
		/// </summary>
		public void Close(string symbol, Markets.Day todaysPrices, bool strategyOrder)
		{
			if (m_account.Shares != 0)
			{
                m_account.CurrentSharePrice = (todaysPrices.Low + 3.0f * todaysPrices.Open) / 4.0f;
				double profit		= GrossProfit;
				m_account.Close();
				profit				= GrossProfit - profit;
                this.AddTrade(new Trade(symbol, Trade.TradeType.SellLong, todaysPrices.Date.Date,
                    m_account.CurrentSharePrice, profit, strategyOrder));
			}
			if (m_previousGearing > m_currentGearing)
                this.AddTrade(new Trade(symbol, Trade.TradeType.PotentialBuyLong, todaysPrices.Date.AddDays(1),
                    m_previousGearing - m_currentGearing, 0, true));
			else if (m_previousGearing < m_currentGearing)
                this.AddTrade(new Trade(symbol, Trade.TradeType.PotentialSellLong, todaysPrices.Date.AddDays(1),
                    m_currentGearing - m_previousGearing, 0, true));
		}
		/// <summary>
		/// Rounds the magnitude down to a multiple of 0.5, restores the sign, then clamps to the
		/// range 0 to 1: 0.8 gives 0.5, 1.7 gives 1, and -0.7 gives -0.5 and so 0.
		/// </summary>
		private double GetDesiredGearing(double inputGearing)
		{
			double gearing = Math.Floor(2 * (Math.Abs(inputGearing))) * (Math.Sign(inputGearing)) / 2;
			gearing = Math.Min( gearing, 1.0 );
			gearing = Math.Max( gearing, 0.0 );
			return gearing;
		}
	}
}
