/*
 * Replaces non-binding references held by converters. It builds one patch per target and applies
 * them all in a single call to the converter service, which is scoped to this replacer's store.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.CrossReferenceManagement
{
    internal class ConverterNonBindingReplacer : NonBindingReplacerBase<Converter>
    {
        protected override ObjectType ObjectType => ObjectType.Converter;

        protected override IServiceBase GetService()
        {
            // Unlike the alarm and recipe replacers, this one passes StoreInfo so the service
            // works on this store.
            return ServiceFactory.GetService<IConverterService>(StoreInfo);
        }

        public ConverterNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        {
        }

        /// <summary>
        /// Each target yields a patch that writes ReplaceText at its TargetPath on the converter
        /// with its TargetId. The result is the number of patches built, taken from the list and
        /// not from the service. For example, three targets return 3.
        /// </summary>
        public override async Task<int> ReplaceAsync(NonBindingReplaceInfo replaceInfo)
        {
            PatchFactory patchFactory = new PatchFactory();
            List<IPatch<Converter>> patches = new List<IPatch<Converter>>();

            foreach (var referenceInfo in replaceInfo.TargetInfo)
            {
                IPatch<Converter> patch = patchFactory.CreatePatch<Converter>(referenceInfo.TargetId);
                patch.Replace(referenceInfo.TargetPath, replaceInfo.ReplaceText);
                patches.Add(patch);
            }
            await GetService().ApplyPatchesAsync(patches).ConfigureAwait(false);
            return patches.Count;
        }
    }
}
