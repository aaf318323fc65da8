// Replaces the maker's libmpv enumeration helpers (not served): only the members the program
// calls, written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace libmpv.Extensions
{
    public static class AsyncEnumerableExtensions
    {
        /// <summary>Runs the action on each item in order until the token is cancelled.</summary>
        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T> action, CancellationToken cancellationToken = default)
        {
            if (source == null)
                return;
            foreach (T item in source.ToList())
            {
                if (cancellationToken.IsCancellationRequested)
                    return;
                action(item);
            }
        }

        /// <summary>Runs the action on each item with its number, counted from startIndex.</summary>
        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T, int> action, int startIndex, CancellationToken cancellationToken = default)
        {
            int index = startIndex;
            source.ForEachEnumerable(item => action(item, index++), cancellationToken);
        }

        public static void ForEachEnumerable(this IEnumerable source, Action<object> action, CancellationToken cancellationToken = default)
        {
            source?.Cast<object>().ForEachEnumerable(action, cancellationToken);
        }

        /// <summary>Awaits the function on each item in order, numbering items from startIndex.</summary>
        public static async Task ForEachAsync<T>(IEnumerable source, Func<T, int, Task> func, int startIndex, CancellationToken cancellationToken = default)
        {
            if (source == null)
                return;
            int index = startIndex;
            foreach (T item in source.Cast<T>().ToList())
            {
                if (cancellationToken.IsCancellationRequested)
                    return;
                await func(item, index++).ConfigureAwait(false);
            }
        }

        /// <summary>Runs the function on the items, at most maxDegree at a time.</summary>
        public static Task ParallelForEachAsync<T>(IEnumerable<T> source, Func<T, CancellationToken, Task> func, int maxDegree, CancellationToken cancellationToken = default)
        {
            if (source == null)
                return Task.CompletedTask;
            var options = new ParallelOptions { MaxDegreeOfParallelism = maxDegree, CancellationToken = cancellationToken };
            return Parallel.ForEachAsync(source.ToList(), options, (item, token) => new ValueTask(func(item, token)));
        }

        public static bool AnyEnumerable<T>(this IEnumerable<T> source, Func<T, bool> predicate) => source != null && source.Any(predicate);

        /// <summary>The position of the first item that matches, or -1.</summary>
        public static int IndexOfEnumerable<T>(IEnumerable source, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (T item in source?.Cast<T>() ?? Enumerable.Empty<T>())
            {
                if (predicate(item))
                    return index;
                index++;
            }
            return -1;
        }

        /// <summary>Runs the action on each item in order until stopped() is true or the token is cancelled.</summary>
        public static void ForEachStoppable<T>(this IEnumerable<T> source, Action<T> action, Func<bool> stopped, CancellationToken cancellationToken = default)
        {
            source.ForEachEnumerable(item =>
            {
                if (!stopped())
                    action(item);
            }, cancellationToken);
        }
    }
}
