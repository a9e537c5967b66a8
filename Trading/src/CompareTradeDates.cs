using System;
using System.Collections;

namespace Trading
{
/// <summary>
/// Orders trades by time, the oldest first.
/// </summary>
public class CompareTradeDates : IComparer
{
	public int Compare(object x, object y)
	{
		return ((Trade)x).Time.CompareTo(((Trade)y).Time);
	}
}
}
