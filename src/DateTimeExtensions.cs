/*
 * Converts DateTime values to Unix epoch counts and builds zone-aware display strings.
 */
using System;
using System.Globalization;

namespace DalleRio;

public static class DateTimeExtensions
{
	private static readonly DateTime epoch = DateTime.UnixEpoch;

	public static long ToMilisecondsEpochTimeStamp(this DateTime dateTime)
	{
		// Subtraction ignores Kind, so a local value is counted as if it were UTC. Convert.ToInt64
		// rounds ties to even, so 2.5 ms gives 2.
		return Convert.ToInt64((dateTime - epoch).TotalMilliseconds);
	}

	public static long ToSecondsEpochTimeStamp(this DateTime dateTime)
	{
		return Convert.ToInt64((dateTime - epoch).TotalSeconds);
	}

	public static string GetTimeOrDateTimeString(this DateTime datetime, CultureInfo cultureInfo, TimeZoneInfo timeZoneInfo)
	{
		// The raw Date is compared with the UTC date before any zone conversion happens.
		return datetime.Date != DateTime.UtcNow.Date ? datetime.ShortDate(cultureInfo, timeZoneInfo) + " " + datetime.ShortTime(cultureInfo, timeZoneInfo) : datetime.ShortTime(cultureInfo, timeZoneInfo);
	}

	public static DateTime ChangeLocalTimeToUniversalTime(this DateTime dateTime, int hour, int minute = 0, int second = 0, int millisecond = 0)
	{
		// The new value has Unspecified kind, which ToUniversalTime reads as machine-local time.
		return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hour, minute, second, millisecond).ToUniversalTime();
	}
}
