/*
 * Adds one item or a range to a list only when a flag is set, returning the list so calls can be
 * chained.
 */
using System;
using System.Collections.Generic;

namespace DalleRio
{
    public static class ListExtensions
    {
        public static IList<T> AddIf<T>(this IList<T> list, T obj, bool predicate)
        {
            if (predicate)
                list.Add(obj);

            return list;
        }

        /// <summary>
        /// The factory is invoked before the flag is checked, so it always runs even when nothing
        /// is added.
        /// </summary>
        public static IList<T> AddIf<T>(this IList<T> list, Func<T> factory, bool predicate)
        {
            return list.AddIf(factory(), predicate);
        }

        public static IList<T> AddRangeIf<T>(this IList<T> list, IEnumerable<T> objects, bool predicate)
        {
            if (predicate && objects.IsNotNullOrEmpty())
                foreach (var obj in objects)
                    list.Add(obj);

            return list;
        }

        public static IList<T> AddRangeIf<T>(this IList<T> list, Func<IEnumerable<T>> factory, bool predicate)
        {
            // As with AddIf, the factory runs whatever the flag is.
            return list.AddRangeIf(factory(), predicate);
        }
    }
}
