/*
 * Replaces non-binding references on the system numeric keypad. Each target gets a patch that
 * writes ReplaceText into its TargetPropertyName. The patches go to the store-scoped screen design
 * service, tagged with the SystemNumericKeypad object type so the service knows which kind of
 * object it is patching.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.CrossReferenceManagement
{
    internal class SystemNumericKeypadNonBindingReplacer : NonBindingReplacerBase<PropertyObject>
    {
        protected override ObjectType ObjectType => ObjectType.SystemNumericKeypad;

        /// <summary>
        /// No service is returned here, because ReplaceAsync asks the factory for the screen design
        /// service directly.
        /// </summary>
        protected override IServiceBase GetService()
        {
            return null;
        }

        public SystemNumericKeypadNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        {
        }

        public override async Task<int> ReplaceAsync(NonBindingReplaceInfo replaceInfo)
        {
            PatchFactory patchFactory = new PatchFactory();
            List<IPatch<PropertyObject>> patches = new List<IPatch<PropertyObject>>();
            foreach (var referenceInfo in replaceInfo.TargetInfo)
            {
                IPatch<PropertyObject> patch = patchFactory.CreatePatch<PropertyObject>(referenceInfo.TargetId);
                patch.Replace(referenceInfo.TargetPropertyName, replaceInfo.ReplaceText);
                patches.Add(patch);
                await ServiceFactory.GetService<IScreenDesignService>(StoreInfo).ApplyPatchesAsync(patches, ObjectType.SystemNumericKeypad).ConfigureAwait(false);
            }
            // Returns the number of targets, since each target has exactly one patch. No count is
            // taken from the service.
            return patches.Count;
        }
    }
}
