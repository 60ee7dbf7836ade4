/*
 * Hands a Guid-keyed set of variable entities to the base update info and adds settable lookup
 * tables for variable types, drivers and equipment, each starting empty rather than null.
 */
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using System;
using System.Collections.Generic;

namespace Domain.Core.VariableManagement
{
    class VariableUpdateEntityInfo :
        UpdateEntityInfo<VariableEntity>,
        IExistingVariableTypeAndDriverInfo
    {
        public VariableUpdateEntityInfo(IDictionary<Guid, VariableEntity> entities)
            : base(entities) { }

        /// <summary>
        /// Keys use the default string comparer, so name lookups here and in EquipmentsByName are
        /// case-sensitive.
        /// </summary>
        public Dictionary<string, VariableType> AllExistingVariableTypes { get; set; } = new Dictionary<string, VariableType>();

        public Dictionary<Guid, Driver> DriversById { get; set; } = new Dictionary<Guid, Driver>();

        public Dictionary<string, Equipment> EquipmentsByName { get; set; } = new Dictionary<string, Equipment>();
    }
}
