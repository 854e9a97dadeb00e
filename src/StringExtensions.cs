/*
 * Extension helpers for strings: null, empty and whitespace tests with fallbacks, argument guards,
 * a hash that stays the same across runs, truncation, prefix and suffix helpers, camel-case
 * splitting and AMQP-style topic matching. IsAMQPMatch builds its regex through ToAMQPPattern. The
 * whitespace guard runs the null and empty guards first, so an empty string fails with the "empty"
 * message rather than the whitespace one.
 */
using System.Text.RegularExpressions;

namespace DalleRio;

public static class StringExtensions
{
    public static bool IsNullOrEmpty( this string str )
    {
        return string.IsNullOrEmpty( str );
    }

    public static bool IsNotNullOrEmpty( this string str )
    {
        return !IsNullOrEmpty( str );
    }

    public static bool IsNullOrWhiteSpace( this string str )
    {
        return string.IsNullOrWhiteSpace( str );
    }

    public static bool IsNotNullOrWhiteSpace( this string str )
    {
        return !IsNullOrWhiteSpace( str );
    }

    public static string NullAs( this string str, string alternative )
    {
        return str ?? alternative;
    }

    public static string NullOrEmptyAs( this string str, string alternative )
    {
        return string.IsNullOrEmpty( str ) ? alternative : str;
    }

    public static string NullOrWhitespaceAs( this string str, string alternative )
    {
        return string.IsNullOrWhiteSpace( str ) ? alternative : str;
    }

    public static string? NotNullAs( this string str, string alternative )
    {
        return str.IsNull( ) ? null : alternative;
    }

    public static string NotNullOrEmptyAs( this string str, string alternative )
    {
        // This is the reverse of NullOrEmptyAs: a null or empty input passes through, and any
        // other value is replaced by the alternative.
        return string.IsNullOrEmpty( str ) ? str : alternative;
    }

    public static string NotNullOrWhitespaceAs( this string str, string alternative )
    {
        return string.IsNullOrWhiteSpace( str ) ? str : alternative;
    }

    public static string FirstCharacterToLower( this string str )
    {
        // Null, empty or all-whitespace input comes back unchanged; char.ToLower uses the current
        // culture.
        if ( !string.IsNullOrWhiteSpace( str ) )
            return char.ToLower( str[ 0 ] ) + str[ 1.. ];

        return str;
    }

    /// <summary>
    /// The pattern is escaped before it is matched, so a key holding regex characters still matches
    /// itself. A null key never matches.
    /// </summary>
    public static bool IsAMQPMatch( this string key, string pattern )
    {
        return key != null && Regex.IsMatch( key, ToAMQPPattern( pattern ) );
    }

    public static string ToAMQPPattern( this string template )
    {
        // After escaping, "*" becomes one dot-free word and "#" becomes one or more dot-separated
        // words. So "a.*" matches "a.b" but not "a.b.c", while "a.#" matches both but not "a". A
        // null template becomes "^$" and matches only an empty key.
        return "^" + Regex.Escape( template ?? string.Empty )
               .Replace( @"\*", "([^.]+)" )
               .Replace( @"\#", @"[^.]+(\.[^.]+)*" )
               + "$";
    }

    public static void ThrowIfNullOrEmpty( this string str, string propertyName )
    {
        str.ThrowIfNull( propertyName );

        if ( str.IsNullOrEmpty( ) )
            throw new ArgumentException( $"Property `{propertyName}` can not be empty.", propertyName );
    }

    public static void ThrowIfNullOrWhitespace( this string str, string propertyName )
    {
        str.ThrowIfNull( propertyName );
        str.ThrowIfNullOrEmpty( propertyName );

        if ( str.IsNullOrWhiteSpace( ) )
            throw new ArgumentException( $"Property `{propertyName}` can not be a whitespace.", propertyName );
    }

    public static int GetDeterministicHashCode( this string str )
    {
        // Two DJB-style accumulators start from 352654597. hash1 takes the even-index characters
        // and hash2 the odd-index ones. Arithmetic wraps silently in the default unchecked
        // context, so the same text gives the same value in every process, unlike
        // string.GetHashCode.
        int hash1 = ( 5381 << 16 ) + 5381;
        int hash2 = hash1;

        for ( int i = 0; i < str.Length; i += 2 )
        {
            hash1 = ( ( hash1 << 5 ) + hash1 ) ^ str[ i ];

            // For an odd length the last character goes only into hash1, and this exit keeps str[i
            // + 1] from reading past the end. An empty string skips the loop and returns a mix of
            // the two seeds.
            if ( i == str.Length - 1 )
                break;

            hash2 = ( ( hash2 << 5 ) + hash2 ) ^ str[ i + 1 ];
        }

        return hash1 + ( hash2 * 1566083941 );
    }

    public static string Truncate( this string str, int length )
    {
        return str.Truncate( length, string.Empty );
    }

    public static string Truncate( this string str, int length, string suffix )
    {
        // The suffix is added only when text is cut, so Truncate("abcdef", 3, "...") gives
        // "abc..." (six characters), while "abc" is returned unchanged.
        return str.Length > length ? str[ ..length ] + suffix : str;
    }

    public static string Append( this string str, string toAppend )
    {
        return $"{str}{toAppend}";
    }

    public static string Append( this string str, string toAppend, bool when )
    {
        return !when ? str : $"{str}{toAppend}";
    }

    public static string AddEndWithCharIfDoesNotExist(this string str, string controlChar)
    {
        return !str.EndsWith(controlChar) ? $"{str}{controlChar}" : str;
    }

    public static string AddStartWithCharIfDoesNotExist(this string str, string controlChar)
    {
        return !str.StartsWith(controlChar) ? $"{controlChar}{str}" : str;
    }

    public static string With( this string str, params object[] objs )
    {
        // This uses composite formatting, so "{0}-{1}".With(1, 2) gives "1-2".
        return string.Format( str, objs );
    }

    public static string SplitCamelCase( this string str )
    {
        // The inner pass splits before an uppercase-then-lowercase pair that follows a
        // non-lowercase character. The outer pass splits a lowercase character from the next
        // non-lowercase one, so "XMLHttpRequest" becomes "XML Http Request". Digits count as
        // non-lowercase, so "page2" becomes "page 2".
        return Regex.Replace(
           Regex.Replace( str, @"(\P{Ll})(\P{Ll}\p{Ll})", "$1 $2" ), @"(\p{Ll})(\P{Ll})", "$1 $2" );
    }
}
