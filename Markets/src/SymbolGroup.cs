/*
 * Names a group of ticker symbols and holds them in an untyped list, which AllSymbols fills from
 * an exchange file and indexes when picking a random symbol.
 */
using System.Collections;

namespace Markets
{
	/// <summary>
	/// NASDAQ, AMEX, or NYSE group of symbols
	/// </summary>
	public class SymbolGroup
	{
		private string m_groupName = "<undefined>";
		public string Name
		{
			get
			{
				return m_groupName;
			}
			set
			{
				m_groupName = value;
			}
		}

		private ArrayList m_symbols = new ArrayList();
		public ArrayList Symbols
		{
			get
			{
				return m_symbols;
			}
			set
			{
				m_symbols = value;
			}
		}

		public SymbolGroup(string name)
		{
			m_groupName = name;
		}
	}
}
