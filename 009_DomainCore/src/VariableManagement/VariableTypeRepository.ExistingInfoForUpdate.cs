using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
namespace Domain.Core.VariableManagement

{
    internal partial class VariableTypeRepository : RepositoryBase<VariableType, VariableTypeEntity>
    {
        /// <summary>
        /// Works out, for the given unique ids, which stored variable types the update replaces and
        /// which variables, drivers and equipment depend on them, so the update can be applied
        /// against one consistent snapshot.
        /// </summary>
        protected override async Task<UpdateEntityInfo<VariableTypeEntity>> GetExistingEntityInfoForUpdateAsync(
            ICollection<Guid> uniqueIds, DbContextBase dbContext, CancellationToken cancellationToken)
        {
            var foldersInfo = new VariableFoldersFullNameInfo();
            // Reads every folder once, without tracking, into the folder lookup so later queries need
            // not touch the folder view again.
            await dbContext.Set<FolderFullNameView>().AsNoTracking().ForEachAsync(x =>
            {
                // The block below was written against members this code base does not have
                // (FolderFullNameView.ElementType, HasObjectInstance, the folder flags and lists) and
                // is left out of the build; the types and variables below only need the folder
                // names and parent ids by folder id.
#if UNRESOLVED_API
                if (x.ElementType == FolderViewElementType.Composite)
                    foldersInfo.HasComposite = true;
                else if (x.ElementType == FolderViewElementType.ObjectType)
                    foldersInfo.HasUdt = true;
                else if (x.ElementType == FolderViewElementType.ReadOnlyObject)
                    foldersInfo.HasReadOnlyObject = true;
                else if (x.ElementType== FolderViewElementType.DirectClass)
                    foldersInfo.HasDirectClass = true;
                else if (x.ElementType == FolderViewElementType.HardwareRoot)
                    foldersInfo.HasHardwareRoot = true;
                else if (x.ElementType == FolderViewElementType.SoftwareRoot)
                    foldersInfo.HasSoftwareRoot = true;

                if (x.HasObjectInstance)
                    foldersInfo.ObjectContainingFolderIds.Add(x.Id);
                if (x.ElementType == FolderViewElementType.Attribute ||
                    x.ElementType == FolderViewElementType.DirectAttribute)
                    foldersInfo.AttributeFolderIds.Add(x.Id);
                // Add throws on a repeated full name, so each folder full name is expected to
                // appear only once in the view.
                if (x.ElementTypeName != null)
                    foldersInfo.UseTypeOfDataTypeByFolderFullName.Add(x.FullName, x.ElementTypeName);
#else
                foldersInfo.Add(x.UniqueId, new VariableFolderFullNameAndParentIdsInfo(x.FullName, x.ParentIds));
#endif
                
            }, cancellationToken).ConfigureAwait(false);
            // Every existing type is loaded, not just the ones being deleted, because dependents
            // are found by walking element type names across the whole set.
            var allExistingUdtTypes = (await GetAllExistingUdtTypes(dbContext, _propertyObjectFactory, foldersInfo, null, cancellationToken).ConfigureAwait(false));
            var affectedUdtsByName=new MultiValueDictionary<string,VariableType>();
            var types=new Dictionary<string, VariableType>();
            var typesToDelete = new List<ModelPair<VariableType, VariableTypeEntity>>();
            foreach (var type in allExistingUdtTypes.Select(modelInfo => modelInfo.Value))
            {
                // Ids that match no existing type are passed over, so typesToDelete can be empty.
                if (uniqueIds.Contains(type.UniqueId))
                    typesToDelete.Add(new ModelPair<VariableType, VariableTypeEntity>(type,ConvertToEntity(type)));

                // Only non-primitive element types can point to another type, so only they are
                // indexed as possible parents of a deleted type.
                if (!VariableType.IsPrimitiveType(type.ElementTypeName))
                    affectedUdtsByName.Add(type.ElementTypeName,type);
                // Add throws if two types share a full name.
                types.Add(type.FullName,type);
            }

            var affectedUdts = GetImpactedVariableTypeParents(typesToDelete.Select(x => x.Model), affectedUdtsByName);
            // Each impacted full name maps to itself, so the key set gives a lookup of impacted
            // names.
            var allImpactedFolderFullNames = affectedUdts.Values.ToDictionary(x => x);

            var variablesToModify = await GetVariablesByDataTypes(allImpactedFolderFullNames.Keys, foldersInfo, allExistingUdtTypes, dbContext,
                cancellationToken).ConfigureAwait(false);

            var updateEntityInfo = new VariableTypeUpdateEntityInfo(typesToDelete.Select(x => x.Entity).ToDictionary(x => x.UniqueId))
            {
                AllExistingVariableTypes = types,
                VariablesToModify = variablesToModify.ToList()
            };
            // Drivers are only loaded when some variable has to change, and equipment only when at
            // least one driver exists, so both dictionaries can stay unset.
            if (variablesToModify.Any())
            {
                var driverService =
                    ServiceDependencies.ServiceProvider.GetService<IServiceFactory<IDriverService>>()
                        .GetService(StoreInfo);
                updateEntityInfo.DriversById =
                    await driverService.GetByFilterAsync<Driver>(cancellationToken: cancellationToken)
                        .ToDictionaryAsync(x => x.UniqueId, cancellationToken: cancellationToken).ConfigureAwait(false);

                // ToDictionaryAsync throws if two equipments share a name.
                if (updateEntityInfo.DriversById.Any())
                    updateEntityInfo.EquipmentsByName =
                        await driverService.GetByFilterAsync<Equipment>(cancellationToken: cancellationToken)
                            .ToDictionaryAsync(x => x.Name, cancellationToken: cancellationToken)
                            .ConfigureAwait(false);
            }

            return updateEntityInfo;
        }

        // Left out of the build (UNRESOLVED_API is never defined): RepositoryBase has no PerformDeleteAsync to
        // override and nothing calls it; it was written against members this code base does not have
        // (VariableTypeBeforeAfterJsonView, DataTypeKind, IFolderService, ChangeResult.Errors/Hints/ViewTypesToLog).
        // DeleteByIdsOverrideAsync in VariableTypeRepository.PatchDeleteAndGet.cs does the delete.
#if UNRESOLVED_API
        protected override async Task PerformDeleteAsync(IQueryable<VariableTypeEntity> deleteQuery,
            DbContext dbContext, ChangeResult changeResult, CancellationToken cancellationToken)
        {
            // The three id lists are read before the delete query runs, so they describe the state
            // as it was before.
            var alarmModifiedUniqueIds = await
                dbContext.Set<VariableTypeBeforeAfterJsonView>().Where(x => x.IsAlarms).Select(x => x.UniqueId)
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);
            var eventModifiedUniqueIds = await
                dbContext.Set<VariableTypeBeforeAfterJsonView>().Where(x => x.IsEvents).Select(x => x.UniqueId)
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);
            var logModifiedUniqueIds =
                (await
                    dbContext.Set<VariableTypeBeforeAfterJsonView>().Where(x => !string.IsNullOrEmpty(x.OldLog)).Select(x => x.UniqueId).ToListAsync(cancellationToken)
                        .ConfigureAwait(false));

            // Collects, with duplicates removed, the folders of non-primitive variables whose type
            // shares an element type name with a type being deleted.
            var impactedQueryForDeleteQuery = (from type in deleteQuery
                    from mainType in
                        dbContext.Set<VariableType>()
                            .Where(
                                x =>
                                    x.ElementTypeName == type.ElementTypeName &&
                                    (x.Kind != DataTypeKind.Primitive))
                    join variable in dbContext.Set<Variable>().Where(x => x.Kind != DataTypeKind.Primitive) on
                        mainType.FullName equals variable.TypeFullName
                select variable.FolderId).Distinct();
            var impactedFoldersIds = await impactedQueryForDeleteQuery
                .AsNoTracking().ToListAsync(cancellationToken).ConfigureAwait(false);
            // Object-tree folders are refreshed only when some variable folder is affected, and
            // errors and hints are added only in that case.
            if (impactedFoldersIds.Any())
            {
                var items = ServiceDependencies.ServiceProvider.GetService<IServiceFactory<IFolderService>>()
                    .GetService(StoreInfo).UpdateObjectTreeDataTypeHierarchyAsync(cancellationToken, impactedFoldersIds)
                    .ConfigureAwait(false);

                await foreach (var changeInfo in items)
                {
                    changeResult.Errors.AddRange(changeInfo.Errors);
                    changeResult.Hints.AddRange(changeInfo.Hints);
                }

                // Alarm-only changes, meaning not event and not log changes, are logged only when
                // folders were affected. Event changes below are always logged.
                foreach (
                    var unModifiedVariableTypeFullName in
                    alarmModifiedUniqueIds.Except(eventModifiedUniqueIds)
                        .Except(logModifiedUniqueIds))
                    changeResult.ViewTypesToLog.Add(unModifiedVariableTypeFullName);
            }

            foreach (var modifiedEvent in eventModifiedUniqueIds)
                changeResult.ViewTypesToLog.Add(modifiedEvent);
        }
#endif
    }
}
