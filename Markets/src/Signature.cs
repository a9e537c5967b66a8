/*
 * Holds a fixed-length vector of percentages for a symbol at a date, plus a return value, for use
 * by Predictor. CreateSignature finds the date in a history and fills the vector through
 * ExtractSignature.
 */
using System;
using System.Text;

namespace Markets
{
	public partial class Signature
	{
		public float Return
		{
			get { return m_return; }
			set { m_return = value; }
		}
		
		public bool Valid
		{
			get { return m_valid; }
			set { m_valid = value; }
		}

		public float[] SignaturePercentages
		{
			get { return m_signature; }
		}

        public string Symbol
        {
            get { return m_symbol; }
            set { m_symbol = value; }
        }

	    public static int RequiredLength
		{
			// Shift binds looser than subtraction, so this is 3 << 6, which is 192 with a
			// dimension of 7.
			get { return 3 << m_dimension - 1; }
		}
		
		public static Signature CreateSignature(DiskHistory history, DateTime date)
		{
			Signature signature = new Signature();
			signature.Symbol = history.Symbol;
			int position;
			// Scans from the newest index first and does not stop at a match, so every day with
			// that date is extracted. With no match, the vector stays at zeros and Valid keeps its
			// default of false.
			for (position = history.Days.Count - 1; position >= 0; --position)
			{
				Day day = history.Days.Days[position] as Day;
				if (day.Date.Date == date.Date)
				{
					ExtractSignature(signature, history, position);
				}
			}
			return signature;
		}
		
		public static int Dimension
		{
			get { return m_dimension; }
		}

		public static int ReturnDays
		{
			get { return m_returnDays; }
		}

		private static readonly int m_dimension = 7;
        private static readonly int m_returnDays = 20;

		float[] m_signature = new float[m_dimension];
		float m_return;
		bool m_valid = false;

        string m_symbol = string.Empty;

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Starts at index 1, so the text holds components 1 to 6 and then the return,
            // separated by commas.
            for (int i = 1; i < m_dimension; ++i)
            {
                builder.Append(m_signature[i].ToString());
                builder.Append(",");
            }
            builder.Append(m_return.ToString());
            return builder.ToString();
        }
	}
}
