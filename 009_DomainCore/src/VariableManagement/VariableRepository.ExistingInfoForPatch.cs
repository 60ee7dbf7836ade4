#nullable enable

using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableRepository
        : RepositoryBase<Variable, VariableEntity>
    {
        protected override async Task<PatchEntityInfo<VariableEntity, Variable>> GetExistingEntityInfoForPatchAsync(
            ICollection<Guid> uniqueIds,
            DbContext dbContext,
            CancellationToken cancellationToken)
        {
            // One pass over the folder view fills the folder map by ID, so later lookups need no
            // further queries.
            var existingFolderNames = new HashSet<string>();
            var foldersInfo = new VariableFoldersFullNameInfo();
            await dbContext.Set<FolderFullNameView>()
                    .AsNoTracking()
                    .ForEachAsync(x =>
                    {
                        // The view holds variable folders only. The block below was written against
                        // members this code base does not have (Kind, Id, IdsByFullName,
                        // FullNamesById, Variable.FolderNamePrefix) and is left out of the build.
#if UNRESOLVED_API
                        if (x.Kind.IsVariableFolder())
                        {
                            foldersInfo.IdsByFullName[x.FullName] = x.Id;
                            foldersInfo.FullNamesById[x.Id] = x.FullName;
                        }

                        // A folder is added here only if it is a variable folder and its full name
                        // starts with the variable folder prefix.
                        if (x.FullName.StartsWith(Variable.FolderNamePrefix) &&
                        x.Kind.IsVariableFolder())
                            existingFolderNames.Add(x.FullName);
#else
                        foldersInfo.Add(x.UniqueId, new VariableFolderFullNameAndParentIdsInfo(x.FullName, x.ParentIds));
#endif

                    }, cancellationToken)
                    .ConfigureAwait(false);

            // The UDT types are resolved with the folder names gathered above, so the folder scan
            // must run first.
            var allUdtTypes = (Dictionary<string, VariableType>) await VariableTypeRepository
                .GetAllExistingUdtTypes(dbContext, _propertyObjectFactory, foldersInfo, cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            // Each requested ID is widened to its root parent (or itself when it has none), so the
            // whole tree of an affected variable is loaded, and the set drops duplicate roots.
            var callerIds = await dbContext.Set<VariableEntity>()
                .AsNoTracking()
                .Where(v => uniqueIds.Contains(v.UniqueId))
                .Select(v => v.RootParentId ?? v.UniqueId)
                .AsAsyncEnumerable()
                .ToHashSetAsync(cancellationToken)
                .ConfigureAwait(false);

            var entitiesAndModels = (Dictionary<Guid, ModelPair<Variable, VariableEntity>>)
                await GetExistingVariableEntitiesAndModels(
                   callerIds,
                   dbContext,
                   foldersInfo,
                   allUdtTypes,
                   cancellationToken)
                .ConfigureAwait(false);

            var existingInfoForPatch = new VariableExistingInfoForPatch(entitiesAndModels)
            {
                AllExistingVariableTypes = allUdtTypes
            };

            // Only non-array variables whose data type is one of the primitive type names are
            // counted.
            existingInfoForPatch.ExistingCount = await GetCountAsync(v => !v.IsArray && VariableType.PrimitiveTypeNames.Contains(v.DataType), cancellationToken).ConfigureAwait(false);

            var driverService = ServiceDependencies.ServiceProvider
                .GetService<IServiceFactory<IDriverService>>()
                .GetService(StoreInfo);

            // ToDictionaryAsync throws on a duplicate UniqueId, as the equipment map below does on
            // a duplicate Name.
            existingInfoForPatch.DriversById = 
                await driverService
                .GetByFilterAsync<Driver>(null, null, cancellationToken)
                .ToDictionaryAsync(x => x.UniqueId, cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            // Equipment is looked up only when at least one driver exists; otherwise
            // EquipmentsByName is left unset.
            if (existingInfoForPatch.DriversById.Any())
            {
                existingInfoForPatch.EquipmentsByName = await driverService
               .GetByFilterAsync<Equipment>(null, null, cancellationToken)
               .ToDictionaryAsync(x => x.Name, cancellationToken: cancellationToken)
               .ConfigureAwait(false);
            }

            // Only the models' folder IDs are kept, one per distinct folder, to bound the name
            // lookup below.
            var folderIds = entitiesAndModels.Values.Select(x => x.Model).GroupBy(x => x.FolderId).Select(y => y.Key)
                .ToList();
            await dbContext.Set<VariableEntity>()
                .AsNoTracking()
                .Where(x => folderIds.Contains(x.FolderId))
                .Select(x => new { x.FolderId, x.Name })
                .ForEachAsync(x =>
                {
                    // Names are grouped per folder, with Guid.Empty for the root, the way the rename
                    // check reads them.
                    var folderKey = x.FolderId ?? Guid.Empty;
                    if (!existingInfoForPatch.ExistingNamesByFolderId.TryGetValue(folderKey, out var names))
                    {
                        existingInfoForPatch.ExistingNamesByFolderId[folderKey] = names = new HashSet<string>();
                    }

                    names.Add(x.Name);
                }, cancellationToken).ConfigureAwait(false);
            
            return existingInfoForPatch;
        }
    }
}
