using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Threading;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableTypeRepository : RepositoryBase<VariableType, VariableTypeEntity>
    {
        /// <summary>
        /// Gathers everything a patch of the given types needs: the models and their entities,
        /// sibling full names per parent, the dependent types and variables, primitive variable
        /// counts, and drivers and equipment when variables are affected.
        /// </summary>
        protected override async Task<PatchEntityInfo<VariableTypeEntity, VariableType>> GetExistingEntityInfoForPatchAsync(ICollection<Guid> uniqueIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            var foldersInfo = new VariableFoldersFullNameInfo();
            // Folder full names are loaded first because both the type loading and the variable
            // loading below resolve names through foldersInfo.
            await dbContext.Set<FolderFullNameView>().AsNoTracking().ForEachAsync(x =>
            {
                foldersInfo.Add(x.UniqueId, new VariableFolderFullNameAndParentIdsInfo(x.FullName, x.ParentIds));
            }, cancellationToken).ConfigureAwait(false);
            var modelInfoForPatch = await GetAllExistingUdtTypes(dbContext, this._propertyObjectFactory, foldersInfo, cancellationToken: cancellationToken).ConfigureAwait(false);
            var modelPairsToPatch = new Dictionary<Guid, ModelPair<VariableType, VariableTypeEntity>>();
            var existingFullNamesByParents = new Dictionary<Guid, HashSet<string>>();
            var dependentModelsToPatch = new MultiValueDictionary<string, VariableType>();
            foreach(var model in modelInfoForPatch.Select(modelInfo => modelInfo.Value))
            {
                // A requested id that matches no existing type is skipped without error, so
                // modelPairsToPatch may hold fewer entries than uniqueIds.
                if(uniqueIds.Contains(model.UniqueId))
                {
                    modelPairsToPatch.Add(model.UniqueId, new ModelPair<VariableType, VariableTypeEntity>(model, ConvertToEntity(model)));
                }
                // Types whose elements are themselves user-defined types are indexed by that
                // element type name, so GetImpactedVariableTypeParents can walk from a changed
                // type to every type built on it.
                if(!VariableType.IsPrimitiveType(model.ElementTypeName))
                {
                    dependentModelsToPatch.Add(model.ElementTypeName, model);
                }
                // Root-level types have no parent and are grouped under Guid.Empty, so each
                // parent, including the root, gets one set of full names.
                var parentId = model.ParentId ?? Guid.Empty;
                if(!existingFullNamesByParents.TryGetValue(parentId, out var fullNameHashSet))
                {
                    fullNameHashSet = new HashSet<string>() { model.FullName };
                    existingFullNamesByParents.Add(parentId, fullNameHashSet);
                }
                else
                {
                    fullNameHashSet.Add(model.FullName);
                }
            }
            var updateEntityInfo = new VariableTypeExistingInfoForPatch(modelPairsToPatch)
            {
                AllExistingVariableTypes = (Dictionary<string, VariableType>)modelInfoForPatch
            };
            // This counts every non-array primitive variable in the store, not only affected ones;
            // arrays and user-defined types are left out of the total.
            updateEntityInfo.ExistingVariableTotalCount = await dbContext.Set<VariableEntity>()
                .AsNoTracking()
                .CountAsync(v => !v.IsArray && VariableType.PrimitiveTypeNames.Contains(v.DataType), cancellationToken)
                .ConfigureAwait(false);
            updateEntityInfo.ExistingFullNamesByParent = existingFullNamesByParents;
            var udtTypeNewNameByOldName = GetImpactedVariableTypeParents(modelPairsToPatch.Values.Select(x => x.Model), dependentModelsToPatch);
            // Keys and values here are the same impacted type names, so old and new names match at
            // this stage and the map only carries the set of names to look up.
            updateEntityInfo.VariableTypeNewNameByOldName = udtTypeNewNameByOldName.Values.ToDictionary(x => x);
            var variables = await GetVariablesByDataTypes(updateEntityInfo.VariableTypeNewNameByOldName.Keys, foldersInfo, modelInfoForPatch, dbContext, cancellationToken).ConfigureAwait(false);
            foreach(var dependentVariable in variables)
            {
                updateEntityInfo.VariablesToModified.Add(dependentVariable);
                // Only the descendants of each dependent variable are counted, not the variable
                // itself. A variable with two primitive children and one array child adds 2.
                updateEntityInfo.ExistingImpactedVariableTotalCount += dependentVariable.Children.EnumerateHierarchy(x => x.Children)
                    .Count(x => !x.IsArray && VariableType.PrimitiveTypeNames.Contains(x.DataType));
            }
            if(updateEntityInfo.VariablesToModified.Any())
            {
                // The driver service comes from the factory for this repository's store, so
                // drivers and equipment belong to the same store as the types.
                var driverService = this.ServiceDependencies.ServiceProvider.GetService<IServiceFactory<IDriverService>>().GetService(this.StoreInfo);
                updateEntityInfo.DriversById = await driverService.GetByFilterAsync<Driver>(cancellationToken: cancellationToken)
                    .ToDictionaryAsync(x => x.UniqueId, cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
                // Equipment is loaded only when at least one driver exists, so EquipmentsByName
                // stays unset when there are no drivers or no affected variables.
                if(updateEntityInfo.DriversById.Any())
                {
                    updateEntityInfo.EquipmentsByName = await driverService.GetByFilterAsync<Equipment>(cancellationToken: cancellationToken)
                        .ToDictionaryAsync(x => x.Name, cancellationToken: cancellationToken)
                        .ConfigureAwait(false);
                }
            }
            return updateEntityInfo;
        }

        // Left out of the build (UNRESOLVED_API is never defined): nothing calls it, and it was written against
        // members this code base does not have (VariableTypeUpdateEntityInfo.VariableTypeNewNameByOldName,
        // VariablesToModified, ImpactedVariableTotalCountAfterUpdate, a constructor taking model pairs).
        // GetExistingEntityInfoForUpdateAsync in VariableTypeRepository.ExistingInfoForUpdate.cs does this job.
#if UNRESOLVED_API
        /// <summary>
        /// Same gathering as the patch path, but without folder names or existing full names, and
        /// it counts impacted primitives into ImpactedVariableTotalCountAfterUpdate.
        /// </summary>
        internal async Task<UpdateEntityInfo<VariableTypeEntity>> GetModelInfoForUpdateAsync(DbContextBase dbContext, ICollection<Guid> uniqueIds, CancellationToken cancellationToken)
        {
            var modelInfoForUpdate = (Dictionary<string, VariableType>)await GetAllExistingUdtTypes(dbContext, this._propertyObjectFactory, cancellationToken: cancellationToken).ConfigureAwait(false);
            var modelPairsToUpdate = new List<ModelPair<VariableType, VariableTypeEntity>>();
            var dependentModelsToUpdate = new MultiValueDictionary<string, VariableType>();
            foreach(var model in modelInfoForUpdate.Select(modelInfo => modelInfo.Value))
            {
                if(uniqueIds.Contains(model.UniqueId))
                {
                    modelPairsToUpdate.Add(new ModelPair<VariableType, VariableTypeEntity>(model, ConvertToEntity(model)));
                }
                if(!VariableType.IsPrimitiveType(model.ElementTypeName))
                {
                    dependentModelsToUpdate.Add(model.ElementTypeName, model);
                }
            }
            var variableTypesInfo = new VariableTypeUpdateEntityInfo(modelPairsToUpdate) { AllExistingVariableTypes = modelInfoForUpdate };

            var udtTypeNewNameByOldName = GetImpactedVariableTypeParents(modelPairsToUpdate.Select(x => x.Model), dependentModelsToUpdate);
            variableTypesInfo.VariableTypeNewNameByOldName = udtTypeNewNameByOldName.Values.ToDictionary(x => x);
            // Folder info is null here, unlike the patch path, so variable names are resolved
            // without folder paths.
            var variables = await GetVariablesByDataTypes(variableTypesInfo.VariableTypeNewNameByOldName.Keys, null, modelInfoForUpdate, dbContext, cancellationToken).ConfigureAwait(false);
            foreach(var dependentVariable in variables)
            {
                variableTypesInfo.VariablesToModified.Add(dependentVariable);

                variableTypesInfo.ImpactedVariableTotalCountAfterUpdate += dependentVariable.Children
                    .EnumerateHierarchy(x => x.Children)
                    .Count(x => !x.IsArray && VariableType.PrimitiveTypeNames.Contains(x.DataType));
            }
            if(variableTypesInfo.VariablesToModified.Any())
            {
                var driverService = this.ServiceDependencies.ServiceProvider.GetService<IServiceFactory<IDriverService>>().GetService(this.StoreInfo);
                variableTypesInfo.DriversById = await driverService.GetByFilterAsync<Driver>(cancellationToken: cancellationToken)
                    .ToDictionaryAsync(x => x.UniqueId, cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
                if(variableTypesInfo.DriversById.Any())
                {
                    variableTypesInfo.EquipmentsByName = await driverService.GetByFilterAsync<Equipment>(cancellationToken: cancellationToken)
                        .ToDictionaryAsync(x => x.Name, cancellationToken: cancellationToken)
                        .ConfigureAwait(false);
                }
            }
            return variableTypesInfo;
        }
#endif
    }
}
