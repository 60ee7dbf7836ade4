/*
 * Gathers the database state that adding variable types depends on, plus a read-only lookup of
 * every variable type's summary. For an add, it reads the highest existing order, folder full
 * names and existing UDT types. It then fills per-folder and per-parent name generators and array
 * dimensions, and checks each new member's element type against the ancestor chain of its parent
 * type. Finally it finds the variables built on the affected types, counts their primitive leaves
 * and, only if any exist, loads drivers and equipment for the later update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableTypeRepository : 
        RepositoryBase<VariableType, VariableTypeEntity>
    {
        /// <inheritdoc />
        internal async Task<IVariableTypeCollection> GetAllVariableTypeInfoAsync(
            CancellationToken cancellationToken = default)
        {
            // A separate view context is created and disposed asynchronously by the await using
            // block, so this read does not share tracking state with a caller's context.
            var dbContext = CreateViewDbContext();
            await using (dbContext.ConfigureAwait(false))
            {
                // Rows are projected straight into VariableTypeInfo and keyed by UniqueId.
                // ToDictionaryAsync throws if two rows share a key.
                var dictionaryAsync = await dbContext.Set<VariableTypeEntity>().AsNoTracking()
                    .Select(t => new VariableTypeInfo(
                        t.UniqueId, t.Name, t.ParentName, t.FolderName, t.ParentId, t.ElementTypeName)
                    {
                        IsUdtArray = t.IsUdtArray,
                        Dimension = t.Dimension,
                        Order = t.Order
                    })
                    .ToDictionaryAsync(
                        t => t.UniqueId, 
                        cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
                return new VariableTypeCollection(dictionaryAsync);
            }
        }

        protected override async Task<ExistingEntityInfo>
            GetExistingEntityInfoForAddAsync(
                DbContext dbContext,
                IList<VariableType> models,
                CancellationToken cancellationToken)
        {
            // The cast to int? makes MaxAsync return null on an empty table instead of throwing,
            // and the null becomes a MaxOrder of 0 below.
            var maxOrder = await dbContext.Set<VariableTypeEntity>().AsNoTracking()
                .MaxAsync(v => (int?)v.Order, cancellationToken).ConfigureAwait(false);
            var foldersInfo = new VariableFoldersFullNameInfo();
            await dbContext.Set<FolderFullNameView>().AsNoTracking().ForEachAsync(
                x => foldersInfo.Add(x.UniqueId, new VariableFolderFullNameAndParentIdsInfo(x.FullName, x.ParentIds)),
                cancellationToken).ConfigureAwait(false);

            // These are the parent types that new members are being added to. The set collapses
            // duplicates, so three new members under one parent yield one id.
            var impactedVariableTypeIds =
                new HashSet<Guid>(models.Where(x => x.ParentId.HasValue)
                    .Select(x => x.ParentId!.Value));

            var existingInfo = new ExistingVariableTypeEntityInfo
            {
                MaxOrder = maxOrder ?? 0,
                VariableFolderNameById = foldersInfo,
                ExistingVariableTotalCount = await dbContext.Set<VariableEntity>()
                    .AsNoTracking()
                    .CountAsync(v => !v.IsArray && 
                                     VariableType.PrimitiveTypeNames.Contains(v.DataType),
                        cancellationToken).ConfigureAwait(false)
            };

            // The list is seeded with new top-level symbol types, and existing types whose ids are
            // in the impacted set are appended inside the loop.
            List<VariableType> impactedVariableTypes = 
                new(impactedVariableTypeIds.Count);
            impactedVariableTypes.AddRange(models.Where(
                m => m.IsSymbolType && !m.ParentId.HasValue));

            var existingUdtTypes = await GetAllExistingUdtTypes(
                dbContext, _propertyObjectFactory, foldersInfo, 
                null, cancellationToken).ConfigureAwait(false);
            MultiValueDictionary<string, VariableType>
                udtOrPrimaryDataTypeToVariableTypesMap = new();
            foreach (var pair in existingUdtTypes)
            {
                var variableType = pair.Value;
                existingInfo.AllExistingVariableTypes.Add(pair.Key, pair.Value);
                // Primitive element types are left out, so this map only links a UDT name to the
                // existing types that use it as their element type, which is what the parent-chain
                // walk needs.
                if (!VariableType.IsPrimitiveType(variableType.ElementTypeName))
                {
                    udtOrPrimaryDataTypeToVariableTypesMap.Add(
                        variableType.ElementTypeName, variableType
                    );
                }

                if (impactedVariableTypeIds.Contains(variableType.UniqueId))
                {
                    impactedVariableTypes.Add(variableType);
                }

                // A name is reserved only when its folder is known, or it has none, and its parent
                // is one of the impacted types, or it has none. For example, an existing member
                // "A" under parent P makes a new member under P avoid "A".
                if ((!variableType.FolderId.HasValue || 
                     foldersInfo.ContainsKey(variableType.FolderId.Value)) 
                    && (!variableType.ParentId.HasValue || 
                        impactedVariableTypeIds.Contains(variableType.ParentId.Value)))
                {
                    existingInfo.GetNameGenerator(
                            variableType.FolderId,
                            variableType.ParentId)
                        .AddUsedName(variableType.Name);
                }

                // Dimensions are recorded only for top-level types, keyed by full name.
                if (!variableType.ParentId.HasValue &&
                    !string.IsNullOrEmpty(variableType.Dimension))
                {
                    existingInfo.ArrayDimensions.Add(
                        variableType.FullName, variableType.Dimension);
                }
            }

            var impactedVariableTypeAllParentsMap = 
                GetImpactedVariableTypeParents(impactedVariableTypes, 
                    udtOrPrimaryDataTypeToVariableTypesMap);
            foreach (var model in models)
            {
                if (model.ParentId.HasValue)
                {
                    // A new member's element type is checked against every ancestor of its parent,
                    // together with all existing types, so that a type does not end up containing
                    // itself.
                    ThrowIfCyclicReference(
                        impactedVariableTypeAllParentsMap[model.ParentId.Value],
                        model.ElementTypeName,
                        existingInfo.AllExistingVariableTypes);
                }
            }

            existingInfo.AllImpactedVariableTypeParents =
                impactedVariableTypeAllParentsMap;
            // The ancestor sets of every impacted type are passed on to find the existing
            // variables whose data types will change shape.
            var found = await GetVariablesByDataTypes(
                    impactedVariableTypeAllParentsMap.Values, 
                    foldersInfo, existingUdtTypes, dbContext, cancellationToken)
                .ConfigureAwait(false);
            foreach (var v in found)
            {
                existingInfo.VariablesToModified.Add(v);
                // Only descendants are enumerated, not the variable itself, and each non-array
                // primitive leaf adds one to the count.
                existingInfo.ExistingImpactedVariableTotalCount += 
                    v.Children.EnumerateHierarchy(x => x.Children).Count(x => 
                        !x.IsArray && VariableType.PrimitiveTypeNames.Contains(x.DataType));
            }
            
            // Driver and equipment lookups happen only when some variables will be modified.
            if (existingInfo.VariablesToModified.Any())
            {
                var driverService = ServiceDependencies.ServiceProvider
                    .GetService<IServiceFactory<IDriverService>>()
                    .GetService(StoreInfo);
                existingInfo.DriversById = await driverService
                    .GetByFilterAsync<Driver>(cancellationToken: cancellationToken)
                    .ToDictionaryAsync(x => x.UniqueId, cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
                if (existingInfo.DriversById.Any())
                {
                    // Equipment is keyed by name and is loaded only when at least one driver
                    // exists.
                    existingInfo.EquipmentsByName = await driverService
                        .GetByFilterAsync<Equipment>(cancellationToken: cancellationToken)
                        .ToDictionaryAsync(
                            x => x.Name, cancellationToken: cancellationToken)
                        .ConfigureAwait(false);
                }
            }

            return existingInfo;
        }
    }
}
