/*
 * Replaces non-binding references in language texts. Each target's TargetPath is read as a
 * language table name, and all the names are resolved to ids with one lookup through the
 * store-scoped language service. Each language text then gets a patch whose path is the database
 * form of that table's unique id, with ReplaceText as the new value. Targets whose name does not
 * resolve get no patch.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.LanguageManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.CrossReferenceManagement
{
    internal class LanguageNonBindingReplacer : NonBindingReplacerBase<LanguageText>
    {
        protected override ObjectType ObjectType => ObjectType.LanguageText;

        /// <summary>
        /// The null check sits outside the async method so the exception is thrown at the call, not
        /// stored in the returned task.
        /// </summary>
        public override Task<int> ReplaceAsync(NonBindingReplaceInfo replaceInfo)
        {
            if (replaceInfo == null) throw new ArgumentNullException(nameof(replaceInfo));

            return ReplaceCoreAsync(replaceInfo);
        }

        private async Task<int> ReplaceCoreAsync(NonBindingReplaceInfo replaceInfo)
        {
            var serviceBase = GetService();
            // The set merges duplicate names, so each table name is looked up once.
            var idToNames = replaceInfo.TargetInfo.Select(i => i.TargetPath).ToHashedSet();

            // Results are keyed by name so that each target can find its table id in the loop
            // below.
            var idsByNames = await serviceBase.GetIdsByNamesAsync<LanguageTable>(idToNames).ToDictionaryAsync(n => n.Name)
                .ConfigureAwait(false);

            PatchFactory patchFactory = new PatchFactory();
            List<IPatch<LanguageText>> patches = new List<IPatch<LanguageText>>();
            foreach (var info in replaceInfo.TargetInfo)
            {
                string newDefinitionItemID = info.TargetPath;

                // A name the service did not return is skipped silently.
                if (idsByNames.TryGetValue(newDefinitionItemID, out NameIdPair? newIdPair))
                {
                    IPatch<LanguageText> patch = patchFactory.CreatePatch<LanguageText>(info.TargetId);
                    patch.Replace(Utils.ToDbString(newIdPair.UniqueId), replaceInfo.ReplaceText);
                    patches.Add(patch);
                }
            }

            await GetService().ApplyPatchesAsync(patches).ConfigureAwait(false);
            // Counts patches built, so it is below the target count when some names did not
            // resolve. For example, 4 targets with 1 unknown name return 3.
            return patches.Count;
        }

        protected override IServiceBase GetService()
        {
            return ServiceFactory.GetService<ILanguageService>(StoreInfo);
        }

        public LanguageNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        {
        }
    }
}
