/*
 * A Windows Forms toolbar with two buttons. The "Interval" drop-down opens a menu whose entries
 * set the time period of an attached BarChart. The "Refresh" button raises RefreshButtonClicked
 * for subscribers. The constructor creates both buttons, hooks the toolbar's ButtonClick handler,
 * and then attaches the interval menu. A chart must be supplied through the write-only BarChart
 * property before any interval is chosen, because every menu handler writes straight to that
 * field.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Markets;
using Utilities;

namespace Visualization
{
    public class ChartToolBar : ToolBar
    {
        #region Event Members

        /// <summary>
        /// Raised only for the Refresh button, with EventArgs.Empty; the toolbar performs no reload
        /// itself, so subscribers carry out the actual refresh.
        /// </summary>
        public event EventHandler RefreshButtonClicked;

        #endregion

        #region Private Member Variables

        /// <summary>
        /// Created in InitializeComponent and released in Dispose; nothing in this class adds to
        /// it.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Target of every interval menu handler; it stays null until the BarChart property is
        /// assigned.
        /// </summary>
        private BarChart m_chart = null;

        /// <summary>
        /// Holds the interval drop-down menu built in MakeIntervalMenu.
        /// </summary>
        private ToolBarButton m_formatPeriod;
        /// <summary>
        /// Compared by reference in ChartToolBar_ButtonClick to decide whether to raise
        /// RefreshButtonClicked.
        /// </summary>
        private ToolBarButton m_refresh;

        #endregion

        #region Public Constructors

        public ChartToolBar()
        {
            InitializeComponent();

            //
            // These are in addition to the initialized stuff
            //
            m_formatPeriod = new ToolBarButton();
            m_refresh = new ToolBarButton();

            // Layout is suspended while buttons and size are set, and resumed once they are.
            SuspendLayout();

            // DropDownButton style is what lets the menu assigned to DropDownMenu open from this
            // button; DropDownArrows below draws its arrow.
            m_formatPeriod.Style = ToolBarButtonStyle.DropDownButton;
            m_formatPeriod.Text = "Interval";
            m_formatPeriod.ToolTipText = "Select chart interval";

            m_refresh.Text = "Refresh";
            m_refresh.ToolTipText = "Refresh now";

            // The array order is the on-screen order, so Interval sits to the left of Refresh.
            Buttons.AddRange(new ToolBarButton[]
                                 {
                                     m_formatPeriod,
                                     m_refresh
                                 });
            DropDownArrows = true;
            Name = "ChartToolBar";
            ShowToolTips = true;
            Size = new Size(300, 42);
            // Passing false resumes layout without forcing an immediate layout pass.
            ResumeLayout(false);

            // Hooked after the buttons exist, since the handler compares the clicked button
            // against m_refresh.
            ButtonClick += ChartToolBar_ButtonClick;

            // Must come after m_formatPeriod is created, because MakeIntervalMenu assigns to that
            // button's DropDownMenu.
            MakeIntervalMenu();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit dispose, while the base toolbar is
            // disposed in both cases.
            if (disposing)
                if (components != null)
                    components.Dispose();

            base.Dispose(disposing);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Write-only, so the chart cannot be read back; assigning another chart redirects all
        /// later interval choices to it.
        /// </summary>
        public BarChart BarChart
        {
            set { m_chart = value; }
        }

        #endregion

        #region Private Member Functions

        /// <summary>
        /// Builds one menu of fifteen items: three tick counts, a separator, then eleven time
        /// spans. Each item except the separator is bound to its own handler, which sets one
        /// TimePeriods value.
        /// </summary>
        private void MakeIntervalMenu()
        {
            MenuItem oneTick = new MenuItem("1 Tick", m_Click1Tick);
            MenuItem tenTicks = new MenuItem("10 Ticks", m_Click10Ticks);
            MenuItem twentyFiveTicks = new MenuItem("25 Ticks", m_Click25Ticks);
            // A caption of "-" makes Windows Forms draw a separator line; it has no click handler.
            MenuItem separator = new MenuItem("-");
            MenuItem tenSeconds = new MenuItem("10 Seconds", m_Click10Sec);
            MenuItem oneMinute = new MenuItem("1 Minute", m_Click1Min);
            MenuItem twoMinutes = new MenuItem("2 Minutes", m_Click2Min);
            MenuItem threeMinutes = new MenuItem("3 Minutes", m_Click3Min);
            MenuItem fourMinutes = new MenuItem("4 Minutes", m_Click4Min);
            MenuItem fiveMinutes = new MenuItem("5 Minutes", m_Click5Min);
            MenuItem tenMinutes = new MenuItem("10 Minutes", m_Click10Min);
            MenuItem fifteenMinutes = new MenuItem("15 Minutes", m_Click15Min);
            MenuItem twentyMinutes = new MenuItem("20 Minutes", m_Click20Min);
            MenuItem thirtyMinutes = new MenuItem("30 Minutes", m_Click30Min);
            MenuItem sixtyMinutes = new MenuItem("60 Minutes", m_Click60Min);
            ContextMenu contextMenuTime = new ContextMenu(new
                                                              MenuItem[]
                                                              {
                                                                  oneTick,
                                                                  tenTicks,
                                                                  twentyFiveTicks,
                                                                  separator,
                                                                  tenSeconds,
                                                                  oneMinute,
                                                                  twoMinutes,
                                                                  threeMinutes,
                                                                  fourMinutes,
                                                                  fiveMinutes,
                                                                  tenMinutes,
                                                                  fifteenMinutes,
                                                                  twentyMinutes,
                                                                  thirtyMinutes,
                                                                  sixtyMinutes
                                                              }
                );
            // Attached to the drop-down button, so the menu opens from its arrow and never reaches
            // ChartToolBar_ButtonClick as a refresh.
            m_formatPeriod.DropDownMenu = contextMenuTime;
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion

        #region Event Handlers

        private void ChartToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs args)
        {
            // Clicks on the Interval button fall through with no effect; the null check skips
            // raising the event when nothing has subscribed.
            if (args.Button == m_refresh)
                if (RefreshButtonClicked != null)
                    RefreshButtonClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each handler assigns a fixed TimePeriods value and relies on m_chart having been set;
        /// how the chart reacts to the new period is left to BarChart.
        /// </summary>
        private void m_Click1Tick(object sender, EventArgs args)
        {
            m_chart.TimePeriod = TimePeriods.OneTick;
        }

        private void m_Click10Ticks(object sender, EventArgs args)
        {
            m_chart.TimePeriod = TimePeriods.TenTicks;
        }

        private void m_Click25Ticks(object sender, EventArgs args)
        {
            m_chart.TimePeriod = TimePeriods.TwentyFiveTicks;
        }

        private void m_Click10Sec(object sender, EventArgs args)
        {
            m_chart.TimePeriod = TimePeriods.TenSeconds;
        }

        private void m_Click1Min(object sender, EventArgs args)
        {
            m_chart.TimePeriod = TimePeriods.OneMinute;
        }

        private void m_Click2Min(object sender, EventArgs args)
        {
            m_chart.TimePeriod = TimePeriods.TwoMinutes;
        }

        private void m_Click3Min(object sender, EventArgs args)
        {
            m_chart.TimePeriod = TimePeriods.ThreeMinutes;
        }

        private void m_Click4Min(object sender, EventArgs args)
        {
            m_chart.TimePeriod = TimePeriods.FourMinutes;
        }

        private void m_Click5Min(object sender, EventArgs args)
        {
            m_chart.TimePeriod = TimePeriods.FiveMinutes;
        }

        private void m_Click10Min(object sender, EventArgs args)
        {
            m_chart.TimePeriod = TimePeriods.TenMinutes;
        }

        private void m_Click15Min(object sender, EventArgs args)
        {
            m_chart.TimePeriod = TimePeriods.FifteenMinutes;
        }

        private void m_Click20Min(object sender, EventArgs args)
        {
            m_chart.TimePeriod = TimePeriods.TwentyMinutes;
        }

        private void m_Click30Min(object sender, EventArgs args)
        {
            m_chart.TimePeriod = TimePeriods.ThirtyMinutes;
        }

        private void m_Click60Min(object sender, EventArgs args)
        {
            // The "60 Minutes" entry maps to TimePeriods.OneHour, the one entry whose label and
            // value are named in different units.
            m_chart.TimePeriod = TimePeriods.OneHour;
        }

        #endregion
    }
}
