/*
 * Draws a price line scaled to the control, full-height green or red bars for trades, and a title
 * on each paint. Setting Symbol, DataPoints or TradePoints stores the value and calls Invalidate,
 * so the next OnPaint does the redraw. OnPaint first rebuilds m_bounds from the data points' Y
 * range, and NormalizeXY and DrawGrid read it. X values are fractions of the width and are scaled
 * on copies, so the stored arrays stay unchanged.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Visualization
{ 
	public class Chart : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private string m_symbol = null;
		private Bounds m_bounds;
		private Color m_background = Color.Black;
		private Color m_gridColor = Color.FromArgb(64, 64, 64);
		private PointF[] m_dataPoints;
		private PointF[] m_tradePoints;
		private string m_debug = string.Empty;

		public string Symbol
		{
			get
			{
				return m_symbol;
			}
			set
			{
				m_symbol = value;
				Invalidate();
			}
		}
		public string DebugString
		{
			set
			{
				m_debug = value;
			}
		}
		public PointF[] DataPoints
		{
			set
			{
				m_dataPoints = value;
				Invalidate();
			}
		}

		public PointF[] TradePoints
		{
			set
			{
				m_tradePoints = value;
				Invalidate();
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected override void OnPaint(PaintEventArgs args)
		{
			// Must run before DrawLine, whose NormalizeXY maps Y through m_bounds; outside any
			// try, so DataPoints has to be set before the first paint.
			ComputeBounds(m_dataPoints);
			Graphics g = args.Graphics;

			g.Clear(m_background);

			// Order sets layering: the line first, trade bars over it, the title on top.
			DrawLine(g);
			DrawTrades(g);
			DrawTitle(g);
		}

		private void DrawTitle(Graphics g)
		{
			// A title appears when a debug string or a non-empty symbol is set; debug text then
			// replaces the symbol text.
			if (m_debug != String.Empty || (Symbol != null && Symbol.Length > 0))
			{
				Font font = new Font("Arial", 20, FontStyle.Bold);
				SolidBrush textBrush = new SolidBrush(Color.White);
				float xCenter = (ClientRectangle.Left + ClientRectangle.Right) / 2f;
				float yTop = ClientRectangle.Top + 5;
				StringFormat format = new StringFormat();
				format.Alignment = StringAlignment.Center;
				// These X values are the data's own fractions of the width; DrawLine scales a copy.
				// At least one data point is needed.
				string str = String.Format("{0} {1} {2}", Symbol, m_dataPoints[0].X, m_dataPoints[m_dataPoints.Length - 1].X);
				if (m_debug != String.Empty)
					g.DrawString(m_debug, font, textBrush, xCenter, yTop, format);
				else
					g.DrawString(str, font, textBrush, xCenter, yTop, format);
				font.Dispose();
				textBrush.Dispose();
				format.Dispose();
			}
		}

		private void ComputeBounds(PointF[] data)
		{
			// Starting from the opposite extremes lets the first point set both; an empty array
			// leaves minimum at MaxValue and maximum at MinValue.
			float minimum = float.MaxValue;
			float maximum = float.MinValue;
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i].Y > maximum) maximum = data[i].Y;
				if (data[i].Y < minimum) minimum = data[i].Y;
			}
			m_bounds = new Bounds(minimum, maximum);
		}
		
		private void NormalizeXY(ref PointF[] data, RectangleF bounds)
		{
			// Width minus one puts X = 1 on the last pixel column; a width of 280 maps X 0.5 to
			// 139.5.
			float width = bounds.Width - 1;
			for (int i = 0; i < data.Length; i++)
			{
				data[i].X = data[i].X * width;
				// The percentage is subtracted from 1 because screen Y grows downward, so higher
				// values land nearer the top.
				data[i].Y = bounds.Height * (1 - m_bounds.GetPercentage(data[i].Y));
			}
		}

		private void NormalizeX(ref PointF[] data, RectangleF bounds)
		{
			float width = bounds.Width - 1;
			for (int i = 0; i < data.Length; i++)
				data[i].X = data[i].X * width;
		}

		private void DrawLine(Graphics g)
		{
			// Any exception, such as from a null array, is dropped so the trades and title still
			// draw.
			try
			{
				RectangleF drawRect =
					new RectangleF(
					0,
					0,
					Size.Width,
					Size.Height);

				// A copy is scaled, so the data stays as set for the next paint.
				PointF[] points = (PointF[])m_dataPoints.Clone();
				NormalizeXY(ref points, drawRect);

				Pen pen = new Pen(Color.White, 1);
				// A two-point array draws nothing here; three or more are needed.
				if (points.Length > 2)
					g.DrawLines(pen, points);
				pen.Dispose();
			}
			catch
			{
			}
		}

		private void DrawTrades(Graphics g)
		{
			try
			{
				PointF[] trades = (PointF[])m_tradePoints.Clone();
				NormalizeX(ref trades, ClientRectangle);
				Pen grPen = new Pen(Color.Green, 3);
				Pen rdPen = new Pen(Color.Red, 3);
				foreach (PointF p in trades)
				{
					// Y above zero gives a green bar; zero or below gives red.
					if (p.Y > 0)
						g.DrawLine(grPen, p.X, ClientRectangle.Bottom, p.X, ClientRectangle.Top);
					else
						g.DrawLine(rdPen, p.X, ClientRectangle.Bottom, p.X, ClientRectangle.Top);
				}
				grPen.Dispose();
				rdPen.Dispose();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Draws horizontal lines at round price levels, starting at step 10 within 0 to 1000 and
		/// dividing the step by ten each pass, until ten lines exist or the step reaches .0001. The
		/// occupied list marks pixel rows already used, so finer levels skip them.
		/// </summary>
		private void DrawGrid(Graphics g)
		{
			Color c = m_gridColor;
			Color textColor = Color.White;
			int maximumNumberOfLines = ClientRectangle.Height + 1; // +1 because CR.Height is really height -1
			ArrayList occupied = new ArrayList(maximumNumberOfLines);
			for (int i = 0; i < maximumNumberOfLines; i++)
				occupied.Add(false);

			double lowerBound = 0;
			double upperBound = 1000;
			double step = 10;
			int linesDrawn = 0;

			bool drawPrices = true;
			while (linesDrawn < 10 && step > .0001)
			{
				double innerLowerBound = 0;
				double innerUpperBound = 0;
				// These two loops narrow the next pass to the nearest levels outside the data. For
				// a range of 23.4 to 57.8, they give 20 and 60, lines go at 30, 40 and 50, and the
				// next pass uses step 1 over 20 to 60.
				for (double i = lowerBound; i <= upperBound; i += step)
					if (i < m_bounds.Minimum)
						innerLowerBound = i;
				for (double i = upperBound; i >= lowerBound; i -= step)
					if (i > m_bounds.Maximum)
						innerUpperBound = i;

				for (double i = lowerBound; i <= upperBound; i += step)
				{
					if (i > m_bounds.Minimum && i < m_bounds.Maximum)
					{
						float percent = m_bounds.GetPercentage((float)i);
						float yPosition = ClientRectangle.Height - percent * ClientRectangle.Height;
						if (!(bool)occupied[(int)yPosition])
						{
							occupied[(int)yPosition] = true;
							g.DrawLine(new Pen(c, 1), 0, yPosition, ClientRectangle.Width, yPosition);
							if (drawPrices)
								g.DrawString(i.ToString(), new Font("Arial", 8), new SolidBrush(textColor), 0, yPosition - 7);
							linesDrawn++;
						}
					}
				}
				lowerBound = innerLowerBound;
				upperBound = innerUpperBound;
				step /= 10;
				// Price labels stop after a pass that ends with more than two lines.
				if (linesDrawn > 2) drawPrices = false;
				if (linesDrawn > 0)
					c = Color.FromArgb((2 * c.R + m_background.R) / 3, (2 * c.G + m_background.G) / 3, (2 * c.B + m_background.B) / 3);
			}
		}

		private void InitializeComponent()
		{
			// 
			// Chart
			// 
			this.Name = "Chart";
			this.Size = new System.Drawing.Size(280, 150);
		}
	}
}
