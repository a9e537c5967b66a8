/*
 * Simulates a strategy over a single symbol's stored price history and records the trades.
 * ExecuteTest feeds each day's close, volume, dividend yield and current open price to the
 * harness's strategy. It passes the resulting gearing to a Trader, which tracks the entry price
 * and a running reference price between purchases. The finished trades go into a TradeResults that
 * is appended to the harness's own results, and that same object is returned.
 */
using System;

using Evolution;
using Markets;
using Utilities;
using Trading;

namespace MarketUpdater
{
    public class Tester
    {
        /// <summary>
        /// The returned object is harness.Results after the append, not a copy. An empty history
        /// skips the append and returns a new, empty StrategyResults instead.
        /// </summary>
        public static StrategyResults ExecuteTest(DiskHistory history, TestHarness harness, string symbol, string destination)
		{

			StrategyResults trainingResults = harness.Results;

            if (history.Days.Count == 0)
			{
				return new StrategyResults();
			}

			Trader trader = new Trader(App.Settings.InitialAllocationPerStock);
 
			// Before any purchase, the first day's close serves as both the open price and the
			// reference price.
			double open = (history.Days.Days[0] as Day).Close;
			double last = open;
			double dividend = 0;

			harness.Strategy.Reset();

			for (int i = 0; i < history.Days.Count; i++)
			{
				Day day = (Day)history.Days.Days[i];

				// The last dividend paid carries on to the following days, so the yield passed on
				// is that dividend over each day's close.
				if (day.Dividend > 0)
				{
					dividend = day.Dividend;
				}

				// The dividend carries forward: after a 0.5 dividend, a later close of 25 gives a
				// yield of 0.02. A zero close gives a yield of 0 instead of a division by zero.
				double dividendYield = day.Close != 0 ? (dividend / day.Close) : 0;

				// Volume is passed in millions; for example, 2,500,000 shares become 2.5.
				PricingData pricingData = new PricingData(day.Close, day.Volume / 1e6, dividendYield, open);

				// just trim off bad numbers	
				double gearing = harness.Strategy.Evaluate(pricingData);
				
				// A day whose gearing is infinite or NaN is skipped entirely, leaving open and
				// last unchanged.
				if (!(Double.IsInfinity(gearing) || Double.IsNaN(gearing)))
				{
					Purchase purchase = trader.Decide(symbol, gearing, day, open, last, harness.Strategy.StopLoss, harness.Strategy.StopProfit, App.Settings.MinimumSharePrice);
					
					if (purchase.Valid)
					{
						// A valid purchase resets both the open price and the reference price to
						// the purchase price.
						last = open = purchase.Price;
					}
                    else
                    {
                        // Between purchases, last only rises: with last at 10 and a low of 11 it
                        // becomes 11, while a low of 9 leaves it at 10.
                        last = Math.Max(last, day.Low);
                    }
				}
			}

			Day first = (Day)history.Days.Days[0];
            Day latest = (Day)history.Days.Days[history.Days.Count - 1];

			// When the final close is below the open price, the trader is closed on the latest
			// day.
			if (latest.Close < open)
			{
				trader.Close(symbol, latest, false);
			}

			TradeResults results = new TradeResults(symbol, destination, history.Format, first.Date.Date, latest.Date.Date,
                App.Settings.InitialAllocationPerStock, trader.Value, trader.GrossProfit);
			foreach (Trade t in trader.Trades)
			{
				results.Transactions.Add(t);
			}

			// Appending here means repeated calls build up results inside the same harness.
			trainingResults.TradeResults.Add(results);
   
			return trainingResults;
		}
    }
}
