/*
 * Replaces binding references through a binding service built for the store named in each replace
 * info, then optionally clears extra info from the script sections of screens whose text objects
 * had edited bindings. It returns how many binding properties were edited. It can also list the
 * target entries whose bindings do not yet match their target, and check whether a binding source
 * of a given type exists. Each call builds fresh services from the two factories, so nothing is
 * carried between calls.
 */
using Bellero.Shared.Extensions;

using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Scripting;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CrossReferenceManagement
{
    internal class BindingReplacer :
        ICrossReferenceReplacer<BindingReplaceInfo>, ICrossReferenceReplacer
    {
        private readonly IBindingServiceFactory _bindingServiceFactory;
        private readonly IScriptBlockServiceFactory _scriptBlockServiceFactory;

        public BindingReplacer(
            IBindingServiceFactory bindingServiceFactory,
            IScriptBlockServiceFactory scriptBlockServiceFactory)
        {
            _bindingServiceFactory = bindingServiceFactory ?? throw new ArgumentNullException(nameof(bindingServiceFactory));
            _scriptBlockServiceFactory = scriptBlockServiceFactory ?? throw new ArgumentNullException(nameof(scriptBlockServiceFactory));
        }

        public async Task<int> ReplaceAsync(
            ReplaceInfoBase replaceInfo,
            ReplaceAdditionalOption replaceAdditionalOption)
        {
            // A replace info that is not a BindingReplaceInfoBase throws ArgumentNullException,
            // but only after the service has been created from its StoreInfo.
            var bindings = await _bindingServiceFactory.CreateBindingService(replaceInfo.StoreInfo)
                .ReplaceBindingsAsync(replaceInfo as BindingReplaceInfoBase ?? throw new ArgumentNullException(nameof(replaceInfo)), CancellationToken.None)
                .ConfigureAwait(false);

            if (replaceAdditionalOption.RemoveTextScript)
            {
                await RemoveTextScriptsAsync(bindings).ConfigureAwait(false);
            }

            // Adds up the property full names of every edited change, and a result with no edited
            // changes counts as 0; for example, edited changes with 2 and 3 names give 5.
            return bindings.Sum(x =>
                x.GetChanges(ChangeType.Edited)?.Sum(y => y.PropertyFullNames.Count) ?? 0);
        }

        private async Task RemoveTextScriptsAsync(BindingChangeResult bindingChanges)
        {
            foreach (var changeInfo in bindingChanges)
            {
                // The script service is obtained per screen, so changes without a screen id are
                // skipped.
                if (changeInfo.ScreenUniqueId.HasValue)
                {
                    var bindingIds = changeInfo.GetChanges(ChangeType.Edited)?
                        .Where(x => x.ObjectType == ObjectType.Text)
                        .Select(x => x.ObjectId)
                        .ToArray();

                    // Only edited text objects are passed on, and the service is not called when
                    // there are none.
                    if (bindingIds is not null && bindingIds.Any())
                    {
                        await _scriptBlockServiceFactory.GetService(changeInfo.ScreenUniqueId.Value, changeInfo.StoreInfo)
                            .RemoveExtraInfoFromSectionsAsync(bindingIds, default(CancellationToken))
                            .ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Yields nothing for a replace info of any other type.
        /// </summary>
        public async IAsyncEnumerable<IReferenceItem> GetInconsistentItems(ReplaceInfoBase replaceInfo)
        {
            if (replaceInfo is not BindingReplaceInfoBase bindingReplaceInfo)
            {
                yield break;
            }

            await foreach (var binding in _bindingServiceFactory.CreateBindingService(replaceInfo.StoreInfo)
                .GetBindingsByBindingIds(bindingReplaceInfo.BindingIds, default(CancellationToken)).ConfigureAwait(false))
            {
                // When no target entry has this binding id, targetInfo is null, the comparisons
                // below are made against null, and a null item may be yielded.
                var targetInfo = bindingReplaceInfo.TargetInfo.FirstOrDefault(x => x?.BindingId == binding.Id);

                if (bindingReplaceInfo is BindingReplaceInfo)
                {
                    var hasSameBindingText = binding.BindingText == targetInfo?.SourcePath;
                    // A pivot column matches when the object name of its first source equals the
                    // part of SourcePath before the first colon; for example, "A:B" is compared as
                    // "A".
                    var isSamePivotColumnBindingText = binding.Type == BindingType.PivotColumn
                        && binding.BindingSources[0].ObjectFullName == targetInfo?.SourcePath.Split(':')[0];

                    if (hasSameBindingText || isSamePivotColumnBindingText)
                    {
                        continue;
                    }
                }
                else if (bindingReplaceInfo is BindingConverterReplaceInfo
                    && binding.ConverterName == targetInfo?.SourcePath)
                {
                    continue;
                }

                // Bindings that already match their target are skipped above, so only entries
                // still needing replacement reach this line.
                yield return targetInfo;
            }
        }

        public Task<bool> DoesBindingSourceExist(
            ReplaceInfoBase replaceInfo,
            BindingType sourceBindingType)
            => _bindingServiceFactory.CreateBindingService(replaceInfo.StoreInfo)
                .DoesBindingSourceExist(replaceInfo.Cast<BindingReplaceInfoBase>(), sourceBindingType, CancellationToken.None);
    }
}
