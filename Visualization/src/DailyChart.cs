/*
 * Draws one chart of daily market data, either prices or volume, onto a double-buffered control.
 * OnPaint stores the paint Graphics in a field, then picks one drawing routine from the format:
 * volume alone, or a candlestick, line or open-high-low-close chart followed by price overlays and
 * the title. The candlestick and open-high-low-close routines scale prices with
 * ComputePriceBounds, place day d at Width * d / (Count - 1), and draw on clones of the days whose
 * prices they overwrite with pixel positions. Comma and period keys change the format's bar
 * spacing and repaint.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using Utilities;
using Markets;
using Day = Markets.Day;
using Visualization;

namespace Visualization
{
	public partial class DailyChart : UserControl
	{
		public Markets.DayListSubset Days
		{
			get { return m_days; }
			set
			{
				m_days = value;
				// Invalidate only schedules a repaint, so the new days appear on the next paint.
				Invalidate();
			}
		}

		public ChartFormat Format
		{
			get { return m_format; }
			set { m_format = value; }
		}

		public ArrayList PriceOverlays
		{
			get { return m_priceOverlays; }
		}

		private System.ComponentModel.Container components = null;
		ChartFormat m_format = new ChartFormat();
		DayListSubset m_days = new DayListSubset();
		Graphics m_graphics = null;
		ArrayList m_priceOverlays = new ArrayList();

		public DailyChart()
		{
			InitializeComponent();
			// Together these styles make all drawing happen in OnPaint into an off-screen buffer,
			// which avoids flicker.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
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

		protected override void OnPaint(PaintEventArgs args)
		{
			// The Draw helpers read this field, so they can only run from within OnPaint.
			m_graphics = args.Graphics;
			
			// clear the background
			m_graphics.Clear((Color)m_format.Colors["Background"]);
			
			// draw either the volume or OHLC, never both
			if (m_format.ShowVolume)
			{
				DrawVolume();
				// Returning here means neither overlays nor the title are drawn in volume mode.
				return;
			}
			
			// draw the type of chart requested
			switch (m_format.ChartStyle)
			{
				case ChartStyles.Candlestick: DrawCandlestickChart(); break;
				case ChartStyles.Line: DrawLineChart(); break;
				case ChartStyles.OpenHighLowClose: DrawOpenHighLowCloseChart(); break;
			}
				
			DrawPriceOverlays();
			DrawTitle();
		}

		private void DrawTitle()
		{
			// The title is centred on the control's width, 5 px below its top, always in white
			// whatever the format's colours.
			if (Text != String.Empty)
			{
				Font font = (Font)m_format.Fonts["Status Line"];
				SolidBrush brush = new SolidBrush(Color.White);
				float x = (ClientRectangle.Left + ClientRectangle.Right) / 2f;
				float y = ClientRectangle.Top + 5;
				StringFormat format = new StringFormat();
				format.Alignment = StringAlignment.Center;
				m_graphics.DrawString(Text, font, brush, x, y, format);
				brush.Dispose();
				format.Dispose();
			}
		}

		private Bounds ComputePriceBounds(DayList days)
		{
			// Starting from the opposite extremes lets the first day set both values; an empty
			// list would leave min above max, which the callers avoid by requiring three days.
			float min = float.MaxValue;
			float max = float.MinValue;

			foreach (Day day in days.Days)
			{
				if (day.High > max)
					max = day.High;
				if (day.Low < min)
					min = day.Low;
			}

			return new Bounds(min, max);
		}

		private Bounds ComputeVolumeBounds(DayList days)
		{
			// The floor is fixed at 0, so volume is scaled from zero rather than from the smallest
			// volume.
			float min = 0;
			float max = float.MinValue;

			foreach (Day day in days.Days)
			{
				if (day.Volume > max)
					max = day.Volume;
			}

			return new Bounds(min, max);
		}

		private void DrawLineChart()
		{
			if (m_days.SelectedDays.Count < 3)
				return;

			// tape bounds the price
			Bounds bounds = ComputePriceBounds(m_days.SelectedDays);

			using (Pen positivePen = new Pen(Color.White, 1))
			{
				PointF[] points = GetNormalizedClose(m_days.SelectedDays, bounds, ClientRectangle);
				m_graphics.DrawLines(positivePen, points);
			}
		}

		private void DrawCandlestickChart()
		{
			// Fewer than three days draws nothing; this also keeps Count - 1, the divisor for x
			// positions, at least 2.
			if (m_days.SelectedDays.Count < 3)
				return;

			// tape bounds the price
			Bounds bounds = ComputePriceBounds(m_days.SelectedDays);

			// pens to draw the candles
			Color positivePenColor = (Color)Format.Colors["Directional Values - Positive"];
			Color negativePenColor = (Color)Format.Colors["Directional Values - Negative"];
			Pen positivePen = new Pen(positivePenColor, 1);
			Pen negativePen = new Pen(negativePenColor, 1);
			
			// brushes to fill candles with
			SolidBrush positiveBrush = new SolidBrush((Color)m_format.Colors["Background"]);
			SolidBrush negativeBrush = new SolidBrush(negativePenColor);

			// Bodies are three quarters of the width per day. For example, width 300 with 5 days
			// gives 45 px bodies centred on x = 0, 75, 150, 225 and 300, so the first and last are
			// half outside the control.
			float domainWidth = (float)Size.Width / m_days.SelectedDays.Count * 0.75f;

			for (int d = 0; d < m_days.SelectedDays.Count; d++)
			{
				// The clone lets the loop overwrite prices with pixel positions.
				Day day = (Day)(m_days.SelectedDays.Days[d] as Day).Clone();
				float x = (float)Size.Width * d / (m_days.SelectedDays.Count - 1);

				// normalize the y axis so that:
				//
				//		bounds.Min			->	0
				//		bounds.Max			->	( viewer height )
				//
				day.Open = (Size.Height - 1) * (1f - bounds.GetPercentage(day.Open));
				day.High = (Size.Height - 1) * (1f - bounds.GetPercentage(day.High));
				day.Low = (Size.Height - 1) * (1f - bounds.GetPercentage(day.Low));
				day.Close = (Size.Height - 1) * (1f - bounds.GetPercentage(day.Close));

				float height = Math.Abs(day.Close - day.Open);
				float left = x - domainWidth / 2;
				float top = Math.Min(day.Open, day.Close);

				// choose the proper pen and draw the candle
				if (day.Close >= day.Open)
				{
					m_graphics.DrawLine(negativePen, x, day.Low, x, day.High);
					m_graphics.FillRectangle(negativeBrush, left, day.Open, domainWidth, height);
				}
				else
				{
					m_graphics.DrawLine(positivePen, x, day.Low, x, day.High); 
					m_graphics.FillRectangle(positiveBrush, left, day.Close, domainWidth, height);
					m_graphics.DrawRectangle(positivePen, left, day.Close, domainWidth, height);
				}
			}
			positivePen.Dispose();
			negativePen.Dispose();
			positiveBrush.Dispose();
			negativeBrush.Dispose();
		}

		private void DrawOpenHighLowCloseChart()
		{
			if (m_days.SelectedDays.Count < 3)
				return;

			// tape bounds the price
			Bounds bounds = ComputePriceBounds(m_days.SelectedDays);

			// pens to draw the candles
			Color positivePenColor = (Color)Format.Colors["Directional Values - Positive"];
			Pen positivePen = new Pen(positivePenColor, 1);

			// Tick length is 40% of the width per day, kept between 1 and 5 px. For example, 300
			// px and 50 days gives 2.4 px, while 10 days gives 12 px, cut to 5.
			float domainWidth = (float)Size.Width / m_days.SelectedDays.Count * 0.4f;
			if (domainWidth < 1) domainWidth = 1;
			if (domainWidth > 5) domainWidth = 5;

			for (int d = 0; d < m_days.SelectedDays.Count; d++)
			{
				Day day = (Day)(m_days.SelectedDays.Days[d] as Day).Clone();

				// normalize the y axis so that:
				//
				//		bounds.Min			->	0
				//		bounds.Max			->	( viewer height )
				//
				day.Open = (Size.Height - 1) * (1f - bounds.GetPercentage(day.Open));
				day.High = (Size.Height - 1) * (1f - bounds.GetPercentage(day.High));
				day.Low = (Size.Height - 1) * (1f - bounds.GetPercentage(day.Low));
				day.Close = (Size.Height - 1) * (1f - bounds.GetPercentage(day.Close));

				float height = Math.Abs(day.Low - day.High);
				float x = (float)Size.Width * d / (m_days.SelectedDays.Count - 1);
				float x1 = x -domainWidth;
				float x2 = x + domainWidth;

				// The open tick points left of the bar and the close tick right of it, all in the
				// positive colour.
				m_graphics.DrawLine(positivePen, x1, day.Open,	x, day.Open);
				m_graphics.DrawLine(positivePen, x, day.Close,	x2, day.Close);
				m_graphics.DrawLine(positivePen, x, day.High,	x, day.Low);
			}
			positivePen.Dispose();
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// Returning true makes these keys count as input to the control instead of being
			// processed as dialog keys.
			if (keyData == Keys.OemPeriod)
				return true;

			if (keyData == Keys.Oemcomma)
				return true;

			if (keyData == Keys.A)
				return true;

			if (keyData == Keys.Z)
				return true;

			return base.IsInputKey(keyData);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			// 
			// DailyChart
			// 
			this.Name = "DailyChart";
			this.Size = new System.Drawing.Size(304, 192);
			this.KeyPress += new KeyPressEventHandler(DailyChart_KeyPress);
		}
		#endregion

		private void DailyChart_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == ',')
			{
				// Comma narrows and period widens the bar spacing by one, with no limit applied
				// here; Refresh repaints at once instead of waiting as Invalidate does.
				m_format.BarSpacing = m_format.BarSpacing - 1;
				Refresh();
			}

			if (e.KeyChar == '.')
			{
				m_format.BarSpacing = m_format.BarSpacing + 1;
				Refresh();
			}
		}
	}
}
