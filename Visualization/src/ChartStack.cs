/*
 * Stacks a price chart above an optional volume chart inside one control and keeps both sized to
 * fill it. The price chart is child 0 and the volume chart, when present, child 1, and the
 * properties index Controls by that position. Setting ShowVolume adds or removes the second chart,
 * then reruns the size handler, which splits the height between them. Domain and Days go to the
 * price chart and, if present, the volume chart.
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
	public class ChartStack : UserControl
	{
		public DailyChart DailyChart
		{
			get { return Controls[0] as DailyChart; }
		}

		public DailyChart VolumeChart
		{
			get { return (Controls.Count > 1) ? Controls[1] as DailyChart : null; }
		}

		public bool ShowVolume
		{
			set
			{
				// Only a change acts, so setting the same value twice never adds a second volume
				// chart.
				if (m_showVolume != value)
				{
					if (value && Controls.Count == 1)
					{
						DailyChart volumeChart = new DailyChart();
						volumeChart.Location = new Point(8, 132);
						volumeChart.Name = "volumeChart";
						volumeChart.Size = new Size(304, 92);
						volumeChart.TabIndex = 0;
						volumeChart.Format.ShowVolume = true;
						// The new chart takes the price chart's current day list, so a volume
						// chart added later shows the same days.
						volumeChart.Days = DailyChart.Days;
						Controls.Add(volumeChart);
					}
					else if (!value && Controls.Count == 2)
					{
						Control volumeChart = Controls[1];
						Controls.RemoveAt(1);
						volumeChart.Dispose();
					}

					m_showVolume = value;
					// The fixed location and size given above are replaced here by the stacked
					// layout.
					ChartStack_SizeChanged(this, null);
					// Keeps child 0 drawing prices, leaving volume to child 1 alone.
					DailyChart.Format.ShowVolume = false;
				}
			}
		}

		public TimeSpan Domain
		{
			set
			{
				DailyChart.Format.Domain = value;
				DailyChart.Days.NumDays = value.Days;

				if (Controls.Count > 1)
					VolumeChart.Format.Domain = value;
			}
		}

		public DayListSubset Days
		{
			set
			{
				DailyChart.Days = value;

				if (Controls.Count > 1)
				{
					VolumeChart.Days = value;
				}
			}
		}

		public override string Text
		{
			set { DailyChart.Text = value; }
		}

		public ArrayList PriceOverlays
		{
			get { return (Controls[0] as DailyChart).PriceOverlays; }
		}

		private System.ComponentModel.Container components = null;
		ArrayList m_charts = new ArrayList();
		bool m_showVolume = false;

		public ChartStack()
		{
			InitializeComponent();

			// add a daily chart to it
			DailyChart dailyChart = new DailyChart();
			SuspendLayout();
			dailyChart.Location = new Point(0, 0);
			dailyChart.Name = "dailyChart";
			dailyChart.Size = new Size(100, 100);
			dailyChart.TabIndex = 0;
			Controls.Add(dailyChart);
			ResumeLayout(false);

			// show volume by default
			ShowVolume = true;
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// ChartStack
			// 
			this.Name = "ChartStack";
			this.Size = new System.Drawing.Size(320, 280);
			this.SizeChanged += new EventHandler(ChartStack_SizeChanged);
		}
		#endregion

		private void ChartStack_SizeChanged(object sender, EventArgs e)
		{
			if (Controls.Count == 2)
			{
				// always keep the volume chart 100 px high
				int maxVolumeChartHeight = 100;
				// Example: Height 280 gives a 180 px price chart at y 1 and the volume chart at y
				// 182. Below a height of 200 the price chart stays 100 px, so the volume chart
				// runs past the bottom edge.
				int mainChartHeight = Math.Max(Height - maxVolumeChartHeight, 100);
				Controls[0].Size = new Size(Width, mainChartHeight);				
				Controls[1].Size = new Size(Width, maxVolumeChartHeight);
				Controls[0].Location = new Point(0, 1);
				Controls[1].Location = new Point(0, mainChartHeight + 2);
			}
			else if (Controls.Count == 1)
			{
				// Without volume the price chart fills the whole control.
				Controls[0].Size = new Size(Width, Height);
				Controls[0].Location = new Point(0, 0);
			}
		}
	}
}
