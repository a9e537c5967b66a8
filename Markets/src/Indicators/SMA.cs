/*
 * Computes a simple moving average of bar closes over m_period bars, kept parallel to the basis
 * bars and exposed to the chart.
 */
using System;
using System.Collections;

namespace Markets.Indicators
{
	/// <summary>
	/// Summary description for SMA.
	/// </summary>
	public class SMA : IIndicator, IChartElement
	{
		ArrayList m_data = new ArrayList();
		public ArrayList Data
		{ get { return m_data; } }
		private BarHistory m_basis;
		public BarHistory Basis
		{ get { return m_basis; } }
		private int		m_period;

		public SMA( BarHistory basis, int period )
		{
			m_basis = basis;
			m_period = period;
		}
		
		public void Clear()
		{
			m_data.Clear();
		}

		/// <summary>
		/// Appends values only for new bars; a shrunk basis triggers a full recompute.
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
		/// Entries before index m_period are 0.0; later ones average the m_period closes ending at
		/// index, so period 3 at index 3 averages bars 1, 2 and 3. A period of 0 gives 0.0 / 0,
		/// which is NaN.
		/// </summary>
		private double CalculateBar( int index )
		{
			if( index < m_period )
			{
				return 0.0;
			}

			double ret = 0.0;

			for( int i = 0; i < m_period; i++ )
			{
				ret += (m_basis.Bars[index - i] as Bar).Close;
			}

			return ret / m_period;
		}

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

		/// <summary>
		/// Marks visible exactly those entries that hold an average rather than the 0.0
		/// placeholder.
		/// </summary>
		public bool AlwaysVisible(int index)
		{
			return index >= m_period;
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
				return String.Format( "SMA({0})", m_period );
			}
		}
	}
}
