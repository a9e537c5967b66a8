using System;
using System.Collections;

namespace Markets
{
	public partial class Signature
	{
		/// <summary>
		/// Fills the percentages from the closes over windows of 3, 6, 12 ... RequiredLength days
		/// ending at position, and the return from the ReturnDays days after it.
		/// </summary>
		private static void ExtractSignature(Signature signature, DiskHistory history, int position)
		{
			ArrayList days = history.Days.Days;
			signature.Valid = position >= RequiredLength && position + ReturnDays < days.Count;
			if (!signature.Valid)
			{
				return;
			}
			float close = ((Day)days[position]).Close;
			for (int i = 0; i < m_dimension; ++i)
			{
				float past = ((Day)days[position - (3 << i)]).Close;
				signature.m_signature[i] = 100.0f * (close - past) / past;
			}
			float future = ((Day)days[position + ReturnDays]).Close;
			signature.Return = 100.0f * (future - close) / close;
		}
	}
}
