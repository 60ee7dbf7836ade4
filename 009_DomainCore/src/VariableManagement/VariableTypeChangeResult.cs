/*
 * Change-result containers built on ChangeResult<T> with a StoreInfo. Their collections start
 * empty and callers fill them before the result is applied. Three of the four types implement
 * IVariableChangeResult and share its VariablesToAdd, VariablesToUpdate and VariablesIdsToDelete
 * shape. The type-update result also tracks type additions, updates and deletions, and the rename
 * result receives its entity list at construction.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.VariableManagement
{
    internal sealed class VariableTypeUpdateResult : ChangeResult<VariableType>, IVariableChangeResult
    {
        public VariableTypeUpdateResult(StoreInfo storeInfo)
            : base(storeInfo)
        {
        }

        /// <summary>
        /// Keying by Guid holds one pending entry per id. Add with an existing key throws
        /// ArgumentException, while the indexer replaces the entry.
        /// </summary>
        public Dictionary<Guid, VariableType> VariablesTypeToAdd { get; } = new Dictionary<Guid, VariableType>();

        public Dictionary<Guid, VariableType> VariablesTypeToUpdate { get; } = new Dictionary<Guid, VariableType>();

        public List<Guid> VariablesTypeIdsToDelete { get; } = new List<Guid>();

        public Dictionary<Guid, Variable> VariablesToAdd { get; } = new Dictionary<Guid, Variable>();

        public Dictionary<Guid, Variable> VariablesToUpdate { get; } = new Dictionary<Guid, Variable>();

        public List<Guid> VariablesIdsToDelete { get; } = new List<Guid>();
    }

    internal sealed class VariableTypeChangeResult : ChangeResult<VariableType>, IVariableChangeResult
    {
        public VariableTypeChangeResult(StoreInfo storeInfo)
            : base(storeInfo)
        {
        }

        /// <summary>
        /// A list rather than a dictionary, so the same type can be queued twice.
        /// </summary>
        public List<VariableType> VariableTypeToUpdate { get; } = new List<VariableType>();

        public Dictionary<Guid, Variable> VariablesToAdd { get; } = new Dictionary<Guid, Variable>();

        public Dictionary<Guid, Variable> VariablesToUpdate { get; } = new Dictionary<Guid, Variable>();

        public List<Guid> VariablesIdsToDelete { get; } = new List<Guid>();
    }

    internal sealed class VariableTypeFolderRenameResult : ChangeResult<VariableType>
    {
        public VariableTypeFolderRenameResult(StoreInfo storeInfo, IList<VariableEntity> variableEntitiesToUpdate) : base(storeInfo)
        {
            // The caller's list is stored by reference and not null-checked, so later changes to
            // it show through this property.
            VariablesToUpdate = variableEntitiesToUpdate;
        }

        public IList<VariableEntity> VariablesToUpdate { get; }
    }

    internal class VariableChangeResult : ChangeResult<Variable>, IVariableChangeResult
    {
        public VariableChangeResult(StoreInfo storeInfo) : base(storeInfo)
        {
        }
        public Dictionary<Guid, Variable> VariablesToAdd { get; } = new Dictionary<Guid, Variable>();

        public Dictionary<Guid, Variable> VariablesToUpdate { get; } = new Dictionary<Guid, Variable>();

        public List<Guid> VariablesIdsToDelete { get; } = new List<Guid>();
    }
}
