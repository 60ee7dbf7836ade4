/*
 * Replaces non-binding text in objects of one model type, and finds the targets whose stored value
 * no longer matches what the search recorded. Replacement sends one patch per target to the
 * subclass's service in a single call. The consistency check groups the targets so that each group
 * uses one source info provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.BindingSystem;

namespace Domain.Core.CrossReferenceManagement
{
    internal abstract class NonBindingReplacerBase<TModel> : NonBindingReplacerBase where TModel : class
    {
        protected NonBindingReplacerBase(StoreInfo storeInfo,
                                         ISourceInfoProviderFactory sourceInfoProviderFactory,
                                         IServiceFactory serviceFactory)
            : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        {
        }

        /// <summary>
        /// Returns the number of patches built, which equals the count of TargetInfo entries. An
        /// empty TargetInfo still calls ApplyPatchesAsync with an empty list and returns 0.
        /// </summary>
        public override async Task<int> ReplaceAsync(NonBindingReplaceInfo replaceInfo)
        {
            var patchFactory = new PatchFactory();
            var patches = new List<IPatch<TModel>>();
            foreach (var refInfo in replaceInfo.TargetInfo)
            {
                var patch = patchFactory.CreatePatch<TModel>(refInfo.TargetId);
                patch.Replace(refInfo.TargetPropertyName, replaceInfo.ReplaceText);
                patches.Add(patch);
            }
            await GetService().ApplyPatchesAsync(patches).ConfigureAwait(false);

            return patches.Count;
        }

        public override async IAsyncEnumerable<IReferenceItem> GetInconsistentItems(NonBindingReplaceInfo replaceInfo)
        {
            var targetGroup = replaceInfo.TargetInfo.GroupBy(i => CreateGroupKey(i));
            foreach (var group in targetGroup)
            {
                var sourceInfoProvider = GetSourceInfoProvider(group.Key.objType, group.Key.id);

                foreach (var targetReferenceItem in group)
                {
                    var list = await sourceInfoProvider.GetPropertyValuesAsync(
                        new[] { targetReferenceItem.TargetId }).ConfigureAwait(false);
                    // An empty result means nothing is stored under the target id, so the item is
                    // reported.
                    if (list.Count == 0)
                    {
                        yield return targetReferenceItem;
                        continue;
                    }

                    // A missing property reads as an empty string. For example, a SourcePath of
                    // "Tank1" against a stored "Tank2" yields the item, while equal strings skip
                    // it.
                    if (list.First().GetPropertyValueOrDefault<string>(targetReferenceItem.TargetPropertyName, string.Empty)
                        != targetReferenceItem.SourcePath)
                    {
                        yield return targetReferenceItem;
                    }
                }
            }
        }

        protected abstract IServiceBase GetService();

        /// <summary>
        /// Enum.Parse throws on a TargetType that names no ObjectType. The four listed screen types
        /// key on their own TargetId. Other screen element types key on their first parent id, and
        /// First throws if ParentIds is empty. Each remaining type gets one key with a null id, so
        /// one provider serves all items of that type.
        /// </summary>
        private static (ObjectType objType, Guid? id) CreateGroupKey(IReferenceItem referenceItem)
        {
            var objType = (ObjectType)Enum.Parse(typeof(ObjectType), referenceItem.TargetType);
            if (objType == ObjectType.ScreenElement || objType == ObjectType.ScreenButton ||
                objType == ObjectType.ScreenSymbol || objType == ObjectType.ScreenStage)
            {
                return (objType, referenceItem.TargetId);
            }
            else if(objType.IsScreenElementType())
            {
                return (objType, referenceItem.ParentIds.First());
            }

            return (objType, null);
        }
    }
}
