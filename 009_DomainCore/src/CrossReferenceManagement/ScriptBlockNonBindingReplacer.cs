/*
 * Replaces non-binding references in script blocks one target at a time. Each target is patched
 * through a script service scoped to the store and to the target's first parent id.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.CrossReferenceManagement
{
    internal class ScriptBlockNonBindingReplacer : NonBindingReplacerBase<PropertyObject>
    {
        protected override ObjectType ObjectType => ObjectType.Block;

        /// <summary>
        /// No shared service exists here, because each target needs a script service for its own
        /// parent.
        /// </summary>
        protected override IServiceBase GetService()
        {
            return null;
        }

        public ScriptBlockNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        {
        }

        public override async Task<int> ReplaceAsync(NonBindingReplaceInfo replaceInfo)
        {
            PatchFactory patchFactory = new PatchFactory();
            int count = 0;
            foreach (var info in replaceInfo.TargetInfo)
            {
                // Each target gets its own patch and its own service call, so an exception stops
                // the loop after the earlier targets are already applied.
                IPatch<ScriptBlock> sbPatch = patchFactory.CreatePatch<ScriptBlock>(info.TargetId);
                sbPatch.Replace(info.TargetPropertyName, replaceInfo.ReplaceText);

                // FirstOrDefault passes the default id when ParentIds is empty, instead of
                // throwing.
                var scriptBlockService = ServiceFactory.GetService<IScriptService>(StoreInfo, info.ParentIds.FirstOrDefault());
                var sbChangeInfo = await scriptBlockService.ApplyPatchAsync(sbPatch).ConfigureAwait(false);

                // Sums the change counts the service reports, not the number of targets.
                count += sbChangeInfo.Count;
            }
            return count;
        }
    }
}
