/*
 * Data holder for one quote row. Defaults: valid, not protected, not a label row, and source
 * Unknown.
 */
namespace Markets
{
	public class QuoteItem
	{
		public QuoteItem(string symbol)
		{
			m_symbol = symbol;
		}

		public bool Valid
		{
			get { return m_valid; }
			set { m_valid = value; }
		}

		public string Symbol
		{
			get { return m_symbol; }
			set { m_symbol = value; }
		}

		public bool Protected
		{
			get { return m_protected; }
			set { m_protected = value; }
		}

		public bool LabelRow
		{
			get { return m_labelRow; }
			set { m_labelRow = value; }
		}

		public QuoteSources Source
		{
			get { return m_source; }
			set { m_source = value; }
		}

		bool m_valid = true;
		string m_symbol = string.Empty;
		bool m_protected = false;
		bool m_labelRow = false;
		QuoteSources m_source = QuoteSources.Unknown;
	}
}
