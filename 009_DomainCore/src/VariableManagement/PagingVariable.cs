/*
 * Holds lookups of already existing drivers, equipment, variable types and folder names for
 * variable work. Both classes implement the same driver-and-type interface, exposing drivers by
 * id, equipment by name and variable types by name. The create-side class tracks names through one
 * UniqueNameGenerator per folder and also carries folder full names. The patch-side class keeps
 * plain name sets per folder instead.
 */
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.SystemArchitecture;
using System;
using System.Collections.Generic;
using Bellero.Shared;

namespace Domain.Core.VariableManagement
{
    internal class ExistingVariableInfo : ExistingEntityInfo, IExistingVariableTypeAndDriverInfo
    { 
        //Drivers
        public Dictionary<Guid, Driver> DriversById { get; set; } = new();
        
        /// <summary>
        /// Values are nullable, so a name found as a key may still map to no equipment; check the
        /// value, not only the key.
        /// </summary>
        public Dictionary<string, Equipment?> EquipmentsByName { get; set; } = new();
        
        //Global variable-folder existing name (folderId:ParentVariableId, Set[variableName])
        public Dictionary<Guid, UniqueNameGenerator> NameGeneratorByFolderId { get; set; } = new();
        
        //use by variable array data type
        public Dictionary<string, VariableType> AllExistingVariableTypes { get; set; } = new();
        
        //each folder full name as dictionary (use by variable full name)
        public VariableFoldersFullNameInfo VariableFolderNameById { get; set; } = new();
    }

    internal class VariableExistingInfoForPatch : PatchEntityInfo<VariableEntity, Variable>, IExistingVariableTypeAndDriverInfo
    {
        public VariableExistingInfoForPatch(Dictionary<Guid, ModelPair<Variable, VariableEntity>> models) : base(models, null) { }
        public Dictionary<Guid, Driver> DriversById { get; set; } = new();
        public Dictionary<string, Equipment?> EquipmentsByName { get; set; } = new();
        public Dictionary<Guid, HashSet<string>> ExistingNamesByFolderId { get; set; } = new();   
        /// <summary>
        /// Uses the default string comparer, so type-name lookups are case-sensitive.
        /// </summary>
        public Dictionary<string, VariableType> AllExistingVariableTypes { get; set; } = new();
    }
}
