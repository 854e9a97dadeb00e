/*
 * Formats decimals and DateTime values with an explicit culture or the current one. The Local
 * variants convert with ToLocalTime. ShortDate, ShortTime and ShortDateTime first normalize to UTC
 * and then convert into a chosen zone, which defaults to the machine's zone.
 */
using System;
using System.Globalization;

namespace DalleRio;

public static class CultureInfoExtensions
{
    public static string Currency(this decimal currency, CultureInfo culture)
    {
        return currency.ToString("c", culture);
    }

    public static string CurrencyWithoutSymbol(this decimal currency, CultureInfo culture)
    {
        // c2 forces two decimals whatever the culture's default is. Only the symbol text is
        // removed, so any space or sign pattern around it stays.
        return currency.ToString("c2", culture).Replace(culture.NumberFormat.CurrencySymbol, "");
    }

    public static string NumbersTwoDecimal(this decimal currency, CultureInfo culture)
    {
        return currency.ToString("n2", culture);
    }

    public static string NumbersOneDecimal(this decimal currency, CultureInfo culture)
    {
        return currency.ToString("n1", culture);
    }

    /// <summary>
    /// ToLocalTime treats an Unspecified kind as UTC. The pattern, separators and names come from
    /// the culture.
    /// </summary>
    public static string ShortDateLocal(this DateTime date, CultureInfo culture)
    {
        return date.ToLocalTime().ToString(culture.DateTimeFormat.ShortDatePattern, culture);
    }

    public static string ShortTimeLocal(this DateTime date, CultureInfo culture)
    {
        return date.ToLocalTime().ToString(culture.DateTimeFormat.ShortTimePattern, culture);
    }

    public static string ShortDateLocal(this DateTime date)
    {
        // With no provider, ToString also uses the current culture, so the separators and names
        // match the pattern.
        return date.ToLocalTime().ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
    }

    public static string ShortTimeLocal(this DateTime date)
    {
        return date.ToLocalTime().ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
    }

    public static string ShortDate(this DateTime date, CultureInfo culture = null, TimeZoneInfo timeZone = null)
    {
        // ToUniversalTime treats an Unspecified kind as local, which is the reverse of
        // ToLocalTime. Example: a Utc value at 23:30 in a zone at UTC+2 becomes 01:30, so the date
        // shown is the next day's.
        var convertedDateTime = TimeZoneInfo.ConvertTimeFromUtc(date.ToUniversalTime(), timeZone ?? TimeZoneInfo.Local);
            
        // A null culture passed to ToString means the current culture, which matches the pattern
        // taken above.
        return convertedDateTime.ToString((culture ?? CultureInfo.CurrentCulture).DateTimeFormat.ShortDatePattern, culture);
    }

    public static string ShortTime(this DateTime date, CultureInfo culture = null, TimeZoneInfo timeZone = null)
    {
        var convertedDateTime = TimeZoneInfo.ConvertTimeFromUtc(date.ToUniversalTime(), timeZone ?? TimeZoneInfo.Local);

        return convertedDateTime.ToString((culture ?? CultureInfo.CurrentCulture).DateTimeFormat.ShortTimePattern, culture);
    }

    public static string ShortDateTime(this DateTime date, CultureInfo cultureInfo = null, TimeZoneInfo timeZone = null)
    {
        return date.ShortDate(cultureInfo, timeZone) + " " + date.ShortTime(cultureInfo, timeZone);
    }
}
