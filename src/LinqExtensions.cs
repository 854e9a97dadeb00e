/*
 * Conditional versions of LINQ operators apply a filter, sort or projection only when a flag or
 * predicate says so, and otherwise pass the source through. Queryable overloads take expression
 * trees so the query provider still sees one query, while enumerable overloads take delegates.
 * Companion helpers swap in fallbacks for null or empty sequences, replace items and pull values
 * out mid-chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DalleRio
{
    public static class LinqExtensions
    {
        /// <summary>
        /// The predicate stays an expression so it becomes part of the query the provider
        /// translates; with condition false the query is returned untouched.
        /// </summary>
        public static IQueryable<T> WhereIf<T>(
            this IQueryable<T> source,
            bool condition,
            Expression<Func<T, bool>> predicate)
        {
            return condition ? source.Where(predicate) : source;
        }

        public static IEnumerable<T> WhereIf<T>(
            this IEnumerable<T> source,
            bool condition,
            Func<T,
                bool> predicate)
        {
            return condition ? source.Where(predicate) : source;
        }

        /// <summary>
        /// The return type is IEnumerable since the false branch hands back the unsorted source;
        /// only an IOrderedEnumerable can feed the enumerable ThenByIf overloads.
        /// </summary>
        public static IEnumerable<T> OrderByIf<T, TKey>(
            this IEnumerable<T> source,
            bool condition,
            Func<T, TKey> predicate)
        {
            return condition
                ? source.OrderBy(predicate)
                : source;
        }

        public static IEnumerable<T> ThenByIf<T, TKey>(
            this IOrderedEnumerable<T> source,
            bool condition,
            Func<T, TKey> predicate)
        {
            return condition ? source.ThenBy(predicate) : source;
        }

        /// <summary>
        /// Returns IOrderedQueryable in both branches, so several ThenByIf and ThenByDescendingIf
        /// calls can be chained on one query.
        /// </summary>
        public static IOrderedQueryable<T> ThenByIf<T, TKey>(
            this IOrderedQueryable<T> source,
            bool condition,
            Expression<Func<T, TKey>> predicate)
        {
            return condition ? source.ThenBy(predicate) : source;
        }

        public static IEnumerable<T> OrderByDescendingIf<T, TKey>(
            this IEnumerable<T> source,
            bool condition,
            Func<T, TKey> predicate)
        {
            return condition
                ? source.OrderByDescending(predicate)
                : source;
        }

        public static IEnumerable<T> ThenByDescendingIf<T, TKey>(
            this IOrderedEnumerable<T> source,
            bool condition,
            Func<T, TKey> predicate)
        {
            return condition ? source.ThenByDescending(predicate) : source;
        }

        public static IOrderedQueryable<T> ThenByDescendingIf<T, TKey>(
            this IOrderedQueryable<T> source,
            bool condition,
            Expression<Func<T, TKey>> predicate)
        {
            return condition ? source.ThenByDescending(predicate) : source;
        }

        public static IEnumerable<TResult> SelectIf<TSource, TResult>(
            this IEnumerable<TSource> source,
            bool condition,
            Func<TSource, TResult> selector)
        {
            // Passes null as the default, so this overload returns null, not an empty sequence,
            // when condition is false.
            return source.SelectIf(condition, selector, null);
        }

        public static IEnumerable<TResult> SelectIf<TSource, TResult>(
            this IEnumerable<TSource> source,
            Func<IEnumerable<TSource>, bool> predicate,
            Func<TSource, TResult> selector)
        {
            return source.SelectIf(predicate, selector, null);
        }

        public static IEnumerable<TResult> SelectIf<TSource, TResult>(
            this IEnumerable<TSource> source,
            bool condition,
            Func<TSource, TResult> selector,
            IEnumerable<TResult> defaultValue)
        {
            return condition ? source.Select(selector) : defaultValue;
        }

        /// <summary>
        /// The condition is given the whole source, for example to look at its count, and may
        /// enumerate it once before Select enumerates it again.
        /// </summary>
        public static IEnumerable<TResult> SelectIf<TSource, TResult>(
            this IEnumerable<TSource> source,
            Func<IEnumerable<TSource>, bool> condition,
            Func<TSource, TResult> selector,
            IEnumerable<TResult> defaultValue)
        {
            return condition.Invoke(source) ? source.Select(selector) : defaultValue;
        }

        public static IEnumerable<TSource> NullAsEnumerable<TSource>(
            this IEnumerable<TSource>? source)
        {
            return source ?? Enumerable.Empty<TSource>();
        }

        public static IEnumerable<TSource> WhenNullOrEmpty<TSource>(
            this IEnumerable<TSource>? source,
            IEnumerable<TSource> whenNullOrEmpty)
        {
            // Falls back to whenNullOrEmpty when the IsNullOrEmpty check holds; the fallback is
            // returned as given, even if it is null.
            return source.IsNullOrEmpty() ? whenNullOrEmpty : source;
        }

        public static IEnumerable<TSource> WhenNull<TSource>(
            this IEnumerable<TSource>? source,
            IEnumerable<TSource> whenNull)
        {
            return source.IsNull() ? whenNull : source;
        }

        public static IEnumerable<TSource> WhenEmpty<TSource>(
            this IEnumerable<TSource>? source,
            IEnumerable<TSource> whenEmpty)
        {
            return source.IsEmpty() ? whenEmpty : source;
        }

        public static List<TSource>? AnyAsListOrNull<TSource>(
            this IEnumerable<TSource>? source)
        {
            // Copies the items into a new List, or returns null when the IsNotNullOrEmpty check
            // fails.
            return source.IsNotNullOrEmpty() ? source.ToList() : null;
        }

        public static IEnumerable<TSource> Replace<TSource>(
            this IEnumerable<TSource> source,
            Func<TSource, bool> selector,
            TSource replaceWith)
        {
            // Lazy: the selector runs as the result is enumerated. With items 1, 2, 3, selector x
            // == 2 and replaceWith 9 the output is 1, 9, 3.
            return source.Select(i =>
                selector(i) ? replaceWith : i);
        }

        public static TSource Out<TSource, TOut>(
            this TSource source,
            Func<TSource, TOut> selector, out TOut outValue)
        {
            // The selector runs at once, not lazily, so outValue is set before the chain continues
            // with the same source.
            outValue = selector(source);
            return source;
        }
    }
}
