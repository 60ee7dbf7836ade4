using System;
using System.Collections.Generic;
using Domain.Core.BindingSystem;
using Domain.Core.Common;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// The part of a change result that variable changes fill: the variables to add, update and
    /// delete, the bindings to create and remove, and the change notifications.
    /// </summary>
    internal interface IVariableChangeResult
    {
        Dictionary<Guid, Variable> VariablesToAdd { get; }

        Dictionary<Guid, Variable> VariablesToUpdate { get; }

        List<Guid> VariablesIdsToDelete { get; }

        ICollection<Guid> BindingIdsToRemove { get; }

        IList<BindingInfo> BindingsToCreate { get; }

        ChangeInfoCollection Changes { get; }
    }
}
