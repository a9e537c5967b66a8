/*
 * Computes an exponential moving average of bar closes, kept as a list of doubles parallel to the
 * basis bars and exposed to the chart.
 */
using System;
using System.Collections;

namespace Markets.Indicators
{
	/// <summary>
	/// Summary description for EMA.
	/// </summary>
	public class EMA : IIndicator, IChartElement
	{
		ArrayList m_data = new ArrayList();
		public ArrayList Data
		{ get { return m_data; } }
		private BarHistory m_basis;
		public BarHistory Basis
		{ get { return m_basis; } }
		private double	m_alpha;

		public EMA( BarHistory basis, double alpha )
		{
            m_basis = basis;
			// Alpha is clamped to 0..1, so 1.5 becomes 1 and -0.2 becomes 0.
			m_alpha = Math.Max(0,Math.Min( alpha, 1 ));
		}

		public void Clear()
		{
			m_data.Clear();
		}

		/// <summary>
		/// Appends values only for bars added since the last call; if the basis has shrunk,
		/// everything is recomputed from the start.
		/// </summary>
		public void Update()
		{
			// If the data isn't up to date...
			if( m_data.Count > m_basis.Bars.Count )
			{
				m_data.Clear();
			}
			for( int i = m_data.Count; i < m_basis.Bars.Count; i++ )
			{
				m_data.Add( CalculateBar( i ) );
			}
		}

		/// <summary>
		/// Each value blends the new close with the previous value, so alpha 0.5 and closes 10, 12
		/// give 10, then 11; m_data[index-1] must already exist, which Update's order ensures.
		/// </summary>
		private double CalculateBar( int index )
		{
			// the first index is a special case, it's the close value
			if( index == 0 )
			{
				return (m_basis.Bars[0] as Bar).Close;
			}
			double old = (double)m_data[index-1];
			double val = (m_basis.Bars[index] as Bar).Close;
			
			return val * m_alpha + (1-m_alpha) * old;
		}

		/// <summary>
		/// Minimum and maximum are the same single value; indexes not yet computed give 0.0.
		/// </summary>
		public double GetMinimum(int index)
		{
			if( m_data.Count <= index )
			{
				return 0.0;
			}

			return (double)m_data[index];
		}

		public double GetMaximum(int index)
		{
			if( m_data.Count <= index )
			{
				return 0.0;
			}

			return (double)m_data[index];
		}

		public bool AlwaysVisible(int index)
		{
			return true;
		}

		public string GetPointDetails(int index)
		{
			return Description + "=" + ((double)m_data[index]).ToString();
		}

		public int Count
		{
			get
			{
				return m_data.Count;
			}
		}

		public string Description
		{
			get
			{
				return String.Format( "EMA({0})", m_alpha );
			}
		}
	}
}
