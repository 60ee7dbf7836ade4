/*
 * Sequential, cancellable helpers over async and plain sequences: the lazy operators Select, Where
 * and Concat pass the token into each source through WithCancellation, while the terminal methods
 * (hash set, AddRangeAsync, ForEachAsync) drain a sequence one item at a time. Most awaits use
 * ConfigureAwait(false), so continuations may run on a thread-pool thread. Only the action-based
 * ForEachAsync overloads with a continueOnCapturedContext argument can resume on the caller's
 * context. No two items are ever processed at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Bellero.Shared.Extensions
{
    /// <summary>
    /// Helpers over async sequences that take the cancellation token along, plus sequential async
    /// loops over plain and async sequences. Items are handled one after another, in source order.
    /// </summary>
    public static class AsyncEnumerableExtensions
    {
        public static IAsyncEnumerable<T> Empty<T>() => System.Linq.AsyncEnumerable.Empty<T>();

        public static async IAsyncEnumerable<T> AsAsyncEnumerable<T>(this IEnumerable<T> source)
        {
            // Inside an async iterator this check runs at the first MoveNextAsync, not at the
            // call, so a null source fails only when enumeration starts.
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Awaiting an already completed task does not suspend, so every item is handed out
            // synchronously from the source enumerator.
            await Task.CompletedTask.ConfigureAwait(false);
            foreach (var item in source)
            {
                yield return item;
            }
        }

        /// <summary>
        /// With [EnumeratorCancellation], the token passed here and any token given later through
        /// WithCancellation on the result are both honored.
        /// </summary>
        public static async IAsyncEnumerable<TResult> Select<TSource, TResult>(this IAsyncEnumerable<TSource> source,
            Func<TSource, TResult> selector, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // As in every iterator here, these null checks are deferred until enumeration begins.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            await foreach (var item in source.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // The selector is applied lazily, one item per MoveNextAsync, and may run off the
                // caller's context because of ConfigureAwait(false).
                yield return selector(item);
            }
        }

        public static async IAsyncEnumerable<TSource> Where<TSource>(this IAsyncEnumerable<TSource> source,
            Func<TSource, bool> predicate, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            await foreach (var item in source.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                if (predicate(item))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// All items of the first sequence, then all items of the second.
        /// </summary>
        public static async IAsyncEnumerable<TSource> Concat<TSource>(this IAsyncEnumerable<TSource> first,
            IAsyncEnumerable<TSource> second, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            if (first == null)
                throw new ArgumentNullException(nameof(first));
            if (second == null)
                throw new ArgumentNullException(nameof(second));

            await foreach (var item in first.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                yield return item;
            }

            // The second sequence is not started until the first completes; if the first throws or
            // is cancelled, the second is never enumerated.
            await foreach (var item in second.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Uses the default equality comparer, so duplicate items collapse: a source of 1, 2, 2
        /// gives a set of two items.
        /// </summary>
        public static Task<HashSet<TSource>> ToHashSetAsync<TSource>(this IAsyncEnumerable<TSource> source,
            CancellationToken cancellationToken) =>
            System.Linq.AsyncEnumerable.ToHashSetAsync(source, cancellationToken: cancellationToken).AsTask();

        /// <summary>
        /// A query whose provider runs asynchronously (an Entity Framework query) is read
        /// asynchronously; any other query is read as a plain sequence.
        /// </summary>
        public static Task<HashSet<TSource>> ToHashSetAsync<TSource>(this IQueryable<TSource> source,
            CancellationToken cancellationToken)
        {
            // Unlike the iterators, this method is not async, so a null source throws at the call
            // itself.
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // The type check happens before anything runs, so a query that also implements
            // IAsyncEnumerable is read asynchronously with the token passed through.
            if (source is IAsyncEnumerable<TSource> asyncSource)
            {
                return asyncSource.ToHashSetAsync(cancellationToken);
            }

            // The token is checked once here; the synchronous copy that follows cannot be
            // cancelled midway.
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(new HashSet<TSource>(source));
        }

        /// <summary>
        /// Adds every item of the async sequence to the collection, in order.
        /// </summary>
        public static async Task AddRangeAsync<T>(this ICollection<T> target, IAsyncEnumerable<T> source,
            CancellationToken cancellationToken = default)
        {
            // In an async Task method this exception is stored in the returned task rather than
            // thrown at the call.
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            await foreach (var item in source.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // Items already added stay in the target if enumeration later throws or is
                // cancelled.
                target.Add(item);
            }
        }

        /// <summary>
        /// Passes false, so the action normally runs without the captured context.
        /// </summary>
        public static Task ForEachAsync<T>(this IAsyncEnumerable<T> source, Action<T> action,
            CancellationToken cancellationToken = default) =>
            ForEachAsync(source, action, false, cancellationToken);

        /// <summary>
        /// Runs the action for each item in turn, resuming on the captured context only when asked.
        /// </summary>
        public static async Task ForEachAsync<T>(this IAsyncEnumerable<T> source, Action<T> action,
            bool continueOnCapturedContext, CancellationToken cancellationToken = default)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            // Passing true makes each action run back on the caller's context, for example a UI
            // thread.
            await foreach (var item in source.WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext))
            {
                action(item);
            }
        }

        public static async Task ForEachAsync<T>(this IAsyncEnumerable<T> source, Func<T, Task> action,
            CancellationToken cancellationToken = default)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            await foreach (var item in source.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // Each task is awaited before the next item is pulled, and an exception from it
                // ends the loop.
                await action(item).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Awaits the action for each item in turn; cancellation is checked before each item.
        /// </summary>
        public static async Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> action,
            bool continueOnCapturedContext = false, CancellationToken cancellationToken = default)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            foreach (var item in source)
            {
                // The token is not handed to the action, so an action already running finishes
                // even if cancellation is requested during it.
                cancellationToken.ThrowIfCancellationRequested();
                await action(item).ConfigureAwait(continueOnCapturedContext);
            }
        }
    }
}
