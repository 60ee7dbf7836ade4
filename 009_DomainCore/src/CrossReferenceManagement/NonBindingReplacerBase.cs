/*
 * Non-generic base for the per-type non-binding replacers. It holds the store, the source-info
 * provider factory and the service factory given at construction, and declares the object type,
 * replace and inconsistency-check members each replacer supplies.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.CrossReferenceManagement
{
    internal abstract class NonBindingReplacerBase
    {
        protected abstract ObjectType ObjectType { get; }
        public abstract Task<int> ReplaceAsync(NonBindingReplaceInfo replaceInfo);
        public abstract IAsyncEnumerable<IReferenceItem>
            GetInconsistentItems(NonBindingReplaceInfo replaceInfo);
        /// <summary>
        /// Set once in the constructor and read-only afterwards. Subclasses use it to scope their
        /// services to the store.
        /// </summary>
        protected StoreInfo StoreInfo { get; }
        protected ISourceInfoProviderFactory SourceInfoProviderFactory { get; }
        protected IServiceFactory ServiceFactory { get; }

        protected NonBindingReplacerBase(StoreInfo storeInfo,
            ISourceInfoProviderFactory sourceInfoProviderFactory, IServiceFactory serviceFactory)
        {
            StoreInfo = storeInfo;
            SourceInfoProviderFactory = sourceInfoProviderFactory;
            ServiceFactory = serviceFactory;
        }

        /// <summary>
        /// Calls the factory with this replacer's store. screenUniqueId is passed on unchanged and
        /// is null unless given.
        /// </summary>
        protected virtual ISourceInfoProvider GetSourceInfoProvider(ObjectType objectType, Guid? screenUniqueId = null)
        {
            return SourceInfoProviderFactory.GetSourceInfoProvider(objectType, StoreInfo, screenUniqueId);
        }
    }
}
