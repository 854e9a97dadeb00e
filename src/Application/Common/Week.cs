/*
 * A date span labelled with its week-of-year number, plus a splitter that cuts a date range into
 * such spans. The constructor drops the time of day, so Start, End and Contains work on whole
 * dates, with End inclusive. GetAllWeeks walks one day at a time and closes a week whenever
 * GetWeekOfYear reports a new number. It widens the first and last weeks out to full week
 * boundaries.
 */
using System.Globalization;

namespace DalleRio.Application.Common;

public class Week
{
    public Week(DateTime start, DateTime end, int weekNumber)
    {
        Start = new DateTime(start.Year, start.Month, start.Day);
        End = new DateTime(end.Year, end.Month, end.Day);
        WeekNumber = weekNumber;
    }

    public DateTime Start { get; }

    public DateTime End { get; }

    public int WeekNumber { get; }

    /// <summary>
    /// Inclusive count: Monday to Sunday gives 6 + 1 = 7.
    /// </summary>
    public int Days => End.Subtract(Start).Days + 1;

    /// <summary>
    /// True for spans shorter than seven days, which arise where the week number changes mid-week,
    /// as at some year boundaries.
    /// </summary>
    public bool IsOdd => Days < 7;

    public int Year => Start.Year;

    public bool Contains(DateTime date)
    {
        var current = new DateTime(date.Year, date.Month, date.Day);
        return Start <= current && current <= End;
    }

    public static IEnumerable<Week> GetAllWeeks(DateTime start, DateTime end,
        DayOfWeek firstDayOfWeek = DayOfWeek.Monday, CalendarWeekRule rule = CalendarWeekRule.FirstFullWeek,
        GregorianCalendarTypes calendarType = GregorianCalendarTypes.Localized)
    {
        var calendar = new GregorianCalendar(calendarType);

        var weeks = new List<Week>();

        // gets the first week
        var day = start;
        var currentWeek = calendar.GetWeekOfYear(day, rule, firstDayOfWeek);

        // move day to the first day of the week
        do
        {
            day = day.AddDays(-1);
        } while (currentWeek == calendar.GetWeekOfYear(day, rule, firstDayOfWeek));

        // The loop overshoots by one day into the previous week, for example from a Wednesday back
        // to Sunday, so step forward to Monday.
        day = day.AddDays(1);
        var weekStart = day;

        while (day < end)
        {
            day = day.AddDays(1);
            if (currentWeek != calendar.GetWeekOfYear(day, rule, firstDayOfWeek))
            {
                weeks.Add(new Week(weekStart, day.AddDays(-1), currentWeek));
                currentWeek = calendar.GetWeekOfYear(day, rule, firstDayOfWeek);
                weekStart = day;
            }
        }

        if (weeks.Count != 0 && weekStart == weeks.Last().Start)
            return weeks;

        // Extends the final week past end to its last day, so an end on a Wednesday yields a week
        // ending on Sunday.
        while (currentWeek == calendar.GetWeekOfYear(day, rule, firstDayOfWeek))
            day = day.AddDays(1);

        weeks.Add(new Week(weekStart, day.AddDays(-1), currentWeek));
        return weeks;
    }
}
