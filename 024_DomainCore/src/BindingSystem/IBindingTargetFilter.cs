/*
 * Read-only view of a binding target, the parameter type of targetPredicate in
 * IBindingService.GetByTargetFilterAsync; ObjectId here is a non-nullable Guid, and Bindings are
 * keyed by property full name.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem
{
     
    public interface IBindingTargetFilter
    {
        ObjectType ObjectType { get; }

        string SubType { get; }

        Guid ObjectId { get; }

        string ObjectFullName { get; }

        Guid? ScreenId { get; }

        //target
        IReadOnlyList<Guid> ParentIds { get; }

        //<PropertyFullName, Binding>
        IReadOnlyDictionary<string, IBindingFilter> Bindings { get; }
    }
}
