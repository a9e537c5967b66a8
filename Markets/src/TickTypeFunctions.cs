/*
 * Maps a tick type name to its TickType value. The ten names must match exactly, case included,
 * and any other string throws. The table is rebuilt on every call.
 */
using System;
using System.Collections;

namespace Markets
{
	public class TickTypeFunctions
	{
		public static TickType GetTickType(string typeString)
		{
			Hashtable map = new Hashtable();
			map.Add("BidSize", TickType.BidSize);
			map.Add("Bid", TickType.Bid);
			map.Add("Ask", TickType.Ask);
			map.Add("AskSize", TickType.AskSize);
			map.Add("Last", TickType.Last);
			map.Add("LastSize", TickType.LastSize);
			map.Add("High", TickType.High);
			map.Add("Low", TickType.Low);
			map.Add("Volume", TickType.Volume);
			map.Add("Close", TickType.Close);

			if (map.ContainsKey(typeString))
			{
				return (TickType) map[typeString];
			}
			else
			{
				throw new Exception("bad type!");
			}
		}
	}
}
