/*
 * Read-only view of a binding source, the lambda parameter type of
 * IBindingService.GetBySourceFilterAsync. Its ObjectId is nullable and its Bindings are keyed by
 * Guid, unlike IBindingTargetFilter.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem
{
    //Used for filtering  sources, like ObjectType, ProperyName, etc.
    public interface IBindingSourceFilter
    {
        ObjectType ObjectType { get; }

        string SubType { get; }

        Guid? ObjectId { get; }

        string ObjectFullName { get; }

        string PropertyFullName { get; }

        Guid? ScreenId { get; }

        IReadOnlyList<Guid> ParentIds { get; }

        bool IsPropertyUndefined { get; }

        IReadOnlyDictionary<Guid, IBindingFilter> Bindings { get; }
    }
}
