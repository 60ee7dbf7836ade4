/*
 * Sets a new integer security level on targets found by a search. It patches and saves each target
 * one at a time through the target service, and returns the sum of the counts the service reports.
 */
namespace Domain.Core.CrossReferenceManagement;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;
using Domain.Core.UserManagement;

internal class TargetSecurityLevelReplacer : NonBindingReplacerBase<Target>
{
    public TargetSecurityLevelReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IServiceFactory serviceFactory)
        : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
    {
    }

    protected override ObjectType ObjectType => ObjectType.Target;

    public override async Task<int> ReplaceAsync(NonBindingReplaceInfo replaceInfo)
    {
        var patchFactory = new PatchFactory();
        var counter = 0;

        foreach (var referenceInfo in replaceInfo.TargetInfo)
        {
            var patch = patchFactory.CreatePatch<Target>(referenceInfo.TargetId);
            // Convert.ToInt32 uses the current culture; null text gives 0, and non-numeric text
            // throws FormatException on the first item.
            patch.Replace(referenceInfo.TargetPropertyName, Convert.ToInt32(replaceInfo.ReplaceText));
            // The service is fetched again for each item, and the patch is applied without
            // cancellation.
            var result = await this.ServiceFactory.GetService<ITargetService>().ApplyPatchAsync(patch, CancellationToken.None).ConfigureAwait(false);
            Interlocked.Add(ref counter, result.Count);
        }

        return counter;
    }

    protected override IServiceBase GetService()
    {
        return null;
    }
}
