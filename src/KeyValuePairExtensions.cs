/*
 * Builds a Dictionary straight from key-value pairs; a repeated key makes the Dictionary
 * constructor throw ArgumentException.
 */
using System.Collections.Generic;

namespace DalleRio
{
    public static class KeyValuePairExtensions
    {
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> keyValuePairs) where TKey :
            notnull
        {
            return new Dictionary<TKey, TValue>(keyValuePairs);
        }
    }
}
