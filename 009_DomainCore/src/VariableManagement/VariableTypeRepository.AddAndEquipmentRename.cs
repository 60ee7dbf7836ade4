using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;
using EfCore.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableTypeRepository : RepositoryBase<VariableType, VariableTypeEntity>
    {
        protected async Task<ChangeResult<VariableType>> PrepareModelsAndAddCoreAsync(
            IList<VariableType> models,
            AddOperationOptions operationOptions,
            DbContext dbContext,
            ExistingVariableTypeEntityInfo existingEntityInfo,
            CancellationToken cancellationToken)
        {
            var results = new VariableTypeChangeResult(this.StoreInfo);
            var entities = new List<VariableTypeEntity>(models.Count);
            var progress = 0;
            var idx = 0;
            var totalCount = models.Count;
            while (idx < models.Count)
            {
                var model = models[idx];
                progress++;
                cancellationToken.ThrowIfCancellationRequested();

                var entity = await this.PrepareModelsAndChangesForAddAsync(model, operationOptions, existingEntityInfo, results, cancellationToken).ConfigureAwait(false);
                if (entity == null)
                {
                    continue;
                }

                idx++;
                if (entity.Order < 0)
                {
                    throw Exceptions.InvalidOperation("Order must be positive number");
                }

                if (entity.Order == 0 || operationOptions.AddOperationOption == AddOperationOption.AddCopy)
                {
                    // Types without an order, and every copy, are numbered after the current
                    // maximum. With MaxOrder 7, two such models get 8 and 9, and MaxOrder ends at
                    // 9 for any later add.
                    entity.Order = ++existingEntityInfo.MaxOrder;
                    model.Order = entity.Order;
                }

                results.Models.Add(model.UniqueId, model);
                entities.Add(entity);
                operationOptions.ReportProgress(progress, totalCount, "PREPARING_DATA");
            }

            // This runs only after every model is prepared, so dependents and variables see all
            // new types at once. It runs before the insert so that a cyclic or limit failure
            // throws before anything is written.
            this.OnModelPreparationCompletedForAdd(existingEntityInfo, results);

            if (entities.Any())
            {
                await this.InsertBulkAsync(dbContext, entities, operationOptions, cancellationToken).ConfigureAwait(false);
            }

            await WriteAdditionalDataCoreAsync(dbContext, results, cancellationToken).ConfigureAwait(false);

            this.PushToCache(results.Models.Values);
            this.PushToCache(results.VariableTypeToUpdate.SelectMany(x => x.EnumerateSelfAndAllChildren()), ObjectType.VariableType);
            this.PushToCache(results.VariablesToAdd.Values.SelectMany(x => x.EnumerateSelfAndAllChildren()), ObjectType.Variable);
            this.PushToCache(results.VariablesToUpdate.Values.SelectMany(x => x.EnumerateSelfAndAllChildren()), ObjectType.Variable);

            operationOptions.ReportStatus();
            return results;
        }

        // Left out of the build (UNRESOLVED_API is never defined): it calls helpers this code base does not
        // have (GetExistingVariableFoldersAsync, GetExistingVariableTypesAsync, GetVariableTypesWithArrayDimensionAsync).
        // GetExistingEntityInfoForAddAsync in VariableTypeRepository.TypeInfoAndExistingInfoForAdd.cs does this job.
#if UNRESOLVED_API
        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<VariableType> models, CancellationToken cancellationToken)
        {
            var existingEntityInfo = new ExistingVariableTypeEntityInfo();
            // The current variable count is the base for the variable limit check.
            existingEntityInfo.ExistingVariableTotalCount = await dbContext.Set<VariableEntity>().AsNoTracking().CountAsync(cancellationToken).ConfigureAwait(false);
            await GetExistingVariableFoldersAsync(dbContext, models, existingEntityInfo, cancellationToken).ConfigureAwait(false);
            await GetExistingVariableTypesAsync(dbContext, models, existingEntityInfo, cancellationToken).ConfigureAwait(false);
            await GetVariableTypesWithArrayDimensionAsync(dbContext, existingEntityInfo, cancellationToken).ConfigureAwait(false);

            return existingEntityInfo;
        }
#endif

        /// <summary>
        ///     Prepares the <see cref="VariableTypeEntity" /> and <see cref="ChangeInfo" />
        ///     for the <see cref="VariableType" /> to be added.
        /// </summary>
        /// <param name="variableType"><see cref="VariableType" /> whose entity is to be prepared.</param>
        /// <param name="operationOptions"><see cref="AddOperationOptions" /> containing add operation info.</param>
        /// <param name="existingEntityInfo"><see cref="ExistingVariableTypeEntityInfo" /> containing the existing entities.</param>
        /// <param name="results"><see cref="VariableTypeChangeResult" /> to store result.</param>
        /// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
        /// <returns><see cref="VariableTypeEntity" />.</returns>
        protected override Task<VariableTypeEntity> PrepareModelsAndChangesForAddAsync(VariableType variableType, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo, ChangeResult<VariableType> results, CancellationToken cancellationToken)
        {
            var existingInfo = (ExistingVariableTypeEntityInfo) existingEntityInfo;
            // A copy always gets a fresh id, so it never collides with the type it was copied
            // from.
            if (variableType.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.AddCopy)
            {
                variableType.UniqueId = Guid.NewGuid();
            }

            var folderName = string.Empty;
            IList<Guid> parentIds = new List<Guid>();
            if (variableType.FolderId.HasValue)
            {
                // The indexer requires the folder to have been loaded into the existing info.
                var folderInfo = existingInfo.VariableFolderNameById[variableType.FolderId.Value];
                folderName = folderInfo.FullName;
                parentIds.AddRange(folderInfo.ParentIds);
                parentIds.Add(variableType.FolderId.Value);
            }

            if (variableType.ParentId.HasValue)
            {
                // The parent id maps to the parent's full name through the impacted parents, and
                // that name looks up the parent type itself.
                variableType.ParentName = existingInfo.AllExistingVariableTypes[existingInfo.AllImpactedVariableTypeParents[variableType.ParentId.Value]].Name;
            }

            variableType.FolderName = folderName;
            variableType.SetFolderIds(parentIds);
            // A structure element that points at an array type takes that array's dimension.
            if (variableType.IsUdtStructureElement && existingInfo.ArrayDimensions.TryGetValue(variableType.ElementTypeName, out var dimension))
            {
                variableType.Dimension = dimension;
            }

            var nameGenerator = existingInfo.GetNameGenerator(variableType.FolderId, variableType.ParentId);
            // The name is made unique within its folder and parent scope. The self reference check
            // below must see this final name.
            variableType.Name = nameGenerator.GetNextName(variableType.Name, this.GetNamePrefix(variableType), operationOptions.AddOperationOption);

            // A structure's ElementTypeName does not name another type, so it is exempt from this
            // check.
            if (!variableType.IsUdtStructure && Equals(variableType.Name, variableType.ElementTypeName))
            {
                throw new InvalidNameException("Self reference object name");
            }

            results.Changes.Add(ChangeType.Create, this.CreateChangeInfo(variableType));
            // Children take the parent's final name and folder, so their full names and change
            // entries match the stored parent.
            foreach (var child in variableType.Children)
            {
                child.ParentName = variableType.Name;
                child.FolderName = folderName;
                child.SetFolderIds(parentIds);
                results.Changes.Add(ChangeType.Create, this.CreateChangeInfo(child));
            }

            return Task.FromResult(this.ConvertToEntity(variableType));
        }

        private void OnModelPreparationCompletedForAdd(ExistingVariableTypeEntityInfo existingEntityInfo, VariableTypeChangeResult addResult)
        {
            this.PrepareChangeInfoListForDependedVariableTypesOnAdd(existingEntityInfo, addResult);
            this.UpdateVariablesOnVariableTypeAdd(existingEntityInfo, addResult);
        }

        private void PrepareChangeInfoListForDependedVariableTypesOnAdd(ExistingVariableTypeEntityInfo existingEntityInfo, VariableTypeChangeResult addResult)
        {
            foreach (var parentFullName in existingEntityInfo.AllImpactedVariableTypeParents.Values)
            {
                // Parents that are not found, and symbol types, get no patch entries.
                if (!(existingEntityInfo.AllExistingVariableTypes.TryGetValue(parentFullName, out var type) && !type.IsSymbolType))
                {
                    continue;
                }

                // The whole subtree of a dependent parent is reported as patched, since its
                // resolved layout changes with the new type.
                type.EnumerateSelfAndAllChildren().ForEach(child => addResult.Changes.Add(ChangeType.Patch, this.CreateChangeInfo((VariableType) child)));
            }
        }

        private static void UpdateChildrenInExistingTypes(VariableTypeChangeResult addResult, IEnumerable<VariableType> allExistingTypes)
        {
            // Structure elements are left out. Keys are full names, and ToDictionary throws if two
            // new types share one.
            var allNewTypes = addResult.Models.Values.Where(x => !x.IsUdtStructureElement).ToDictionary(x => x.FullName);
            foreach (var existingType in allExistingTypes)
            {
                UpdateChildrenWithNewType(allNewTypes, existingType);
            }
        }

        private static void UpdateChildrenWithNewType(IDictionary<string, VariableType> allNewTypes, VariableType existingType)
        {
            foreach (var child in existingType.Children)
            {
                if (allNewTypes.TryGetValue(child.ElementTypeName, out var newType))
                {
                    // A type that refers to the very instance being added is left as it is.
                    if (ReferenceEquals(child, newType))
                    {
                        continue;
                    }

                    // The child's expanded members are replaced with those of the new type it now
                    // resolves to.
                    child.Children.Clear();
                    child.Children.AddRange(newType.Children);
                }
                else
                {
                    // Children that do not reference a new type are searched recursively for
                    // deeper references.
                    UpdateChildrenWithNewType(allNewTypes, child);
                }
            }
        }

        private void UpdateVariablesOnVariableTypeAdd(ExistingVariableTypeEntityInfo existingVariableTypeEntityInfo, VariableTypeChangeResult addResult)
        {
            foreach (var model in addResult.Models.Values)
            {
                if (!model.ParentId.HasValue)
                {
                    // Top level new types are registered once, so the variable updates below can
                    // resolve them by full name.
                    if (!existingVariableTypeEntityInfo.AllExistingVariableTypes.ContainsKey(model.FullName))
                    {
                        existingVariableTypeEntityInfo.AllExistingVariableTypes.Add(model.FullName, model);
                    }

                    continue;
                }

                // A new element is attached to its existing parent, so the parent's children
                // include it before references are rewritten.
                var parentFullName = existingVariableTypeEntityInfo.AllImpactedVariableTypeParents[model.ParentId.Value];
                existingVariableTypeEntityInfo.AllExistingVariableTypes[parentFullName].Children.Add(model);
            }

            UpdateChildrenInExistingTypes(addResult, existingVariableTypeEntityInfo.AllExistingVariableTypes.Values);
            foreach (var impactedVariable in existingVariableTypeEntityInfo.VariablesToModified)
            {
                if (!impactedVariable.IsSymbolVariable)
                {
                    // If a data type is not among the existing types, the newly added models are
                    // searched as well.
                    if (!existingVariableTypeEntityInfo.AllExistingVariableTypes.TryGetValue(impactedVariable.DataType, out var variableType))
                    {
                        variableType = addResult.Models.Values.FirstOrDefault(x => x.FullName == impactedVariable.DataType);
                    }

                    if (variableType != null)
                    {
                        this._patcher.UpdateVariablesOnVariableTypeChange(impactedVariable, variableType, existingVariableTypeEntityInfo, addResult);
                    }
                }
                else
                {
                    // For symbol variables, the variable and all its descendants are reported as
                    // patched, with no type resolution.
                    new[] {impactedVariable}.EnumerateHierarchy(x => x.Children).ForEach(v => addResult.Changes.Add(ChangeType.Patch, new ChangeInfo(ObjectType.Variable, null, v.UniqueId, v.FullName).WithParents(v.ParentIds)));
                }
            }

            // This check must come after every Create change for the variables has been collected.
            this.ThrowIfExceedsTheVariableLimitAsync(existingVariableTypeEntityInfo.ExistingVariableTotalCount, addResult.Changes);
        }

        private void UpdateUdtElementTypeNames(string oldFullName, string newFullName, VariableTypeExistingInfoForPatch variableTypeExistingInfoForPatch, VariableTypeChangeResult patchResults)
        {
            foreach (var pair in variableTypeExistingInfoForPatch.AllExistingVariableTypes)
            {
                var model = pair.Value;
                // Structures are skipped because their ElementTypeName is not a type reference.
                if (model.IsUdtStructure || model.ElementTypeName != oldFullName)
                {
                    continue;
                }

                model.ElementTypeName = newFullName;
                var variableTypeChanges = this.CreateChangeInfo(model);
                variableTypeChanges.PropertyFullNames.Add(nameof(VariableType.ElementTypeName));
                patchResults.Changes.Add(ChangeType.Patch, variableTypeChanges);
                patchResults.VariableTypeToUpdate.Add(model);
            }
        }

        // Left out of the build (UNRESOLVED_API is never defined): written against members this code base
        // does not have (CreatePagingScope, VariableTypeFullOrderedQuery, ReferenceInfo).
        // GetAllVariableTypeInfoAsync in VariableTypeRepository.TypeInfoAndExistingInfoForAdd.cs does this job.
#if UNRESOLVED_API
        /// <summary>
        ///     Gets <see cref="IVariableTypeCollection" /> for entire project.
        /// </summary>
        /// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
        /// <returns><see cref="IVariableTypeCollection" />.</returns>
        internal async Task<IVariableTypeCollection> GetAllVariableTypeInfoAsync(CancellationToken cancellationToken = default)
        {
            // The paging scope is disposed after the enumeration completes or fails.
            using var pagingScope = this.CreatePagingScope(this.CreatePagingDbContext);
            var pagingQuery = new VariableTypeFullOrderedQuery();
            var referenceInfo = new ReferenceInfo();
            await pagingQuery.EnumerateObjectsAsync(pagingScope, x => referenceInfo.Add(x), cancellationToken).ConfigureAwait(false);
            return referenceInfo;
        }
#endif

        protected override string GetNamePrefix(VariableType model)
        {
            if (model.IsUdtStructure)
            {
                return "Structure";
            }

            if (model.IsUdtArray)
            {
                return "Array";
            }

            // The prefix is the last segment of the element type, so "Folder.Motor" gives "Motor".
            var splitNames = model.ElementTypeName.Split('.');

            return splitNames.Last();
        }

        protected override ChangeInfo CreateChangeInfo(VariableType model)
        {
            return ChangeInfo.FromPropertyObject(model).WithParents(model.ParentIds);
        }

        protected override ChangeResult<VariableType> CreatePatchResult()
        {
            return new VariableTypeChangeResult(this.StoreInfo);
        }

        protected override ChangeResult<VariableType> CreateUpdateResult()
        {
            return new VariableTypeUpdateResult(this.StoreInfo);
        }

        private static void ThrowIfCyclicReferenceAndUpdateDimension(VariableType variableType, string newElementType, IDictionary<string, VariableType> allExistingItems)
        {
            // A primitive element type cannot form a cycle. For a structure element it also clears
            // any dimension taken from an array type.
            if (VariableType.IsPrimitiveType(newElementType))
            {
                if (variableType.IsUdtStructureElement)
                {
                    variableType.Dimension = null;
                }

                return;
            }

            // A structure's own element type must stay as it is. Only its elements and
            // non-structure types may change.
            if (variableType.IsUdtStructure)
            {
                throw new InvalidOperationException("Type of Structure parent cannot be changed");
            }

            // An element is checked against its parent structure, since that is the type that
            // would contain itself.
            var parentType = variableType.Parent != null ? variableType.Parent.FullName : variableType.FullName;
            ThrowIfCyclicReference(parentType, newElementType, allExistingItems);
            if (!variableType.IsUdtStructureElement)
            {
                return;
            }

            // The new referenced type must exist, and an element takes its dimension from it.
            if (allExistingItems.TryGetValue(newElementType, out var variableTypeElement))
            {
                variableType.Dimension = variableTypeElement.Dimension;
            }
            else
            {
                throw new InvalidOperationException("source VariableType should present");
            }
        }

        /// <summary>
        /// This maps the id of every type that directly or transitively references the given models
        /// to that type's full name, including the models' own top level types.
        /// </summary>
        private static Dictionary<Guid, string> GetImpactedVariableTypeParents(IEnumerable<VariableType> models, IMultiValueDictionary<string, VariableType> existingItemsByElementTypeName)
        {
            var impactedVariableTypeParents = new Dictionary<Guid, string>();

            void GetImpactedVariableTypes(VariableType variableType)
            {
                foreach (var item in existingItemsByElementTypeName[variableType.FullName].Where(x => !x.IsUdtStructure))
                {
                    // Structure elements are traced up to their parent, because the parent is the
                    // type that depends on the model.
                    var parent = !item.ParentId.HasValue ? item : item.Parent as VariableType;
                    if (parent == null)
                    {
                        continue;
                    }

                    impactedVariableTypeParents[parent.UniqueId] = parent.FullName;
                    GetImpactedVariableTypes(parent);
                }
            }

            foreach (var model in models)
            {
                var parent = (VariableType) (model.Parent ?? model);
                // A parent that is already recorded has had its dependents collected, so it is
                // skipped.
                if (impactedVariableTypeParents.ContainsKey(parent.UniqueId))
                {
                    continue;
                }

                GetImpactedVariableTypes(parent);
                impactedVariableTypeParents[parent.UniqueId] = parent.FullName;
            }

            return impactedVariableTypeParents;
        }

        private static void ThrowIfCyclicReference(string parentType, string newElementType, IDictionary<string, VariableType> allExistingItems)
        {
            if (VariableType.IsPrimitiveType(newElementType))
            {
                return;
            }

            if (parentType == newElementType)
            {
                throw new CyclicReferenceException("Variable type has Cyclic Reference");
            }

            if (!allExistingItems.TryGetValue(newElementType, out var variableType))
            {
                return;
            }

            // The referenced type is walked through structure children and array element types. A
            // cycle exists if any reached item is, or belongs to, the type being changed.
            if (new[] {variableType}.EnumerateHierarchy(
                    udtElement =>
                    {
                        if (udtElement.IsUdtStructure)
                        {
                            return udtElement.Children;
                        }

                        if (VariableType.IsPrimitiveType(udtElement.ElementTypeName))
                        {
                            return null;
                        }

                        // The indexer requires every non-primitive element type to be present
                        // among the existing items.
                        var elementUdt = allExistingItems[udtElement.ElementTypeName];
                        return elementUdt.IsUdtArray ? new[] {elementUdt} : elementUdt.Children;
                    })
                .Any(udt => (udt.Parent == null && udt.FullName == parentType) || (udt.Parent != null && udt.Parent.FullName == parentType)))
            {
                throw new CyclicReferenceException("Variable type has Cyclic Reference");
            }
        }

        private void ThrowIfExceedsTheVariableLimitAsync(int existingCount, ChangeInfoCollection changes)
        {
            // Only variables with parents are counted. A change kind with no entries counts as
            // zero.
            var createImportedCount = changes.GetChanges(ChangeType.Create)?.Count(x => x.ObjectType == ObjectType.Variable && x.ParentIds.Count > 0) ?? 0;
            var deletedImportedCount = changes.GetChanges(ChangeType.Delete)?.Count(x => x.ObjectType == ObjectType.Variable && x.ParentIds.Count > 0) ?? 0;
            // The limit applies to the net growth. With 990 existing variables, 15 created and 5
            // deleted, the net is 10. A limit of 1000 then still passes, because only a total
            // above the limit throws.
            var newlyCreatedCount = createImportedCount - deletedImportedCount;
            if (newlyCreatedCount <= 0)
            {
                return;
            }

            var limit = VariableHelper.GetVariableMaxLimit(ServiceDependencies.Limits);
            if (existingCount + newlyCreatedCount > limit)
            {
                throw new ApplicationLimitExceededException("APPLICATION_LIMIT_VARIABLE", limit);
            }
        }

        protected override VariableType ConvertToModel(VariableTypeEntity entity)
        {
            return VariableModelFactory.CreateModel(entity, this._propertyObjectFactory);
        }

        protected override void PushToCache(ICollection<VariableType> objects)
        {
            this.PushToCache(objects.SelectMany(x => x.EnumerateSelfAndAllChildren()), ObjectType.VariableType);
        }

        protected override VariableTypeEntity ConvertToEntity(VariableType model)
        {
            return VariableModelFactory.CreateEntity(model, true);
        }

        protected override DbContextBase CreateDbContext()
        {
            return new VariableDbContext(this.DbFullPath)
            {
                StoreInfo = this.StoreInfo
            };
        }

        protected override DbContextBase CreateViewDbContext()
        {
            return new VariableViewDbContext(this.DbFullPath)
            {
                StoreInfo = this.StoreInfo
            };
        }

        protected override DbContextBase CreatePagingDbContext()
        {
            return new VariablePagingDbContext(this.DbFullPath)
            {
                StoreInfo = this.StoreInfo
            };
        }

        public async Task<ChangeInfoCollection> UpdatePropertiesOnEquipmentRenameAsync(EquipmentRenameInfo equipmentReplacedNames, CancellationToken cancellationToken)
        {
            var dbContext = this.CreateDbContext();
            // The context is disposed asynchronously when the method exits, including on
            // exceptions.
            await using var configuredDbContext = dbContext.ConfigureAwait(false);
            var folderInfo = new VariableFoldersFullNameInfo();
            var folders = dbContext.Set<FolderFullNameView>().AsNoTracking();
            // Folder names and ancestor ids are loaded first, because the per-row change entries
            // need them. A missing ancestor list becomes empty.
            await folders.ForEachAsync(x => folderInfo.Add(
                            x.UniqueId,
                            new VariableFolderFullNameAndParentIdsInfo(x.FullName, Utils.ConvertStringToIds(x.ParentIds) ?? new List<Guid>(0)))
                        , cancellationToken)
                        .ConfigureAwait(false);

            var changes = new ChangeInfoCollection(this.StoreInfo);
            var variableTypeEntitiesToUpdate = await GetUpdatedVariableTypeEntitiesAsync(dbContext, equipmentReplacedNames, folderInfo, changes, cancellationToken).ConfigureAwait(false);
            var variableEntitiesToUpdate = await GetUpdatedVariableEntitiesAsync(dbContext, equipmentReplacedNames, folderInfo, changes, cancellationToken).ConfigureAwait(false);

            // If any type rows change, the variable rows travel inside the rename result and are
            // written with them. Otherwise only the variable rows are bulk updated. If neither
            // list has rows, nothing is written.
            if (variableTypeEntitiesToUpdate.Count > 0)
            {
                var patchResults = new VariableTypeFolderRenameResult(this.StoreInfo, variableEntitiesToUpdate);
                await this.UpdateBulkAsync(dbContext, variableTypeEntitiesToUpdate, patchResults, AddOperationOptions.CreateDefault(), cancellationToken).ConfigureAwait(false);
            }
            else if (variableEntitiesToUpdate.Count > 0)
            {
                await dbContext.UpdateBulk(variableEntitiesToUpdate).ExecuteAsync(cancellationToken).ConfigureAwait(false);
            }

            return changes;
        }

        private static async Task<List<VariableTypeEntity>> GetUpdatedVariableTypeEntitiesAsync(DbContext dbContext, EquipmentRenameInfo equipmentReplacedNames, VariableFoldersFullNameInfo folderInfo, ChangeInfoCollection changes, CancellationToken cancellationToken)
        {
            // The trailing dot keeps a rename of "Pump1" from matching element types under
            // "Pump10".
            var oldFolderNameSearchString = string.Concat(equipmentReplacedNames.OldName, '.');
            var variableTypeEntitiesToUpdate = new List<VariableTypeEntity>();
            // Only array types (non-empty Dimension) and structure elements (with ParentId)
            // reference another type by name, so only those rows are loaded.
            await dbContext.Set<VariableTypeEntity>().AsNoTracking()
                .Where(x => x.ElementTypeName.StartsWith(oldFolderNameSearchString) && (!string.IsNullOrEmpty(x.Dimension) || x.ParentId != null))
                .Select(
                    e => new VariableTypeEntity
                    {
                        UniqueId = e.UniqueId,
                        Order = e.Order,
                        Name = e.Name,
                        ParentName = e.Parent.Name,
                        ElementTypeName = e.ElementTypeName,
                        Dimension = e.Dimension,
                        ParentId = e.ParentId,
                        FolderId = e.FolderId,
                        StringLength = e.StringLength,
                        IsSymbolType = e.IsSymbolType
                    })
                .ForEachAsync(
                    entity =>
                    {
                        // The first segment of the element type name is the old equipment name.
                        // The segments after it are joined onto the new name.
                        foreach (var objectName in entity.ElementTypeName.Split(new[] {'.'}, 2).Skip(1))
                        {
                            entity.ElementTypeName = equipmentReplacedNames.NewName.AppendObjectName(objectName);
                            var folderName = string.Empty;
                            var parentIds = new List<Guid>();

                            if (entity.ParentId.HasValue)
                            {
                                parentIds.Add(entity.ParentId.Value);
                            }

                            if (entity.FolderId.HasValue)
                            {
                                var folderNameAndParentIds = folderInfo[entity.FolderId.Value];
                                folderName = folderNameAndParentIds.FullName;
                                parentIds.AddRange(folderNameAndParentIds.ParentIds);
                                parentIds.Add(entity.FolderId.Value);
                            }

                            // The change carries the type's full name, built from folder, parent
                            // and own name, so listeners can find the type without reloading it.
                            var fullName = VariableType.GetVariableTypeFullName(folderName, entity.ParentName, entity.Name);
                            var changeInfo = new ChangeInfo(ObjectType.VariableType, null, entity.UniqueId, fullName).WithParents(parentIds);
                            changeInfo.PropertyFullNames.Add(nameof(VariableType.ElementTypeName));
                            changes.Add(ChangeType.Update, changeInfo);
                            variableTypeEntitiesToUpdate.Add(entity);
                        }
                    }, cancellationToken)
                .ConfigureAwait(false);

            return variableTypeEntitiesToUpdate;
        }
    }
}
