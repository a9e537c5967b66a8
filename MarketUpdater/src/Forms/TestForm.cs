/*
 * Hosts a bar chart on top, a chart toolbar below it and a quote list at the bottom, and charts
 * whichever symbol is selected in the list. Selecting a symbol rebuilds the chart's elements from
 * a new data stream for that symbol, with the bar period and indicators depending on its quote
 * source. The toolbar's refresh button reloads the quote list, not the chart. The designer code
 * must run before the constructor wires the events, because it creates the controls.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Visualization;
using Trading;
using Markets;
using Markets.Indicators;
using MarketUpdater.Controls;
using Microsoft.Win32;

namespace MarketUpdater.Forms
{
    public class TestForm : System.Windows.Forms.Form
    {
        private Visualization.ChartToolBar m_toolBar;

        private System.ComponentModel.Container components = null;
        private Visualization.BarChart m_chart = new BarChart();
        private QuoteList m_quotes = null;

        public BarChart Chart { get { return m_chart; } }

        public TestForm()
        {
            InitializeComponent();
            // m_quotes is still null until InitializeComponent creates it, so this subscription
            // has to come after that call.
            m_quotes.SymbolSelected += new SelectionEventHandler(m_quotes_SymbolSelected);
            // Points the toolbar at the chart instance that InitializeComponent assigned to
            // m_chart.
            m_toolBar.BarChart = m_chart;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // When disposing is false, only the base class runs and the designer components are
            // not disposed here.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TestForm));
            System.Configuration.AppSettingsReader appSettingsReader1 = new System.Configuration.AppSettingsReader();
            this.m_chart = new Visualization.BarChart();
            this.m_quotes = new MarketUpdater.Controls.QuoteList();
            this.m_toolBar = new Visualization.ChartToolBar();
            this.SuspendLayout();
            // 
            // m_chart
            // 
            this.m_chart.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_chart.Format = ((Visualization.ChartFormat)(resources.GetObject("m_chart.Format")));
            this.m_chart.Location = new System.Drawing.Point(0, 0);
            this.m_chart.Name = "m_chart";
            this.m_chart.Size = new System.Drawing.Size(594, 300);
            this.m_chart.TabIndex = 0;
            // 
            // m_quotes
            // 
            this.m_quotes.AllowColumnReorder = true;
            this.m_quotes.AutoArrange = false;
            this.m_quotes.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_quotes.Format = ((MarketUpdater.Controls.QuoteListFormat)(resources.GetObject("m_quotes.Format")));
            this.m_quotes.FullRowSelect = true;
            this.m_quotes.GridLines = true;
            this.m_quotes.LabelEdit = true;
            this.m_quotes.Location = new System.Drawing.Point(0, 340);
            this.m_quotes.Name = "m_quotes";
            this.m_quotes.Size = new System.Drawing.Size(594, 328);
            this.m_quotes.TabIndex = 1;
            this.m_quotes.View = System.Windows.Forms.View.Details;
            // 
            // m_toolBar
            // 
            this.m_toolBar.Dock = System.Windows.Forms.DockStyle.None;
            this.m_toolBar.DropDownArrows = true;
            this.m_toolBar.Location = new System.Drawing.Point(0, 300);
            this.m_toolBar.Name = "m_toolbar";
            this.m_toolBar.ShowToolTips = true;
            this.m_toolBar.Size = new System.Drawing.Size(600, 42);
            this.m_toolBar.TabIndex = 2;
            this.m_toolBar.RefreshButtonClicked += new System.EventHandler(this.m_toolbar_RefreshClicked);
            // 
            // TestForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(594, 668);
            this.Controls.Add(this.m_toolBar);
            this.Controls.Add(this.m_chart);
            this.Controls.Add(this.m_quotes);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "TestForm";
            this.Text = "TestForm";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Only INet and Forex symbols are charted; any other source leaves the chart as it is.
        /// </summary>
        private void m_quotes_SymbolSelected(object sender, SelectionEventArgs args)
        {

            if (args.SelectedItem.Source == Markets.QuoteSources.INet)
            {
                m_chart.Text = string.Format("Loading data for {0}", args.SelectedItem.Symbol.ToUpper());

                // Refresh repaints immediately, so the loading text shows before the handler
                // builds the data stream and indicators below.
                m_chart.Refresh();
                QuoteItem quote = new QuoteItem(args.SelectedItem.Symbol);
                quote.Source = QuoteSources.INet;

                // Each selection builds a fresh stream, and every indicator below reads this same
                // stream's BarHistory, so they follow the bars drawn with it.
                DataStream ds = new DataStream(quote, TimePeriods.OneMinute);

                // Drops the previous symbol's series, then draws one-minute bars with two simple
                // averages (5 and 15 bars) and two EMAs.
                m_chart.ClearElements();
                m_chart.AddElement(new SubGraphElementDataStream(ds, 0));
                m_chart.AddElement(new SubGraphElementIndicator(new SMA(ds.BarHistory, 5), 0));
                m_chart.AddElement(new SubGraphElementIndicator(new SMA(ds.BarHistory, 15), 0));
                m_chart.AddElement(new SubGraphElementIndicator(new EMA(ds.BarHistory, 0.1), 0));
                m_chart.AddElement(new SubGraphElementIndicator(new EMA(ds.BarHistory, 0.2), 0));
                m_chart.Refresh();
            }
            else if (args.SelectedItem.Source == QuoteSources.Forex)
            {
                m_chart.Text = string.Format("Loading data for {0}", args.SelectedItem.Symbol.ToUpper());

                m_chart.Refresh();
                QuoteItem quote = new QuoteItem(args.SelectedItem.Symbol);
                quote.Source = QuoteSources.Forex;

                m_chart.ClearElements();
                // Forex symbols get daily bars and no indicator overlays.
                m_chart.AddElement(new SubGraphElementDataStream(new DataStream(quote, TimePeriods.OneDay), 0));
                m_chart.Refresh();
            }
        }

        private void m_toolbar_RefreshClicked(object sender, EventArgs args)
        {
            // The chart is left as drawn and changes only on the next symbol selection.
            m_quotes.RefreshQuotes();
        }
    }
}
