using System;

namespace Markets
{
	/// <summary>
	/// All of the MarketIndices.
	/// </summary>
	public enum Indices
	{
		/// <summary>
		/// The explicit numbers keep the values stable, so reordering the list does not change
		/// stored or transmitted values.
		/// </summary>
		DowJonesIndustrials    = 0,
		DowJonesTransportation = 1,
		DowJonesUtilities      = 2,
		DowJonesComposite      = 3,
		Nasdaq100              = 4,
		NasdaqBanks            = 5,
		NasdaqFinancials       = 6,
		NasdaqFinancials100    = 7,
		NasdaqInsurance        = 8,
		NasdaqComputers        = 9,
		NasdaqTransportation   = 10,
		NasdaqTelecommunication = 11,
		NasdaqBiotech          = 12,
		StandardAndPoors500    = 13,
		StandardAndPoors100    = 14,
		StandardAndPoorsMidCap = 15,
		StandardAndPoorsSmallCap = 16,
		AmexInternet           = 17,
		MajorMarket            = 18,
		PhiladelphiaSemiconductor = 19,
		TSCInternet            = 20,
		Russell3000            = 21,
		PhiladelphiaGoldAndSilver = 22, 
		/// <summary>
		/// Maximum is an alias for the last real index, PhiladelphiaGoldAndSilver. Loops over
		/// indices should use it as an inclusive bound and must update it whenever an index is
		/// added.
		/// </summary>
		Maximum                = 22
	}

	/// <summary>
	/// All of the different sources of Quotes the API uses.
	/// </summary>
	public enum QuoteSources
	{
		Unknown = 0,
		INet,
		Forex,
	}

	#region Bar Structure

	/// <summary>
	/// The m_time field holds the candle's timestamp and m_id its identifier. All price values are
	/// doubles.
	/// </summary>
	public struct ForexCandle
	{
		public int m_id;
		public double m_open;
		public double m_high;
		public double m_low;
		public double m_close;
		public double m_volume;
		public DateTime m_time;		
	}

	#endregion
	#region Tick Description

	/// <summary>
	/// The various types of ticks supported in the API.
	/// </summary>
	public enum TickType
	{
		BidSize = 0,
		Bid     = 1,
		Ask     = 2,
		AskSize = 3,
		Last	= 4,
		LastSize= 5,
		High    = 6,
		Low     = 7,
		Volume  = 8,
		Close   = 9,
	}
	#endregion

	#region TimePeriod Description

	/// <summary>
	/// All of the supported time periods for markets.
	/// <see>DataStream, Bars</see>
	/// </summary>
	public enum TimePeriods
	{
		/// <summary>
		/// The member order must match the switch statements in TimePeriodUtilites. Invalid stays
		/// zero, so a default-initialised field reads as Invalid.
		/// </summary>
		Invalid = 0,
		OneTick,
		TenTicks,
		TwentyFiveTicks,
		TenSeconds,
		OneMinute,
		TwoMinutes,
		ThreeMinutes,
		FourMinutes,
		FiveMinutes,
		TenMinutes,
		FifteenMinutes,
		TwentyMinutes,
		ThirtyMinutes,
		OneHour,
		OneDay,
		OneWeek,
		OneMonth,		
	}
	#endregion
}
