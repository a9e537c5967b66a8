/*
 * Loads ticker symbols from five exchange list files into a static list of SymbolGroup objects the
 * first time the class is used, and hands out random symbols from them. The static constructor
 * runs ConstructWarehouse, which builds one group per file through GetSymbolGroup and
 * ReadExchange. Each file is read only up to a line beginning with "---". Random first picks a
 * group uniformly and then a symbol within it, so a symbol in a small group is picked more often
 * than one in a large group. Any file error in the static constructor makes every later use of the
 * class throw TypeInitializationException.
 */
using System;
using System.Collections;
using System.IO;

namespace Markets
{
	public class AllSymbols
	{
		// symbol warehouse
		private static string m_basePath = @"G:/Documents and Settings/Alex/My Documents/Finance/";
		private static ArrayList m_symbols = new ArrayList();
		private static Random m_random = new Random();

		static AllSymbols()
		{
			ConstructWarehouse();
		}

		private static void ConstructWarehouse()
		{
			m_symbols.Add(GetSymbolGroup("AMEX"));
			m_symbols.Add(GetSymbolGroup("AMEX-ETF"));
			m_symbols.Add(GetSymbolGroup("NASDAQ"));
			m_symbols.Add(GetSymbolGroup("NASDAQ-ETF"));
			m_symbols.Add(GetSymbolGroup("NYSE"));
		}

		private static SymbolGroup GetSymbolGroup(string filename)
		{
			SymbolGroup sg = new SymbolGroup(filename);
			string folder = m_basePath + @"Exchanges/";
			sg.Symbols = ReadExchange(folder + filename + ".txt");
			return sg;
		}

		/// <summary>
		/// Takes the first whitespace-separated token of each line as the symbol and stops at the
		/// first "---" token, ignoring everything after it. A line that starts with whitespace
		/// yields an empty token, which is stored as an empty symbol.
		/// </summary>
		private static ArrayList ReadExchange(string filename)
		{
			ArrayList symbols = new ArrayList();
			TextReader reader = new StreamReader(filename);
			bool foundBreak = false;
			try
			{
				while(reader.Peek() != -1 && ! foundBreak)
				{
					string line = reader.ReadLine();
					string[] tokens = line.Split();
					string symbol = tokens[0];
					if(symbol == "---")
					{	// at the end of the valid symbols.
						foundBreak = true;
					}
					else
					{
						symbols.Add(symbol);
					}
				}
			}
			finally
			{
				reader.Close();
			}
			return symbols;
		}

		public static ArrayList Symbols
		{
			get
			{
				return m_symbols;
			}
		}

		public static string Random
		{
			get
			{
				// One Random instance serves all calls, so repeated calls in quick succession
				// still give different picks.
				SymbolGroup sg = (SymbolGroup) m_symbols[m_random.Next(m_symbols.Count)];
				return (string)sg.Symbols[m_random.Next(sg.Symbols.Count)];
			}
		}
	}
}
