/*
 * Wraps a ChartStack with controls that drive it: the combo box picks the price chart's drawing
 * style, the slider sets how many days are shown, and the check box adds or removes the volume
 * panel. Each handler writes a setting into the ChartStack and then calls Refresh so the change
 * appears at once. The ChartStack is created in InitializeComponent, which must run before any
 * member that reads m_chart.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using Utilities;
using Markets;

namespace Visualization
{
	public class DailyChartControl : UserControl
	{
		private ChartStack m_chart = null;
		/// <summary>
		/// Exposes the inner ChartStack so callers can reach its price and volume charts directly.
		/// </summary>
		public ChartStack Chart
		{
			get { return m_chart; }
		}

		public DayListSubset Days
		{
			set 
			{
				// The subset's NumDays is overwritten with the slider's current count once the
				// chart holds it, so the slider at its maximum counts the new days.
				m_chart.Days = value;
				value.NumDays = NumDays;
			}
		}
		
		public ArrayList PriceOverlays
		{
			get { return m_chart.PriceOverlays; }
		}

		#region UI Elements

		private System.Windows.Forms.ComboBox m_chartStyleComboBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TrackBar m_spanTrackBar;
		private System.Windows.Forms.Label m_domainLabel;
		private System.Windows.Forms.CheckBox m_volumeCheckBox;
		
		#endregion

		private System.ComponentModel.Container components = null;

		public DailyChartControl()
		{
			InitializeComponent();
			// Setting the index raises SelectedIndexChanged, which applies Open High Low Close as
			// the initial style.
			m_chartStyleComboBox.SelectedIndex = 1;
			// The designer sets Value to 260 before it attaches ValueChanged, so the handler never
			// runs for that value and the label is filled here instead.
			m_domainLabel.Text = String.Format("{0} days", NumDays.ToString());
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void m_chartStyleComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			switch (m_chartStyleComboBox.SelectedIndex)
			{
				// These indices must follow the order of the combo box Items.
				case 0: m_chart.DailyChart.Format.ChartStyle = ChartStyles.Candlestick; break;
				case 1: m_chart.DailyChart.Format.ChartStyle = ChartStyles.OpenHighLowClose; break;
				case 2:	m_chart.DailyChart.Format.ChartStyle = ChartStyles.Line; break;
			}

			m_chart.Refresh();
		}

		private int NumDays
		{
			get 
			{ 
				// The slider at its maximum (1000) means all available days, not 1000.
				return (m_spanTrackBar.Value != m_spanTrackBar.Maximum) ? 
					m_spanTrackBar.Value : m_chart.DailyChart.Days.AllDays.Count; 
			}
		}

		private void m_spanTrackBar_ValueChanged(object sender, EventArgs e)
		{
			m_domainLabel.Text = String.Format("{0} days", NumDays.ToString());
			// Domain sets the span on both panels and the day count on the price chart's subset.
			// With the slider at 260, this is a 260-day span.
			m_chart.Domain = TimeSpan.FromDays(NumDays);
			m_chart.Refresh();
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.m_chartStyleComboBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_chart = new ChartStack();
			this.m_spanTrackBar = new System.Windows.Forms.TrackBar();
			this.m_domainLabel = new System.Windows.Forms.Label();
			this.m_volumeCheckBox = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.m_spanTrackBar)).BeginInit();
			this.SuspendLayout();
			// 
			// m_chartStyleComboBox
			// 
			this.m_chartStyleComboBox.Items.AddRange(new object[] {
																	  "Candlestick",
																	  "Open High Low Close",
																	  "Line"});
			this.m_chartStyleComboBox.Location = new System.Drawing.Point(76, 11);
			this.m_chartStyleComboBox.Name = "m_chartStyleComboBox";
			this.m_chartStyleComboBox.Size = new System.Drawing.Size(140, 21);
			this.m_chartStyleComboBox.TabIndex = 0;
			this.m_chartStyleComboBox.Text = "comboBox1";
			this.m_chartStyleComboBox.SelectedIndexChanged += new System.EventHandler(this.m_chartStyleComboBox_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(10, 14);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "chart style:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// m_chart
			// 
			this.m_chart.Location = new System.Drawing.Point(0, 56);
			this.m_chart.Name = "m_chart";
			this.m_chart.Size = new System.Drawing.Size(528, 264);
			this.m_chart.TabIndex = 2;
			// 
			// m_spanTrackBar
			// 
			this.m_spanTrackBar.Location = new System.Drawing.Point(280, 8);
			this.m_spanTrackBar.Maximum = 1000;
			this.m_spanTrackBar.Minimum = 5;
			this.m_spanTrackBar.Name = "m_spanTrackBar";
			this.m_spanTrackBar.Size = new System.Drawing.Size(200, 45);
			this.m_spanTrackBar.TabIndex = 3;
			this.m_spanTrackBar.TickFrequency = 50;
			this.m_spanTrackBar.Value = 260;
			this.m_spanTrackBar.ValueChanged += new System.EventHandler(this.m_spanTrackBar_ValueChanged);
			// 
			// m_domainLabel
			// 
			this.m_domainLabel.Location = new System.Drawing.Point(488, 16);
			this.m_domainLabel.Name = "m_domainLabel";
			this.m_domainLabel.Size = new System.Drawing.Size(80, 16);
			this.m_domainLabel.TabIndex = 4;
			this.m_domainLabel.Text = "? days";
			this.m_domainLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_volumeCheckBox
			// 
			this.m_volumeCheckBox.Location = new System.Drawing.Point(16, 40);
			this.m_volumeCheckBox.Name = "m_volumeCheckBox";
			this.m_volumeCheckBox.Size = new System.Drawing.Size(64, 16);
			this.m_volumeCheckBox.TabIndex = 5;
			this.m_volumeCheckBox.Text = "volume";
			this.m_volumeCheckBox.Checked = true;
			this.m_volumeCheckBox.CheckedChanged += new System.EventHandler(this.m_volumeCheckBox_CheckedChanged);
			// 
			// DailyChartControl
			// 
			this.Controls.Add(this.m_volumeCheckBox);
			this.Controls.Add(this.m_domainLabel);
			this.Controls.Add(this.m_spanTrackBar);
			this.Controls.Add(this.m_chartStyleComboBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.m_chart);
			this.Name = "DailyChartControl";
			this.Size = new System.Drawing.Size(712, 336);
			this.SizeChanged += new System.EventHandler(this.DailyChartControl_SizeChanged);
			((System.ComponentModel.ISupportInitialize)(this.m_spanTrackBar)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void DailyChartControl_SizeChanged(object sender, EventArgs e)
		{
			// The chart sits 56 px down, below the controls, and is never shorter than 100 px.
			m_chart.Size = new Size(Width, Math.Max(100, Height - 56));
		}

		private void m_volumeCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Unchecking removes the volume chart entirely, and checking creates a new one.
			m_chart.ShowVolume = m_volumeCheckBox.Checked;
			m_chart.Refresh();
		}
	}

}
