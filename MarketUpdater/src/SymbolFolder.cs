/*
 * Describes a named set of ticker symbols with a destination path and the disk format for their
 * data, usable with both the binary formatter and XmlSerializer. Each symbol is a DataElement
 * whose Parent is set to this folder when it is created here. For XML, Format is skipped and the
 * format travels as its string form plus the separate header-row flag.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

using Utilities;
using Markets;

namespace MarketUpdater
{
	[Serializable]
	public class SymbolFolder
	{
		#region Public Access

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
		[XmlIgnoreAttribute]
		public DiskFormat Format
		{
			get { return m_format; }
			set { m_format = value; }
		}
		public string DiskFormatAsString 
		{
			get { return m_format.ToString(); }
			set { m_format = DiskFormat.Parse(value); }
		}
		/// <summary>
		/// The header flag is not part of that string, so XML carries it here; it is read after
		/// DiskFormatAsString, whose Parse resets it.
		/// </summary>
		public bool DiskFormatHeaderRow
		{
			get { return m_format.HeaderRow; }
			set { m_format.HeaderRow = value; }
		}
		public string Destination
		{
			get { return m_destinationPath; }
			set { m_destinationPath = value; }
		}
		public DataElement [] Symbols
		{
			get { return m_symbols; }
			set	{ m_symbols = value; }
		}
		/// <summary>
		/// Reading gives the names in array order. Setting rebuilds every element from scratch, so
		/// whatever the old elements held is lost, and each new element points back to this folder.
		/// </summary>
		[XmlIgnoreAttribute]
		public string [] SymbolsAsStrings
		{
			get 
			{
				string [] symbolArray = new string[m_symbols.Length];
				for (int i=0; i<m_symbols.Length; i++)
					symbolArray[i] = m_symbols[i].Name;
				return symbolArray; 
			}
			set
			{
				m_symbols = new DataElement[value.Length];
				for (int i=0; i<value.Length; i++)
				{
					m_symbols[i] = new DataElement();
					m_symbols[i].Name = value[i];
					m_symbols[i].Parent = this;
				}
			}
		}

		#endregion // Public Access

		#region Public Implementation

		public SymbolFolder() {}
		public SymbolFolder(string name, string destinationPath)
		{
			m_name = name;
			m_destinationPath = destinationPath;
		}
		public SymbolFolder(string name)
		{
			m_name = name;
		}
		public void AddSymbol(string symbol)
		{
			DataElement [] newSymbols = new DataElement[m_symbols.Length+1];
			m_symbols.CopyTo(newSymbols, 0);
			newSymbols[newSymbols.Length-1] = new DataElement();
			newSymbols[newSymbols.Length-1].Name = symbol;
			newSymbols[newSymbols.Length-1].Parent = this;
			m_symbols = newSymbols;
		}
		/// <summary>
		/// Removes every element whose name equals the symbol, duplicates included; an absent
		/// symbol leaves the contents as they were but still replaces the array.
		/// </summary>
		public void RemoveSymbol(string symbol)
		{
			ArrayList symbolList = new ArrayList();
			foreach (DataElement existingSymbol in m_symbols)
				if (existingSymbol.Name!=symbol)
					symbolList.Add(existingSymbol);
			m_symbols = new DataElement[symbolList.Count];
			symbolList.CopyTo(m_symbols);
		}

		#endregion // Public Implementation

		#region Private Instances

		string m_name = string.Empty;
		string m_destinationPath = string.Empty;
		DataElement [] m_symbols = new DataElement[0];
		DiskFormat m_format = DiskFormat.GetDefaultFormat();

		#endregion // Private Instances
	}
}
