/*
 * Carries a collection of binding ids and a collection of target ids. The collections are stored
 * exactly as passed, with no null checks.
 */
#nullable enable

using System;
using System.Collections.Generic;

namespace Domain.Core.BindingSystem;

internal class RemoveBindingArgs
{
    public RemoveBindingArgs(ICollection<Guid> bindingIds, ICollection<Guid> targetIds)
    {
        BindingIds = bindingIds;
        TargetIds = targetIds;
    }

    public ICollection<Guid> BindingIds { get; }

    public ICollection<Guid> TargetIds { get; }
}
