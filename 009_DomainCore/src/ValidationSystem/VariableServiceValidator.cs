/*
 * Declares one count check, for variable record setting groups, and lists no per-object change
 * entries.
 */
using Domain.Core.Common;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem;

internal class VariableServiceValidator(IValidationContext validationContext) : BaseServiceValidator(validationContext)
{
    public override Task<ICollection<ChangeInfoCollection>> GetObjectInfoToValidateAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<ICollection<ChangeInfoCollection>>(Array.Empty<ChangeInfoCollection>());
    }

    public override Task<ICollection<CountValidationInfo>> GetInfoForCountValidationAsync(CancellationToken cancellationToken = default)
    {
        // The single entry passes no parent ids and null for its other arguments.
        return Task.FromResult<ICollection<CountValidationInfo>>(
            [
                new(ObjectType.VariableRecordSettingGroup, null, null, null)
            ]);
    }
}
