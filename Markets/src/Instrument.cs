/*
 * Holds an instrument's symbol; the parameterless constructor leaves the symbol null.
 */
namespace Markets
{
	public class Instrument
	{
		public Instrument()
		{
            Tick tick = new Tick(1, 1);
		}

		public Instrument(string symbol)
		{
            m_symbol = symbol;
		}

		public string Symbol
		{
			get { return m_symbol; }
			set { m_symbol = value; }
		}

		private string m_symbol;
	}
}
