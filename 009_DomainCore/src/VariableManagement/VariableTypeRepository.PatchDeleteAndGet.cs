using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Internals;
using Bellero.Shared.Extensions;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableTypeRepository : RepositoryBase<VariableType, VariableTypeEntity>
    {
        protected override Task<VariableTypeEntity> PrepareModelsAndPatchResultsAsync(
            VariableTypeEntity entity, VariableType model, PatchEntityInfo<VariableTypeEntity, VariableType> existingEntityInfo,
            IPatch<VariableType> patch, ChangeResult<VariableType> patchResults)
        {
            var existingEntityInfoForPatch = (VariableTypeExistingInfoForPatch)existingEntityInfo;
            var variableTypePatchResult = (VariableTypeChangeResult)patchResults;
            var modelFullName = model.FullName;
            // Dimension changes spread to every child type (ParentId set) whose ElementTypeName is
            // this type's full name. They are queued in VariableTypeToUpdate and written by
            // WriteAdditionalDataCoreAsync.
            var dimensionPatch = patch.Operations.FirstOrDefault(p => p.Path == nameof(VariableType.Dimension));
            if (dimensionPatch != null)
            {
                UpdateUdtDimensions(modelFullName, dimensionPatch.Value.ToString(), existingEntityInfoForPatch, variableTypePatchResult);
            }

            var elementTypeNameOperation = patch.Operations.FirstOrDefault(p => p.Path == nameof(VariableType.ElementTypeName));
            if (elementTypeNameOperation != null)
            {
                // Changing the element type can make a type contain itself, so cycles are rejected
                // before any change is recorded.
                ThrowIfCyclicReferenceAndUpdateDimension(model, elementTypeNameOperation.Value.ToString(), existingEntityInfoForPatch.AllExistingVariableTypes);
                var changeInfo = CreateChangeInfo(model);
                changeInfo.PropertyFullNames.Add(nameof(VariableType.Dimension));
                patchResults.Changes.Add(ChangeType.Update, changeInfo);
            }

            var nameOperation = patch.Operations.FirstOrDefault(p => p.Path == nameof(VariableType.Name));
            if (nameOperation != null)
            {
                var newName = nameOperation.Value.ToString();
                var newUdtFullName = VariableType.GetVariableTypeFullName(model.FolderName, model.ParentName, newName);
                // Only entries already in the map are redirected, so
                // UpdateVariablesOnVariableTypePatch can resolve variables still typed by the old
                // full name to the renamed type.
                if (existingEntityInfoForPatch.VariableTypeNewNameByOldName.ContainsKey(modelFullName))
                {
                    existingEntityInfoForPatch.VariableTypeNewNameByOldName[modelFullName] = newUdtFullName;
                }
                UpdateUdtElementTypeNames(modelFullName, newUdtFullName, existingEntityInfoForPatch, variableTypePatchResult);
            }

            // Runs after the dependent updates above, which read model.FullName captured before a
            // possible rename.
            PatchHelper.ApplyPatches(model, patch, () => CreateChangeInfo(model), variableTypePatchResult);

            // since the name might have been modified, we need to check for the change and update VariableTypes dictionary accordingly
            if (existingEntityInfoForPatch.AllExistingVariableTypes.TryGetValue(modelFullName, out var updatedVariableType))
            {
                VariableModelFactory.CopyValue(model, updatedVariableType);
                existingEntityInfoForPatch.AllExistingVariableTypes.Remove(modelFullName);
                existingEntityInfoForPatch.AllExistingVariableTypes[updatedVariableType.FullName] = updatedVariableType;

                foreach (var child in updatedVariableType.Children)
                {
                    existingEntityInfoForPatch.AllExistingVariableTypes.Remove(child.FullName);
                    child.ParentName = updatedVariableType.Name;
                    existingEntityInfoForPatch.AllExistingVariableTypes[child.FullName] = child;
                }
            }

            // Update any necessary variables in the model map whenever a VariableType is being patched
            UpdateVariablesOnVariableTypePatch(existingEntityInfoForPatch, variableTypePatchResult, nameOperation != null);

            // This check comes after all dependent changes are collected, so variables added by
            // dimension growth count toward the limit.
            ThrowIfExceedsTheVariableLimitAsync(existingEntityInfoForPatch.ExistingVariableTotalCount, patchResults.Changes);

            entity = VariableModelFactory.UpdateVariableTypeEntity(entity, model);
            
            return Task.FromResult(entity);
        }

        private void UpdateVariablesOnVariableTypePatch(
            VariableTypeExistingInfoForPatch variableTypeExistingInfoForPatch,
            VariableTypeChangeResult variableTypePatchResult,
            bool isRename)
        {
            foreach (var variable in variableTypeExistingInfoForPatch.VariablesToModified)
            {
                if (variableTypeExistingInfoForPatch.VariableTypeNewNameByOldName.TryGetValue(variable.DataType, out var variableTypeNewName)
                    && variableTypeExistingInfoForPatch.AllExistingVariableTypes.TryGetValue(variableTypeNewName, out var updatedVariableType))
                {
                    _patcher.UpdateVariablesOnVariableTypePatch(variable, updatedVariableType, isRename, variableTypeExistingInfoForPatch, variableTypePatchResult);
                }
            }
        }

        private void UpdateUdtDimensions(string elementTypeName, string newValue, VariableTypeExistingInfoForPatch existingEntityInfoForPatch,
            VariableTypeChangeResult patchResults)
        {
            foreach (var tuple in existingEntityInfoForPatch.AllExistingVariableTypes)
            {
                var dataType = tuple.Value;
                // Root types are skipped; only member types nested under a parent follow the
                // element type's dimension.
                if (dataType.ParentId == null || dataType.ElementTypeName != elementTypeName)
                {
                    continue;
                }
                dataType.Dimension = newValue;
                var changeInfo = CreateChangeInfo(dataType);
                changeInfo.PropertyFullNames.Add(nameof(VariableType.Dimension));
                patchResults.Changes.Add(ChangeType.Update, changeInfo);
                patchResults.VariableTypeToUpdate.Add(dataType);
            }
        }

        protected override Task WriteAdditionalPatchDataAsync(DbContext dbContext, ChangeResult<VariableType> patchResult, CancellationToken cancellationToken)
        {
            VariableTypeFolderRenameResult variableTypeResult;
            VariableTypeUpdateResult variableTypeUpdateResult;
            // The more specific result types are tested before falling back to the plain
            // VariableTypeChangeResult cast. Any other ChangeResult type makes that cast throw.
            if ((variableTypeResult = (patchResult as VariableTypeFolderRenameResult)) != null)
            {
                return WriteAdditionalDataForFolderRenameUpdateAsync(dbContext, variableTypeResult, cancellationToken);
            }
            else if ((variableTypeUpdateResult = (patchResult as VariableTypeUpdateResult)) != null)
            {
                return WriteAdditionalDataForUpdateAsync(dbContext, variableTypeUpdateResult, cancellationToken);
            }
            else
            {
                return WriteAdditionalDataCoreAsync(dbContext, (VariableTypeChangeResult)patchResult, cancellationToken);
            }
        }

        private static async Task WriteAdditionalDataCoreAsync(DbContext dbContext, VariableTypeChangeResult variableTypeResult, CancellationToken cancellationToken)
        {
            // Order matters: types first, then deletions, then updates, then inserts. A variable
            // that is also in VariablesToAdd is only inserted, never updated, because an update of
            // a row that does not exist yet would affect nothing.
            if (variableTypeResult.VariableTypeToUpdate.Count > 0)
            {
                await dbContext.UpdateBulk(
                       variableTypeResult.VariableTypeToUpdate.Select(x => VariableModelFactory.CreateEntity(x, false))
                       .ToList())
                    .ExecuteAsync(cancellationToken)
                    .ConfigureAwait(false);
            }

            if (variableTypeResult.VariablesIdsToDelete.Count > 0)
            {
                await dbContext.DeleteByIdsAsync<VariableEntity>(variableTypeResult.VariablesIdsToDelete, cancellationToken).ConfigureAwait(false);
            }

            if (variableTypeResult.VariablesToUpdate.Count > 0)
            {
                var variablesToUpdate = variableTypeResult.VariablesToUpdate.Values
                  .Where(variableToUpdate => !variableTypeResult.VariablesToAdd.ContainsKey(variableToUpdate.UniqueId))
                  .Select(variableToUpdate => VariableModelFactory.CreateEntity(variableToUpdate)).ToList();

                if (variablesToUpdate.Count > 0)
                {
                    await dbContext.UpdateBulk(variablesToUpdate).ExecuteAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            if (variableTypeResult.VariablesToAdd.Count > 0)
            {
                var variables = variableTypeResult.VariablesToAdd.Values.Select(v => VariableModelFactory.CreateEntity(v)).ToList();
                await dbContext.InsertBulk(variables).ExecuteAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        protected override async Task<ChangeResult<VariableType>> DeleteByIdsOverrideAsync(ICollection<Guid> uniqueIds, DbContext dbContext,
            DeleteOperationOption deleteOptions, CancellationToken cancellationToken)
        {
            var changeResult = new VariableTypeChangeResult(StoreInfo);
            var ids = uniqueIds.ToHashedSet();
            var query = dbContext.Set<VariableTypeEntity>().AsNoTracking().Where(e => ids.Contains(e.UniqueId));

            // we need to check the Options.IgnoreDependentItems because VariableTypeRepository has its own implementation of dependency checking
            // and doesn't leverage the logic from RepositoryBase
            if (deleteOptions?.IgnoreDependentItems != true)
            {
                await DeleteDependentItemsAsync(ids, dbContext, changeResult, cancellationToken).ConfigureAwait(false);
            }
            else 
            {
                await ReportDeletedVariableTypesAsync(dbContext, query, changeResult, cancellationToken).ConfigureAwait(false);
            }

            await changeResult.Changes
                .AddRangeAsync(ChangeType.Delete, BuildChangeInfoQueryForDelete(query).AsAsyncEnumerable())
                .ConfigureAwait(false);

            // Runs after the change infos were read from the query, because that query selects
            // from the rows being deleted here and would come back empty afterwards.
            await dbContext.DeleteByIdsAsync<VariableTypeEntity>(ids, cancellationToken).ConfigureAwait(false);
            return changeResult;
        }

        // Left out of the build (UNRESOLVED_API is never defined): written against members this code base
        // does not have (VariableTypeEntity.DateLastModified, Id, ToModel). ReportDeletedVariableTypesAsync in
        // VariableTypeRepository.DeletedTypesReport.cs reports what the deletion affects when dependent items are ignored.
#if UNRESOLVED_API
        private static async Task UpdateDependentItemsAsync(IQueryable<VariableTypeEntity> deleteQuery, DbContext dbContext, ChangeResult changeResult, CancellationToken cancellationToken)
        {
            var idsToDelete = deleteQuery.Select(x => x.UniqueId).ToList();
            var allUdts = await dbContext.Set<VariableTypeEntity>().ToListAsync(cancellationToken).ConfigureAwait(false);

            // find the children udts to modify
            var childrenUdts = allUdts.Where(vt => vt.ParentId.HasValue && idsToDelete.Contains(vt.ParentId.Value)).ToList();
            if(childrenUdts.Count == 0)
            {
                return;
            }

            var variablesToModify = await dbContext.Set<VariableEntity>().Where(v => childrenUdts.Select(c => c.Name).Contains(v.DataType)).ToListAsync();

            // modify each children udt, setting its parent id to null (its value is the deleted parent udt)
            foreach(var childNode in childrenUdts)
            {
                childNode.ParentId = null;
                childNode.DateLastModified = DateTime.UtcNow;

                // ToModel runs while the entity still has its original name, so updatedModelNode
                // keeps the name that variables currently use as DataType. Renaming first would
                // break the match below.
                var updatedNode = childNode.ToModel(); // before Name of that node is changed to symbol name
                var updatedModelNode = updatedNode.Children.Last();
                childNode.Name = $"Symbol[{childNode.Id}]";
                updatedNode.Name = childNode.Name;
                
                // Every matching variable is retargeted for each child node.
                foreach (var variableToModify in variablesToModify.Where(v => v.DataType == updatedModelNode.Name).ToList())
                {
                    variableToModify.DataType = updatedNode.Name;
                    dbContext.Set<VariableEntity>().Update(variableToModify);
                }

                dbContext.Set<VariableTypeEntity>().Update(childNode);
            }

            await dbContext.SaveChangesAsync();
        }
#endif

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S134:Control flow statements \"if\", \"switch\", \"for\", \"foreach\", \"while\", \"do\" and \"try\" should not be nested too deeply", Justification = "<Pending>")]
        protected async Task DeleteDependentItemsAsync(ICollection<Guid> idsToDelete, DbContext dbContext, VariableTypeChangeResult changeResult, CancellationToken cancellationToken = default)
        {
            var existingVariableTypesInfo = await this.GetImpacts(dbContext, idsToDelete, cancellationToken).ConfigureAwait(false);
            // Symbol variables are not restructured; they and their whole child hierarchy are only
            // reported as updated.
            foreach (var variableToModify in existingVariableTypesInfo.VariablesToModified)
            {
                if (!variableToModify.IsSymbolVariable)
                {
                    if (existingVariableTypesInfo.AllExistingVariableTypes.TryGetValue(variableToModify.DataType, out var existingVariableType))
                    {
                        // Child members of deleted types are removed from the type graph,
                        // recursing through element types and array element types, before the
                        // patcher rebuilds the affected variables.
                        RemoveAllAffectedChildren(existingVariableType, existingVariableTypesInfo.AllExistingVariableTypes, idsToDelete);
                        _patcher.UpdateVariablesOnVariableTypeChange(variableToModify, existingVariableType, existingVariableTypesInfo, changeResult);
                    }
                }
                else
                {
                    new[] { variableToModify }.EnumerateHierarchy(x => x.Children).ForEach(v => changeResult.Changes.Add(ChangeType.Update,
                        new ChangeInfo(ObjectType.Variable, null, v.UniqueId, v.FullName).WithParents(v.ParentIds)));
                }
            }
            ThrowIfExceedsTheVariableLimitAsync(existingVariableTypesInfo.ExistingVariableTotalCount, changeResult.Changes);
            await WriteAdditionalDataCoreAsync(dbContext, changeResult, cancellationToken).ConfigureAwait(false);
        }

        private static void RemoveAllAffectedChildren(VariableType updateUdtType,
            Dictionary<string, VariableType> allExistingVariableTypes, ICollection<Guid> idsToDelete)
        {
            // An array type has no members of its own; its element type is walked instead.
            if (updateUdtType.IsUdtArray)
            {
                if (allExistingVariableTypes.TryGetValue(updateUdtType.ElementTypeName, out var variableType))
                {
                    RemoveAllAffectedChildren(variableType, allExistingVariableTypes, idsToDelete);
                }
            }
            else
            {
                // A copy is iterated because matching children are removed from the same
                // collection inside the loop.
                foreach (var child in updateUdtType.Children.ToList())
                {
                    if (allExistingVariableTypes.TryGetValue(child.ElementTypeName, out var variableType))
                    {
                        RemoveAllAffectedChildren(variableType, allExistingVariableTypes, idsToDelete);
                    }

                    if (idsToDelete.Contains(child.UniqueId))
                    {
                        updateUdtType.Children.Remove(child);
                    }
                }
            }
        }

        // Left out of the build (UNRESOLVED_API is never defined): written against members this code base
        // does not have (VariableEntity.FunctionType, Attributes, UsageKeywordSymbols, Symbol, ToModel(usageKeywords),
        // a three-argument ExistingVariableTypeEntityInfo). GetImpacts in VariableTypeRepository.Impacts.cs does this job.
#if UNRESOLVED_API
        private async Task<ExistingVariableTypeEntityInfo> ValidateAndPrepareInfoForDeleteAsync(ICollection<Guid> idsToDelete, DbContext dbContext, CancellationToken cancellationToken = default)
        {
            // Only non-symbol variables feed usageKeywords and the set of DataTypes. The variables
            // to modify are then every variable, symbol ones included, whose DataType is in that
            // set.
            var getExistingVariableTypesInfoQuery = dbContext.Set<VariableEntity>()
                .Include(e => e.FunctionType)
                .Where(n => !n.IsSymbol).Select(n => new { n.UniqueId, n.Name, n.DataType, n.FolderName, n.ParentName, FunctionTypeName = n.FunctionType == null ? string.Empty : n.FunctionType.Name });
            var existingVariables = await getExistingVariableTypesInfoQuery.AsNoTracking().ToListAsync();
            var usageKeywords = existingVariables.Select(n => new Symbol(n.UniqueId, n.Name, n.FunctionTypeName)).Distinct().ToList();
            var existingDataTypes = existingVariables.Select(n => n.DataType).Distinct().ToList();
            var variablesToModified = await dbContext.Set<VariableEntity>()
                .Include(e => e.Attributes).ThenInclude(e => e.AttributeReferences)
                .Include(e => e.UsageKeywordSymbols)
                .Where(c => existingDataTypes.Contains(c.DataType))
                .ToListAsync(cancellationToken);

            var allExistingVariableTypes = await dbContext.Set<VariableTypeEntity>()
                .Include(e => e.Children).ThenInclude(c => c.Children)
                .AsNoTracking().Select(x => new
                {
                    x.UniqueId,
                    x.Name,
                    x.ParentId,
                    x.ParentName,
                    x.FolderName,
                    x.ElementTypeName
                })
                .ToListAsync(cancellationToken);

            var existingVariableTypeDict = new Dictionary<string, VariableType>();
            foreach (var existingVariableType in allExistingVariableTypes)
            {
                // Types being deleted are left out of the map, so lookups by a deleted type's name
                // fail and those variables are not rebuilt against it.
                if (idsToDelete.Contains(existingVariableType.UniqueId))
                {
                    continue;
                }

                var existingModel = new VariableType
                {
                    FolderName = existingVariableType.FolderName,
                    ParentName = existingVariableType.ParentName,
                    Name = existingVariableType.Name,
                    ElementTypeName = existingVariableType.ElementTypeName
                };
                // Add throws if two types resolve to the same full name.
                existingVariableTypeDict.Add(existingModel.FullName, existingModel);
            }

            var existingVariablesToModify = variablesToModified.Select(variableToModify => variableToModify.ToModel(usageKeywords)).ToList();
            // This counts all types, including those being deleted, because it is taken before the
            // filtering above.
            int existingVariableTotalCount = allExistingVariableTypes.Count;
            return new ExistingVariableTypeEntityInfo(existingVariableTotalCount, existingVariableTypeDict, existingVariablesToModify);
        }
#endif

        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<VariableTypeEntity> deleteQuery) => 
            deleteQuery.Select(e => new ChangeInfo(ObjectType, null, e.UniqueId, e.Name, e.ParentId));

        protected override IAsyncEnumerable<VariableType> GetByFilterOverrideAsync(Expression<Func<VariableType, bool>> predicate, DbContext dbContext,
            GetOptions options, CancellationToken cancellationToken)
        {
            if (!options.IncludeChildren)
            {
                return base.GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken);
            }

            var query = dbContext.Set<VariableTypeEntity>()
                .Include(e => e.Children)
                .AsNoTracking();
            if (predicate != null)
            {
                var filter = predicate.Translate<VariableType, VariableTypeEntity, bool>();
                query = query.Where(filter);
            }

            // Children are loaded only on this path; the base implementation is used when they are
            // not needed. Results are always sorted by Order.
            return query.OrderBy(e => e.Order).AsAsyncEnumerable().Select(ConvertToModel, cancellationToken);
        }

        protected override IAsyncEnumerable<VariableType> GetByIdsOverrideAsync(ICollection<Guid> ids, DbContext dbContext, GetOptions options,
            CancellationToken cancellationToken)
        {
            var query = BuildSelectQuery(dbContext, ids).AsNoTracking();
            if (options.IncludeChildren)
            {
                query = query.Include(e => e.Children);
            }

            return query.OrderBy(e => e.Order).AsAsyncEnumerable().Select(ConvertToModel, cancellationToken);
        }

        protected override IAsyncEnumerable<VariableType> GetByNamesOverrideAsync(ICollection<string> fullNames, DbContext dbContext, GetOptions options,
            CancellationToken cancellationToken)
        {
            var query = dbContext
                .Set<VariableTypeEntity>()
                .AsNoTracking()
                .Where(e =>
                    e.FolderId != null && e.ParentId != null ? fullNames.Contains(e.FolderName + "." + e.ParentName + "." + e.Name) :
                    e.FolderName == null && e.ParentName == null ? fullNames.Contains(e.Name) :
                    e.FolderName == null ? fullNames.Contains(e.ParentName + "." + e.Name) : fullNames.Contains(e.FolderName + "." + e.Name));
            if (options.IncludeChildren)
            {
                query = query.Include(e => e.Children);
            }

            return query.OrderBy(e => e.Order).AsAsyncEnumerable().Select(ConvertToModel, cancellationToken);
        }

        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            return dbContext.Set<VariableTypeEntity>().AsNoTracking()
                .Include(e => e.Parent)
                .Where(x => objectIds.Contains(x.UniqueId))
                .ToDictionaryAsync(x => x.UniqueId, x =>
                {
                    // The metadata name joins only the parent and own name, without the folder, so
                    // it can differ from FullName for types stored in a folder.
                    var fullName = x.Parent != null ? $"{x.Parent.Name}.{x.Name}" : x.Name;
                    var parentIds = x.Parent == null ? null : new [] { x.Parent.UniqueId };
                    return new ObjectMetadata(ObjectType, null, x.UniqueId, fullName, parentIds);
                }, cancellationToken);
        }
        
        public async Task<IList<string>> GetAllUserDefinedTypesAsync(CancellationToken cancellationToken = default)
        {
            var dbContext = CreateViewDbContext();
            await using (dbContext.ConfigureAwait(false))
            {
                // Every entity is loaded and only the names are kept; children are returned as
                // bare names with no parent prefix.
                var userDefinedTypeNames = (await dbContext.Set<VariableTypeEntity>().ToListAsync(cancellationToken)).Select(x => x.Name).ToList();
                return userDefinedTypeNames;
            }
        }

        protected override async Task<ChangeResult<VariableType>> PrepareModelsAndAddAsync(IList<VariableType> models, AddOperationOptions operationOptions,
            DbContext dbContext, CancellationToken cancellationToken)
        {
            // Progress starts at zero with the model count as the total before any database reads
            // are made.
            operationOptions.ReportProgress(0d, models.Count, "PREPARING_DATA");
            var existingEntityInfo = await GetExistingEntityInfoForAddAsync(dbContext, models, cancellationToken).ConfigureAwait(false);
            return await PrepareModelsAndAddCoreAsync(models, operationOptions, dbContext, (ExistingVariableTypeEntityInfo)existingEntityInfo, cancellationToken).ConfigureAwait(false);
        }
    }
}
