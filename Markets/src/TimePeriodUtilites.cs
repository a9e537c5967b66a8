/*
 * Static helpers that turn a count of Unix seconds into a DateTime and map each TimePeriods value
 * to a display label or to a TimeSpan. The class holds no state, so its methods can be called in
 * any order.
 */
using System;

namespace Markets 
{
	public class TimePeriodUtilites
	{
		public static DateTime ConvertFromUnixTime(long secondsSince1970)
		{
			// The seconds are added to a DateTime of Kind Unspecified, so 86400 gives exactly one
			// day after the epoch base; AddSeconds throws ArgumentOutOfRangeException if the
			// result leaves the DateTime range.
			return new DateTime(1970,1,1,0,0,0,0).AddSeconds(secondsSince1970);
		}

		#region Converting from TimePeriods

		/// <summary>
		/// Every named member has a label, including Invalid; tick periods read in the singular, as
		/// in "25 tick".
		/// </summary>
		public static string TimePeriodsToString(TimePeriods period)
		{
			switch(period)
			{
				case TimePeriods.Invalid:
					return "Invalid";
				case TimePeriods.OneTick:
					return "1 tick";
				case TimePeriods.TenTicks:
					return "10 tick";
				case TimePeriods.TwentyFiveTicks:
					return "25 tick";
				case TimePeriods.TenSeconds:
					return "10 seconds";
				case TimePeriods.OneMinute:
					return "1 minute";
				case TimePeriods.TwoMinutes:
					return "2 minutes";
				case TimePeriods.ThreeMinutes:
					return "3 minutes";
				case TimePeriods.FourMinutes:
					return "4 minutes";
				case TimePeriods.FiveMinutes:
					return "5 minutes";
				case TimePeriods.TenMinutes:
					return "10 minutes";
				case TimePeriods.FifteenMinutes:
					return "15 minutes";
				case TimePeriods.TwentyMinutes:
					return "20 minutes";
				case TimePeriods.ThirtyMinutes:
					return "30 minutes";
				case TimePeriods.OneHour:
					return "1 hour";
				case TimePeriods.OneDay:
					return "1 day";
				case TimePeriods.OneWeek:
					return "1 week";
				case TimePeriods.OneMonth:
					return "1 month";
				default:
					// Reached only by values cast from integers outside the enum, such as
					// (TimePeriods)99.
					throw new ArgumentException("unknown time period!");			
			}
		}

		/// <summary>
		/// Tick-based periods put their tick count into raw TimeSpan ticks of 100 nanoseconds, so
		/// TenTicks gives 10 ticks, one microsecond, rather than a span of market time.
		/// </summary>
		public static TimeSpan TimePeriodsToTimeSpan(TimePeriods period)
		{
			switch(period)
			{
				case TimePeriods.Invalid:
					// Invalid maps to a zero span rather than throwing, unlike an out-of-range
					// value.
					return new TimeSpan(0);
				case TimePeriods.OneTick:
					return new TimeSpan(1);
				case TimePeriods.TenTicks:
					return new TimeSpan(10);
				case TimePeriods.TwentyFiveTicks:
					return new TimeSpan(25);
				case TimePeriods.TenSeconds:
					return new TimeSpan(0,0,10);
				case TimePeriods.OneMinute:
					return new TimeSpan(0,1,0);
				case TimePeriods.TwoMinutes:
					return new TimeSpan(0,2,0);
				case TimePeriods.ThreeMinutes:
					return new TimeSpan(0,3,0);
				case TimePeriods.FourMinutes:
					return new TimeSpan(0,4,0);
				case TimePeriods.FiveMinutes:
					return new TimeSpan(0,5,0);
				case TimePeriods.TenMinutes:
					return new TimeSpan(0,10,0);
				case TimePeriods.FifteenMinutes:
					return new TimeSpan(0,15,0);
				case TimePeriods.TwentyMinutes:
					return new TimeSpan(0,20,0);
				case TimePeriods.ThirtyMinutes:
					return new TimeSpan(0,30,0);
				case TimePeriods.OneHour:
					return new TimeSpan(1,0,0);
				case TimePeriods.OneDay:
					// This form takes days, hours, minutes, seconds and milliseconds.
					return new TimeSpan(1,0,0,0,0);
				case TimePeriods.OneWeek:
					return new TimeSpan(7,0,0,0,0);
				case TimePeriods.OneMonth:
					// A month is a fixed 30 days, so it does not follow calendar month lengths.
					return new TimeSpan(30,0,0,0);
				default:
					throw new ArgumentException("unknown time period!");
			}
		}

		#endregion

	}
}
