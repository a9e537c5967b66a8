/*
 * Carries one price point's close, volume, dividend and purchase price, all set only through the
 * constructor. It also holds three writable slots, A, B and C, which Strategy.Evaluate fills so
 * the primary expression can read them.
 */
namespace Evolution
{
	public class PricingData
	{
		private double m_close, m_volumeMillions, m_normalizedDividend, m_purchasePrice;

		/// <summary>
		/// SimplifyExpression passes an all-zero instance as a dummy argument when it reads
		/// constants.
		/// </summary>
		public PricingData()
		{
			m_close = 0;
			m_volumeMillions = 0;
			m_normalizedDividend = 0;
			m_purchasePrice = 0;
		}
		public PricingData(double close, double volumeMillions, double normalizedDividend, double purchasePrice)
		{
			m_close = close;
			m_volumeMillions = volumeMillions;
			m_normalizedDividend = normalizedDividend;
			m_purchasePrice = purchasePrice;
		}

		public double Close
		{
			get
			{
				return m_close;
			}
		}

		public double VolumeMillions
		{
			get
			{
				return m_volumeMillions;
			}
		}

		public double NormalizedDividend
		{
			get
			{
				return m_normalizedDividend;
			}
		}

		public double PurchasePrice
		{
			get
			{
				return m_purchasePrice;
			}
		}

		/// <summary>
		/// Neither constructor sets these; they stay 0 until Strategy.Evaluate writes them.
		/// </summary>
		private double m_a = 0, m_b = 0, m_c = 0;
		public double A
		{
			get
			{
				return m_a;
			}
			set
			{
				m_a = value;
			}
		}
		public double B
		{
			get
			{
				return m_b;
			}
			set
			{
				m_b = value;
			}
		}
		public double C
		{
			get
			{
				return m_c;
			}
			set
			{
				m_c = value;
			}
		}
	}
}
