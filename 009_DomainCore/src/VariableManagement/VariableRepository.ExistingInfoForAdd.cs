/*
 * Gathers the existing data needed before variables are added and returns it as an
 * ExistingVariableInfo from the base repository's add step. It collects the highest top-level
 * order, the count of non-array primitive variables, drivers and equipment from the driver
 * service, folder full names, one unique-name generator per target folder, and the existing
 * user-defined types. Each generator is seeded first with equipment names and backslash-containing
 * folder paths, then with the names of variables already stored in its folder.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.VariableManagement
{
  internal partial class VariableRepository : RepositoryBase<Variable, VariableEntity>
  {
    /// <summary>
    /// 获取新增变量前所需的已有信息
    /// </summary>
    protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(
      DbContext dbContext,
      IList<Variable> models,
      CancellationToken cancellationToken)
    {
      // The nullable cast makes MaxAsync return null rather than throw when no top-level variable
      // exists; that case becomes 0 below.
      var maxOrder = await dbContext.Set<VariableEntity>().Where(v => v.RootParentId == null).MaxAsync(v => (int?)v.Order, cancellationToken).ConfigureAwait(false);
      var existingCount = await GetCountAsync(v => !v.IsArray && VariableType.PrimitiveTypeNames.Contains(v.DataType), cancellationToken).ConfigureAwait(false);

      var existingInfo = new ExistingVariableInfo
      {
        MaxOrder = maxOrder ?? 0,
        ExistingCount = existingCount,
        NameGeneratorByFolderId = new Dictionary<Guid, UniqueNameGenerator>()
      };

      IServiceFactory<IDriverService> serviceFactory = ServiceDependencies.ServiceProvider.GetService<IServiceFactory<IDriverService>>();
      IDriverService driverService = serviceFactory.GetService(StoreInfo, null);

      existingInfo.DriversById = await driverService.GetByFilterAsync<Driver>(null, null, cancellationToken).ToDictionaryAsync(x => x.UniqueId, null, cancellationToken).ConfigureAwait(false);
      // Equipment is loaded only when at least one driver exists.
      if (existingInfo.DriversById.Any())
      {
        existingInfo.EquipmentsByName = await driverService.GetByFilterAsync<Equipment>(null, null, cancellationToken).ToDictionaryAsync(x => x.Name, null, cancellationToken).ConfigureAwait(false);
      }

      var folderNames = new HashSet<string>();
      await dbContext.Set<FolderFullNameView>().AsNoTracking().ForEachAsync(item =>
      {
        existingInfo.VariableFolderNameById.Add(item.UniqueId, new VariableFolderFullNameAndParentIdsInfo(item.FullName, item.ParentIds));
        // Only full names containing a backslash are collected as used names, so single-level
        // folder names are not reserved.
        if (item.FullName != null && item.FullName.Contains(@"\"))
        {
          folderNames.Add(item.FullName);
        }
      },
      cancellationToken).ConfigureAwait(false);

      var modelsByFolder = models.GroupBy(x => x.FolderId);
      var folderIds = new List<Guid?>();
      var usedNames = new HashSet<string>();
      usedNames.AddRange(existingInfo.EquipmentsByName.Keys);
      usedNames.AddRange(folderNames);
      // A null FolderId is keyed as Guid.Empty, so all models without a folder share one
      // generator.
      foreach (var folderId in modelsByFolder.Select(f => f.Key))
      {
        folderIds.Add(folderId);
        var nameGenerator = new UniqueNameGenerator();
        // Each generator gets its own copy of the shared set, so names added for one folder stay
        // out of the others.
        nameGenerator.SetUsedNames(new HashSet<string>(usedNames));
        existingInfo.NameGeneratorByFolderId[folderId ?? Guid.Empty] = nameGenerator;
      }

      // The filter limits rows to the grouped folder ids, so every row maps to a generator created
      // above.
      await dbContext.Set<VariableEntity>().AsNoTracking()
        .Where(x => folderIds.Contains(x.FolderId))
        .Select(x => new { x.FolderId, x.Name })
        .ForEachAsync(x => existingInfo.NameGeneratorByFolderId[x.FolderId ?? Guid.Empty].AddUsedName(x.Name), cancellationToken)
        .ConfigureAwait(false);

      var existingUdtDefines = await VariableTypeRepository.GetAllExistingUdtTypes(dbContext, _propertyObjectFactory, existingInfo.VariableFolderNameById, null, cancellationToken).ConfigureAwait(false);
      // The cast succeeds only if GetAllExistingUdtTypes actually returns a Dictionary instance;
      // otherwise it throws.
      existingInfo.AllExistingVariableTypes = (Dictionary<string, VariableType>)existingUdtDefines;

      return existingInfo;
    }
  }
}
