/*
 * Checks time helpers: relative "ago" phrases from a TimeSpan, the Week type that splits a date
 * range into calendar weeks, Unix epoch stamps, culture-specific number and currency formats, and
 * dates formatted after conversion into a given zone. A fixed German culture and a custom zone one
 * hour ahead of UTC keep the expected strings the same on any machine. For helpers that use the
 * machine's own local zone, the expected value is computed with ToLocalTime instead of written
 * out.
 */
using System.Globalization;
using DalleRio.Application.Common;
using DalleRio.Application.Extensions;
using Xunit;

namespace DalleRio.Application.Tests;

public class TimeTests
{
    private static readonly CultureInfo German = new("de-DE");
    /// <summary>
    /// A fixed +1 hour offset with no daylight-saving rules, so each conversion moves exactly one
    /// hour.
    /// </summary>
    private static readonly TimeZoneInfo PlusOne = TimeZoneInfo.CreateCustomTimeZone("PlusOne", TimeSpan.FromHours(1), "PlusOne", "PlusOne");

    [Fact]
    public void ReadableStrings()
    {
        // The pairs mark the thresholds: 8 days already reads as 1 week while 7 stays in days, 45
        // days is 1 month and 400 days is 1 year; a single day uses "day(s)", and a zero span
        // still reads "1 second ago".
        var cases = new (TimeSpan, string)[]
        {
            (TimeSpan.FromDays(800), "2 years ago"), (TimeSpan.FromDays(400), "1 year ago"), (TimeSpan.FromDays(70), "2 months ago"),
            (TimeSpan.FromDays(45), "1 month ago"), (TimeSpan.FromDays(20), "2 weeks ago"), (TimeSpan.FromDays(8), "1 week ago"),
            (TimeSpan.FromDays(7), "7 days ago"), (TimeSpan.FromDays(1), "1 day(s) ago"), (TimeSpan.FromHours(3), "3 hours ago"),
            (TimeSpan.FromHours(1), "1 hour ago"), (TimeSpan.FromMinutes(1), "1 minute ago"), (TimeSpan.FromMinutes(2), "2 minutes ago"),
            (TimeSpan.FromSeconds(30), "30 second(s) ago"), (TimeSpan.Zero, "1 second ago")
        };

        Assert.All(cases, i => Assert.Equal(i.Item2, i.Item1.GetReadableString()));
    }

    [Fact]
    public void WeeksCoverTheRange()
    {
        // The first week reaches back to its Monday, before the range start, and the last week
        // runs on to its Sunday, so a mid-week start yields three whole weeks.
        var weeks = Week.GetAllWeeks(new DateTime(2024, 1, 3), new DateTime(2024, 1, 20)).ToList();

        Assert.Equal(new[] { 1, 2, 3 }, weeks.Select(i => i.WeekNumber));
        Assert.Equal(new DateTime(2024, 1, 1), weeks[0].Start);
        // End holds the date of the week's last day, yet Contains includes late hours on that day
        // and excludes midnight of the next day.
        Assert.Equal(new DateTime(2024, 1, 21), weeks[2].End);
        // IsOdd is false for these seven-day weeks and true for the two shortened weeks below.
        Assert.All(weeks, i => Assert.False(i.IsOdd));
        Assert.True(weeks[1].Contains(new DateTime(2024, 1, 14, 23, 0, 0)));
        Assert.False(weeks[1].Contains(new DateTime(2024, 1, 15)));

        // With Monday starts and the FirstDay rule, the week across the year change is split at
        // the boundary into a 2-day and a 5-day week; the second belongs to the new year.
        var split = Week.GetAllWeeks(new DateTime(2024, 12, 30), new DateTime(2025, 1, 2), DayOfWeek.Monday, CalendarWeekRule.FirstDay).ToList();
        Assert.Equal(new[] { 2, 5 }, split.Select(i => i.Days));
        Assert.All(split, i => Assert.True(i.IsOdd));
        Assert.Equal(2025, split[1].Year);
    }

    [Fact]
    public void EpochStampsAndFormatting()
    {
        var stamp = new DateTime(1970, 1, 1, 0, 0, 1, 500, DateTimeKind.Utc);
        // 1.5 seconds after the epoch gives 1500 milliseconds, while the seconds stamp rounds 1.5
        // up to 2 instead of truncating.
        Assert.Equal(1500, stamp.ToMilisecondsEpochTimeStamp());
        Assert.Equal(2, stamp.ToSecondsEpochTimeStamp());

        // Output follows the given culture: en-US groups with commas and a point for decimals,
        // German groups with points and a comma for decimals.
        Assert.Equal("$1,234.50", 1234.5m.Currency(new CultureInfo("en-US")));
        Assert.Equal("1,234.50", 1234.5m.CurrencyWithoutSymbol(new CultureInfo("en-US")));
        Assert.Equal("1.234,50", 1234.5m.NumbersTwoDecimal(German));
        Assert.Equal("1.234,5", 1234.5m.NumbersOneDecimal(German));

        var lateEvening = new DateTime(2024, 3, 10, 23, 30, 0, DateTimeKind.Utc);
        // 23:30 UTC is 00:30 of the next day in the +1 zone, so the date and the time both roll
        // over.
        Assert.Equal("11.03.2024", lateEvening.ShortDate(German, PlusOne));
        Assert.Equal("00:30", lateEvening.ShortTime(German, PlusOne));
        Assert.Equal("11.03.2024 00:30", lateEvening.ShortDateTime(German, PlusOne));

        var current = CultureInfo.CurrentCulture;
        // A Finnish current culture that differs from the argument shows the output follows the
        // passed culture, not CurrentCulture.
        CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
        try
        {
            var american = new CultureInfo("en-US");
            var shifted = new DateTime(2024, 3, 11, 0, 30, 0);
            // The expected text joins the culture's own short date and short time patterns with a
            // space.
            Assert.Equal(shifted.ToString("d", american) + " " + shifted.ToString("t", american), lateEvening.ShortDateTime(american, PlusOne));
            Assert.Equal(lateEvening.ToLocalTime().ToString("t", american), lateEvening.ShortTimeLocal(american));
            Assert.Equal(lateEvening.ToLocalTime().ToString("d", american), lateEvening.ShortDateLocal(american));
        }
        finally
        {
            CultureInfo.CurrentCulture = current;
        }

        // Today at 10:00 UTC shows only the time, 11:00 in the +1 zone, while two days earlier the
        // date is put in front.
        var today = DateTime.SpecifyKind(DateTime.UtcNow.Date.AddHours(10), DateTimeKind.Utc);
        Assert.Equal("11:00", today.GetTimeOrDateTimeString(German, PlusOne));
        Assert.Equal(today.AddDays(-2).ToString("dd.MM.yyyy") + " 11:00", today.AddDays(-2).GetTimeOrDateTimeString(German, PlusOne));

        // Keeps the date, sets 8:15 as a local time of day and returns it as UTC, so converting
        // back gives 8:15 local on that same date.
        var universal = lateEvening.ChangeLocalTimeToUniversalTime(8, 15);
        Assert.Equal(DateTimeKind.Utc, universal.Kind);
        Assert.Equal(new DateTime(2024, 3, 10, 8, 15, 0), universal.ToLocalTime());
    }
}
