/*
 * Hands out validation contexts per store, keyed by store type and store id, with reference
 * counting so one context is shared by every open handle for the same store. CreateShared
 * registers or reuses a context and returns a handle, GetShared reads the registered context, and
 * CreateDefault reuses it or builds an unregistered one. The registry and its lock are static, so
 * all factory instances and every handle's Dispose work on the same state. A store's context stays
 * registered only while at least one handle from CreateShared is undisposed, so GetShared for that
 * store works only between a CreateShared call and the last matching Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    internal class ValidationContextFactory : IValidationContextFactory
    {
        private readonly IDomainServiceProvider _domainServiceProvider;
        /// <summary>
        /// Static, so entries survive across factory instances; the key ignores every other part of
        /// StoreInfo, so two StoreInfo objects with equal type and id share one entry.
        /// </summary>
        private static readonly Dictionary<(StoreType, Guid), Entry> SharedContexts = new();
        /// <summary>
        /// Guards both the dictionary and each entry's UsageCounter, including the decrement done
        /// by SharedContext.Dispose.
        /// </summary>
        private static readonly ReaderWriterLockSlim Lock = new();

        public ValidationContextFactory(IDomainServiceProvider domainServiceProvider)
        {
            _domainServiceProvider = domainServiceProvider ?? throw new ArgumentNullException(nameof(domainServiceProvider));
        }

        public ISharedContext CreateShared(StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw Exceptions.ArgumentNull(nameof(storeInfo));
            }

            return CreateCore(storeInfo);
        }

        /// <summary>
        /// Takes the write lock because it may insert and always increments. Example: two calls for
        /// the same store create one context, leave UsageCounter at 2 and return two handles over
        /// that same context.
        /// </summary>
        private ISharedContext CreateCore(StoreInfo storeInfo)
        {
            try
            {
                Lock.EnterWriteLock();

                var key = (storeInfo.StoreType, storeInfo.StoreId);
                if (!SharedContexts.TryGetValue(key, out var entry))
                {
                    // Created while the write lock is held, so concurrent first calls for a store
                    // cannot create two contexts.
                    entry = new Entry(_domainServiceProvider.CreateInstance<ValidationContext>(storeInfo));
                    SharedContexts.Add(key, entry);
                }

                entry.UsageCounter++;

                // Each call returns a new handle, and each handle releases exactly one count when
                // disposed.
                return new SharedContext(entry.Context, storeInfo);
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        public IValidationContext GetShared(StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw Exceptions.ArgumentNull(nameof(storeInfo));
            }

            return GetSharedCore(storeInfo);
        }

        /// <summary>
        /// Only reads, so a read lock is enough; the exception is thrown after the lock is released
        /// when no CreateShared handle for the store is open.
        /// </summary>
        private static IValidationContext GetSharedCore(StoreInfo storeInfo)
        {
            try
            {
                Lock.EnterReadLock();

                var key = (storeInfo.StoreType, storeInfo.StoreId);
                if (SharedContexts.TryGetValue(key, out var entry))
                {
                    return entry.Context;
                }
            }
            finally
            {
                Lock.ExitReadLock();
            }

            throw Exceptions.InvalidOperation("Shared context not initialized.");
        }

        public IValidationContext CreateDefault(StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw Exceptions.ArgumentNull(nameof(storeInfo));
            }

            return CreateDefaultCore(storeInfo);
        }

        /// <summary>
        /// Returns the registered context if a shared handle is live; otherwise the new instance is
        /// neither registered nor counted, so later GetShared calls cannot see it.
        /// </summary>
        private IValidationContext CreateDefaultCore(StoreInfo storeInfo)
        {
            try
            {
                Lock.EnterReadLock();

                var key = (storeInfo.StoreType, storeInfo.StoreId);
                return SharedContexts.TryGetValue(key, out var entry)
                    ? entry.Context
                    : _domainServiceProvider.CreateInstance<ValidationContext>(storeInfo);
            }
            finally
            {
                Lock.ExitReadLock();
            }
        }

        private sealed class Entry
        {
            public Entry(IValidationContext context)
            {
                Context = context;
            }

            public IValidationContext Context { get; }

            public int UsageCounter { get; set; }
        }

        private sealed class SharedContext : ISharedContext
        {
            private readonly StoreInfo    _storeInfo;
            /// <summary>
            /// Becomes non-zero on the first Dispose call.
            /// </summary>
            private          int          _isDisposed;

            public IValidationContext Current { get; }

            public SharedContext(IValidationContext context, StoreInfo storeInfo)
            {
                _storeInfo = storeInfo;
                Current    = context;
            }

            public void Dispose()
            {
                // The atomic increment lets only the first of repeated or concurrent Dispose calls
                // decrement the counter.
                if (Interlocked.Increment(ref _isDisposed) > 1)
                {
                    return;
                }

                try
                {
                    Lock.EnterWriteLock();

                    var key = (_storeInfo.StoreType, _storeInfo.StoreId);
                    if (!SharedContexts.TryGetValue(key, out var entry))
                    {
                        return;
                    }

                    entry.UsageCounter--;

                    // Removing the entry at zero makes later GetShared calls throw and makes the
                    // next CreateShared build a new context.
                    if (entry.UsageCounter == 0)
                    {
                        SharedContexts.Remove(key);
                    }
                }
                finally
                {
                    Lock.ExitWriteLock();
                }
            }
        }
    }
}
