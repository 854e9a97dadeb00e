/*
 * Turns an elapsed time into a rough "... ago" phrase. It checks the largest unit first and
 * truncates the count, with a year taken as 365 days and a month as 30.5 days.
 */
using System;

namespace DalleRio.Application.Extensions
{
	public static class TimeSpanExtensions
	{
		public static string GetReadableString(this TimeSpan timeSpan)
		{
			if (timeSpan.TotalDays > 365)
			{
				var years = (int)(timeSpan.TotalDays / 365);
				return years <= 1 ? "1 year ago" : $"{years} years ago";
			}

			// For example, 45 days is over 30.5, and 45 / 30.5 truncates to 1, giving "1 month
			// ago". A span of 20 days falls through to weeks and gives "2 weeks ago".
			if (timeSpan.TotalDays > 30.5)
			{
				var months = (int)(timeSpan.TotalDays / 30.5);
				return months <= 1 ? "1 month ago" : $"{months} months ago";
			}

			if (timeSpan.TotalDays > 7)
			{
				var weeks = (int)(timeSpan.TotalDays / 7);
				return weeks <= 1 ? "1 week ago" : $"{weeks} weeks ago";
			}

			if (timeSpan.TotalDays >= 1)
			{
				var days = (int)timeSpan.TotalDays;
				return days <= 1 ? "1 day(s) ago" : $"{days} days ago";
			}

			if (timeSpan.TotalHours >= 1)
			{
				var hours = (int)timeSpan.TotalHours;
				return hours <= 1 ? "1 hour ago" : $"{hours} hours ago";
			}

			if (timeSpan.TotalMinutes >= 1)
			{
				var minutes = (int)timeSpan.TotalMinutes;
				return minutes <= 1 ? "1 minute ago" : $"{minutes} minutes ago";
			}

			// Zero and negative spans also end here and give "1 second ago".
			var seconds = (int)timeSpan.TotalSeconds;
			return seconds <= 1 ? "1 second ago" : $"{seconds} second(s) ago";
		}
	}
}
