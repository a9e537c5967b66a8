using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Visualization
{
	/// <summary>
	/// The Histogram class creates a histogram (frequency distribution
	/// table) from a dataset
	/// </summary>
	public class Histogram : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// chart format managers fonts and colors
		/// </summary>
		private ChartFormat m_format = new ChartFormat();
		/// <summary>
		/// the dataset which will be presented
		/// </summary>
		private float[] m_data = { 0F };
		/// <summary>
		/// the number of distinct counters the data will 
		/// be distributed to
		/// </summary>
		private int m_bins = 60;
		/// <summary>
		/// offscreen buffer that caches my rendered image
		/// </summary>
		private Bitmap m_bitmap = null;

		/// <summary>
		/// the dataset setter discards the cached image so that
		/// the visualization is rendered again
		/// </summary>
		public float[] Data
		{
			set
			{
				m_data = value;
				m_bitmap = null;
			}
		}
		/// <summary>
		/// getter and setter for the number of bins.  setter
		/// discards the cached image so that the visualization is rendered again
		/// </summary>
		public int Bins
		{
			get
			{
				return m_bins;
			}
			set
			{
				m_bins = value;
				m_bitmap = null;
			}
		}

		/// <summary>
		/// returns the offscreen bitmap of the histogram
		/// </summary>
		public Bitmap Image
		{
			get
			{
				return m_bitmap;
			}
		}

		/// <summary>
		/// Renders into a new bitmap at a fixed 400 by 300 size without showing the control,
		/// picking the bin count from the data size first. The caller owns the returned image.
		/// </summary>
		public static Image RenderOffscreenHistogram(float[] data)
		{
			Histogram hist = new Histogram();
			hist.Size = new Size(400, 300);
			hist.Visible = false;
			hist.Data = data;
			hist.AutoSelectBins();
			Bitmap bmp = new Bitmap(hist.Width, hist.Height);
			using (Graphics g = Graphics.FromImage(bmp))
				hist.RenderImage(g);
			hist.Dispose();
			return bmp;
		}

		/// <summary>
		/// main constructor, don't do much here
		/// </summary>
		public Histogram()
		{
			InitializeComponent();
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

		/// <summary>
		/// draws a notice when there is not enough data
		/// </summary>
		/// <param name="g"></param>
		private void DrawEmpty(Graphics g)
		{
			Font font = (Font)m_format.Fonts["Status Line"];
			SolidBrush textBrush = new SolidBrush(Color.White);
			float xCenter = (ClientRectangle.Left + ClientRectangle.Right) / 2f;
			float yCenter = (ClientRectangle.Top + ClientRectangle.Bottom) / 2f;
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			g.DrawString("no trades", font, textBrush, xCenter, yCenter, format);
		}

		/// <summary>
		/// caches the bitmap to the screen
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (m_bitmap == null)
			{
				// The bitmap is built to match the screen's Graphics and then reused on every
				// paint until Data or Bins is set again.
				m_bitmap = new Bitmap(Width, Height, e.Graphics);
				using (Graphics g = Graphics.FromImage(m_bitmap))
					RenderImage(g);
			}
			e.Graphics.DrawImageUnscaled(m_bitmap, 0, 0);
		}

		/// <summary>
		/// renders the image to the bitmap
		/// </summary>
		/// <param name="g"></param>
		void RenderImage(Graphics g)
		{
			try
			{
				g.Clear((Color)m_format.Colors["Background"]);
				// A single value gives no range to split into bins, so the default one-element
				// dataset always shows the notice.
				if (m_data.Length < 2)
				{
					DrawEmpty(g);
					return;
				}

				Utilities.MinMaxAvg stats = new Utilities.MinMaxAvg();
				foreach (float datum in m_data)
				{
					stats.Add(datum);
				}
				Bounds bounds = new Bounds((float)stats.Minimum, (float)stats.Maximum);
				HistogramBin[] bins = new HistogramBin[m_bins];
				for (int i = 0; i < bins.Length; i++)
				{
					bins[i] = new HistogramBin();
					// Bin centers come from Interpolate over indexes 0 to Length - 1 between the
					// data minimum and maximum, and every bin is as wide as the step between centers.
					// For example, a range of 200 over 5 bins gives a width of 50.
					float center = (float)Utilities.Interpolation.Interpolate(0, i, bins.Length - 1, bounds.Minimum, bounds.Maximum);
					float width = (bounds.Maximum - bounds.Minimum) / (bins.Length - 1);
					bins[i].Min = center - width / 2;
					bins[i].Max = center + width / 2;
				}
				foreach (float datum in m_data)
				{
					// A value goes into every bin where Min <= value < Max. Its absolute value is
					// added, so Count is a dollar total, not a trade count. For example, -30 and
					// -20 in one bin give a Count of 50.
					for (int i = 0; i < bins.Length; i++)
						if (datum >= bins[i].Min && datum < bins[i].Max)
							bins[i].Count += Math.Abs(datum);
				}
				// Starting at 1 means the division below is never by zero, and bins that total
				// less than 1 are not stretched to full height.
				double maxCount = 1;
				foreach (HistogramBin bin in bins)
					if (bin.Count > maxCount)
						maxCount = bin.Count;

				Bounds graphBounds = bounds.GetExpandedBounds(.05f);
				Brush gr = new SolidBrush(Color.Green);
				Brush rd = new SolidBrush(Color.Red);
				for (int i = 0; i < bins.Length; i++)
				{
					// Floor on the left edge and Ceiling on the right edge let neighbouring bars
					// overlap by up to a pixel instead of leaving gaps.
					float x1 = (float)Math.Floor(Width * graphBounds.GetPercentage(bins[i].Min));
					float x2 = (float)Math.Ceiling(Width * graphBounds.GetPercentage(bins[i].Max));
					float bottom = Height - 20;
					// Bars grow up from the baseline at Height - 10 and are scaled to Height - 20.
					// Even an empty bin draws one pixel.
					float height = (float)(Math.Max(1, bottom * bins[i].Count / maxCount));
					// Color follows the bin midpoint, so a bin centered at zero or below is red.
					Brush color = (bins[i].Mid > 0) ? gr : rd;

					g.FillRectangle(color, x1, Height - 10 - height, x2 - x1, height);
				}

				// Bars and markers use the expanded bounds. The dollar labels below use the
				// unexpanded minimum and maximum.
				float averageX = Width * graphBounds.GetPercentage((float)stats.Average);
				using (Brush brush = new SolidBrush(Color.White))
				{
					g.FillEllipse(brush, (float)(averageX - 3.5), Height / 2 - 7, 7, 7);
				}
				Pen pen = new Pen(Color.White, 1);
				try
				{
					float zero = Width * graphBounds.GetPercentage(0);
					g.DrawLine(pen, zero, 0, zero, Height);
					g.DrawLine(pen, 0, Height - 10, Width, Height - 10);
				}
				finally
				{
					pen.Dispose();
				}

				Font font = (Font)m_format.Fonts["Axis Line"];
				SolidBrush labelBrush = new SolidBrush(Color.White);
				float xCenter = (ClientRectangle.Left + ClientRectangle.Right) / 2;
				float yTop = Height - 10 - 2;
				StringFormat format = new StringFormat();
				format.Alignment = StringAlignment.Near;
				g.DrawString("$" + Math.Round(bounds.Minimum, 0), font, labelBrush, 0, yTop, format);
				format.Alignment = StringAlignment.Far;
				g.DrawString("$" + Math.Round(bounds.Maximum, 0), font, labelBrush, Width, yTop, format);
				format.Alignment = StringAlignment.Center;
				g.DrawString("avg: $" + Math.Round(stats.Average, 0), font, labelBrush, averageX, yTop, format);

			}
			catch
			{
				// Any failure while drawing is replaced by this exception, and the original
				// exception is not kept.
				throw new ApplicationException("unhandled exception when drawing histogram");
			}
		}

		/// <summary>
		/// flips the switch so that the visualization is redrawn
		/// </summary>
		public void AutoSelectBins()
		{
			// One bin per ten values, with at least 10. For example, 250 values give 25 bins and
			// 40 values give 10. Setting Bins also discards the cached image.
			Bins = Math.Max(10, m_data.Length / 10);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// HistogramBin represents one counter in the frequency distribution table
		/// </summary>
		private class HistogramBin
		{
			private float m_min;
			private float m_max;
			private double m_count = 0;

			public double Count
			{
				get
				{
					return m_count;
				}
				set
				{
					m_count = value;
				}
			}
			public float Min
			{
				get
				{
					return m_min;
				}
				set
				{
					m_min = value;
				}
			}
			public float Max
			{
				get
				{
					return m_max;
				}
				set
				{
					m_max = value;
				}
			}
			public float Mid
			{
				get
				{
					return (m_min + m_max) / 2;
				}
			}
			public HistogramBin()
			{
			}
		}
	}
}
