/*
 * Builds a strategy performance report for a test harness and emails it, but only when the
 * harness's distribution is enabled. Execute renders a histogram of SellLong profits to a
 * temporary PNG file, attaches it, and sends the HTML from PrepareHtmlReport through the SMTP
 * server named in the settings. PrepareHtmlReport wraps the table rows from ConvertStrategyToHtml
 * in a page. ConvertStrategyToHtml reads the harness's summary statistics and the strategy orders
 * picked out by GetRecentTrades. The registration level decides whether recommendation symbols and
 * amounts are shown, or replaced by a license link.
 */
using System;
using System.Collections;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.Mail;

using Trading;
using Visualization;

namespace MarketUpdater
{
    public class TestActionDistributePerformance : ITestAction
    {
        /// <summary>
        /// Source of the distribution settings, the summary statistics and the TradeResults that
        /// every report section reads.
        /// </summary>
        public TestHarness m_harness;

        public TestActionDistributePerformance(TestHarness harness)
        {
            m_harness = harness;
        }

        public void Execute()
        {
            // When distribution is disabled, no file is written and no mail is sent.
            if (m_harness.Distribution.Enabled)
            {
                ArrayList attachments = new ArrayList();

                // create attachment for performance chart
                Random random = new Random();
                // Random.Next has an exclusive upper bound, so the suffix runs from 1000 to 9998,
                // as in "trades4821.png".
                string filepath = Path.Combine(Path.GetTempPath(), string.Format("trades{0}.png", random.Next(1000, 9999)));
                System.Drawing.Image image = CreateHistogram();
                image.Save(filepath, ImageFormat.Png);
                // Only the saved file is attached, so the in-memory image can be released at once.
                image.Dispose();
                attachments.Add(new MailAttachment(filepath));

                // The finally block deletes the temporary file even if sending throws, and the
                // exception still propagates to the caller.
                try
                {
                    // create HTML report and send report
                    m_harness.Distribution.NotifyRecipientsHtml(PrepareHtmlReport(), App.Settings.SmtpServer, attachments);
                }
                finally
                {
                    // cleanup
                    File.Delete(filepath);
                }
            }
        }


        /// <summary>
        /// Gathers the strategy-order trades from every TradeResults, then keeps at most maxTrades
        /// of them, counted from the front of the reversed sort.
        /// </summary>
        ArrayList GetRecentTrades(int maxTrades)
        {
            ArrayList trades = new ArrayList();

            foreach (TradeResults results in m_harness.Results.TradeResults)
            {
                foreach (Trade trade in results.Transactions)
                {
                    if(trade.StrategyOrder)
                    {
                        trades.Add(trade);
                    }
                }
            }

	        // The list is reversed after sorting, so the trades come out in the opposite of the
	        // order CompareTradeDates gives.
	        trades.Sort(new CompareTradeDates());
			trades.Reverse();

            // For example, 150 trades with maxTrades 100 calls RemoveRange(100, 50), which drops
            // the last 50.
            if (trades.Count > maxTrades)
            {
                trades.RemoveRange(maxTrades, trades.Count - maxTrades);
            }

            return trades;
        }

        /// <summary>
        /// Create histogram for distribution of profits of the closed positions in the list of TradeResults.
        /// </summary>
        System.Drawing.Image CreateHistogram()
        {
	        // Collects every SellLong transaction across all TradeResults before sizing the array,
	        // because the float array needs the final count.
	        ArrayList trades = new ArrayList();

	        foreach (TradeResults results in m_harness.Results.TradeResults)
	        {
		        foreach (Trade trade in results.Transactions)
		        {
			        if (trade.Type == Trade.TradeType.SellLong)
			        {
				        trades.Add(trade);
			        }
		        }
	        }

	        float[] values = new float[trades.Count];

	        int index = 0;

	        foreach (Trade trade in trades)
	        {
		        values[index++] = (float)trade.Profit;
	        }

            // With no SellLong trades, the renderer receives an empty array.
            return Histogram.RenderOffscreenHistogram(values);
        }

        /// <summary>
        /// Returns only table rows, five columns wide, with no enclosing table tag. The order is
        /// four statistic rows, then the portfolio recommendations, then the recent trades.
        /// </summary>
        string ConvertStrategyToHtml()
        {
            // performance variables
            string strategyRowColors = "beige";
            string portfolioHeaderColor = "azure";

            // The return is scaled to a percentage with one decimal place; for example, 0.1234
            // becomes 12.3%.
            string performance = string.Format("<TR><TD colspan=\"4\" align=\"right\">Annual performance to date:</TD><TD align=\"left\" bgcolor=\"{0}\">{1}%</TD></TR>", strategyRowColors, System.Math.Round(m_harness.AnnualizedReturn*100, 1));
            string averageProfit = string.Format("<TR><TD colspan=\"4\" align=\"right\">Average trade profit:</TD><TD align=\"left\" bgcolor=\"{0}\">${1}</TD></TR>", strategyRowColors, System.Math.Round(m_harness.AverageTradeProfit, 2));
            string averageVariance = string.Format("<TR><TD colspan=\"4\" align=\"right\">Average trade variance:</TD><TD align=\"left\" bgcolor=\"{0}\">${1}</TD></TR>", strategyRowColors, System.Math.Round(m_harness.VarianceTradeProfit, 2));
            string numberOfTradesPerStockPerYear = string.Format("<TR><TD colspan=\"4\" align=\"right\">Number of trades per stock per year:</TD><TD align=\"left\" bgcolor=\"{0}\">{1}</TD></TR>", strategyRowColors, System.Math.Round(m_harness.Results.AnnualizedNumberOfTradesPerStock, 1));

            // portfolio recommendation variables
            string portfolioHeader = string.Format("<TR><TD align=\"center\" colspan=\"5\" bgcolor=\"{0}\">Portfolio Recommendations</TD></TR>", portfolioHeaderColor);
            string portfolioColHeader = "<TR align=\"center\"><TD><EM>Date</EM></TD><TD><EM>Symbol</EM></TD><TD><EM>Action</EM></TD><TD><EM>Position</EM></TD><TD><EM>Cost/Profit</EM></TD></TR>";
            string portfolioRows = string.Empty;

            // recent trades variables
            string recentTradesRows = string.Empty;

            // A trade can feed the portfolio section, the recent-trades section, or neither,
            // depending on its type; only the newest 100 strategy orders are examined.
            foreach (Trade trade in GetRecentTrades(100))
            {
                string purchasePrice = "<a href=\"mailto:licensing@torvoria.com\">(purchase license)</a>";

                // symbol column
                string symbol = string.Format("<a href=\"http://finance.yahoo.com/q?s={0}\">{0}</a>", trade.Symbol);

                // calculate portfolio column entries
                if (trade.Type == Trade.TradeType.PotentialBuyLong || trade.Type == Trade.TradeType.PotentialSellLong)
                {
                    // open action column
                    string action = (trade.Type == Trade.TradeType.PotentialBuyLong ? "Buy" : "Sell");

                    // The position is the gearing change times the per-stock allocation.
                    double position = trade.Price;
                    position *= App.Settings.InitialAllocationPerStock;

                    // Only full users see real amounts; every other registration level gets the
                    // license link in the symbol, position and result cells.
                    string positionForRegisteredClients = Registration.RegistrationLevel == Registration.RegistrationLevels.FullUser ? string.Format("${0}", System.Math.Round(position, 2)) : purchasePrice;
                    string resultForRegisteredClients = Registration.RegistrationLevel == Registration.RegistrationLevels.FullUser ? string.Format("${0}", System.Math.Round(trade.Profit, 2)) : purchasePrice;

                    string profitColor = trade.Profit >= 0 ? "limegreen" : "red";
                    // A profit that rounds to zero, such as 0.004 becoming "$0", is shown as "-"
                    // in black rather than green. A non-full user's result is the link, so it
                    // never matches.
                    if (resultForRegisteredClients == "$0")
                    {
						resultForRegisteredClients = "-";
                        profitColor = "black";
                    }

					string portfolioRow = "<TR align=\"center\" bgcolor=\"{0}\"><TD>{1}</TD><TD>{2}</TD><TD>{3}</TD><TD>{4}</TD><TD><FONT color=\"{5}\">{6}</FONT></TD></TR>";
					// The date column shows the trade time plus one day.
					portfolioRow = string.Format(portfolioRow, strategyRowColors, trade.Time.AddDays(1).ToShortDateString(), Registration.RegistrationLevel == Registration.RegistrationLevels.FullUser ? symbol : purchasePrice, action, positionForRegisteredClients, profitColor, resultForRegisteredClients);

	                portfolioRows += portfolioRow;
                }

                // Recent-trade rows show the symbol link to every user, with profit in green at
                // zero or above and red below.
                if (trade.Type == Trade.TradeType.SellLong)
                {
					string recentTradesRowFormat = "<TR align=\"center\" bgcolor=\"{0}\"><TD>{1}</TD><TD>{2}</TD><TD>{3}</TD><TD>{4}</TD><TD><FONT color=\"{5}\">${6}</FONT></TD></TR>";
					string recentTradesRow = string.Format(recentTradesRowFormat, strategyRowColors, trade.Time.AddDays(1).ToShortDateString(), symbol, trade.Type, System.Math.Round(trade.Price, 2), trade.Profit >= 0 ? "limegreen" : "red", System.Math.Round(trade.Profit, 2));

                    recentTradesRows += recentTradesRow;
                }
            }

            // When no potential buy or sell was found, one placeholder row replaces the rows and
            // the column header is dropped. The recent-trades header is always kept, even with no
            // rows.
            if (portfolioRows == string.Empty)
            {
                portfolioRows = string.Format("<TR align=\"center\" bgcolor=\"{0}\"><TD colspan=\"5\"><EM>(no suggested activity)</EM></TD></TR>", strategyRowColors);
                portfolioColHeader = string.Empty;
            }

			string portfolioRecommendations = string.Format("{0}{1}{2}", portfolioHeader, portfolioColHeader, portfolioRows);

			string histHeader = string.Format("<TR><TD align=\"center\" colspan=\"5\" bgcolor=\"{0}\">Recent Trades</TD></TR>", portfolioHeaderColor);
			string histColHeader = "<TR align=\"center\"><TD><EM>Date</EM></TD><TD><EM>Symbol</EM></TD><TD><EM>Action</EM></TD><TD><EM>Price</EM></TD><TD><EM>Profit</EM></TD></TR>";
			string histRows = string.Format("{0}{1}{2}", histHeader, histColHeader, recentTradesRows);

            return string.Format
                ("{0}{1}{2}{3}{4}{5}", performance, averageProfit, averageVariance, numberOfTradesPerStockPerYear, portfolioRecommendations, histRows);
        }

        /// <summary>
        /// Nests the strategy rows in an inner table under a title row that shows today's long
        /// date, then wraps everything in html, head and body tags. The page title uses today's
        /// short date.
        /// </summary>
        string PrepareHtmlReport()
        {
            string strategy = ConvertStrategyToHtml();
            string report = string.Format
                    ("<TR><TD align=\"center\"><FONT size=\"5\"><TABLE id=\"Table2\" cellSpacing=\"1\" cellPadding=\"1\" border=\"0\" bgcolor=\"wheat\">{0}</TABLE></FONT></TD></TR>", strategy);

            string table = string.Format("<TABLE id=\"Table1\" cellSpacing=\"5\" cellPadding=\"10\">{0}</TABLE>",
                string.Format("<TR><TD bgcolor=\"lightskyblue\"><P align=\"center\"><STRONG><FONT size=\"6\" color=\"black\" face=\"Arial\"><a href=\"http://www.torvoria.com\">torvoRia</a></FONT></STRONG></P></TD></TR><TR><td bgcolor=\"aliceblue\"><P align=\"center\"><FONT size=\"4\">Automated Strategy Report for {0}</FONT></P></td></TR>{1}", System.DateTime.Now.ToLongDateString(), report));

            string head = string.Format("<head><title>torvoRia Strategy Report for {0}</title></head>", System.DateTime.Now.ToShortDateString());
            string body = string.Format("<body>{0}</body>", table);
            return string.Format("<html>{0}{1}</html>", head, body);
        }

        public string GetDescription()
		{
			return "Sending performance update";
		}
	}
}
