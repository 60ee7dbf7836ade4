/*
 * Assembles the existing data that the variable repository needs to update or look up variables.
 * It reads the flat variable table and rebuilds parent–child trees in memory. The folder full-name
 * map is loaded once and shared by the variable tree builder, the type lookup and the data-type
 * query. Update preparation also gathers user-defined types, drivers and equipment from the driver
 * service of the current store.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using EfCore.Extensions;
using System;
using Domain.Core.Internals;
using Domain.Core.BindingSystem;
using System.Linq.Expressions;
using Domain.Core.Common;
using System.Runtime.CompilerServices;
using Bellero.Shared.Extensions;
using Domain.Core.SystemArchitecture;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableRepository : RepositoryBase<Variable, VariableEntity>
    {
        /// <summary>
        /// Returns the update context for the given ids: existing root variables keyed by UniqueId,
        /// all user-defined variable types, drivers keyed by id and, when at least one driver
        /// exists, equipment keyed by name.
        /// </summary>
        protected override async Task<UpdateEntityInfo<VariableEntity>> GetExistingEntityInfoForUpdateAsync(
            ICollection<Guid> uniqueIds, DbContextBase dbContext, CancellationToken cancellationToken)
        {
            // The folder map is filled from the full-name view before the other lookups, because
            // the variable query and the type lookup both read folder names and parent ids from
            // it.
            var foldersInfo = new VariableFoldersFullNameInfo();
            await dbContext.Set<FolderFullNameView>().AsNoTracking()
                .ForEachAsync(v => foldersInfo.Add(v.UniqueId, new VariableFolderFullNameAndParentIdsInfo(v.FullName, v.ParentIds)), cancellationToken).ConfigureAwait(false);

            var allExistingItems = await GetVariablesIncludingNestedChildrenAsync(
                x => uniqueIds.Contains(x.UniqueId), foldersInfo, dbContext, cancellationToken).ConfigureAwait(false);

            // ToDictionary throws if two returned root items share a UniqueId.
            var info = new VariableUpdateEntityInfo(allExistingItems.ToDictionary(t => t.UniqueId));

            info.AllExistingVariableTypes = (Dictionary<string, VariableType>)await VariableTypeRepository.GetAllExistingUdtTypes(
                dbContext, _propertyObjectFactory, foldersInfo, null, cancellationToken).ConfigureAwait(false);

            // The driver service is resolved for this repository's StoreInfo, so drivers and
            // equipment come from the same store as the variables.
            var driverService = ServiceDependencies.ServiceProvider.GetService<IServiceFactory<IDriverService>>().GetService(StoreInfo);

            info.DriversById = await driverService.GetByFilterAsync<Driver>(cancellationToken: cancellationToken).ToDictionaryAsync(x => x.UniqueId, cancellationToken: cancellationToken).ConfigureAwait(false);

            // EquipmentsByName is not assigned here when no drivers exist.
            if (info.DriversById.Any())
                info.EquipmentsByName = await driverService.GetByFilterAsync<Equipment>(cancellationToken: cancellationToken).ToDictionaryAsync(x => x.Name, cancellationToken: cancellationToken).ConfigureAwait(false);

            return info;
        }

        public async Task<ICollection<Variable>> GetByDataTypesAsync(ICollection<string> dataTypes,
            IDictionary<string, VariableType> allExistingVariableTypes, VariableFoldersFullNameInfo foldersInfo,
            Microsoft.EntityFrameworkCore.DbContext dbContext, CancellationToken cancellationToken)
        {
            // Only top-level variables (ParentId null) whose DataType is in dataTypes are
            // requested.
            var allEntities = await GetVariablesIncludingNestedChildrenAsync(
                x => x.ParentId == null && dataTypes.Contains(x.DataType), foldersInfo, dbContext, cancellationToken).ConfigureAwait(false);

            var returnList = new List<Variable>(allEntities.Count);

            var uniqueIds = new List<Guid>(allEntities.Count);
            foreach (var entity in allEntities)
            {
                uniqueIds.Add(entity.UniqueId);
                returnList.Add(ConvertToModel(entity));
            }

            // Returning early avoids a binding query with an empty id list.
            if (returnList.Count == 0)
                return returnList;

            // Bindings are requested only for the root ids collected above.
            var allBindings = await GetBindingsForPatchAsync(uniqueIds, cancellationToken).ConfigureAwait(false);

            foreach (var model in returnList)
            {
                var folderFullName = string.Empty;
                var folderIds = new List<Guid>();
                if (model.FolderId != null)
                {
                    var folderInfo = foldersInfo[model.FolderId.Value];
                    folderFullName = folderInfo.FullName;
                    folderIds.AddRange(folderInfo.ParentIds);
                    folderIds.Add(model.FolderId.Value);
                }

                model.EnumerateSelfAndAllChildren().ForEach(t =>
                {
                });
            }

            return returnList;
        }

        /// <summary>
        /// Builds variable trees from flat rows: it loads the matching rows, attaches each row to
        /// its loaded parent and returns only the rows whose parent was not loaded.
        /// </summary>
        private static async Task<IList<VariableEntity>> GetVariablesIncludingNestedChildrenAsync(ICollection<Guid> ids,
            Microsoft.EntityFrameworkCore.DbContext dbContext, CancellationToken cancellationToken,
            VariableFoldersFullNameInfo foldersInfo = null)
        {
            // The rows are untracked, so the names set below stay in memory and are not saved by
            // this context.
            IQueryable<VariableEntity> query = dbContext.Set<VariableEntity>().AsNoTracking();
            if (ids != null)
            {
                // A row matches if it is one of the ids or its RootParentId is one, so whole
                // subtrees load in one query. A null ids loads the entire table.
                query = query
                    .Where(v => ids.Contains(v.UniqueId) || (v.RootParentId != null && ids.Contains(v.RootParentId.Value)))
                    .OrderBy(x => x.Order);
            }

            // Keying by UniqueId lets each row find its parent in one pass, whatever the row
            // order.
            var entitiesById = await query.ToDictionaryAsync(x => x.UniqueId, cancellationToken).ConfigureAwait(false);

            var rootEntities = new List<VariableEntity>();
            foreach (var entity in entitiesById.Values)
            {
                // Names are filled only when a folder map is supplied.
                if (foldersInfo != null)
                {
                    if (entity.FolderId != null)
                    {
                        var folderInfo = foldersInfo[entity.FolderId.Value];
                        entity.FolderName = folderInfo.FullName;
                        // For example, folder "Plant.Line1" and name "Speed" give
                        // "Plant.Line1.Speed".
                        entity.FullName = entity.FolderName + "." + entity.Name;
                        entity.FolderParentIds = Utils.ConvertIdsToDbString(folderInfo.ParentIds);
                    }
                    else
                    {
                        entity.FullName = entity.Name;
                    }
                }

                // A row whose parent was not loaded is kept as a root instead of being dropped.
                if (entity.ParentId != null && entitiesById.TryGetValue(entity.ParentId.Value, out var parent))
                {
                    parent.Children.Add(entity);
                    continue;
                }

                rootEntities.Add(entity);
            }

            return rootEntities;
        }
    }
}
