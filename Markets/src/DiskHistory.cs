/*
 * Reads and writes one symbol's daily history as a comma-separated text file at folder/symbol.txt,
 * with the columns laid out by a DiskFormat. Read fills Days from the file after checking the
 * optional header against GetHeader and checking each row's column count. Write overwrites the
 * file from Days using the same format, so a file written by Write reads back with the same
 * DiskFormat. Dates use the current culture and numbers use the invariant culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Utilities;

namespace Markets
{
	/// <summary>
	/// Some quick and dirty historical data loading and saving.
	/// </summary>
	public class DiskHistory
	{
		#region members
		private DayList m_days = new DayList();
		public DayList Days
		{
			get
			{
				return m_days;
			}
			set
			{
				m_days = value;
			}
		}

		private DiskFormat m_format = DiskFormat.GetDefaultFormat();
		public DiskFormat Format
		{
			get
			{
				return m_format;
			}
			set
			{
				m_format = value;
			}
		}

		private string m_path = string.Empty;
		public string Path
		{
			get
			{
				return m_path;
			}
		}

		private string m_symbol = string.Empty;
		public string Symbol
		{
			get
			{
				return m_symbol;
			}
		}
		#endregion members

		#region construction

		public DiskHistory(string folder, string symbol, DiskFormat format)
		{
			m_format = format;
			m_path = String.Format("{0}/{1}.txt", folder, symbol);
			m_symbol = symbol;
		}

		#endregion construction

		#region protected methods

		/// <summary>
		/// Does nothing when the file does not exist. Parsed days are appended to Days without
		/// clearing it first, so reading twice duplicates them.
		/// </summary>
		public void Read()
		{
			if(File.Exists(m_path))
			{
				try
				{
					FileStream fs = new FileStream(m_path, FileMode.Open);
					TextReader tr = new StreamReader(fs);
					string text = tr.ReadToEnd();
					tr.Close();
					// Splitting on '\n' leaves a '\r' on Windows line endings, which Trim removes.
					// The newline after the last row gives a final empty string, which is skipped
					// below.
					string[] lines = text.Split('\n');
					string[] realLines = lines;
					if(m_format.HeaderRow)
					{	// skip the first line
						// A header that does not match GetHeader throws into the catch below,
						// which only logs it, so Days is left unchanged.
						string typedHeader = lines[0].Trim();
						if(typedHeader != GetHeader())
						{
							throw new Exception("Header format does not match:\n" + lines[0] + "\n" + GetHeader());
						}
						else
						{
							realLines = new string[lines.Length - 1];
							for(int i = 0; i < lines.Length - 1; i++)
							{
								realLines[i] = lines[i + 1].Trim();
							}
						}
					}
					else
					{	// read all lines
						// Without a header, realLines is the same array as lines, so the lines are
						// trimmed in place.
						for(int i = 0; i < lines.Length; i++)
						{
							realLines[i] = lines[i].Trim();
						}
					}
					foreach(string line in realLines)
					{
						if(line != string.Empty)
						{
							Day day = new Day();
							string[] columns = line.Split(',');
							// A row with the wrong number of columns deletes the file and clears
							// Days, including days read from earlier rows or earlier calls.
							if(columns.Length != m_format.Columns.Count)
							{
								File.Delete(m_path);
								m_days.Days.Clear();
								Log.Msg("Data format does not match: '" + line + "'\nExpected: '" + GetHeader() + "'");
								return;
							}
							for(int i = 0; i < m_format.Columns.Count; i++)
							{
								string column = columns[i];
								switch((DiskFormat.Fields)m_format.Columns[i])
								{
									case DiskFormat.Fields.Date:
										// Date parsing uses the current culture, the same culture
										// Write uses, so files written on one culture may not read
										// on another. Numbers are read and written with a dot, which
										// a comma culture would otherwise take for a column break.
										day.Date = DateTime.Parse(column);
										break;
									case DiskFormat.Fields.Open:
										day.Open = float.Parse(column, CultureInfo.InvariantCulture);
										break;
									case DiskFormat.Fields.High:
										day.High = float.Parse(column, CultureInfo.InvariantCulture);
										break;
									case DiskFormat.Fields.Low:
										day.Low = float.Parse(column, CultureInfo.InvariantCulture);
										break;
									case DiskFormat.Fields.Close:
										day.Close = float.Parse(column, CultureInfo.InvariantCulture);
										break;
									case DiskFormat.Fields.Volume:
										day.Volume = float.Parse(column, CultureInfo.InvariantCulture);
										break;
									case DiskFormat.Fields.Dividend:
										day.Dividend = float.Parse(column, CultureInfo.InvariantCulture);
										break;
								}
							}
							m_days.Days.Add(day);
						}
					}
				}
				catch(Exception e)
				{	// just to avoid UI lockups, do this instead of just throwing:
					// Any parse failure, such as a bad number, is logged here, and the days added
					// before the bad row stay in Days.
					Log.Msg("Exception caught: " + e.Message + "\nPath: " + m_path);
				}
			}
		}

		/// <summary>
		/// FileMode.Create truncates an existing file, so the file ends up holding only the current
		/// Days.
		/// </summary>
		public void Write()
		{
			FileStream fs = new FileStream(m_path, FileMode.Create);
			TextWriter tr = new StreamWriter(fs);
			if(m_format.HeaderRow)
			{
				tr.WriteLine(GetHeader());
			}
			foreach(Day day in m_days.Days)
			{
				StringBuilder info = new StringBuilder();
				foreach(DiskFormat.Fields field in m_format.Columns)
				{
					switch(field)
					{
						case DiskFormat.Fields.Date:
							// Uses the current culture's short date, which Read parses back with
							// DateTime.Parse in that same culture.
							info.Append(day.Date.ToString("d"));
							break;
						case DiskFormat.Fields.Open:
							info.Append(day.Open.ToString(CultureInfo.InvariantCulture));
							break;
						case DiskFormat.Fields.High:
							info.Append(day.High.ToString(CultureInfo.InvariantCulture));
							break;
						case DiskFormat.Fields.Low:
							info.Append(day.Low.ToString(CultureInfo.InvariantCulture));
							break;
						case DiskFormat.Fields.Close:
							info.Append(day.Close.ToString(CultureInfo.InvariantCulture));
							break;
						case DiskFormat.Fields.Volume:
							info.Append(day.Volume.ToString(CultureInfo.InvariantCulture));
							break;
						case DiskFormat.Fields.Dividend:
							info.Append(day.Dividend.ToString(CultureInfo.InvariantCulture));
							break;
					}
					// A comma follows every field and the last one is removed below. With the
					// default format a row looks like "<date>,10.5,11,10,10.75,12000,0".
					info.Append(",");
				}
				if(info.Length > 0)
				{
					info.Remove(info.Length - 1, 1);
				}
				tr.WriteLine(info.ToString());
			}
			tr.Close();
		}

		/// <summary>
		/// Produces the same names and order as DiskFormat.ToString. With no columns, the Substring
		/// call throws ArgumentOutOfRangeException.
		/// </summary>
		private string GetHeader()
		{
			StringBuilder info = new StringBuilder();
			foreach(DiskFormat.Fields field in m_format.Columns)
			{
				switch(field)
				{
					case DiskFormat.Fields.Date:
						info.Append("Date,");
						break;
					case DiskFormat.Fields.Open:
						info.Append("Open,");
						break;
					case DiskFormat.Fields.High:
						info.Append("High,");
						break;
					case DiskFormat.Fields.Low:
						info.Append("Low,");
						break;
					case DiskFormat.Fields.Close:
						info.Append("Close,");
						break;
					case DiskFormat.Fields.Volume:
						info.Append("Volume,");
						break;
					case DiskFormat.Fields.Dividend:
						info.Append("Dividend,");
						break;
				}
			}
			string header = info.ToString();
			header = header.Substring(0, header.Length - 1);
			return header;
		}
		#endregion protected methods
	}
}
