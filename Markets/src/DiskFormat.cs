/*
 * Describes the column order of a comma-separated history file and whether the file starts with a
 * header row. GetDefaultFormat gives all seven fields in Date, Open, High, Low, Close, Volume,
 * Dividend order. ToString and Parse convert between the column list and a comma-joined line of
 * field names, and Clone copies the list so the copy can change on its own.
 */
using System;
using System.Collections;
using System.Text;

namespace Markets
{
	/// <summary>
	/// How a date is stored on disk
	/// </summary>
	public class DiskFormat : ICloneable
	{
		#region types
		/// <summary>
		/// The order in Columns, not the order of this enum, decides the file's column order.
		/// </summary>
		public enum Fields { Date, Open, High, Low, Close, Volume, Dividend };
		#endregion types

		#region members
		private ArrayList m_columns = new ArrayList();
		public ArrayList Columns
		{
			get
			{
				return m_columns;
			}
			set
			{
				m_columns = value;
			}
		}

		private bool m_headerRow = true;
		public bool HeaderRow
		{
			get
			{
				return m_headerRow;
			}
			set
			{
				m_headerRow = value;
			}
		}

		#endregion members

		#region construction

		public static DiskFormat GetDefaultFormat()
		{
			DiskFormat df = new DiskFormat();
			df.Columns.Add(Fields.Date);
			df.Columns.Add(Fields.Open);
			df.Columns.Add(Fields.High);
			df.Columns.Add(Fields.Low);
			df.Columns.Add(Fields.Close);
			df.Columns.Add(Fields.Volume);
			df.Columns.Add(Fields.Dividend);
			return df;
		}

		public override string ToString()
		{
			StringBuilder info = new StringBuilder();
			foreach(Fields field in m_columns)
			{
				switch(field)
				{
					case Fields.Close:
						info.Append("Close,");
						break;
					case Fields.Date:
						info.Append("Date,");
						break;
					case Fields.High:
						info.Append("High,");
						break;
					case Fields.Low:
						info.Append("Low,");
						break;
					case Fields.Open:
						info.Append("Open,");
						break;
					case Fields.Volume:
						info.Append("Volume,");
						break;
					case Fields.Dividend:
						info.Append("Dividend,");
						break;
				}
			}
			// Removes the trailing comma; an empty column list gives an empty string.
			if(info.Length > 0)
			{
				info.Remove(info.Length - 1, 1);
			}
			return info.ToString();
		}

		/// <summary>
		/// Matches names exactly and case-sensitively with no trimming, and silently drops unknown
		/// names. For example, "Date, Open" yields only Date because " Open" has a leading space.
		/// HeaderRow keeps its default of true, so Parse(ToString()) restores the columns but not
		/// the header setting.
		/// </summary>
		public static DiskFormat Parse(string line)
		{
			DiskFormat format = new DiskFormat();
			string[] cols = line.Split(',');
			foreach(string att in cols)
			{
				switch(att)
				{
					case "Close":
						format.Columns.Add(Fields.Close);
						break;
					case "Date":
						format.Columns.Add(Fields.Date);
						break;
					case "High":
						format.Columns.Add(Fields.High);
						break;
					case "Low":
						format.Columns.Add(Fields.Low);
						break;
					case "Open":
						format.Columns.Add(Fields.Open);
						break;
					case "Volume":
						format.Columns.Add(Fields.Volume);
						break;
					case "Dividend":
						format.Columns.Add(Fields.Dividend);
						break;
				}
			}
			return format;
		}

		#endregion construction

		#region ICloneable Members

		public object Clone()
		{
			DiskFormat df = new DiskFormat();
			// A fresh list is needed because the constructor's list would otherwise be shared with
			// nothing; the loop copies the enum values so later edits to either list stay
			// separate.
			df.m_columns = new ArrayList();
			foreach(Fields field in m_columns)
			{
				df.m_columns.Add(field);
			}
			df.m_headerRow = this.m_headerRow;
			return df;
		}

		#endregion
	}
}
