/*
 * Renders a market chart in a WinForms control from an ordered list of subgraph elements, the
 * first of which must be a data stream. Each paint computes a window of bar indices and a padded
 * price Bounds, then draws crosshairs, grid, bars, indicator lines, the axis and the title in that
 * order. Key presses change bar spacing and the first shown bar; int.MaxValue in m_firstBar means
 * the view follows the newest data. Holding a mouse button shows crosshairs and a tooltip of point
 * details, and element data events retitle and repaint the chart.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using System.Globalization;
using Utilities;

using Markets;
using Markets.Indicators;
using Trading;

namespace Visualization
{
	#region [ Delegates ]
	public delegate string BarLabeler(IChartElement data, int index);
	#endregion

	#region [ BarChart ]
	/// <summary>
	/// A generic class for displaying data in a bar chart
	/// </summary>
	public class BarChart : System.Windows.Forms.UserControl
	{
		protected System.ComponentModel.Container components = null;
		private ChartFormat m_format = new ChartFormat();

		// Instance variables
		private Graphics m_graphics = null;
		private ArrayList m_priceOverlays = new ArrayList();
		/// <summary>
		/// Index of the leftmost bar shown; int.MaxValue is a sentinel meaning the window tracks
		/// the newest bars, and GetDomain then derives the start from the data count.
		/// </summary>
		private int m_firstBar = int.MaxValue;
		/// <summary>
		/// Set only while a mouse button is held; OnPaint then draws crosshairs and refreshes the
		/// tooltip.
		/// </summary>
		private bool m_drawCrosshairs = false;
		/// <summary>
		/// Created on the first crosshair paint and disposed on mouse up or mouse leave.
		/// </summary>
		private ToolTip m_dataTip = null;
		/// <summary>
		/// Valid only during OnPaint: set before any drawing step reads it and reset to null at the
		/// end.
		/// </summary>
		private Bounds m_bounds = null;
		/// <summary>
		/// Index 0 must be a SubGraphElementDataStream, because GetPrimaryElement and the
		/// empty-data checks read that entry.
		/// </summary>
		private ArrayList m_subgraphElements = new ArrayList();

		public BarChart()
		{
			InitializeComponent();

			// To reduce flicker
			SetStyle(ControlStyles.DoubleBuffer, true);
			// OnPaint clears the whole surface itself, so the separate background erase is
			// skipped.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
		}

		#region [ Public properties ]

		public ChartFormat Format
		{
			get { return m_format; }
			set { m_format = value; }
		}

		public ArrayList PriceOverlays => m_priceOverlays;

        /// <summary>
        /// Write-only: passes the period to every element; the indicator element clears its data
        /// instead of storing the value.
        /// </summary>
        public Markets.TimePeriods TimePeriod
		{
			set
			{
				foreach (ISubGraphElement element in m_subgraphElements)
				{
					element.TimePeriod = value;
				}
			}
		}

		private int WingSize
		{
			// Tick length for OHLC bars and left margin before the first bar: 30% of bar spacing,
			// clamped to 1..5 pixels; spacing 7 gives 2, spacing 3 gives 1, spacing 20 gives 5.
			get { return Math.Min(Math.Max(1, (int)(Format.BarSpacing * .30f)), 5); }
		}


		#endregion

		#region [ Public methods ]
		/// <summary>
		/// Detaches the chart from each element and disposes it; afterwards paints show only the
		/// title.
		/// </summary>
		public void ClearElements()
		{
			foreach (ISubGraphElement element in m_subgraphElements)
			{
				element.NewDataAvailable -= new EventHandler(this.element_NewDataAvailable);
				element.Dispose();
			}
			m_subgraphElements.Clear();
		}

		/// <summary>
		/// The first element added must be a data stream; new data from the element then retitles
		/// and repaints the chart.
		/// </summary>
		public void AddElement(ISubGraphElement element)
		{
			m_subgraphElements.Add(element);
			element.NewDataAvailable += new EventHandler(this.element_NewDataAvailable);
		}
		#endregion




		#region [ Rendering ]
		/// <summary>
		/// Detaches the data handler so elements no longer call into this control; the elements
		/// themselves are disposed only through ClearElements.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}

			foreach (ISubGraphElement element in m_subgraphElements)
			{
				element.NewDataAvailable -= new EventHandler(this.element_NewDataAvailable);
			}
			base.Dispose(disposing);
		}

		protected override void OnPaint(PaintEventArgs args)
		{
			// Draw background
			m_graphics = args.Graphics;
			// Colours are looked up by name and unboxed, so the Background key must be present in
			// Format.Colors.
			m_graphics.Clear((Color)m_format.Colors["Background"]);
			// With no elements, or fewer than three points in the first element, only the title is
			// drawn, showing the status text set by UpdateText.
			if (m_subgraphElements.Count == 0 || (m_subgraphElements[0] as ISubGraphElement).ChartElement.Count < 3)
			{
				DrawTitle();
				return;
			}

			// Tell indicators to recalculate
			foreach (ISubGraphElement element in m_subgraphElements)
			{
				// Indicators recalculate before bounds are computed, so their current values take
				// part in scaling.
				if (element is SubGraphElementIndicator)
				{
					(element as SubGraphElementIndicator).Indicator.Update();
				}
			}


			// Draw the subgraph
			int subgraph = 0;
			{
				// Determine domain of this subgraph
				int startIndex, endIndex;
				GetDomain(subgraph, out startIndex, out endIndex);
				// Must run before any drawing step below, since each maps prices to pixel rows
				// through m_bounds.
				m_bounds = ComputePriceBounds(subgraph, startIndex, endIndex);

				// Draw everything
				if (m_drawCrosshairs)
				{
					// Drawn first, so grid, bars and indicators paint over the crosshair lines.
					DrawCrosshairs(subgraph);
				}

				DrawGrid(subgraph);

				switch (m_format.ChartStyle)
				{
					case ChartStyles.Candlestick:
						DrawCandlestickChart(subgraph);
						break;
					case ChartStyles.Line:
						DrawLineChart(subgraph);
						break;
					case ChartStyles.OpenHighLowClose:
						DrawOpenHighLowCloseChart(subgraph);
						break;
				}
				DrawIndicators(subgraph);

				DrawAxes();

				DrawPriceOverlays();

				DrawTitle();
				
				// Cleared so that no code outside a paint uses bounds from an earlier size or data
				// set.
				m_bounds = null;
			}
		}

		/// <summary>
		/// Returns element 0 as a data stream or throws ApplicationException; domain, grid and
		/// crosshair code take their bar counts and precision from it.
		/// </summary>
		private SubGraphElementDataStream GetPrimaryElement()
		{
			if( m_subgraphElements.Count == 0 ||  ! (m_subgraphElements[0] is SubGraphElementDataStream))
			{
				throw new ApplicationException("expected a data stream!");
			}
			return m_subgraphElements[0] as SubGraphElementDataStream;
		}

		private void DrawCrosshairs(int subgraph)
		{
			// Setup
			Rectangle bounds = GetDrawingArea(subgraph);
			Color crosshairColor = Color.White;
			Point pos = PointToClient(Cursor.Position);

			// Lines
			using(Pen pen = new Pen(crosshairColor))
			{
				// Horizontal		
				m_graphics.DrawLine(pen, bounds.Left, pos.Y, bounds.Right, pos.Y); 

				// Vertical
				m_graphics.DrawLine(pen, pos.X, bounds.Top, pos.X, bounds.Bottom);
			}

			// Pop-up values

			int startIndex, endIndex;
			// Determine domain of this subgraph
			GetDomain(subgraph, out startIndex, out endIndex);
			// Skips the tooltip when the computed window lies outside the bar list, for example
			// when m_firstBar is set past the last bar.
			if (startIndex < 0 || startIndex > GetPrimaryElement().DataStream.BarHistory.Bars.Count - 1 || endIndex < 0 || endIndex > GetPrimaryElement().DataStream.BarHistory.Bars.Count - 1)
			{
				return;
			}
			BarHistory bars = GetPrimaryElement().DataStream.BarHistory;
			Bar firstBar = bars.Bars[startIndex] as Bar;
			Bar secondBar = bars.Bars[endIndex] as Bar;

			Transformation xform = new Transformation();
			// The time axis starts at WingSize with one BarSpacing per bar across the full control
			// height, and prices map between the current bounds.
			Rectangle region = new Rectangle( WingSize, 0, (endIndex - startIndex) * Format.BarSpacing, Height);
			xform.DisplayRegion = region;
			xform.MinTime = firstBar.Time;
			xform.MaxTime = secondBar.Time;
			xform.MinPrice = m_bounds.Minimum;
			xform.MaxPrice = m_bounds.Maximum;

			DateTime selectedDateTime = xform.GetDateTime(pos.X);
			// Bar under the cursor by integer division: start 149, spacing 7, wing 2 and X 100
			// give 149 + 98 / 7 = 163, then clamped to the bar list.
			int barIndex = startIndex + (pos.X - WingSize) / Format.BarSpacing;
			if (barIndex < 0)
			{
				barIndex = 0;
			}
			if (barIndex > bars.Bars.Count - 1)
			{
				barIndex = bars.Bars.Count - 1;
			}

			StringBuilder builder = new StringBuilder();
			int decimals = GetPrimaryElement().DataStream.BarHistory.DecimalsPrecision;
			CultureInfo culture = new CultureInfo("en-US", false);
			NumberFormatInfo format = (culture.NumberFormat);
			// The price uses en-US "N" formatting with its default decimal count; one line follows
			// per element, giving that element's details for the bar under the cursor.
			builder.AppendFormat("Price={0}", xform.GetPrice(pos.Y).ToString("N", format));
			foreach (ISubGraphElement element in m_subgraphElements)
			{
				builder.Append("\n");
				builder.AppendFormat("{0}", element.ChartElement.GetPointDetails(barIndex));
			}

			// Created lazily and kept until mouse up or leave; the zero initial delay shows the
			// text at once while the button is held.
			if (m_dataTip == null)
				m_dataTip = new ToolTip();

			m_dataTip.Active = true;
			m_dataTip.ShowAlways = true;
			m_dataTip.AutoPopDelay = int.MaxValue;
			m_dataTip.InitialDelay = 0;
			m_dataTip.SetToolTip(this, builder.ToString());
		}

		private void DrawAxes()
		{
			if( ! Format.ShowAxis)
			{
				return;
			}

			using(Pen pen = new Pen((Color)Format.Colors["Axis Lines"]))
			{
				int x = Width - GetPriceSpace();
				m_graphics.DrawLine(pen, x, 0, x, Height); 
			}
		}

		private void DrawGrid(int subgraph)
		{
			int decimals = GetPrimaryElement().DataStream.BarHistory.DecimalsPrecision;
			CultureInfo culture = new CultureInfo("en-US", false);
			NumberFormatInfo format = (culture.NumberFormat);
			// Labels use the data stream's decimal precision; the culture was created without user
			// overrides, so separators are always the en-US ones.
			format.NumberDecimalDigits = decimals;

			// Compute grid lines
			double stepSize = Visualization.Bounds.CalcStepSize(m_bounds.Maximum - m_bounds.Minimum, Height / 50);
			// CalcStepSize targets one line per 50 pixels of height; lines fall on whole multiples
			// of stepSize truncated from the bounds, so bounds 89..111 with step 10 give lines at
			// 80, 90, 100 and 110, the first below the visible area.
			int topStep = (int)(m_bounds.Maximum / stepSize);
			int bottomStep = (int)(m_bounds.Minimum / stepSize);

			Rectangle bounds = GetDrawingArea(subgraph);
			Color gridColor = (Color)Format.Colors["Grid"];
			Color axisColor = (Color)Format.Colors["Axis Lines"];
			int left = Width - GetPriceSpace();
			Font font = (Font)Format.Fonts["Axis Line"];

			using(Pen pen = new Pen(gridColor))
			{
				using (Pen axisPen = new Pen(axisColor))
				{
					using (Brush brush = new SolidBrush(Color.White))
					{

						for (int i = 0; i <= topStep - bottomStep; i++)
						{
							float value = (float)((bottomStep + i) * stepSize);

							// Draw horizontal gridlines
							int totalHeight = bounds.Height - 1;
							// Percentage 0 maps to the bottom pixel row and 1 to row 0, so higher
							// prices draw higher.
							int y = (int)(totalHeight * (1 - m_bounds.GetPercentage(value)));
							m_graphics.DrawLine(pen, 0, y, left, y);

							// Draw horizontal axislines
							m_graphics.DrawLine(axisPen, left, y, left + 3, y);

							// Draw price labels
							m_graphics.DrawString(value.ToString("N", format), font, brush, left + 5, y - font.GetHeight() / 2);
						}
					}
				}
			}
		}

		private void DrawTitle()
		{
			if (Text != string.Empty)
			{
				// Draw the text
				Font font = (Font)m_format.Fonts["Status Line"];
				SolidBrush brush = new SolidBrush(Color.White);
				float x = ClientRectangle.Left + 5;
				float y = ClientRectangle.Top + 5;
				StringFormat format = new StringFormat();
				format.Alignment = StringAlignment.Near;
				m_graphics.DrawString(this.Text, font, brush, x, y, format);

				y += font.Height *1.2f;
                m_graphics.DrawString($"{INetUser.TodaysHits}/{INetUser.MaxAllowedHits} hits",
                    font, brush, x, y, format);
				brush.Dispose();
				format.Dispose();
            }
		}

		/// <summary>
		/// Scans every point of each element in the subgraph, keeping only AlwaysVisible points,
		/// and pads the extremes through Bounds; used for the EntireSeries scale.
		/// </summary>
		private Bounds ComputePriceBounds(int subgraph)
		{
			float low = float.MaxValue;
			float high = float.MinValue;
			foreach (ISubGraphElement subgraphElement in m_subgraphElements)
			{
				if (subgraphElement.SubGraph == subgraph)
				{
					IChartElement data = subgraphElement.ChartElement;
					for (int i = 0; i < data.Count; i++)
					{
						if (data.AlwaysVisible(i))
						{
							low =Math.Min(low, (float)data.GetMinimum(i)); 
							high = Math.Max(high, (float)data.GetMaximum(i)); 
						}
					}
				}
			}
			return new Bounds(low, high);
		}
		
		/// <summary>
		/// Picks the scale by Format.PriceScale: the whole series, the fixed min and max, or
		/// otherwise only points startIndex..endIndex inclusive, with the count check stopping at
		/// shorter series.
		/// </summary>
		private Bounds ComputePriceBounds(int subgraph, int startIndex, int endIndex)
		{
			if (Format.PriceScale == PriceScales.EntireSeries)
			{
				return ComputePriceBounds(subgraph);
			}
			if (Format.PriceScale == PriceScales.Fixed)
			{
				return new Bounds( (float) Format.FixedPriceScaleMin, (float) Format.FixedPriceScaleMax);
			}
			float low = float.MaxValue;
			float high = float.MinValue;
			foreach (ISubGraphElement subgraphElement in m_subgraphElements)
			{
				if (subgraphElement.SubGraph == subgraph)
				{
					IChartElement data = subgraphElement.ChartElement;
					for (int i = startIndex; i <= endIndex && i < data.Count; i++)
					{
						if (data.AlwaysVisible(i))
						{
							low =Math.Min(low, (float)data.GetMinimum(i)); 
							high = Math.Max(high, (float)data.GetMaximum(i)); 
						}
					}
				}
			}
			return new Bounds(low, high);
		}

		/// <summary>
		/// Volume range from 0 to the largest volume, padded by Bounds around its midpoint, so a
		/// peak of 1000 gives -50..1050.
		/// </summary>
		private Bounds ComputeVolumeBounds(Markets.BarHistory bars)
		{
			float high = float.MinValue;
			foreach (Bar bar in bars.Bars)
			{
				high = Math.Max(high, (float)bar.Volume);
			}
			return new Bounds(0, high);
		}

		private void DrawIndicators(int subgraph)
		{
			// Loop over plot elements
			foreach (ISubGraphElement element in m_subgraphElements)
			{
				if (element is SubGraphElementIndicator)
				{
					// Indicators
					IIndicator ind = (element as SubGraphElementIndicator).Indicator;

					int startIndex, endIndex;
					// Each indicator uses the same window as the bars, so its points line up with
					// them on the x axis.
					GetDomain(subgraph, out startIndex, out endIndex);
					
					// Indicator
					Pen pen = new Pen(Color.Red, 1);

					try
					{
						int count = endIndex - startIndex;
						int wingSize = WingSize;
						float lastX = 0;
						float lastY = 0;
						for (int i = 0; i < count; i++)
						{
							// Entries are unboxed to double, so each must be a boxed double or the
							// cast throws InvalidCastException.
							float value = (float)(double)ind.Data[i + startIndex];
							if (ind.AlwaysVisible(i + startIndex))
							{
								// x is at least WingSize, which is at least 1, so the lastX > 0
								// test below tells a drawn point from the initial 0.
								float x = i * Format.BarSpacing  + wingSize;
								float y = (Size.Height - 1) * (1 - m_bounds.GetPercentage(value));
								// A segment joins the last visible point, across any hidden
								// ones; the first visible point only starts the line.
								if (lastX > 0)
								{
									m_graphics.DrawLine(pen, lastX, lastY, x, y);
								}
								lastX = x;
								lastY = y;
							}
						}
					}
					finally
					{
						pen?.Dispose();
					}
				}
			}
		}

		private void DrawLineChart(int subgraph)
		{
			foreach (ISubGraphElement element in m_subgraphElements)
			{
				if (element is SubGraphElementDataStream)
				{
					BarHistory bars = (element as SubGraphElementDataStream).DataStream.BarHistory;
					// A stream with two or fewer bars ends the whole method, so no later stream in
					// the list is drawn either.
					if (bars.Bars.Count <= 2)
					{
						return;
					}

					int startIndex, endIndex;
					GetDomain(subgraph, out startIndex, out endIndex);
					Color upColor = (Color) Format.Colors["Directional Values - Positive"];
					Pen pen = new Pen(upColor, 1);

					try
					{
						int wingSize = WingSize;
						int count = endIndex - startIndex;
						float lastX = 0;
						// NaN marks that no close has been drawn yet; a NaN close is stored too,
						// so the segments on both sides of it are skipped.
						float lastY = float.NaN;
						for (int i = 0; i < count; i++)
						{
							Bar bar = bars.Bars[i + startIndex] as Bar;
							if (bars.AlwaysVisible(i + startIndex))
							{
								// Map the close to a pixel row and join it to the last close drawn
								float time = i * Format.BarSpacing + wingSize;
								float close = (Size.Height - 1) * (1 - m_bounds.GetPercentage(bar.Close));
								if ( ! float.IsNaN(close) && ! float.IsNaN(lastY))
								{
									m_graphics.DrawLine(pen, lastX, lastY, time, close);
								}
								lastX = time;
								lastY = close;
							}
						}
					}
					finally
					{
						pen?.Dispose();
					}
				}
			}
		}

		private void DrawPriceOverlays( )
		{
		}

		private void DrawCandlestickChart(int subgraph)
		{
		}

		/// <summary>
		/// Displayed slots are the drawing width divided by bar spacing; while tracking, the start
		/// sits that many slots before the last point.
		/// </summary>
		private void GetDomain(int subgraph, out int startIndex, out int endIndex)
		{
			// Determine domain of this subgraph
			IChartElement data = GetPrimaryElement().ChartElement;

			startIndex = m_firstBar;
			Rectangle bounds = GetDrawingArea(subgraph);
			// Width 252 at spacing 7 gives 36 slots; with 250 points and tracking, start is 250 -
			// 1 - 36 = 213 and end is min(249, 249) = 249.
			int displayedSlots = (int) Math.Floor( ((float) bounds.Width / (float) Format.BarSpacing) );
			if (m_firstBar == int.MaxValue)
			{
				startIndex = data.Count - 1 - displayedSlots;
				startIndex = Math.Max(0, startIndex);
			}
			
			endIndex = Math.Min(startIndex + displayedSlots, data.Count - 1);
		}

		private void DrawOpenHighLowCloseChart(int subgraph)
		{
			foreach (ISubGraphElement element in m_subgraphElements)
			{
				if (element is SubGraphElementDataStream)
				{
					BarHistory bars = (element as SubGraphElementDataStream).DataStream.BarHistory;
					if (bars.Bars.Count <= 2)
					{
						return;
					}

					int startIndex, endIndex;
					GetDomain(subgraph, out startIndex, out endIndex);
					Color upColor = (Color) Format.Colors["Directional Values - Positive"];
					Pen pen = new Pen(upColor, 1);

					try
					{
						int wingSize = WingSize;
						int count = endIndex - startIndex;
						for (int i = 0; i < count; i++)
						{
							// Open, High, Low and Close are reused below to hold pixel rows, so
							// they are written on the Clone result, not on the entry read from the
							// list.
							Bar bar = (Bar) (bars.Bars[i + startIndex] as Bar).Clone();
							if (bars.AlwaysVisible(i + startIndex))
							{
								// Transform data to domain
								bar.Open = (Size.Height - 1) * (1 - m_bounds.GetPercentage(bar.Open));
								bar.High = (Size.Height - 1) * (1 - m_bounds.GetPercentage(bar.High));
								bar.Low = (Size.Height - 1) * (1 - m_bounds.GetPercentage(bar.Low));
								bar.Close = (Size.Height - 1)* (1 - m_bounds.GetPercentage(bar.Close));

								// Map to pixels
								float time = i * Format.BarSpacing + wingSize;

								// Each bar is a vertical high-low line, with an open tick WingSize
								// pixels to the left and a close tick the same length to the
								// right.
								if ( ! float.IsNaN(bar.Open) &&  ! float.IsNaN(bar.Close) && ! float.IsNaN(bar.High) &&  ! float.IsNaN(bar.Low))
								{
									m_graphics.DrawLine(pen, time - wingSize, bar.Open, time, bar.Open); 
									m_graphics.DrawLine(pen, time, bar.Close, time + wingSize, bar.Close); 
									m_graphics.DrawLine(pen, time, bar.High, time, bar.Low); 

								}
							}
						}
					}
					finally
					{
						pen?.Dispose();
					}
				}
			}
		}
		#endregion

		#region [ Event handlers ]

		
		/// <summary>
		/// process keyboard events
		/// </summary>
		protected override bool IsInputKey(Keys key)
		{
			// make sure we have typing focus to get key events
			// treat arrow keys as keys
			switch (key)
			{
				// Returning true keeps arrow keys as input for this control instead of letting
				// them move focus to another control.
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					return true;
				default:
					return base.IsInputKey(key);
			}
		}
		#endregion
		
		#region [ Spatial metrics ]
		private int GetPriceSpace()
		{
			// The price label column is PriceWidth * 5 pixels wide, 45 with the default 9, and
			// zero when the price axis is hidden.
			if ( ! Format.ShowPriceAxis)
			{
				return 0;
			}
			else
			{
				return Format.PriceWidth * 5;
			}
		}

		private Rectangle GetDrawingArea(int subgraph)
		{
			// Right side margins
			int blankSpace = Format.RightSpace * Format.BarSpacing;	
			// Right margin is RightSpace bars of empty space plus the price column: 1 * 7 + 45 =
			// 52, leaving 252 of the default 304-pixel width.
			int rightSpace = blankSpace + GetPriceSpace();
			// Clamping to Width - 1 keeps the drawing area at least one pixel wide.
			if (rightSpace > Width)
			{
				rightSpace = Width -1;
			}
		
			return new Rectangle(0, 0, Width - rightSpace, Height);
		}

		#endregion
		#region [ Component Designer generated code ]
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		protected void InitializeComponent()
		{
			this.Name = "BarChart";
			this.Size = new System.Drawing.Size(304, 192);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BarChart_KeyPress);
			this.SizeChanged += new EventHandler(this.BarChart_SizeChanged);
			this.MouseUp += new MouseEventHandler(this.BarChart_MouseUp);
			this.MouseMove += new MouseEventHandler(this.BarChart_MouseMove);
			this.MouseLeave += new EventHandler(this.BarChart_MouseLeave);
			this.MouseDown += new MouseEventHandler(this.BarChart_MouseDown);
		}

		#endregion

		#region [ Event handlers ]

		private void BarChart_KeyPress(object sender, KeyPressEventArgs e)
		{
			// An empty chart has nothing to zoom or pan.
			if (m_subgraphElements.Count == 0)
				return;
			// The drawing width of subgraph 0 sets how many bars fit after each spacing change.
			int width = GetDrawingArea(0).Width;
			IChartElement data = GetPrimaryElement().ChartElement;

			// Zoom time scale in/out
			if(e.KeyChar == 'a')
			{
				// Zoom out
				m_format.BarSpacing -= 1;

				// Make sure to show latest data if near end
				int pointsToDisplay = (int)Math.Floor(((float)width/(float)Format.BarSpacing));
				// ChartFormat clamps spacing to 3..100; width 252 at spacing 6 fits 42 points, so
				// with 250 points any start above 208 returns to tracking.
				if(m_firstBar !=  int.MaxValue && 
					m_firstBar > data.Count - pointsToDisplay)
                {
					m_firstBar =  int.MaxValue;
				}
			}
			if(e.KeyChar == 'z')
			{
				m_format.BarSpacing += 1;	// Zoom in
			}

			// Pan time scale (left/right)
			if(e.KeyChar == '.')
			{
                // Left
                int pointsToDisplay = (int)Math.Floor(((float)width / (float)Format.BarSpacing));
                if (m_firstBar ==  int.MaxValue)
                {
                    // Was tracking to 'tail' of data; fix the beginning point
                    int lastPage = data.Count - 1 - pointsToDisplay;
                    // With 36 points shown and 250 in the data, lastPage is 213 and the view fixes
                    // its start at 212, one bar left of the tracked start.
                    m_firstBar =  Math.Max(lastPage - 1, 0);
                }
                else
                {
                    m_firstBar =  Math.Max(0, m_firstBar - 1);
                }
			}
			// Applies only when not tracking, because a tracked view already shows the newest
			// bars.
			if(e.KeyChar == ',' && m_firstBar !=  int.MaxValue)
			{
				// Right
				// Did not start at the end, panning to the end will turn on tracking again

				m_firstBar += 1;
				// Tracking is restored once the start reaches the last full page, 214 for 36 of
				// 250 points.
				if(m_firstBar >= data.Count - (int)Math.Floor((float)width/(float)Format.BarSpacing))
				{
					m_firstBar =  int.MaxValue;
				}
			}

			Invalidate();
		}

		private void BarChart_SizeChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		#endregion

		#region [ Cursor handling ]

		private void BarChart_MouseDown(object sender, MouseEventArgs e)
		{
			// The repaint shows the crosshairs at once, before any mouse movement.
			m_drawCrosshairs = true;
			Invalidate();
		}

		private void BarChart_MouseUp(object sender, MouseEventArgs e)
		{
			m_drawCrosshairs = false;

			// Disposing and nulling the tooltip lets the next crosshair paint build a fresh one.
			if (m_dataTip != null)
			{
				m_dataTip.Active = false;
				m_dataTip.Dispose();
				m_dataTip = null;
			}

			Invalidate();
		}

		private void BarChart_MouseMove(object sender, MouseEventArgs e)
		{
			if (m_drawCrosshairs)
			{
				Invalidate();
			}
		}

		private void BarChart_MouseLeave(object sender, EventArgs e)
		{
			m_drawCrosshairs = false;
			if (m_dataTip != null)
			{
				m_dataTip.Active = false;
				m_dataTip.Dispose();
				m_dataTip = null;
			}
			Invalidate();
		}
		#endregion
		/// <summary>
		/// The title text is rebuilt before the repaint, so the new paint draws the current
		/// descriptions.
		/// </summary>
		private void element_NewDataAvailable(object sender, EventArgs args)
		{
			UpdateText();
			Invalidate();
		}

		private void UpdateText()
		{
			if (m_subgraphElements.Count == 0)
			{
				Text = "No chart elements selected";
				return;
			}
			// Only the first element's point count decides between the "No data available" text
			// and the description list.
			if ((m_subgraphElements[0] as ISubGraphElement).ChartElement.Count == 0)
			{
				Text = "No data available";
				return;
			}
			string elements = string.Empty;
			foreach (ISubGraphElement element in m_subgraphElements)
			{
				elements += ", " + element.ChartElement.Description;
			}
			// Each description is prefixed with ", " and the first two characters are dropped, so
			// two elements give "A, B".
			Text = elements.Substring(2);
		}
	}
	#endregion

	#region [ Bounds ]
	/// <summary>
	/// Represents the range of floating point numbers to display in some boundary.
	/// </summary>
	public class Bounds
	{
		#region [ Instance variables ]

		private int m_divisions;
		private float m_minimum;
		private float m_maximum;
		#endregion

		#region [ Public properties ]
		public int Divisions => m_divisions;

        public float Minimum => m_minimum;

        public float Maximum => m_maximum;

        #endregion

        /// <summary>
        /// Centres the range on the midpoint of low and high and widens it by 10%: 90 and 110 give
        /// 89..111, while equal inputs of 100 use a range of 1 and give 99.45..100.55.
        /// </summary>
        public Bounds(float low, float high)
		{
			m_divisions = 10;
			float range = Math.Abs(high - low);
			if (range == 0)
				range = 1.0f;

			float midPrice = (high + low) / 2f;
			float padding = 1.1f;
			m_minimum = midPrice - (range *padding) / 2f;
			m_maximum = midPrice + (range *padding) / 2f;
		}

		/// <summary>
		/// Minimum gives 0 and Maximum gives 1; values outside the bounds give results below 0 or
		/// above 1.
		/// </summary>
		public float GetPercentage(float value)
		{
			return (value - m_minimum) / (m_maximum - m_minimum);
		}
		/// <summary>
		/// Rounds range / targetSteps to 1, 2, 5 or 10 times a power of ten: range 22 over 3 steps
		/// gives 7.33 and leading digit 7, promoted to 10; range 0.5 over 3 gives 0.167 and digit
		/// 2, so 0.2.
		/// </summary>
		public static double CalcStepSize(double range, double targetSteps)
		{
			// Calculate an initial guess at step size
			double tempStep = range / targetSteps;

			// Get the magnitude of the step size
			double mag = Math.Floor(Math.Log10(tempStep));
			double magPow = Math.Pow(10, mag);

			// Calculate most significant digit of the new step size
			double MSD = (int)(tempStep / magPow + 0.5);

			// promote the MSD to either 1, 2, or 5
			if (MSD > 5.0)
				MSD = 10.0f;
			else if (MSD > 2.0)
				MSD = 5.0f;
			else if (MSD > 1.0)
				MSD = 2.0f;

			return MSD * magPow;
		}

		/// <summary>
		/// Widens each side by percentage of the span, and then the constructor pads another 10%:
		/// bounds 0..100 at 0.1 pass -10..110 and end as -16..116.
		/// </summary>
		public Bounds GetExpandedBounds(float percentage)
		{
			float offset = percentage*(Maximum - Minimum) ;
			return new Bounds(Minimum - offset, Maximum + offset);
		}


	}

	public class Bounds10
	{
		#region [ Instance variables ]

		private int m_divisions;
		private float m_minimum;
		private float m_maximum;
		#endregion

		#region [ Public properties ]
		public int Divisions => m_divisions;

        public float Minimum => m_minimum;

        public float Maximum => m_maximum;

        #endregion

        /// <summary>
        /// Scales from zero to the next power of ten at or above high, then trims to the tenths
        /// bracketing low and high: 20 and 75 use 100 and give 10..80 with 7 divisions.
        /// </summary>
        public Bounds10(float low, float high)
		{
			float powerOfTen = (float)(Math.Pow(10, Math.Ceiling(Math.Log10(high))));



			m_divisions = 10;
			m_minimum = 0;
			m_maximum = powerOfTen;

			int newStart = 0;
			for (int i = 0; i <= m_divisions; i++)
			{
				float iValue = powerOfTen*i/m_divisions;
				if (iValue < low)
				{
					m_minimum = iValue;
					newStart = i;
				}
			}

			int newEnd = m_divisions;
			for (int i = m_divisions; i >= 0; i--)
			{
				float iValue = powerOfTen*i/m_divisions;
				if (iValue > high)
				{
					m_maximum = iValue;
					newEnd = i;
				}
			}
			m_divisions = Math.Max(1, newEnd-newStart);
			// Fewer than 5 divisions are doubled: low 50 and high 70 give 40..80 with 4 divisions,
			// which becomes 8.
			while (m_divisions < 5)
			{
				m_divisions *= 2;
			}
		}

		public float GetPercentage(float value)
		{
			return (value - m_minimum) / (m_maximum - m_minimum);
		}

	}
	#endregion

	#region [ ChartFormat ]
	/// <summary>
	/// An encapsulation of formatting properties like colors and brushes
	/// </summary>
	[Serializable]
	public class ChartFormat
	{
		// Instance variables
		private bool m_showGrid = true;
		private bool m_showAxis = true;
		private bool m_showSubgraphDividers = true;
		private Hashtable m_fonts = new Hashtable();
		private Hashtable m_colors = new Hashtable();
		private ChartStyles m_chartStyle = ChartStyles.Line;
		private bool m_showVolume = false;
		private TimeSpan m_domain = TimeSpan.FromDays( 365.25 );
		/// <summary>
		/// Pixels per bar; the BarSpacing setter clamps assignments to 3..100.
		/// </summary>
		private int m_barSpacing = 7;
		private static readonly int m_minBarSpacing = 3;
		private static readonly int m_maxBarSpacing = 100;
		/// <summary>
		/// Empty bars kept to the right of the newest bar, counted in units of BarSpacing.
		/// </summary>
		private int m_rightSpace = 1;
		private bool m_showPriceAxis = true;
		/// <summary>
		/// Price label column width, counted in units of 5 pixels.
		/// </summary>
		private int m_priceWidth = 9;
		private PriceScales m_priceScale = PriceScales.Visible;
		private double m_fixedPriceScaleMin = 0;
		private double m_fixedPriceScaleMax = 100;

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <remarks>
		/// Required for serialization
		/// </remarks>
		public ChartFormat()
		{
			CommonInitialization();
		}

		public ChartFormat(ChartStyles style)
		{
			m_chartStyle = style;
			CommonInitialization();
		}

		/// <summary>
		/// BarChart reads the Background, Grid, Axis Lines and Directional Values - Positive
		/// colours, and the Axis Line and Status Line fonts, from these defaults.
		/// </summary>
		private void CommonInitialization()
		{
			m_colors["Background"] = Color.Black;
			m_colors["Displayed Values"] = Color.White;
			m_colors["Directional Values - Positive"] = Color.FromArgb(0, 255, 0);
			m_colors["Directional Values - Negative"] = Color.Red;
			m_colors["Directional Values - Unchanged"] = Color.White;
			m_colors["Grid"] = Color.FromArgb(50, 50, 50);
			m_colors["Time Axis Labels"] = Color.White;
			m_colors["Price Axis Labels"] = Color.White;
			m_colors["Axis Lines"] = Color.Red;
			m_colors["Subgraph Dividers"] = Color.Red;
			m_colors["Session Breaks"] = Color.Black;
			m_colors["Percent Change Baseline"] = Color.Red;

			m_fonts["Axis Line"] = new Font("Arial", 8);
			m_fonts["Status Line"] = new Font("Arial", 10);
		}

		#region [ Public properties ]

		public bool ShowGrid
		{
			get { return m_showGrid; }
			set { m_showGrid = value; }
		}

		public bool ShowAxis
		{
			get { return m_showAxis; }
			set { m_showAxis = value; }
		}

		public bool ShowSubgraphDividers
		{
			get { return m_showSubgraphDividers; }
			set { m_showSubgraphDividers = value; }
		}
		
		/// <summary>
		/// Entries are unboxed to Color when drawn, so a replacement table must keep every key
		/// BarChart reads.
		/// </summary>
		public Hashtable Colors
		{
			get { return m_colors; }
			set { m_colors = value; }
		}
		
		public Hashtable Fonts
		{
			get { return m_fonts; }
			set { m_fonts = value; }
		}

		public ChartStyles ChartStyle
		{
			get { return m_chartStyle; }
			set { m_chartStyle = value; }
		}

		public bool ShowVolume
		{
			get { return m_showVolume; }
			set { m_showVolume = value; }
		}

		public TimeSpan Domain
		{
			get { return m_domain; }
			set { m_domain = value; } 
		}

		public int BarSpacing
		{
			get { return m_barSpacing; }
			set { m_barSpacing = Math.Min(Math.Max(m_minBarSpacing, value), m_maxBarSpacing);}	 
		}

		public int RightSpace
		{
			get { return m_rightSpace; }
			set { m_rightSpace = value;}	 
		}

		public bool ShowPriceAxis
		{
			get { return m_showPriceAxis; }
			set { m_showPriceAxis = value; }
		}
		public int PriceWidth
		{
			get { return m_priceWidth; }
			set { m_priceWidth = value; }
		}
		public PriceScales PriceScale
		{
			get { return m_priceScale; }
			set { m_priceScale = value; }
		}
		public double FixedPriceScaleMin
		{
			get { return m_fixedPriceScaleMin; }
			set { m_fixedPriceScaleMin = value; }
		}
		public double FixedPriceScaleMax
		{
			get { return m_fixedPriceScaleMax; }
			set { m_fixedPriceScaleMax = value; }
		}
		#endregion
	}
	#endregion
}
