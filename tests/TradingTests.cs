/*
 * Checks how a Trader turns daily signals into trades and how the result classes sum those trades.
 * Decide is called once per day with a signal, the day and stop and minimum-price limits. The
 * helpers build days in January 2005 and a trader already holding 987 shares, so each test starts
 * from a known position. Trades then feed TradeResults and StrategyResults, a TestHarness is
 * scored from its results, and a StrategyGrid is shown in a real form.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Markets;
using Trading;
using Day = Markets.Day;
using Xunit;

namespace Tests
{
	public class TradingTests
	{
		/// <summary>
		/// Every day falls in January 2005 with a volume of 1e6, so tests only choose the day
		/// number and prices.
		/// </summary>
		static Day NewDay(int january, float open, float high, float low, float close) =>
			new Day { Date = new DateTime(2005, 1, january), Open = open, High = high, Low = low, Close = close, Volume = 1e6f };

		// Buys at (high + 3 open) / 4 = 10.125 and sells at (low + 3 open) / 4 = 9.875.
		static Day Flat(int january) => NewDay(january, 10, 10.5f, 9.5f, 10);

		/// <summary>
		/// Fixes the symbol and both 10 arguments, so tests vary only the signal, the day and the
		/// three limits.
		/// </summary>
		static Purchase Step(Trader trader, double signal, Day day, double stopLoss = 0.2, double stopProfit = 1, double minimumPrice = 1) =>
			trader.Decide("TEST", signal, day, 10, 10, stopLoss, stopProfit, minimumPrice);

		// The first buy and sell signals only arm the trader; the fourth call buys 987 shares at 10.125.
		static Trader BoughtWithAllCash()
		{
			var trader = new Trader(10000);
			Step(trader, 1, Flat(3));
			Step(trader, 0, Flat(4));
			Step(trader, 1, Flat(5));
			Assert.True(Step(trader, 1, Flat(6)).Valid);
			// 10000 / 10.125 is 987.65, and 987 shares cost 9993.375 plus 5.922 commission, which
			// still fits in the cash.
			Assert.Equal(987u, trader.Account.Shares);
			return trader;
		}

		[Fact]
		public void BackTest_RecordsTradesAndResults()
		{
			Day[] days = { Flat(3), Flat(4), Flat(5), NewDay(6, 10, 10.5f, 9.9f, 10.2f), NewDay(7, 11, 12, 10.8f, 11.5f), NewDay(10, 12, 12.5f, 11, 12) };
			double[] signals = { 1, 0, 1, 1, 0, 1 };
			var trader = new Trader(10000);
			// The signals 1, 0, 1 arm the trader, the 1 on the fourth day buys at its own
			// open-weighted price, and the 0 on the 7th sells on the 10th.
			var purchases = days.Select((day, i) => trader.Decide("TEST", signals[i], day, 10.125, 10.125, 0.2, 1, 1)).ToArray();
			trader.Close("TEST", days[5], false);

			Assert.Equal(new[] { false, false, false, true, false, false }, purchases.Select(p => p.Valid));
			Assert.Equal(10.125, purchases[3].Price);  // a signal acts the next day
			double cost = 987 * 10.125 + 987 * 0.006;  // shares plus commission
			double profit = 987 * 11.75 - 987 * 0.006 - cost;  // sold at (11 + 3 * 12) / 4
			// The profit is 987 * (11.75 - 10.125) minus two commissions of 5.922, about 1592.03.
			Assert.Equal(
				new[] { "BuyLong 01-06 10.125 0", $"SellLong 01-10 11.75 {profit:F3}", "PotentialBuyLong 01-11 1 0" },
				trader.Trades.Select(t => $"{t.Type} {t.Time:MM-dd} {t.Price} {t.Profit:0.###}"));
			// After Close, the value is all cash: the starting 10000 plus that one profit.
			Assert.Equal(10000 + profit, trader.Value, 6);

			var history = new DiskHistory("folder", "TEST", DiskFormat.GetDefaultFormat());
			history.Days.Days.AddRange(days);
			var results = new TradeResults("TEST", "folder", history.Format, days[0].Date, days[5].Date, 10000, trader.Value, trader.GrossProfit);
			results.Transactions.AddRange(trader.Trades);
			results.ComputeAverageDaysFromMinimum(history);

			Assert.Equal(profit / 10000, results.ProfitPercent, 9);
			Assert.Equal(profit, results.AverageTradeProfit, 6); // sells only
			Assert.Equal(0, results.VarianceTradeProfit);
			Assert.Equal(3, results.NumberOfTrades);
			Assert.Equal(2, results.AverageDaysFromMinimum);  // buy 1 day and sell 3 days after the low of the 5th

			var strategy = new StrategyResults();
			strategy.TradeResults.Add(results);
			Assert.Equal(profit, strategy.ProfitDollars, 6);
			// 7 matches the span from 3 to 10 January.
			Assert.Equal(7, strategy.AverageDays);
		}

		[Fact]
		public void StrategyResults_WeighByInitialValueAndAnnualize()
		{
			TradeResults Result(double initial, double profit, double daysFromMinimum)
			{
				var r = new TradeResults("S", "p", DiskFormat.GetDefaultFormat(), new DateTime(2000, 1, 1), new DateTime(2001, 12, 31, 12, 0, 0), initial, initial + profit, profit);
				r.AverageDaysFromMinimum = daysFromMinimum;
				for (int i = 0; i < 4; i++)
					r.Transactions.Add(new Trade("S", Trade.TradeType.SellLong, new DateTime(2000, 2, 1), 1, profit / 4, true));
				return r;
			}
			var strategy = new StrategyResults();
			strategy.TradeResults.Add(Result(1000, 300, 2));  // 30%
			strategy.TradeResults.Add(Result(3000, 540, 4));  // 18%

			Assert.Equal(0.21, strategy.ProfitPercent, 10);  // 840 / 4000
			// Compounded, not halved: 1.21 is 1.1 squared, so 10% a year.
			Assert.Equal(0.10, strategy.AnnualizedProfitPercent, 10);  // over two years
			Assert.Equal(0.30, ((TradeResults)strategy.TradeResults[0]).ProfitPercent, 10);
			// Four sales per symbol over two years give 2 a year.
			Assert.Equal(2, strategy.AnnualizedNumberOfTradesPerStock, 10);
			// Unlike profit, this is a plain mean of 2 and 4, not weighted by initial value.
			Assert.Equal(3, strategy.AverageDaysFromMinimum);

			var copy = (StrategyResults)strategy.Clone();
			((Trade)((TradeResults)copy.TradeResults[0]).Transactions[0]).Profit = 1e6;
			// Changing the clone's trade leaves the original's average at 300 / 4, so Clone copies
			// the trades as well.
			Assert.Equal(75, ((TradeResults)strategy.TradeResults[0]).AverageTradeProfit);

			var empty = new StrategyResults();
			Assert.True(double.IsNaN(empty.ProfitPercent));
			// No results give NaN profit and the largest double as days from minimum, while a bare
			// TradeResults reports infinity.
			Assert.Equal(double.MaxValue, empty.AverageDaysFromMinimum);
			Assert.Equal(double.PositiveInfinity, new TradeResults().AverageDaysFromMinimum);
		}

		[Fact]
		public void Stops_SellTheSameDay()
		{
			Trader trailing = BoughtWithAllCash();
			// The 20% stop sits at 10 * 0.8 = 8, so a low of 8.1 keeps the shares.
			Step(trailing, 1, NewDay(7, 9, 9.5f, 8.1f, 8.5f));  // low above 10 * 0.8
			Assert.Equal(987u, trailing.Account.Shares);
			Step(trailing, 1, NewDay(10, 9, 9.5f, 7.9f, 8));  // low below 8
			Assert.Equal(0u, trailing.Account.Shares);
			Assert.Equal(Trade.TradeType.SellLong, trailing.Trades.Last().Type);
			Assert.Equal((7.9 + 27) / 4, trailing.Trades.Last().Price, 5);
			Assert.False(trailing.Trades.Last().StrategyOrder);  // the stop sold, not the strategy

			Trader profit = BoughtWithAllCash();
			// A stopProfit of 1 sells at 10 * (1 + 1) = 20, and this day's high of 21 reaches it.
			Step(profit, 1, NewDay(7, 19, 21, 18, 20));  // high above 10 * (1 + 1)
			Assert.Equal(0u, profit.Account.Shares);
			Assert.False(profit.Trades.Last().StrategyOrder);

			Trader noStop = BoughtWithAllCash();
			// Zero for both stops turns them off, so even a low of 1 sells nothing.
			Step(noStop, 1, NewDay(7, 2, 2, 1, 1.5f), stopLoss: 0, stopProfit: 0);
			Assert.Equal(987u, noStop.Account.Shares);
		}

		[Fact]
		public void Gearing_IsRoundedDownToHalves()
		{
			Trader full = BoughtWithAllCash();
			Step(full, 0.74, Flat(7));  // 0.5, acted on next day
			Step(full, -0.6, Flat(10));  // sells half, rounding down: 493 of 987
			// 987 - 493 = 494 remain.
			Assert.Equal(494u, full.Account.Shares);
			Step(full, 1.3, Flat(11));  // 0: sells the rest
			Assert.Equal(0u, full.Account.Shares);
			Step(full, 0, Flat(12));  // 1: buys again
			Assert.True(full.Account.Shares > 0);

			var half = new Trader(10000);
			Step(half, 1, Flat(3));
			Step(half, 0, Flat(4));
			Step(half, 0.5, Flat(5));
			Step(half, 0, Flat(6));  // half the cash: 5000 / 10.125 -> 493 shares
			Assert.Equal(493u, half.Account.Shares);
			Assert.Equal(10000 - 493 * 10.125 - 4.93, half.Account.Cash, 6);
		}

		[Fact]
		public void CloseBelowMinimumPrice_KeepsTraderOut()
		{
			var trader = new Trader(10000);
			Step(trader, 1, Flat(3));
			Step(trader, 0, Flat(4));
			Step(trader, 1, NewDay(5, 0.6f, 0.7f, 0.5f, 0.5f));  // close under 1: no buy signal
			// The close below minimumPrice on the 5th blocks the buy on the 6th; the signal given
			// on the 6th is then acted on the 7th.
			Assert.False(Step(trader, 1, Flat(6)).Valid);
			Assert.True(Step(trader, 1, Flat(7)).Valid);

			// A NaN signal throws instead of trading, and the message carries the bad value.
			var ex = Assert.ThrowsAny<Exception>(() => Step(trader, double.NaN, Flat(10)));
			Assert.Equal("Bad input gearing: NaN", ex.Message);
		}

		// A result for one symbol: 10000 grown by the profit over the given number of sales.
		static TradeResults ResultOf(string symbol, double profit, int sales)
		{
			// The one-year span and 10000 start mean profit / 100 is the percentage.
			var r = new TradeResults(symbol, "p", DiskFormat.GetDefaultFormat(), new DateTime(2004, 1, 1), new DateTime(2005, 1, 1), 10000, 10000 + profit, profit);
			for (int i = 0; i < sales; i++)
				r.Transactions.Add(new Trade(symbol, Trade.TradeType.SellLong, new DateTime(2004, 6, 1), 10, profit / sales, true));
			return r;
		}

		[Fact]
		public void Quality_IsScaledByTheShareOfSymbolsTraded()
		{
			var harness = new TestHarness();
			harness.Results.TradeResults.Add(ResultOf("A", 1000, 2));  // 10%
			harness.Results.TradeResults.Add(ResultOf("B", 0, 0));  // not traded
			// 10% times the one of two symbols traded gives 5.
			Assert.Equal(5, harness.Quality2, 9);  // 10% over half the symbols
			Assert.Equal(5, harness.Quality3, 9);
		}

		[Fact]
		public void StrategyGrid_TheNewRowOfAShortDetailListSelectsNoTest()
		{
			using (var form = new Form())
			{
				var grid = new StrategyGrid { Dock = DockStyle.Fill };
				form.Controls.Add(grid);
				form.Show();
				foreach (int symbols in new[] { 1, 3 })
				{
					var harness = new TestHarness();
					for (int i = 0; i < symbols; i++)
						harness.Results.TradeResults.Add(ResultOf("S" + i, 100, 2));
					grid.AddStrategy(harness);
				}
				// The first strategy has one symbol, so its detail list holds a single row
				// followed by the add-row.
				grid.NavigateTo(0, "DetailedResults");
				grid.CurrentCell = new DataGridCell(0, 1);
				grid.CurrentCell = new DataGridCell(1, 1);  // the empty add-row under the single detail row
				Assert.Equal(0, grid.CurrentTest);
			}
		}

	}
}
