/*
 * Reports the store's current target as the single object to re-validate, and declares no count
 * checks.
 */
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem;

internal class TargetServiceValidator(IValidationContext validationContext) : BaseServiceValidator(validationContext)
{
    public override Task<ICollection<CountValidationInfo>> GetInfoForCountValidationAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<ICollection<CountValidationInfo>>(Array.Empty<CountValidationInfo>());
    }

    public override async Task<ICollection<ChangeInfoCollection>> GetObjectInfoToValidateAsync(CancellationToken cancellationToken = default)
    {
        var targetService = ValidationContext.ServiceFactory.GetService<ITargetService>(ValidationContext.StoreInfo);
        var target = await targetService.GetCurrentTargetAsync().ConfigureAwait(false);
        // The target is wrapped as one Update entry in a store-level collection with no screen id,
        // so the result holds exactly one collection with one entry.
        var infos = new ChangeInfoCollection(this.ValidationContext.StoreInfo) { { ChangeType.Update, ChangeInfo.FromPropertyObject(target) } };
        return [infos];
    }
}
