/*
 * Keeps values in a dictionary keyed by object, with every read, write and eviction serialized by
 * one async semaphore. Each public method checks its arguments, awaits the lock and then calls its
 * Core counterpart. Each entry carries a last-access time and a rising counter that every touch
 * refreshes, and together these order least-recently-used eviction. GetOrCreateAsync is the only
 * path that adds entries and the only one that evicts, reporting evicted entries to the
 * post-eviction callback. Factories and update callbacks run while the lock is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Internal;

namespace Domain.Core.Common
{
    /// <summary>
    /// Represents an in-memory cache implementation that stores cache entries based on their configurations.
    /// This cache supports operations to evict the oldest entries when the cache exceeds a defined size limit.
    /// Temporary entries are removed first if needed, and permanent entries are retained unless explicitly removed.
    /// </summary>
    /// <typeparam name="T">The type of values stored in the cache.</typeparam>
    /// <remarks>
    /// This class implements <see cref="IInMemoryCache{T}"/> and provides additional methods for cache management,
    /// including thread-safe operations for adding, updating, retrieving, and removing cache entries.
    /// Cache entries include metadata such as last access time and permanence configuration.
    /// Note that the cache size is managed on a "best-effort basis."
    /// </remarks>
    public class InMemoryCache<T> : IInMemoryCache<T>, IDisposable where T : class
    {
        /// <summary>
        /// Cleared on disposal. OnEvictAsync treats a null value as nothing to call.
        /// </summary>
        private PostEvictionCallback<T> _postEvictionCallback;

        /// <summary>
        /// A single-count semaphore used as an async lock. It is not reentrant, so a factory or
        /// update callback that calls back into this cache while it runs would wait forever.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new(1, 1);
        /// <summary>
        /// Not a concurrent collection. Every read and change happens while the semaphore is held.
        /// </summary>
        private readonly Dictionary<object, CacheEntry> _cacheEntries = new();

        private readonly int _sizeLimit;
        private readonly ISystemClock _systemClock = new SystemClock();

        /// <summary>
        /// Slack above the size limit: eviction waits until the count reaches sizeLimit + 50, then
        /// trims back toward sizeLimit. Trimming therefore runs in batches rather than on every
        /// insert.
        /// </summary>
        private const int AdditionalCount = 50;
        /// <summary>
        /// Bumped on every touch. It breaks ties between entries whose LastAccessed timestamps are
        /// equal.
        /// </summary>
        private ulong _counter;
        private bool _disposed;

        /// <summary>
        /// Represents an implementation of an in-memory cache with size-based eviction logic.
        /// Allows configurable size limits and asynchronous operations for cache entry management.
        /// </summary>
        public InMemoryCache(int sizeLimit, PostEvictionCallback<T> postEvictionCallback)
        {
            // Zero is allowed, and the cache then trims once it holds 50 entries.
            if (sizeLimit < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sizeLimit), sizeLimit, "sizeLimit must be non-negative.");
            }

            _postEvictionCallback = postEvictionCallback ?? throw new ArgumentNullException(nameof(postEvictionCallback));
            _sizeLimit = sizeLimit;
        }

        /// <summary>
        /// Finalizer to safeguard disposal of resources if <see cref="Dispose()"/> is not explicitly called.
        /// Ensures cleanup of managed resources during garbage collection.
        /// </summary>
        ~InMemoryCache()
        {
            // From the finalizer only the flag is set; the semaphore and the dictionary are
            // managed objects and are left alone.
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by the <see cref="InMemoryCache{T}"/> instance.
        /// Ensures proper cleanup of semaphores and clearing of cache entries.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer adds nothing once managed cleanup has run.
            GC.SuppressFinalize(this);
        }

        /// <param name="disposing">Indicates whether the method call comes from a Dispose method (true) or a finalizer (false).</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless.
            if (_disposed)
            {
                return;
            }

            // Set before waiting for the lock, so calls already queued on the semaphore see it
            // once they acquire the lock and throw ObjectDisposedException.
            _disposed = true;

            if (!disposing)
            {
                return;
            }

            try
            {
                // A synchronous wait: it blocks the calling thread until any running operation,
                // including its factory or callbacks, finishes.
                _semaphore.Wait();
                _postEvictionCallback = null;
                _cacheEntries.Clear();
            }
            finally
            {
                _semaphore.Release();
                _semaphore.Dispose();
            }
        }

        /// <inheritdoc />
        public Task<ICacheEntry<T>> GetOrCreateAsync(object key,
            ICacheEntryConfiguration configuration,
            Func<object, ICacheEntryConfiguration, Task<T>> objectFactory)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (objectFactory == null)
            {
                throw new ArgumentNullException(nameof(objectFactory));
            }

            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Arguments are checked eagerly, so bad input throws at the call rather than inside
            // the returned task.
            return GetOrCreateWithLockAsync(key, configuration, objectFactory);
        }

        private async Task<ICacheEntry<T>> GetOrCreateWithLockAsync(object key,
            ICacheEntryConfiguration configuration,
            Func<object, ICacheEntryConfiguration, Task<T>> objectFactory)
        {
            try
            {
                await _semaphore.WaitAsync().ConfigureAwait(false);

                // Checked again after the lock is acquired, because Dispose may have run while
                // this call was waiting.
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                return await GetOrCreateCoreAsync(key, configuration, objectFactory).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private async Task<ICacheEntry<T>> GetOrCreateCoreAsync(object key,
            ICacheEntryConfiguration configuration,
            Func<object, ICacheEntryConfiguration, Task<T>> objectFactory)
        {
            // A hit applies the given configuration, which can switch the entry between permanent
            // and temporary, and refreshes its access order. The factory is not called.
            if (_cacheEntries.TryGetValue(key, out var cacheEntry))
            {
                return ConfigureCacheEntry(cacheEntry, configuration);
            }

            // Example: with sizeLimit 100, trimming starts at 150 entries and removes up to 50 of
            // the least recently used temporary entries. The new entry is then added, leaving
            // about 101.
            if (_cacheEntries.Count >= _sizeLimit + AdditionalCount)
            {
                await RemoveOldestEntriesCoreAsync().ConfigureAwait(false);
            }

            // The factory runs under the lock. If it throws, nothing is added and the exception
            // reaches the caller.
            var result = await objectFactory(key, configuration).ConfigureAwait(false);
            cacheEntry = new CacheEntry(key, result);
            cacheEntry = ConfigureCacheEntry(cacheEntry, configuration);
            // Add cannot hit a duplicate key here, because the key was just checked under the same
            // lock.
            _cacheEntries.Add(key, cacheEntry);

            return cacheEntry;
        }

        private CacheEntry ConfigureCacheEntry(CacheEntry cacheEntry, ICacheEntryConfiguration? configuration)
        {
            if (configuration != null)
            {
                // Null leaves the flag unchanged. New entries start with IsPermanent false, so
                // they stay temporary unless configured otherwise.
                if (configuration.IsPermanent.HasValue)
                {
                    cacheEntry.IsPermanent = configuration.IsPermanent.Value;
                }
            }

            UpdateLastAccessed(cacheEntry);

            return cacheEntry;
        }

        private void UpdateLastAccessed(CacheEntry cacheEntry)
        {
            // Both values are written together, so an entry touched later always sorts after one
            // touched earlier, even within one clock tick.
            cacheEntry.LastAccessed = _systemClock.UtcNow;
            cacheEntry.Counter = ++_counter;
        }

        private Task OnEvictAsync(CacheEntry cacheEntry)
        {
            // Returns a completed task when no callback is set, as after Dispose.
            return _postEvictionCallback?.Invoke(cacheEntry) ?? Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task<ICacheEntry<T>> TryGetAndUpdateAsync(object key, Func<ICacheEntryConfiguration, ICacheEntry<T>, Task> updateCallback)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Unlike GetOrCreateAsync, updateCallback is not checked here; a null callback just
            // refreshes the entry's access order.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            return TryGetAndUpdateWithLockAsync(key, updateCallback);
        }

        private async Task<ICacheEntry<T>> TryGetAndUpdateWithLockAsync(object key,
            Func<ICacheEntryConfiguration?, ICacheEntry<T>, Task>? updateCallback)
        {
            try
            {
                await _semaphore.WaitAsync().ConfigureAwait(false);

                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                return await TryGetAndUpdateCoreAsync(key, updateCallback).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private async Task<ICacheEntry<T>?> TryGetAndUpdateCoreAsync(object key,
            Func<ICacheEntryConfiguration?, ICacheEntry<T>, Task>? updateCallback)
        {
            if (!_cacheEntries.TryGetValue(key, out var cacheEntry))
            {
                // A missing key yields null rather than an exception.
                return null;
            }

            return await ExecuteUpdateAsync(cacheEntry, updateCallback).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task<bool> TryUpdateAsync(object key, Func<ICacheEntryConfiguration, ICacheEntry<T>, Task> updateCallback)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            return TryUpdateWithLockAsync(key, updateCallback);
        }

        private async Task<bool> TryUpdateWithLockAsync(object key,
            Func<ICacheEntryConfiguration?, ICacheEntry<T>, Task>? updateCallback)
        {
            try
            {
                await _semaphore.WaitAsync().ConfigureAwait(false);

                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                return await TryUpdateCoreAsync(key, updateCallback).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private async Task<bool> TryUpdateCoreAsync(object key, Func<ICacheEntryConfiguration?, ICacheEntry<T>, Task>? updateCallback)
        {
            if (!_cacheEntries.TryGetValue(key, out var cacheEntry))
            {
                return false;
            }

            // True means only that the key existed; the callback's own outcome is not reflected in
            // the result.
            await ExecuteUpdateAsync(cacheEntry, updateCallback).ConfigureAwait(false);
            return true;
        }

        private async Task<CacheEntry> ExecuteUpdateAsync(CacheEntry cacheEntry,
            Func<ICacheEntryConfiguration, ICacheEntry<T>, Task>? updateCallback)
        {
            // Each update gets a fresh configuration with IsPermanent null, so permanence changes
            // only if the callback calls MarkAsPermanent or MarkAsTemporary.
            var configuration = CacheEntryConfiguration.CreateDefault();
            if (updateCallback != null)
            {
                await updateCallback(configuration, cacheEntry).ConfigureAwait(false);
            }

            // Applied even without a callback, so every update also counts as an access for
            // eviction order.
            return ConfigureCacheEntry(cacheEntry, configuration);
        }

        /// <inheritdoc />
        public Task<bool> TryUpdateByFilterAsync(Func<ICacheEntry<T>, bool>? filter, Func<ICacheEntryConfiguration, ICacheEntry<T>, Task> updateCallback)
        {
            // Here filter may be null, which selects every entry.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            return TryUpdateByFilterWithLockAsync(filter, updateCallback);
        }

        private async Task<bool> TryUpdateByFilterWithLockAsync(Func<ICacheEntry<T>, bool>? filter,
            Func<ICacheEntryConfiguration?, ICacheEntry<T>, Task>? updateCallback)
        {
            try
            {
                await _semaphore.WaitAsync().ConfigureAwait(false);

                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                return await TryUpdateByFilterCoreAsync(filter, updateCallback).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private async Task<bool> TryUpdateByFilterCoreAsync(Func<ICacheEntry<T>, bool>? filter,
            Func<ICacheEntryConfiguration?, ICacheEntry<T>, Task>? updateCallback)
        {
            // A lazy query over the live dictionary: the filter runs as the loop advances, so the
            // dictionary must not change while callbacks are awaited. The held lock keeps other
            // callers out.
            IEnumerable<ICacheEntry<T>> query = _cacheEntries.Values.OfType<ICacheEntry<T>>();
            if (filter != null)
            {
                query = query.Where(filter);
            }

            bool atLeasOneWasUpdated = false;

            // Every stored value is a CacheEntry, so the cast back cannot fail.
            foreach (var cacheEntry in query.Cast<CacheEntry>())
            {
                await ExecuteUpdateAsync(cacheEntry, updateCallback).ConfigureAwait(false);
                atLeasOneWasUpdated = true;
            }

            // False for an empty cache or when the filter matches nothing. A null filter updates
            // every entry.
            return atLeasOneWasUpdated;
        }

        /// <inheritdoc />
        public Task<IList<ICacheEntry<T>>> GetByFilterAndUpdateAsync(Func<ICacheEntry<T>, bool>? filter,
            Func<ICacheEntryConfiguration, ICacheEntry<T>, Task>? updateCallback)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            return GetByFilterWithLockAsync(filter, updateCallback);
        }

        private async Task<IList<ICacheEntry<T>>> GetByFilterWithLockAsync(Func<ICacheEntry<T>, bool>? filter,
            Func<ICacheEntryConfiguration, ICacheEntry<T>, Task>? updateCallback)
        {
            try
            {
                await _semaphore.WaitAsync().ConfigureAwait(false);

                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                return await GetByFilterCoreAsync(filter, updateCallback).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private async Task<IList<ICacheEntry<T>>> GetByFilterCoreAsync(Func<ICacheEntry<T>, bool>? filter,
            Func<ICacheEntryConfiguration, ICacheEntry<T>, Task>? updateCallback)
        {
            var result = new List<ICacheEntry<T>>();
            IEnumerable<ICacheEntry<T>> query = _cacheEntries.Values.OfType<ICacheEntry<T>>();
            if (filter != null)
            {
                query = query.Where(filter);
            }
            else
            {
                // With no filter, every entry is returned, so the list is sized for all of them up
                // front.
                result.Capacity = _cacheEntries.Values.Count;
            }

            foreach (var cacheEntry in query.Cast<CacheEntry>())
            {
                var updatedCacheEntry = await ExecuteUpdateAsync(cacheEntry, updateCallback).ConfigureAwait(false);
                result.Add(updatedCacheEntry);
            }

            return result;
        }

        /// <inheritdoc />
        public Task RemoveAsync(object key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            return RemoveWithLockAsync(key);
        }

        private async Task RemoveWithLockAsync(object key)
        {
            try
            {
                await _semaphore.WaitAsync().ConfigureAwait(false);

                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                RemoveCore(key);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public Task RemoveByFilterAsync(Func<ICacheEntry<T>, bool> filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            return RemoveByFilterWithLockAsync(filter);
        }

        private async Task RemoveByFilterWithLockAsync(Func<ICacheEntry<T>, bool> filter)
        {
            try
            {
                await _semaphore.WaitAsync().ConfigureAwait(false);

                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                // Keys are copied into an array first, because removing from the dictionary while
                // enumerating its values would throw.
                var keysToRemove = _cacheEntries.Values
                    .Where(filter)
                    .Select(e => e.Key)
                    .ToArray();

                foreach (var key in keysToRemove)
                {
                    RemoveCore(key);
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Removal does not invoke the post-eviction callback; only size-based eviction does.
        /// </summary>
        private void RemoveCore(object key)
        {
            _cacheEntries.Remove(key);
        }

        /// <inheritdoc />
        public Task ClearAsync()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            return ClearWithLockAsync();
        }

        private async Task ClearWithLockAsync()
        {
            try
            {
                await _semaphore.WaitAsync().ConfigureAwait(false);

                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                // Drops all entries without calling the post-eviction callback for any of them.
                _cacheEntries.Clear();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private async Task RemoveOldestEntriesCoreAsync()
        {
            // Remove items up to the size limit (best effort)
            var itemsToRemoveCount = _cacheEntries.Count - _sizeLimit;
            if (itemsToRemoveCount <= 0)
            {
                return;
            }

            var comparer = new CacheEntryComparer();
            var orderedEntries = new List<CacheEntry>(itemsToRemoveCount);
            // Permanent entries are never chosen. When many entries are permanent, fewer than
            // itemsToRemoveCount are removed and the cache stays above its limit.
            orderedEntries.AddRange(_cacheEntries.Values
                .Where(e => !e.IsPermanent)
                .OrderBy(e => e, comparer)
                .Take(itemsToRemoveCount));

            foreach (var cacheEntry in orderedEntries)
            {
                // Each entry is removed before its callback is awaited. If a callback throws, the
                // remaining entries stay cached and the exception leaves GetOrCreateAsync before
                // the factory runs.
                _cacheEntries.Remove(cacheEntry.Key);
                await OnEvictAsync(cacheEntry).ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        private sealed class CacheEntry : ICacheEntry<T>
        {
            /// <summary>
            /// Value is fixed at creation; updates can change only the access data and permanence.
            /// </summary>
            public CacheEntry(object key, T value)
            {
                Key = key;
                Value = value;
            }

            /// <inheritdoc />
            public object Key { get; }

            /// <inheritdoc />
            public T Value { get; }

            /// <inheritdoc />
            public DateTimeOffset LastAccessed { get; set; }

            /// <inheritdoc />
            public ulong Counter { get; set; }

            /// <inheritdoc />
            public bool IsPermanent { get; set; }
        }

        /// <summary>
        /// Compare entries by LastAccessed, Counter
        /// </summary>
        private sealed class CacheEntryComparer : IComparer<CacheEntry>
        {
            /// <inheritdoc />
            public int Compare(CacheEntry? x, CacheEntry? y)
            {
                // Covers the case where both arguments are null. Otherwise both are taken as
                // non-null, which holds for entries drawn from the dictionary.
                if (ReferenceEquals(x, y))
                {
                    return 0;
                }

                // Ascending order, so the least recently accessed entry sorts first and is evicted
                // first.
                var result = x!.LastAccessed.CompareTo(y!.LastAccessed);
                if (result != 0)
                {
                    return result;
                }

                // Counters come from one rising sequence and every entry is touched on creation,
                // so two distinct entries never compare equal.
                return x.Counter.CompareTo(y.Counter);
            }
        }
    }
}
