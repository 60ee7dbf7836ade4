/*
 * Declares count checks for user groups and for user accounts, with accounts scoped by the ids of
 * the existing groups. It lists no per-object change entries.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.UserManagement;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem;

internal class UserManagementServiceValidator(IValidationContext validationContext) : BaseServiceValidator(validationContext)
{
    public override Task<ICollection<ChangeInfoCollection>> GetObjectInfoToValidateAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<ICollection<ChangeInfoCollection>>(Array.Empty<ChangeInfoCollection>());
    }

    public override async Task<ICollection<CountValidationInfo>> GetInfoForCountValidationAsync(CancellationToken cancellationToken = default)
    {
        // Group ids are fetched first so the account count check can be given its parent groups.
        var groupIds = await GetParentIdsForObjectTypeAsync(cancellationToken).ConfigureAwait(false);

        // The group entry has no parent ids; the account entry carries the group ids as its third
        // argument.
        return new List<CountValidationInfo>()
        {
            new(ObjectType.UserGroup, null, null, null),
            new(ObjectType.UserAccount, null, groupIds, null)
        };
    }

    private async Task<ICollection<Guid>> GetParentIdsForObjectTypeAsync(CancellationToken cancellationToken)
    {
        // Queries groups with a null filter and projects each one to its UniqueId, then builds the
        // list asynchronously.
        var groups = await ValidationContext.ServiceFactory.GetService<IUserManagementService>(ValidationContext.StoreInfo)
            .GetByFilterAsync<UserGroup, Guid>(null, g => g.UniqueId, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);
        return groups;
    }
}
