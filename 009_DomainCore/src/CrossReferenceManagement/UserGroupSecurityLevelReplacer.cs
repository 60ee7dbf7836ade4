/*
 * Sets a new integer security level on user groups found by a search. It collects one patch per
 * reference item and applies them all in a single call to the user management service. It returns
 * the count that service reports, or 0 when it returns no result.
 */
namespace Domain.Core.CrossReferenceManagement;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.UserManagement;

internal class UserGroupSecurityLevelReplacer : NonBindingReplacerBase<UserGroup>
{
    public UserGroupSecurityLevelReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IServiceFactory serviceFactory)
        : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
    {
    }

    protected override ObjectType ObjectType => ObjectType.UserGroup;

    public override async Task<int> ReplaceAsync(NonBindingReplaceInfo replaceInfo)
    {
        var count = 0;
        var patchFactory = new PatchFactory();
        var patches = new List<IPatch<UserGroup>>();
        // Parsing uses invariant culture, so non-numeric text throws before any patch is built or
        // sent.
        var securityLevel = int.Parse(replaceInfo.ReplaceText, NumberStyles.Integer, NumberFormatInfo.InvariantInfo);
        foreach (var referenceInfo in replaceInfo.TargetInfo)
        {
            var patch = patchFactory.CreatePatch<UserGroup>(referenceInfo.TargetId);
            patch.Replace(referenceInfo.TargetPropertyName, securityLevel);
            patches.Add(patch);
        }

        // All patches go in one call; with no reference items, an empty list is still sent.
        var result = await this.GetService().ApplyPatchesAsync(patches).ConfigureAwait(false);
        if (result != null)
        {
            Interlocked.Add(ref count, result.Count);
        }

        return count;
    }

    /// <summary>
    /// This is the service that ReplaceAsync sends its collected patches to.
    /// </summary>
    protected override IServiceBase GetService()
    {
        return this.ServiceFactory.GetService<IUserManagementService>();
    }
}
