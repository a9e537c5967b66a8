using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Markets;
using Markets.Indicators;
using Trading;
using Visualization;
using Day = Markets.Day;
using Xunit;

namespace Tests
{
	public class VisualizationTests
	{
		static readonly Color Green = Color.FromArgb(0, 255, 0), Red = Color.FromArgb(255, 0, 0),
			White = Color.FromArgb(255, 255, 255), Black = Color.FromArgb(0, 0, 0), HistogramGreen = Color.Green;

		// Draws the control through its OnPaint into a bitmap of its size.
		static Bitmap Render(Control control)
		{
			var bitmap = new Bitmap(control.Width, control.Height);
			using (Graphics g = Graphics.FromImage(bitmap))
				typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(control, new object[] { new PaintEventArgs(g, control.ClientRectangle) });
			return bitmap;
		}

		static bool Is(Bitmap b, int x, int y, Color c) => b.GetPixel(x, y).ToArgb() == c.ToArgb();

		// Some pixel within two pixels of (x, y) has the colour.
		static bool Near(Bitmap b, float x, float y, Color c)
		{
			for (int dx = -2; dx <= 2; dx++)
				for (int dy = -2; dy <= 2; dy++)
				{
					int px = (int)Math.Round(x) + dx, py = (int)Math.Round(y) + dy;
					if (px >= 0 && py >= 0 && px < b.Width && py < b.Height && Is(b, px, py, c))
						return true;
				}
			return false;
		}

		static int Count(Bitmap b, Func<Color, bool> match)
		{
			int n = 0;
			for (int x = 0; x < b.Width; x++)
				for (int y = 0; y < b.Height; y++)
					if (match(b.GetPixel(x, y)))
						n++;
			return n;
		}

		static int Count(Bitmap b, Color c) => Count(b, p => p.ToArgb() == c.ToArgb());

		// White or light grey, as in anti-aliased text.
		static int Light(Bitmap b) => Count(b, p => p.R > 100 && p.G > 100 && p.B > 100);

		// Five days, closes 10..14, days 0, 2 and 4 fall (open above close); volumes 1000, 2000, 4000, 2000, 1000.
		static readonly float[] Opens = { 10.5f, 10, 13, 12, 14.5f }, Volumes = { 1000, 2000, 4000, 2000, 1000 };

		static DailyChart DailyChartOf(int days, ChartStyles style)
		{
			var list = new DayList();
			for (int d = 0; d < days; d++)
			{
				float open = Opens[d], close = 10 + d;
				list.Days.Add(new Day { Date = new DateTime(2005, 1, 3 + d), Open = open, Close = close, Volume = Volumes[d],
					High = Math.Max(open, close) + 0.5f, Low = Math.Min(open, close) - 0.5f });
			}
			var chart = new DailyChart();  // 304 x 192
			chart.Format.ChartStyle = style;
			chart.Days = new DayListSubset { AllDays = list, NumDays = days };
			return chart;
		}

		// Prices 9.5..15 padded by 10%: 9.225..15.275 over 191 pixel rows; day d at x = 76 d.
		static float Y(float price) => 191 * (1 - (price - 9.225f) / 6.05f);

		[Fact]
		public void DailyChart_LineJoinsTheCloses()
		{
			using (var chart = DailyChartOf(5, ChartStyles.Line))
			using (Bitmap bitmap = Render(chart))
			{
				for (int d = 1; d < 4; d++)
					Assert.True(Near(bitmap, 76 * d, Y(10 + d), White), "close of day " + d);
				Assert.True(Near(bitmap, 114, Y(11.5f), White));  // between days 1 and 2
				Assert.True(Is(bitmap, 152, 20, Black));
				Assert.Equal(0, Count(bitmap, Green) + Count(bitmap, Red));
			}
		}

		[Fact]
		public void DailyChart_CandlesAreFilledWhenFallingAndHollowWhenRising()
		{
			using (var chart = DailyChartOf(5, ChartStyles.Candlestick))
			using (Bitmap bitmap = Render(chart))
			{
				Assert.True(Is(bitmap, 165, (int)((Y(13) + Y(12)) / 2), Red));  // day 2 falls: body 129..175
				float risingBody = (Y(10) + Y(11)) / 2;  // day 1 rises: body 53..99
				Assert.True(Is(bitmap, 90, (int)risingBody, Black));
				Assert.True(Near(bitmap, 53.2f, risingBody, Green));
				Assert.True(Near(bitmap, 76, Y(11.4f), Green));  // wick up to the high
			}
		}

		[Fact]
		public void DailyChart_OhlcTicksOpenLeftCloseRight()
		{
			using (var chart = DailyChartOf(5, ChartStyles.OpenHighLowClose))
			using (Bitmap bitmap = Render(chart))
			{
				Assert.True(Near(bitmap, 149, Y(13), Green));  // day 2 open tick
				Assert.True(Near(bitmap, 155, Y(12), Green));  // day 2 close tick
				Assert.False(Near(bitmap, 148, Y(12), Green));
				Assert.True(Is(bitmap, 152, (int)Y(12.5f), Green)); // high-low bar
			}
		}

		[Fact]
		public void DailyChart_VolumeBarsRiseFromZeroWithoutOverlaysOrTitle()
		{
			using (var chart = DailyChartOf(5, ChartStyles.Line))
			{
				chart.Format.ShowVolume = true;
				chart.Text = "TITLE";
				var overlay = new PriceOverlay();
				overlay.Overlays.Add(new Trade("T", Trade.TradeType.BuyLong, new DateTime(2005, 1, 5), 12, 0, true));
				chart.PriceOverlays.Add(overlay);
				using (Bitmap bitmap = Render(chart))
				{
					// volume scale -200..4200: zero at row 182, 4000 at row 9, 2000 at row 95
					Assert.True(Is(bitmap, 152, 20, Red));  // day 2, falling, full height
					Assert.True(Is(bitmap, 76, 140, Green));  // day 1, rising, half height
					Assert.True(Is(bitmap, 76, 60, Black));
					Assert.True(Is(bitmap, 76, 188, Black));  // nothing below zero
					Assert.Equal(0, Light(bitmap));  // no price line, no title
				}
			}
		}

		[Fact]
		public void DailyChart_MarksTradesOnTheirDays()
		{
			using (var chart = DailyChartOf(5, ChartStyles.Line))
			{
				var overlay = new PriceOverlay();
				overlay.Overlays.Add(new Trade("T", Trade.TradeType.BuyLong, new DateTime(2005, 1, 5), 12, 0, true));
				overlay.Overlays.Add(new Trade("T", Trade.TradeType.SellLong, new DateTime(2005, 1, 6, 15, 30, 0), 13, 5, true));
				overlay.Overlays.Add(new Trade("T", Trade.TradeType.PotentialBuyLong, new DateTime(2005, 1, 4), 11, 0, true));
				overlay.Overlays.Add(new Trade("T", Trade.TradeType.BuyLong, new DateTime(2004, 1, 5), 12, 0, true));
				chart.PriceOverlays.Add(overlay);
				chart.Text = "TITLE";
				using (Bitmap bitmap = Render(chart))
				{
					Assert.True(Is(bitmap, 152, (int)Y(12) + 7, Green));  // buy: triangle below the price
					Assert.True(Is(bitmap, 228, (int)Y(13) - 7, Red));  // sell: triangle above the price
					Assert.False(Near(bitmap, 76, Y(11) + 7, Green));  // pending order: no mark
					Assert.True(Light(bitmap) > Light(Render(DailyChartOf(5, ChartStyles.Line))) + 20);  // title
				}
			}
		}

		// Bars i = 0..9 with close 10 + i, high/low half a point away, one bar every 7 pixels from x = 2.
		static BarChart BarChartOf(int bars, ChartStyles style)
		{
			var stream = new DataStream(new QuoteItem("TEST"), TimePeriods.OneDay);  // no quote source: nothing is fetched
			for (int i = 0; i < bars; i++)
				stream.BarHistory.Bars.Add(new Bar { Time = new DateTime(2005, 1, 3).AddDays(i), Open = 9.75f + i, Close = 10 + i, High = 10.5f + i, Low = 9.5f + i, Volume = 100 });
			var chart = new BarChart();
			chart.Format.ChartStyle = style;
			chart.AddElement(new SubGraphElementDataStream(stream, 0));
			return chart;
		}

		// Visible prices 9.5..19.5 padded by 10%: 9..20 over 191 pixel rows.
		static float BarY(float price) => 191 * (1 - (price - 9) / 11);
		static float BarX(int i) => 7 * i + 2;

		static Bitmap RenderAndDispose(BarChart chart)
		{
			try { return Render(chart); }
			finally { chart.ClearElements(); chart.Dispose(); }
		}

		[Fact]
		public void BarChart_LineJoinsTheCloses()
		{
			using (Bitmap bitmap = RenderAndDispose(BarChartOf(10, ChartStyles.Line)))
			{
				for (int i = 1; i < 9; i++)
					Assert.True(Near(bitmap, BarX(i), BarY(10 + i), Green), "bar " + i);
				Assert.True(Near(bitmap, (BarX(3) + BarX(4)) / 2, BarY(13.5f), Green));
				Assert.False(Is(bitmap, 30, (int)BarY(13.6f), Green));  // no high-low bars
				Assert.True(Is(bitmap, 304 - 45, 5, Red));  // price axis
			}
		}

		[Fact]
		public void BarChart_AnAverageIsScaledAndDrawnFromItsFirstValue()
		{
			BarChart chart = BarChartOf(10, ChartStyles.Line);
			BarHistory history = ((SubGraphElementDataStream)Ui.Field<ArrayList>(chart, "m_subgraphElements")[0]).DataStream.BarHistory;
			chart.AddElement(new SubGraphElementIndicator(new SMA(history, 3), 0));
			using (Bitmap bitmap = RenderAndDispose(chart))
			{
				// from bar 3 the mean of the last three closes, 9 + i; no line toward the corner
				Assert.True(Near(bitmap, BarX(5), BarY(14), Red));
				Assert.False(Near(bitmap, BarX(3) / 2, BarY(12) / 2, Red));
			}
		}

		[Fact]
		public void BarChart_OhlcDrawsBarsWithTicks()
		{
			using (Bitmap bitmap = RenderAndDispose(BarChartOf(10, ChartStyles.OpenHighLowClose)))
			{
				Assert.True(Is(bitmap, 30, (int)BarY(13.6f), Green));  // bar 4 from 13.5 to 14.5
				Assert.True(Near(bitmap, 28, BarY(13.75f), Green));  // open tick on the left
				Assert.True(Near(bitmap, 32, BarY(14), Green));  // close tick on the right
				Assert.False(Near(bitmap, 26, BarY(14), Green));
			}
		}

		[Fact]
		public void Chart_DrawsTheSameOnEveryPaint()
		{
			using (var chart = new Chart { Size = new Size(281, 151) })
			{
				chart.DataPoints = new[] { new PointF(0, 10), new PointF(0.5f, 20), new PointF(1, 30) };
				chart.TradePoints = new[] { new PointF(0.5f, 1) };
				for (int paint = 0; paint < 2; paint++)
					using (Bitmap bitmap = Render(chart))
					{
						Assert.True(Is(bitmap, 140, 20, HistogramGreen), "trade line, paint " + paint);  // Color.Green at x = 0.5 * 280
						Assert.True(Near(bitmap, 70, 113.25f, White), "price line, paint " + paint);  // 151 (1 - 0.25)
					}
			}
		}

		[Fact]
		public void BarChart_KeysOnAnEmptyChartDoNothing()
		{
			using (var chart = new BarChart())
				foreach (char key in "az.,")
					typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke(chart, new object[] { new KeyPressEventArgs(key) });
		}

		[Fact]
		public void FewerThanThreePoints_DrawBackgroundOnly()
		{
			foreach (ChartStyles style in Enum.GetValues(typeof(ChartStyles)))
				using (var chart = DailyChartOf(2, style))
				using (Bitmap bitmap = Render(chart))
					Assert.Equal(bitmap.Width * bitmap.Height, Count(bitmap, Black));
			using (Bitmap bitmap = RenderAndDispose(BarChartOf(2, ChartStyles.Line)))
				Assert.Equal(bitmap.Width * bitmap.Height, Count(bitmap, Black));
		}

		[Fact]
		public void Histogram_ShowsLossesRedGainsGreenOrNoTrades()
		{
			using (var bitmap = (Bitmap)Histogram.RenderOffscreenHistogram(new float[] { -50, -50, 100, 100, 100 }))
			{
				// 10 bins; x scale -74.8..124.8; losses total 100, gains 300 (full height: rows 10..290)
				Assert.True(Is(bitmap, 365, 100, HistogramGreen));
				Assert.True(Is(bitmap, 35, 250, Red));
				Assert.True(Is(bitmap, 35, 150, Black));  // a third of the height only
				Assert.True(Near(bitmap, 230, 146, White));  // average 40
				Assert.True(Near(bitmap, 150, 50, White));  // zero line
			}
			// every value falls in a bin, the middle one too: bars of 50 and 100 at half and full height
			using (var bitmap = (Bitmap)Histogram.RenderOffscreenHistogram(new float[] { 0, 50, 100 }))
			{
				Assert.True(Is(bitmap, 200, 200, HistogramGreen));
				Assert.True(Is(bitmap, 200, 100, Black));
			}
			using (var bitmap = (Bitmap)Histogram.RenderOffscreenHistogram(new float[] { 5 }))  // "no trades"
			{
				Assert.True(Light(bitmap) > 20);
				Assert.Equal(0, Count(bitmap, HistogramGreen) + Count(bitmap, Red));
			}
		}

	}
}
