/*
 * Entry point for replacing non-binding references. ReplaceDataOrganizer splits the targets of a
 * NonBindingReplaceInfo into batches, NonBindingReplacerFactory supplies a replacer for each
 * batch, and that replacer runs on the batch. Batches with no replacer are skipped. ReplaceAsync
 * and GetInconsistentItems both hand a batch over by overwriting TargetInfo on the caller's info
 * object, so after a run it holds the last batch handled. DoesBindingSourceExist returns true in
 * every case.
 */
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CrossReferenceManagement
{
    public class NonBindingReplacer : ICrossReferenceReplacer<NonBindingReplaceInfo>, ICrossReferenceReplacer
    {
        protected IServiceFactory ServiceFactory;
        private readonly ReplaceDataOrganizer _replaceDataOrganizer;
        protected ISourceInfoProviderFactory SourceInfoProviderFactory;
        private readonly NonBindingReplacerFactory _nonBindingReplacerFactory;

        /// <summary>
        /// The replacer factory receives the same service factory and source-info factory that this
        /// class keeps.
        /// </summary>
        public NonBindingReplacer(IServiceFactory serviceFactory, ISourceInfoProviderFactory sourceInfoProviderFactory)
        {
            ServiceFactory = serviceFactory;
            _nonBindingReplacerFactory = new NonBindingReplacerFactory(ServiceFactory, sourceInfoProviderFactory);
            SourceInfoProviderFactory = sourceInfoProviderFactory;
            _replaceDataOrganizer = new ReplaceDataOrganizer();
        }

        public async Task<int> ReplaceAsync(ReplaceInfoBase replaceInfo, ReplaceAdditionalOption replaceAdditionalOption)
        {
            if (replaceInfo == null) throw new ArgumentNullException(nameof(replaceInfo));
            int count = 0;
            // Any other info type skips the loop and returns 0.
            if (replaceInfo is NonBindingReplaceInfo nonBindingReplaceInfo)
            {
                var actualReplacers =
                    _replaceDataOrganizer.GetOrganizedDataCollection(nonBindingReplaceInfo.TargetInfo);
                foreach (var data in actualReplacers)
                {
                    // The replacer is chosen from the batch, the store and the source type of the
                    // request.
                    var replacer = _nonBindingReplacerFactory.GetReplacers(data, replaceInfo.StoreInfo,
                        nonBindingReplaceInfo.SourceType);

                    if (replacer != null)
                    {
                        // TargetInfo must be set before the call because the chosen replacer reads
                        // its targets from the info object it receives.
                        nonBindingReplaceInfo.TargetInfo = data.Data.ToList();
                        await replacer.ReplaceAsync(nonBindingReplaceInfo).ConfigureAwait(false);
                        // Adds the batch size, not the count the replacer returns. For example,
                        // batches of 2 and 3 targets give 5.
                        Interlocked.Add(ref count, nonBindingReplaceInfo.TargetInfo.Count);
                    }
                }
            }
            return count;
        }

        public IAsyncEnumerable<IReferenceItem> GetInconsistentItems(ReplaceInfoBase replaceInfo)
        {
            if (replaceInfo == null) throw new ArgumentNullException(nameof(replaceInfo));

            if (replaceInfo is NonBindingReplaceInfo nonBindingReplaceInfo)
            {
                // The batches are organized at call time, but replacer lookup and the TargetInfo
                // overwrite happen only while the caller enumerates the returned sequence.
                var actualReplacers =
                    _replaceDataOrganizer.GetOrganizedDataCollection(nonBindingReplaceInfo.TargetInfo);
                // Every organized batch is examined in turn; batches with no matching replacer are
                // skipped.
                return GetInconsistentItemsOfBatches();

                async IAsyncEnumerable<IReferenceItem> GetInconsistentItemsOfBatches()
                {
                    foreach (var data in actualReplacers)
                    {
                        var replacer = _nonBindingReplacerFactory.GetReplacers(data, replaceInfo.StoreInfo,
                            nonBindingReplaceInfo.SourceType);
                        if (replacer == null) continue;

                        nonBindingReplaceInfo.TargetInfo = data.Data.ToList();
                        await foreach (var item in replacer.GetInconsistentItems(nonBindingReplaceInfo).ConfigureAwait(false))
                            yield return item;
                    }
                }
            }

            // Returns null, not an empty sequence, when the info is not non-binding.
            return null;
        }

        /// <summary>
        /// Both arguments are ignored.
        /// </summary>
        public Task<bool> DoesBindingSourceExist(ReplaceInfoBase replaceInfo, BindingType sourceBindingType)
        {
            return Task.FromResult(true);
        }
    }
}
