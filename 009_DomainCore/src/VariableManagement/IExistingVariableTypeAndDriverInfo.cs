using System;
using System.Collections.Generic;
using Domain.Core.SystemArchitecture;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Lookup data that variable changes read: the existing variable types by full name, and the
    /// drivers and equipment that device addresses are built from.
    /// </summary>
    internal interface IExistingVariableTypeAndDriverInfo
    {
        Dictionary<string, VariableType> AllExistingVariableTypes { get; }

        Dictionary<Guid, Driver> DriversById { get; }

        Dictionary<string, Equipment> EquipmentsByName { get; }
    }

    /// <summary>
    /// Lookup data gathered for a change of variable types: the variables that use the changed types
    /// and the variable counts the limit checks compare against.
    /// </summary>
    internal interface IExistingVariableTypeInfo
    {
        int ExistingVariableTotalCount { get; }

        int ExistingImpactedVariableTotalCount { get; }

        List<Variable> VariablesToModified { get; }
    }
}
