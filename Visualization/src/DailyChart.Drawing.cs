using System;
using System.Drawing;
using Markets;
using Trading;
using Day = Markets.Day;

namespace Visualization
{
	public partial class DailyChart
	{
		/// <summary>
		/// One bar a day from the zero line up to the day's volume, coloured by the day's direction.
		/// </summary>
		private void DrawVolume()
		{
			if (m_days.SelectedDays.Count < 3)
				return;

			Bounds bounds = ComputeVolumeBounds(m_days.SelectedDays);
			float zero = (Size.Height - 1) * (1f - bounds.GetPercentage(0));
			float domainWidth = Math.Max(1f, (float)Size.Width / m_days.SelectedDays.Count * 0.75f);

			using (SolidBrush positiveBrush = new SolidBrush((Color)m_format.Colors["Directional Values - Positive"]))
			using (SolidBrush negativeBrush = new SolidBrush((Color)m_format.Colors["Directional Values - Negative"]))
			{
				for (int d = 0; d < m_days.SelectedDays.Count; d++)
				{
					Day day = m_days.SelectedDays.Days[d] as Day;
					float x = (float)Size.Width * d / (m_days.SelectedDays.Count - 1);
					float top = (Size.Height - 1) * (1f - bounds.GetPercentage(day.Volume));
					m_graphics.FillRectangle(day.Close >= day.Open ? positiveBrush : negativeBrush,
						x - domainWidth / 2, top, domainWidth, zero - top);
				}
			}
		}

		/// <summary>
		/// Marks each trade of the overlays on its day at its price: buys as a triangle pointing
		/// up, sells as one pointing down. Pending orders carry no price and are not marked.
		/// </summary>
		private void DrawPriceOverlays()
		{
			if (m_days.SelectedDays.Count < 3)
				return;

			Bounds bounds = ComputePriceBounds(m_days.SelectedDays);

			using (SolidBrush buyBrush = new SolidBrush((Color)m_format.Colors["Directional Values - Positive"]))
			using (SolidBrush sellBrush = new SolidBrush((Color)m_format.Colors["Directional Values - Negative"]))
			{
				foreach (PriceOverlay overlay in m_priceOverlays)
				{
					foreach (Trade trade in overlay.Overlays)
					{
						bool buy = trade.Type == Trade.TradeType.BuyLong || trade.Type == Trade.TradeType.BuyShort;
						bool sell = trade.Type == Trade.TradeType.SellLong || trade.Type == Trade.TradeType.SellShort;
						int d = IndexOfDate(trade.Time);
						if ((!buy && !sell) || d < 0)
							continue;

						float x = (float)Size.Width * d / (m_days.SelectedDays.Count - 1);
						float y = (Size.Height - 1) * (1f - bounds.GetPercentage((float)trade.Price));
						float size = 5;
						PointF[] triangle = buy
							? new PointF[] { new PointF(x, y), new PointF(x - size, y + 2 * size), new PointF(x + size, y + 2 * size) }
							: new PointF[] { new PointF(x, y), new PointF(x - size, y - 2 * size), new PointF(x + size, y - 2 * size) };
						m_graphics.FillPolygon(buy ? buyBrush : sellBrush, triangle);
					}
				}
			}
		}

		private int IndexOfDate(DateTime date)
		{
			for (int d = 0; d < m_days.SelectedDays.Count; d++)
			{
				if ((m_days.SelectedDays.Days[d] as Day).Date.Date == date.Date)
					return d;
			}
			return -1;
		}

		/// <summary>
		/// The closes as points in the rectangle: the first day at its left edge, the last at its
		/// right, bounds.Min at its bottom and bounds.Max at its top.
		/// </summary>
		private PointF[] GetNormalizedClose(DayList days, Bounds bounds, Rectangle rectangle)
		{
			PointF[] points = new PointF[days.Count];
			for (int d = 0; d < days.Count; d++)
			{
				Day day = days.Days[d] as Day;
				points[d].X = rectangle.Left + (float)rectangle.Width * d / (days.Count - 1);
				points[d].Y = rectangle.Top + (rectangle.Height - 1) * (1f - bounds.GetPercentage(day.Close));
			}
			return points;
		}
	}
}
