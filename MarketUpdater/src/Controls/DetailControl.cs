/*
 * Shows whichever strategy, folder, price-history or trade object it is given, as a table, chart,
 * histogram or distribution view, all hosted in one user control. The four child views sit at the
 * same origin, and each Show method hides them all and then reveals one, so only one view is
 * visible at a time. Setting Object calls ShowDetails, which picks a Show method from the object's
 * exact runtime type and the current Style. Style is read only inside ShowDetails, so it must be
 * set before Object, or ShowDetails must be called again afterwards. Table views fill the list
 * view through FormatHeaderText, and GetColor colours positive, negative and zero numbers.
 */
using System;
using System.Collections;
using System.Drawing;
using Trading;
using Utilities;
using Markets;
using Visualization;

namespace MarketUpdater.Controls
{
	/// <summary>
	/// Hosts four overlapping detail views and switches between them according to the object being
	/// shown and the chosen style.
	/// </summary>
	public class DetailControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Table view shared by every tabular and summary display; its columns and rows are rebuilt
		/// on each call.
		/// </summary>
		private System.Windows.Forms.ListView m_listView;
		/// <summary>
		/// Price chart for a day list, optionally overlaid with trade markers.
		/// </summary>
		private DailyChartControl m_chart;
		/// <summary>
		/// Histogram fed with float arrays built from trade profits.
		/// </summary>
		private Histogram m_histogram;
		/// <summary>
		/// Distribution view, used only for StrategyDistribution objects.
		/// </summary>
		private DistributionControl m_distribution;

		/// <summary>
		/// Write-only; the view is redrawn only when the new reference differs from the old one, so
		/// setting the same object twice does not refresh it.
		/// </summary>
		public object Object
		{
			set
			{
				object oldValue = m_object;
				m_object = value;
				if (m_object != oldValue)
				{
					ShowDetails();
				}
			}
		}

		/// <summary>
		/// Write-only and does not redraw by itself; the new style takes effect at the next
		/// ShowDetails call.
		/// </summary>
		public DetailControlStyles Style
		{
			set
			{
				m_style = value;
			}
		}

		/// <summary>
		/// Defaults to Chart, so a DayListSubset or BuysAndSells shows as a chart unless a style is
		/// set first, while a StrategyFolder or TestHarness shows nothing under Chart.
		/// </summary>
		private DetailControlStyles m_style = DetailControlStyles.Chart;

		/// <summary>
		/// Object currently displayed; null makes ShowDetails do nothing.
		/// </summary>
		private object m_object = null;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DetailControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Child controls are disposed only on an explicit dispose, not during finalization.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Dispatches on exact type equality, so subclasses of the listed types match no branch. A
		/// type and style pair with no branch, such as a DayListSubset with Histogram, calls
		/// nothing and leaves the previous view on screen, because HideAll runs only inside the
		/// Show methods.
		/// </summary>
		public void ShowDetails()
		{
			if (m_object != null)
			{
				// StrategyFolder supports Overview, Tabular and Histogram; Chart does nothing.
				if (m_object.GetType() == typeof(StrategyFolder))
				{
					if (m_style == DetailControlStyles.Overview)
					{
						ShowStrategyFolderSummary();
					}
					else if (m_style == DetailControlStyles.Tabular)
					{
						ShowStrategyFolderTrades();
					}
					else if (m_style == DetailControlStyles.Histogram)
					{
						ShowStrategyFolderTradesHistogram();
					}
				}
				else if (m_object.GetType() == typeof(TestHarness))
				{
					if (m_style == DetailControlStyles.Overview)
					{
						ShowStrategyBySymbol();
					}
					else if (m_style == DetailControlStyles.Tabular)
					{
						ShowStrategyByTrades();
					}
					else if (m_style == DetailControlStyles.Histogram)
					{
						ShowStrategyHistogram();
					}
				}
				else if (m_object.GetType() == typeof(SymbolFolder))
				{
					// Symbol folders always show the same summary table whatever the style.
					ShowFolderSummary();
				}
				else if (m_object.GetType() == typeof(DayListSubset))
				{
					// Day lists support only Chart and Tabular.
					if (m_style == DetailControlStyles.Chart)
					{
						ShowChart();
					}
					else if (m_style == DetailControlStyles.Tabular)
					{
						ShowSymbolHistory();
					}
				}
				else if (m_object.GetType() == typeof(BuysAndSells))
				{
					if (m_style == DetailControlStyles.Chart)
					{
						ShowTradeResultsChart();
					}
					else if (m_style == DetailControlStyles.Tabular)
					{
						ShowTradeResultsTabular();
					}
					else if (m_style == DetailControlStyles.Histogram)
					{
						ShowTradeResultsHistogram();
					}
				}
				else if (m_object.GetType() == typeof(StrategyDistribution))
				{
					ShowStrategyDistribution();
				}
			}
		}

		/// <summary>
		/// Hands the test harness inside the distribution object to the distribution view and makes
		/// that view the only one visible.
		/// </summary>
		private void ShowStrategyDistribution()
		{
			HideAll();
			m_distribution.Visible = true;
			m_distribution.Strategy = (m_object as StrategyDistribution).TestHarness;
		}

		/// <summary>
		/// Builds one row per symbol in the folder, showing its latest date, name, close and the
		/// change from the previous close. Missing values show as "?".
		/// </summary>
		private void ShowFolderSummary()
		{
			HideAll();
			m_listView.Visible = true;
			m_listView.Items.Clear();
			m_listView.View = System.Windows.Forms.View.Details;
			m_listView.Columns.Clear();
			// BeginUpdate suppresses repainting while rows are added; the matching EndUpdate is at
			// the end of the method.
			m_listView.BeginUpdate();

			string[] headerText = new string[] { "Date", "Instrument", "Close", "$ Change", "% Change" };
			System.Windows.Forms.HorizontalAlignment[] alignments = new System.Windows.Forms.HorizontalAlignment[]
				{
					System.Windows.Forms.HorizontalAlignment.Right,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
				};
			FormatHeaderText(headerText, alignments);

			foreach (DataElement symbol in (m_object as SymbolFolder).Symbols)
			{
				// Every sub-item is created up front so each column can be given its own text and
				// colour by index.
				System.Windows.Forms.ListViewItem.ListViewSubItem[] subItems = new System.Windows.Forms.ListViewItem.ListViewSubItem[headerText.Length];
				for (int subItemsIndex = 0; subItemsIndex < subItems.Length; subItemsIndex++)
				{
					subItems[subItemsIndex] = new System.Windows.Forms.ListViewItem.ListViewSubItem();
				}
				subItems[0].Text = symbol.LatestDate.Date.ToShortDateString();
				// A date that formats as 1/1/0001, the DateTime default, is treated as unknown.
				if (subItems[0].Text == "1/1/0001")
				{
					subItems[0].Text = "?";
				}
				subItems[1].Text = symbol.Name;
				// A zero close is treated as missing rather than as a real price of zero.
				subItems[2].Text = symbol.LatestClose == 0 ? "?" : symbol.LatestClose.ToString();
				if (symbol.NextLatestClose == 0)
				{
					subItems[3].Text = "?";
				}
				else
				{
					// Dollar change is LatestClose minus NextLatestClose, rounded to cents, e.g.
					// 10.00 - 10.50 = -0.5.
					double d = Math.Round(symbol.LatestClose - symbol.NextLatestClose, 2);
					subItems[3].Text = d.ToString();
					subItems[3].ForeColor = GetColor(d);
				}
				if (symbol.LatestClose == 0 || symbol.NextLatestClose == 0)
				{
					subItems[4].Text = "?";
				}
				else
				{
					float f = symbol.LatestClose - symbol.NextLatestClose;
					// Percent change is relative to NextLatestClose, to one decimal: 10.50 and
					// 10.00 give -0.50 / 10.50 * 100 = -4.8. The guard above keeps the divisor from
					// being zero.
					double d = Math.Round(f / symbol.NextLatestClose * 100, 1);
					subItems[4].Text = d.ToString();
					// Colour follows the sign of the dollar difference, which always matches the
					// sign of the percentage.
					subItems[4].ForeColor = GetColor(f);
				}
				System.Windows.Forms.ListViewItem i = new System.Windows.Forms.ListViewItem(subItems, 0);
				// Without this the row's own style would override the per-column ForeColor values
				// set above.
				i.UseItemStyleForSubItems = false;
				m_listView.Items.Add(i);
			}

			m_listView.EndUpdate();
		}

		/// <summary>
		/// Black for zero, green for positive, red for negative; NaN fails both tests and comes out
		/// red.
		/// </summary>
		private System.Drawing.Color GetColor(double dollars)
		{
			if (dollars == 0)
			{
				return System.Drawing.Color.Black;
			}
			if (dollars > 0)
			{
				return System.Drawing.Color.Green;
			}
			return System.Drawing.Color.Red;
		}

		/// <summary>
		/// Lists strategy-placed trades from every symbol in one test harness, in the reverse of
		/// CompareTradeDates order, capped at 1000 rows.
		/// </summary>
		private void ShowStrategyByTrades()
		{
			HideAll();
			m_listView.Visible = true;
			m_listView.Items.Clear();
			m_listView.View = System.Windows.Forms.View.Details;
			m_listView.Columns.Clear();
			m_listView.BeginUpdate();

			ArrayList transactions = new ArrayList();
			TestHarness results = m_object as TestHarness;
			// Only trades flagged as StrategyOrder are collected; other transactions in the
			// results are skipped.
			foreach (TradeResults tr in results.Results.TradeResults)
			{
				foreach (Trade t in tr.Transactions)
				{
					if (t.StrategyOrder)
					{
						transactions.Add(t);
					}
				}
			}
			transactions.Sort(new CompareTradeDates());
			// Reversing after the sort turns the comparer's order around before the cap is
			// applied, so the kept 1000 come from what was the end of the sorted list.
			transactions.Reverse();
			if (transactions.Count > 1000)
			{
				// With 1500 trades this removes 500 entries starting at index 1000, leaving
				// indexes 0 to 999.
				transactions.RemoveRange(1000, transactions.Count - 1000);
			}
			string[] headerText = new string[] { "trade date", "symbol", "type", "price", "profit" };
			System.Windows.Forms.HorizontalAlignment[] alignments = new System.Windows.Forms.HorizontalAlignment[]
				{
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center
				};
			FormatHeaderText(headerText, alignments);

			foreach (Trade trade in transactions)
			{
				System.Windows.Forms.ListViewItem.ListViewSubItem[] subItems = new System.Windows.Forms.ListViewItem.ListViewSubItem[headerText.Length];
				for (int subItemsIndex = 0; subItemsIndex < subItems.Length; subItemsIndex++)
				{
					subItems[subItemsIndex] = new System.Windows.Forms.ListViewItem.ListViewSubItem();
				}
				subItems[0].Text = trade.Time.Date.ToShortDateString();
				subItems[1].Text = trade.Symbol;
				subItems[2].Text = trade.Type.ToString();
				subItems[3].Text = "$" + Math.Round(trade.Price, 2);
				subItems[4].Text = "$" + Math.Round(trade.Profit, 2);
				subItems[4].ForeColor = GetColor(trade.Profit);
				// Users below FullUser level still see date, type and profit, but the symbol and
				// price columns are replaced with a licence message.
				if (Registration.RegistrationLevel != Registration.RegistrationLevels.FullUser)
				{
					subItems[1].Text = "purchase license for details";
					subItems[3].Text = "purchase license for details";
				}
				System.Windows.Forms.ListViewItem i = new System.Windows.Forms.ListViewItem(subItems, 0);
				i.UseItemStyleForSubItems = false;
				m_listView.Items.Add(i);
			}

			m_listView.EndUpdate();
		}

		/// <summary>
		/// One row per symbol in the harness results, with dollar and percent profit, trade count,
		/// and mean and variance of trade profit.
		/// </summary>
		private void ShowStrategyBySymbol()
		{
			HideAll();
			m_listView.Visible = true;
			m_listView.Items.Clear();
			m_listView.View = System.Windows.Forms.View.Details;
			m_listView.Columns.Clear();
			m_listView.BeginUpdate();

			string[] headerText = new string[] { "symbol", "Profit $", "Profit %", "# Trades", "Average Trade Profit", "Variance Trade Profit" };
			System.Windows.Forms.HorizontalAlignment[] alignments = new System.Windows.Forms.HorizontalAlignment[]
				{
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,				
					System.Windows.Forms.HorizontalAlignment.Center
				};
			FormatHeaderText(headerText, alignments);

			TestHarness harness = m_object as TestHarness;
			// With no results the table keeps its headers but has no rows.
			if (harness.Results != null)
			{
				foreach (TradeResults tr in harness.Results.TradeResults)
				{
					System.Windows.Forms.ListViewItem.ListViewSubItem[] subItems = new System.Windows.Forms.ListViewItem.ListViewSubItem[headerText.Length];
					for (int subItemsIndex = 0; subItemsIndex < subItems.Length; subItemsIndex++)
					{
						subItems[subItemsIndex] = new System.Windows.Forms.ListViewItem.ListViewSubItem();
					}
					subItems[0].Text = tr.Symbol;
					double d = tr.ProfitDollars;
					subItems[1].Text = "$" + Math.Round(d, 2);
					subItems[1].ForeColor = GetColor(d);
					d = tr.ProfitPercent;
					// ProfitPercent is a fraction: 0.1234 becomes 12.3%.
					subItems[2].Text = Math.Round(d * 100, 1) + "%";
					subItems[2].ForeColor = GetColor(d);
					subItems[3].Text = tr.NumberOfTrades.ToString();
					d = tr.AverageTradeProfit;
					subItems[4].Text = "$" + Math.Round(d, 2);
					subItems[4].ForeColor = GetColor(d);
					subItems[5].Text = "$" + Math.Round(tr.VarianceTradeProfit, 2);
					System.Windows.Forms.ListViewItem i = new System.Windows.Forms.ListViewItem(subItems, 0);
					i.UseItemStyleForSubItems = false;
					m_listView.Items.Add(i);
				}
			}

			m_listView.EndUpdate();
		}

		/// <summary>
		/// Collects the profit of every SellLong trade across all symbols of the harness and plots
		/// it as a histogram; other trade types are left out.
		/// </summary>
		private void ShowStrategyHistogram()
		{
			HideAll();
			m_histogram.Visible = true;

			ArrayList transactions = new ArrayList();
			TestHarness results = m_object as TestHarness;
			foreach (TradeResults tr in results.Results.TradeResults)
			{
				foreach (Trade t in tr.Transactions)
				{
					if (t.Type == Trade.TradeType.SellLong)
					{
						transactions.Add(t);
					}
				}
			}
			// The ArrayList is copied into a float array because the histogram takes its data as
			// float[].
			float[] floatArray = new float[transactions.Count];
			int i = 0;
			foreach (Trade t in transactions)
			{
				floatArray[i++] = (float)(t.Profit);
			}
			m_histogram.Data = floatArray;
			m_histogram.AutoSelectBins();
			m_histogram.Refresh();
		}

		/// <summary>
		/// Charts the day list from the results and adds a single overlay holding all of its
		/// trades.
		/// </summary>
		private void ShowTradeResultsChart()
		{
			BuysAndSells results = m_object as BuysAndSells;

			HideAll();
			m_chart.Visible = true;
			// The chart title is taken from this control's own Text.
			m_chart.Chart.Text = this.Text;
			m_chart.Days = results.Days;
			PriceOverlay overlay = new PriceOverlay();
			foreach (Trade t in results.Trades.Transactions)
			{
				overlay.Overlays.Add(t);
			}
			// Clearing first keeps exactly one overlay, so overlays from an earlier object do not
			// pile up.
			m_chart.PriceOverlays.Clear();
			m_chart.PriceOverlays.Add(overlay);
		}

		/// <summary>
		/// Adds one column per header with equal widths sharing the list width minus 50 pixels; a
		/// 520-pixel list with five headers gives (520 - 50) / 5 = 94 pixels each. The alignments
		/// array must be at least as long as headerText.
		/// </summary>
		private void FormatHeaderText(string[] headerText, System.Windows.Forms.HorizontalAlignment[] alignments)
		{
			for (int i = 0; i < headerText.Length; i++)
			{
				System.Windows.Forms.ColumnHeader ch = new System.Windows.Forms.ColumnHeader();
				ch.Text = headerText[i];
				ch.TextAlign = alignments[i];
				ch.Width = (m_listView.Width - 50) / headerText.Length;
				m_listView.Columns.Add(ch);
			}
		}
		 
		/// <summary>
		/// Lists every transaction of a BuysAndSells object in its stored order, with no cap, no
		/// filter and no licence masking.
		/// </summary>
		private void ShowTradeResultsTabular()
		{
			HideAll();
			m_listView.Visible = true;
			m_listView.Items.Clear();
			m_listView.View = System.Windows.Forms.View.Details;
			m_listView.Columns.Clear();
			m_listView.BeginUpdate();

			string[] headerText = new string[] { "trade date", "symbol", "type", "price", "profit" };
			System.Windows.Forms.HorizontalAlignment[] alignments = new System.Windows.Forms.HorizontalAlignment[]
				{
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center
				};
			FormatHeaderText(headerText, alignments);

			BuysAndSells results = m_object as BuysAndSells;
			// If the object is not a BuysAndSells, the table keeps its new headers but gets no
			// rows.
			if (results != null)
			{
				foreach (Trade trade in results.Trades.Transactions)
				{
					System.Windows.Forms.ListViewItem.ListViewSubItem[] subItems = new System.Windows.Forms.ListViewItem.ListViewSubItem[headerText.Length];
					for (int subItemsIndex = 0; subItemsIndex < subItems.Length; subItemsIndex++)
					{
						subItems[subItemsIndex] = new System.Windows.Forms.ListViewItem.ListViewSubItem();
					}
					subItems[0].Text = trade.Time.Date.ToShortDateString();
					subItems[1].Text = trade.Symbol;
					subItems[2].Text = trade.Type.ToString();
					subItems[3].Text = "$" + Math.Round(trade.Price, 2);
					subItems[4].Text = "$" + Math.Round(trade.Profit, 2);
					subItems[4].ForeColor = GetColor(trade.Profit);
					System.Windows.Forms.ListViewItem i = new System.Windows.Forms.ListViewItem(subItems, 0);
					i.UseItemStyleForSubItems = false;
					m_listView.Items.Add(i);
				}
			}

			m_listView.EndUpdate();
		}
		 
		/// <summary>
		/// Plots the profits of the SellLong trades of one BuysAndSells object, the same way
		/// ShowStrategyHistogram does for a whole harness.
		/// </summary>
		private void ShowTradeResultsHistogram()
		{
			HideAll();
			m_histogram.Visible = true;

			BuysAndSells results = m_object as BuysAndSells;
			if (results != null)
			{
				ArrayList transactions = new ArrayList();
				foreach (Trade t in results.Trades.Transactions)
				{
					if (t.Type == Trade.TradeType.SellLong)
					{
						transactions.Add(t);
					}
				}
				float[] floatArray = new float[transactions.Count];
				int i = 0;
				foreach (Trade t in transactions)
				{
					floatArray[i++] = (float)(t.Profit);
				}
				m_histogram.Data = floatArray;
				m_histogram.AutoSelectBins();
				m_histogram.Refresh();
			}
		}

		/// <summary>
		/// Same as ShowStrategyByTrades but gathers strategy-placed trades from every test harness
		/// in the folder before sorting and capping at 1000.
		/// </summary>
		private void ShowStrategyFolderTrades()
		{
			HideAll();
			m_listView.Visible = true;
			m_listView.Items.Clear();
			m_listView.View = System.Windows.Forms.View.Details;
			m_listView.Columns.Clear();
			m_listView.BeginUpdate();

			ArrayList transactions = new ArrayList();
			StrategyFolder results = m_object as StrategyFolder;
			foreach (TestHarness harness in results.Tests)
			{
				foreach (TradeResults tr in harness.Results.TradeResults)
				{
					foreach (Trade t in tr.Transactions)
					{
						if (t.StrategyOrder)
						{
							transactions.Add(t);
						}
					}
				}
			}
			transactions.Sort(new CompareTradeDates());
			transactions.Reverse();
			if (transactions.Count > 1000)
			{
				transactions.RemoveRange(1000, transactions.Count - 1000);
			}
			string[] headerText = new string[] { "trade date", "symbol", "type", "price", "profit" };
			System.Windows.Forms.HorizontalAlignment[] alignments = new System.Windows.Forms.HorizontalAlignment[]
				{
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center
				};
			FormatHeaderText(headerText, alignments);

			foreach (Trade trade in transactions)
			{
				System.Windows.Forms.ListViewItem.ListViewSubItem[] subItems = new System.Windows.Forms.ListViewItem.ListViewSubItem[headerText.Length];
				for (int subItemsIndex = 0; subItemsIndex < subItems.Length; subItemsIndex++)
				{
					subItems[subItemsIndex] = new System.Windows.Forms.ListViewItem.ListViewSubItem();
				}
				subItems[0].Text = trade.Time.Date.ToShortDateString();
				subItems[1].Text = trade.Symbol;
				subItems[2].Text = trade.Type.ToString();
				subItems[3].Text = "$" + Math.Round(trade.Price, 2);
				subItems[4].Text = "$" + Math.Round(trade.Profit, 2);
				subItems[4].ForeColor = GetColor(trade.Profit);
				if (Registration.RegistrationLevel != Registration.RegistrationLevels.FullUser)
				{
					subItems[1].Text = "purchase license for details";
					subItems[3].Text = "purchase license for details";
				}
				System.Windows.Forms.ListViewItem i = new System.Windows.Forms.ListViewItem(subItems, 0);
				i.UseItemStyleForSubItems = false;
				m_listView.Items.Add(i);
			}

			m_listView.EndUpdate();
		}

		/// <summary>
		/// Plots one value per symbol per test in the folder: that symbol's average trade profit.
		/// </summary>
		private void ShowStrategyFolderTradesHistogram()
		{
			HideAll();
			m_histogram.Visible = true;

			ArrayList transactions = new ArrayList();
			StrategyFolder results = m_object as StrategyFolder;
			foreach (TestHarness harness in results.Tests)
			{
				foreach (TradeResults tr in harness.Results.TradeResults)
				{
					transactions.Add((float)(tr.AverageTradeProfit));
				}
			}
			// With fewer than two values the method returns after making the histogram visible, so
			// the histogram keeps whatever data it had before.
			if (transactions.Count < 2)
			{
				return;
			}
			float[] floatArray = new float[transactions.Count];
			int i = 0;
			foreach (float f in transactions)
			{
				floatArray[i++] = f;
			}
			m_histogram.Data = floatArray;
			m_histogram.AutoSelectBins();
			m_histogram.Refresh();
		}

		/// <summary>
		/// Every Show method calls this first so that exactly one of the four overlapping views
		/// ends up visible.
		/// </summary>
		private void HideAll()
		{
			m_listView.Visible = false;
			m_chart.Visible = false;
			m_histogram.Visible = false;
			m_distribution.Visible = false;
		}

		/// <summary>
		/// One row per test harness in the folder, summarising its annualised and total profit,
		/// return variance, trade rate, trade profit statistics, stop levels and strategy
		/// expression.
		/// </summary>
		private void ShowStrategyFolderSummary()
		{
			HideAll();
			m_listView.Visible = true;
			m_listView.Items.Clear();
			m_listView.View = System.Windows.Forms.View.Details;
			m_listView.Columns.Clear();
			m_listView.BeginUpdate();

			string[] headerText = new string[] { 
													"Yearly Profit %", 
													"Total Profit $", 
													"Total Profit %",
													"Total Variance %",
													"# Trades/yr", 
													"Avg Trade Profit",
													"Variance Trade Profit",
													"Stops",
													"Expression"
			};
			System.Windows.Forms.HorizontalAlignment[] alignments = new System.Windows.Forms.HorizontalAlignment[]
				{
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Left
				};
			FormatHeaderText(headerText, alignments);

			// A harness whose Results is null still gets a row, left with all columns blank.
			foreach (TestHarness harness in (m_object as StrategyFolder).Tests)
			{
				StrategyResults sr = harness.Results;
				System.Windows.Forms.ListViewItem.ListViewSubItem[] subItems = new System.Windows.Forms.ListViewItem.ListViewSubItem[headerText.Length];
				for (int subItemsIndex = 0; subItemsIndex < subItems.Length; subItemsIndex++)
				{
					subItems[subItemsIndex] = new System.Windows.Forms.ListViewItem.ListViewSubItem();
				}
				if (sr != null)
				{
					double d = sr.AnnualizedProfitPercent;
					// Percent figures are fractions scaled by 100 to one decimal: 0.0875 shows as
					// 8.8%.
					subItems[0].Text = Math.Round(d * 100, 1) + "%";
					subItems[0].ForeColor = GetColor(d);
					d = sr.ProfitDollars;
					subItems[1].Text = "$" + Math.Round(d, 2);
					subItems[1].ForeColor = GetColor(d);
					d = sr.ProfitPercent;
					subItems[2].Text = Math.Round(d * 100, 1) + "%";
					subItems[2].ForeColor = GetColor(d);
					subItems[3].Text = Math.Round(harness.ReturnVariance * 100, 1) + "%";
					subItems[4].Text = Math.Round(sr.AnnualizedNumberOfTradesPerStock, 1).ToString();
					d = harness.AverageTradeProfit;
					subItems[5].Text = "$" + Math.Round(d, 2); 
					subItems[5].ForeColor = GetColor(d);
					subItems[6].Text = "$" + Math.Round(harness.VarianceTradeProfit, 2);
					// Stop loss and stop profit are shown together in one column, each rounded to
					// three decimals and separated by a space.
					subItems[7].Text = string.Format("{0} {1}", Math.Round(harness.Strategy.StopLoss, 3), Math.Round(harness.Strategy.StopProfit, 3));
					// Only FullUser registrations see the strategy expression; other levels get a
					// licence message in that column.
					if (Registration.RegistrationLevel == Registration.RegistrationLevels.FullUser)
					{
						subItems[8].Text = harness.Strategy.ToTokens();
					}
					else
					{
						subItems[8].Text = "purchase license for actual formula";
					}
				}
				System.Windows.Forms.ListViewItem i = new System.Windows.Forms.ListViewItem(subItems, 0);
				i.UseItemStyleForSubItems = false;
				m_listView.Items.Add(i);
			}

			m_listView.EndUpdate();
		}

		/// <summary>
		/// Shows the full day list, not only the subset, as one row per day with prices, volume and
		/// dividend.
		/// </summary>
		private void ShowSymbolHistory()
		{
			HideAll();
			m_listView.Visible = true;
			m_listView.Items.Clear();
			m_listView.View = System.Windows.Forms.View.Details;

			// Here BeginUpdate comes before the columns are cleared, unlike the other table views;
			// the columns and rows are rebuilt the same way.
			m_listView.BeginUpdate();
			m_listView.Columns.Clear();
			string[] headerText = new string[] { "Date", "Open", "High", "Low", "Close", "Volume", "Dividend" };
			System.Windows.Forms.HorizontalAlignment[] alignments = new System.Windows.Forms.HorizontalAlignment[]
				{
					System.Windows.Forms.HorizontalAlignment.Right,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Center,
					System.Windows.Forms.HorizontalAlignment.Right
				};
			FormatHeaderText(headerText, alignments);
			foreach (Day day in (m_object as DayListSubset).AllDays.Days)
			{
				string[] values = new string[] {
							day.Date.ToShortDateString(),
							day.Open.ToString(),
							day.High.ToString(),
							day.Low.ToString(),
							day.Close.ToString(),
							day.Volume == 0f ? day.Volume.ToString() : day.Volume.ToString("#,#"),
							day.Dividend != 0f ? day.Dividend.ToString() : string.Empty
			};
				// Inserting each row at index 0 reverses the list, so the last day in Days appears
				// at the top.
				m_listView.Items.Insert(0, new System.Windows.Forms.ListViewItem(values));
			}
			m_listView.EndUpdate();
		}

		/// <summary>
		/// Charts the day-list subset with overlays cleared; holding Ctrl during the call also
		/// opens a separate test form with a line chart.
		/// </summary>
		private void ShowChart()
		{
			HideAll();
			m_chart.Visible = true;
			m_chart.PriceOverlays.Clear();
			m_chart.Chart.Text = this.Text;
			m_chart.Days = m_object as DayListSubset;
			// ModifierKeys reports the keys held at the time of the call, so this works only if
			// Ctrl is down while the object is being set.
			if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) > 0)
			{
				MarketUpdater.Forms.TestForm form = new MarketUpdater.Forms.TestForm();
				form.Chart.Format.ChartStyle = Visualization.ChartStyles.Line;
				form.Chart.Text = "<alt>-click any quote to begin";
				form.Show();
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_listView = new System.Windows.Forms.ListView();
			this.m_chart = new Visualization.DailyChartControl();
			this.m_histogram = new Visualization.Histogram();
			this.m_distribution = new DistributionControl();
			this.SuspendLayout();
			// 
			// m_listView
			// 
			this.m_listView.Location = new System.Drawing.Point(0, 0);
			this.m_listView.Name = "m_listView";
			this.m_listView.Size = new System.Drawing.Size(520, 536);
			this.m_listView.TabIndex = 0;
			// 
			// m_chart
			// 
			this.m_chart.Location = new System.Drawing.Point(0, 0);
			this.m_chart.Name = "m_chart";
			this.m_chart.Size = new System.Drawing.Size(520, 536);
			this.m_chart.TabIndex = 0;
			// 
			// m_histogram
			// 
			this.m_histogram.Location = new System.Drawing.Point(0, 0);
			this.m_histogram.Name = "m_histogram";
			this.m_histogram.Size = new System.Drawing.Size(520, 536);
			this.m_histogram.TabIndex = 0;
			// 
			// m_distribution
			// 
			this.m_distribution.Location = new System.Drawing.Point(0, 0);
			this.m_distribution.Name = "m_distribution";
			this.m_distribution.Size = new System.Drawing.Size(520, 536);
			this.m_distribution.TabIndex = 0;
			// 
			// DetailControl
			// 
			this.Controls.Add(this.m_listView);
			this.Controls.Add(this.m_chart);
			this.Controls.Add(this.m_histogram);
			this.Controls.Add(this.m_distribution);
			this.Name = "DetailControl";
			this.Size = new System.Drawing.Size(600, 504);
			this.SizeChanged += new System.EventHandler(this.DetailControl_SizeChanged);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Keeps the child views matched to the control's size: the list view fills it exactly, and
		/// the other three are 10 pixels narrower.
		/// </summary>
		private void DetailControl_SizeChanged(object sender, System.EventArgs e)
		{
			m_chart.Size = new System.Drawing.Size(this.Width - 10, this.Height);
			m_listView.Size = new System.Drawing.Size(this.Width, this.Height);
			m_histogram.Size = new System.Drawing.Size(this.Width - 10, this.Height);
			m_distribution.Size = new System.Drawing.Size(this.Width - 10, this.Height);
			// Forces a repaint so the resized views are redrawn straight away.
			Invalidate();
		}
	}
}
