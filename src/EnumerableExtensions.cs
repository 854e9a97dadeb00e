/*
 * Provides null-tolerant LINQ helpers plus async batching. The null rules differ: IsEmpty and None
 * answer false for null, while IsNullOrEmpty and DoesNotContain answer true.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace DalleRio;

public static class EnumerableExtensions
{
    public static bool IsEmpty<T>(this IEnumerable<T> enumerable)
    {
        if (enumerable is null)
        {
            return false;
        }

        return !enumerable.Any();
    }

    public static bool None<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
    {
        if (enumerable is null)
        {
            return false;
        }

        return !enumerable.Any(predicate);
    }

    public static IEnumerable<T> EmptyAsNull<T>(this IEnumerable<T> enumerable)
    {
        // IsEmpty is false for null, so a null input comes back as null too.
        if (!enumerable.IsEmpty())
        {
            return enumerable;
        }

        return null;
    }

    public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
    {
        if (enumerable is null)
        {
            return true;
        }

        return !enumerable.Any();
    }

    public static bool DoesNotContain<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
    {
        if (enumerable is null)
        {
            return true;
        }

        return !enumerable.Any(predicate);
    }

    public static bool DoesContain<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
    {
        if (enumerable is null)
        {
            return false;
        }

        return enumerable.Any(predicate);
    }

    public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> enumerable)
    {
        if (enumerable is null)
        {
            return false;
        }

        return enumerable.Any();
    }

    public static List<T> Filter<T>(this IEnumerable<T> list, string query, Func<T, string, bool> predicate)
    {
        if (list is not null)
        {
            // A null or empty query returns a copy of every item, and a null list gives null.
            if (!string.IsNullOrEmpty(query))
            {
                return list.Where(i => predicate(i, query)).ToList();
            }

            return list.ToList();
        }
        return null;
    }

    public static void ForEach<T>(this IEnumerable<T> list, Action<T> action)
    {
        // The whole source is copied before the first action runs, so the action can change the
        // original collection without breaking the loop.
        list.ToList().ForEach(action);
    }

    public static Task ParallelForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> body, int maxDegreeOfParallelism = 10)
    {
        // The Partitioner splits the source into maxDegreeOfParallelism partitions, and each
        // partition runs its items one after another, so at most that many bodies are in flight.
        // Example: 25 items with the default of 10 run through 10 sequential loops. A value below
        // 1 makes GetPartitions throw.
        return Task.WhenAll(Partitioner.Create(source).GetPartitions(maxDegreeOfParallelism).AsParallel()
                            .Select(async partition =>
                            {
                                using (partition)
                                {
                                    while (partition.MoveNext())
                                    {
                                        await body(partition.Current);
                                    }
                                }
                            }));
    }

    public static IEnumerable<T> GetAddedItems<T>(this IEnumerable<T> originalCollection, IEnumerable<T> currentCollection)
    {
        // The result is lazy and compared with Equals; a null originalCollection makes every
        // current item count as added.
        return currentCollection.Where(x => originalCollection.DoesNotContain(c => c.Equals(x)));
    }

    public static IEnumerable<T> GetDeletedItems<T>(this IEnumerable<T> originalCollection, IEnumerable<T> currentCollection)
    {
        // This mirrors GetAddedItems: a null currentCollection makes every original item count as
        // deleted.
        return originalCollection.Where(x => currentCollection.DoesNotContain(c => c.Equals(x)));
    }

    /// <summary>
    /// The tasks are enumerated once, so a lazy sequence that creates new tasks starts each of them
    /// once.
    /// </summary>
    public static async Task<IEnumerable<T>> ToListAsync<T>(this IEnumerable<Task<T>> tasks)
    {
        var list = tasks.ToList();
        // WhenAll rethrows the first failure on await, so Result is read only after every task has
        // succeeded.
        await Task.WhenAll(list);
        return list.Select(i => i.Result).ToList();
    }

    public static async Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(this Task<IEnumerable<TSource>> task, Func<TSource, TResult> selector)
    {
        // The selector runs when the returned sequence is enumerated, not when the task completes.
        return (await task).Select(selector);
    }
}
