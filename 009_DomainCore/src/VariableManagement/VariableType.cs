using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.SystemArchitecture;
using System;
using System.Collections.Generic;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Lookup data gathered before variable types are created, so name, driver and equipment checks
    /// need no further queries.
    /// </summary>
    internal sealed class ExistingVariableTypeEntityInfo : ExistingEntityInfo, IExistingVariableTypeInfo, IExistingVariableTypeAndDriverInfo
    {
        //use by variable types
        public Dictionary<string, VariableType> AllExistingVariableTypes { get; } = new();
        
        //VariableFolder full name used by variable types
        public VariableFoldersFullNameInfo VariableFolderNameById { get; set; } = new();
        
        //use by folder/children populating (include variables,types and folders: affected folder before new folders are created)
        public Dictionary<Guid, string?> AllImpactedVariableTypeParents { get; set; } = new();
        
        public Dictionary<string, string> ArrayDimensions { get; set; } = new();

        //for case: variable type with children changed to type without children, update variable that links the type
        public List<Variable> VariablesToModified { get; set; } = new();

        public Dictionary<string, Equipment?> EquipmentsByName { get; set; } = new();
        public Dictionary<Guid, Driver> DriversById { get; set; } = new();

        //for variable: udt variable count should not contain
        public int ExistingVariableTotalCount { get; set; }//with udt variabbles count (actual count in variable options)

        //for varibale type message
        public int ExistingImpactedVariableTotalCount { get; set; }//without udt variabbles count

        //To track the last order value per folder and parentId combination
        private readonly Dictionary<(Guid? folderId, Guid? parentId), UniqueNameGenerator> _uniqueKeyGenerators = new();
        /// <summary>
        /// Returns one shared generator per (folderId, parentId) pair, so names issued for the same
        /// parent in one batch never collide.
        /// </summary>
        public UniqueNameGenerator GetNameGenerator(Guid? folderId, Guid? parentId)
        {
            var key = (folderId, parentId);
            // A null folderId or parentId is a valid key; (null, null) covers root-level entries.
            if (_uniqueKeyGenerators.TryGetValue(key, out var existing))
            {
                return existing;
            }
            var entityNameGen = new UniqueNameGenerator();
            _uniqueKeyGenerators.Add(key, entityNameGen);
            return entityNameGen;
        }
    }

    /// <summary>
    /// Patch lookup data for variable types, including renames and dependent variables whose links
    /// must follow the type.
    /// </summary>
    internal sealed class VariableTypeExistingInfoForPatch : PatchEntityInfo<VariableTypeEntity, VariableType>, IExistingVariableTypeInfo, IExistingVariableTypeAndDriverInfo
    {
        public VariableTypeExistingInfoForPatch(IDictionary<Guid, ModelPair<VariableType, VariableTypeEntity>> models) : base(models, null) { }
        public int ExistingVariableTotalCount { get; set; } 
        public int ExistingImpactedVariableTotalCount { get; set; }
        /// <summary>
        /// Keyed by the old type name, so variables that still reference the old name can be
        /// rewritten.
        /// </summary>
        public Dictionary<string, string> VariableTypeNewNameByOldName { get; set; } = new(); 
        public Dictionary<string, VariableType> AllExistingVariableTypes { get; set; } = new();
        public List<Variable> VariablesToModified { get; set; } = new();
        public IDictionary<Guid, Variable> DependentVariablesToModify { get; set; } = new Dictionary<Guid, Variable>();
        public IList<IPatch<Variable>> DependentVariablePatches { get; set; } = new List<IPatch<Variable>>();
        public Dictionary<string, Equipment?> EquipmentsByName { get; set; } = new();
        public Dictionary<Guid, Driver> DriversById { get; set; } = new();

        //For too many levels nesting check/ cyclic connection 
        public Dictionary<Guid, HashSet<string>> ExistingFullNamesByParent { get; set; } = new();//non nullable.
    }

    /// <summary>
    /// Lookup data for a full update of variable types, keyed by the entities being replaced.
    /// </summary>
    internal sealed class VariableTypeUpdateEntityInfo : UpdateEntityInfo<VariableTypeEntity>, IExistingVariableTypeAndDriverInfo
    {
        public VariableTypeUpdateEntityInfo(IDictionary<Guid, VariableTypeEntity> entities) : base(entities) { }
        public Dictionary<string, VariableType> AllExistingVariableTypes { get; set; } = new();
        public List<Variable> VariablesToModify { get; set; } = new();
        public Dictionary<string, Equipment?> EquipmentsByName { get; set; } = new();
        public Dictionary<Guid, Driver> DriversById { get; set; } = new();
    }
}
