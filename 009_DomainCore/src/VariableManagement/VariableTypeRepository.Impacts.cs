/*
 * Works out which variable types can actually be deleted and which variables the deletion would
 * modify. It loads folder names and all existing UDT types, then walks them to trim the requested
 * ids. Nested types are dropped in favour of their parents, and element types still used by
 * another type are kept. It then drops any type that a variable uses directly as its data type.
 * The remaining impacted variables are collected, and drivers and equipment are loaded only when
 * some variables need changing. `idsToDelete` is modified in place, so the caller sees the reduced
 * set.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableTypeRepository : RepositoryBase<VariableType, VariableTypeEntity>
    {
        /// <summary>
        /// Builds the impact information for deleting the types in `idsToDelete`. It throws
        /// `VariableTypeDeleteException` when no id survives the trimming.
        /// </summary>
        private async Task<ExistingVariableTypeEntityInfo> GetImpacts(DbContext dbContext, ICollection<Guid> idsToDelete, CancellationToken cancellationToken)
        {
            var existingVariableTypeEntityInfo = new ExistingVariableTypeEntityInfo();
            var typesToDelete = new Dictionary<string, VariableType>();
            var types = new Dictionary<Guid, VariableType>(); // overall targeted types

            var foldersInfo = new VariableFoldersFullNameInfo();

            // Every folder's full name and parent ids are loaded once, without tracking. The same
            // lookup feeds both the type query and the variable query below.
            await dbContext.Set<FolderFullNameView>().AsNoTracking().ForEachAsync(x => foldersInfo.Add(x.UniqueId, new VariableFolderFullNameAndParentIdsInfo(x.FullName, x.ParentIds)), cancellationToken).ConfigureAwait(false);

            // The result is keyed by type full name, which is what the parent lookup and the
            // element-type lookup below rely on.
            var existingHierarchyVariableTypes = await GetAllExistingUdtTypes(dbContext, _propertyObjectFactory, foldersInfo, null, cancellationToken).ConfigureAwait(false);
            // Maps each non-primitive element type name to the types that use it. This map is used
            // to find types affected by the deletion.
            var referenceTypes = new MultiValueDictionary<string, VariableType>();

            // Holds the requested ids as they were at the start, while `idsToDelete` itself
            // shrinks during the loop.
            var idsToDeleteSet = idsToDelete.ToHashedSet();

            foreach (var kv in existingHierarchyVariableTypes)
            {
                var currentHierarchyVariableType = kv.Value;

                existingVariableTypeEntityInfo.AllExistingVariableTypes.Add(currentHierarchyVariableType.FullName, currentHierarchyVariableType);

                if (!VariableType.IsPrimitiveType(currentHierarchyVariableType.ElementTypeName))
                  referenceTypes.Add(currentHierarchyVariableType.ElementTypeName, currentHierarchyVariableType);

                if (currentHierarchyVariableType.ParentId != null && idsToDeleteSet.Contains(currentHierarchyVariableType.ParentId.Value) && idsToDeleteSet.Contains(currentHierarchyVariableType.UniqueId))
                {
                    // If parent already in target, then remove the child, its delete at parent delete cascade
                    idsToDelete.Remove(currentHierarchyVariableType.UniqueId);
                }
                else if (currentHierarchyVariableType.ParentId == null && idsToDeleteSet.Contains(currentHierarchyVariableType.UniqueId))
                {
                    // The set still contains ids that an earlier iteration may already have
                    // removed from `idsToDelete` as a used element type, so the live collection is
                    // checked again.
                    if (idsToDelete.Contains(currentHierarchyVariableType.UniqueId))
                    {
                        typesToDelete.Add(currentHierarchyVariableType.FullName, currentHierarchyVariableType);

                        if (!types.ContainsKey(currentHierarchyVariableType.UniqueId))
                            types.Add(currentHierarchyVariableType.UniqueId, currentHierarchyVariableType);
                    }
                }
                else if (idsToDeleteSet.Contains(currentHierarchyVariableType.UniqueId))  // if accurate id
                                                                                          // add overall top level parents
                {
                    // A nested type was requested but its parent was not. The parent, looked up by
                    // full name, is added to the targeted types so the impact is computed from the
                    // top-level type.
                    if (currentHierarchyVariableType.ParentId != null && !types.ContainsKey(currentHierarchyVariableType.ParentId.Value) && currentHierarchyVariableType.Parent != null)
                    {
                        var parentType = existingHierarchyVariableTypes[currentHierarchyVariableType.Parent.FullName];
                        types.Add(currentHierarchyVariableType.ParentId.Value, parentType);
                    }
                }

                // remove element type from delete candidate collection
                if (!VariableType.IsPrimitiveType(currentHierarchyVariableType.ElementTypeName) && !currentHierarchyVariableType.IsUdtStructure && existingHierarchyVariableTypes.TryGetValue(currentHierarchyVariableType.ElementTypeName, out var elementType))
                {
                    // A type that serves as another type's element type stays. For example, if B
                    // is requested and type A has element type B, B is removed from all three
                    // candidate collections.
                    if (idsToDeleteSet.Contains(elementType.UniqueId))
                    {
                        idsToDelete.Remove(elementType.UniqueId);
                        types.Remove(elementType.UniqueId);
                        typesToDelete.Remove(elementType.FullName);
                    }
                }

                // treat this as resident variable, none of the variable of type element type name's type can be removed
            }

            // Expands the targeted types through the element-type references into the set of
            // impacted parent types.
            var allImpactedVariableTypeParents = GetImpactedVariableTypeParents(types.Values, referenceTypes);

            var variablesByType = await GetVariablesByDataTypes(allImpactedVariableTypeParents.Values, foldersInfo, existingHierarchyVariableTypes, dbContext, cancellationToken).ConfigureAwait(false);

            foreach (var variable in variablesByType)
            {
                // A variable whose data type is itself a type being deleted blocks that deletion.
                // For example, with request {P} and a variable of type P, P is removed and the
                // check below throws.
                if (!VariableType.IsPrimitiveType(variable.DataType) && typesToDelete.TryGetValue(variable.DataType, out var currentType))
                {
                    idsToDelete.Remove(currentType.UniqueId);
                    types.Remove(currentType.UniqueId);
                    continue;
                }

                existingVariableTypeEntityInfo.VariablesToModified.Add(variable);

                // Only non-array descendants with a primitive data type count toward the total of
                // affected variables.
                existingVariableTypeEntityInfo.ExistingImpactedVariableTotalCount += variable.Children.EnumerateHierarchy(x => x.Children)
                                                                       .Count(x => !x.IsArray && VariableType.PrimitiveTypeNames.Contains(x.DataType));
            }

            // Reached when every requested type was a nested child, a used element type, or the
            // data type of a variable.
            if (!idsToDelete.Any())
                throw new VariableTypeDeleteException($"Cannot delete the type(s), type is used on other types or variables.");

            existingVariableTypeEntityInfo.AllImpactedVariableTypeParents = allImpactedVariableTypeParents;

            // it is possible that delete variable type operation can be done without impacted variable modified
            if (existingVariableTypeEntityInfo.VariablesToModified.Any())
            {
                // Drivers are only needed to rework the variables being modified, so they are
                // loaded only when there are such variables.
                var driverService = ServiceDependencies.ServiceProvider.GetService<IServiceFactory<IDriverService>>().GetService(StoreInfo, null);

                existingVariableTypeEntityInfo.DriversById = await driverService.GetByFilterAsync<Driver>(null, null, cancellationToken)
                                                             .ToDictionaryAsync(x => x.UniqueId, cancellationToken: cancellationToken)
                                                             .ConfigureAwait(false);


                // Equipment is keyed by name, so a duplicate equipment name would make
                // `ToDictionaryAsync` throw.
                if (existingVariableTypeEntityInfo.DriversById.Any())
                {
                    existingVariableTypeEntityInfo.EquipmentsByName = await driverService.GetByFilterAsync<Equipment>(null, null, cancellationToken)
                                                                         .ToDictionaryAsync(x => x.Name, cancellationToken: cancellationToken).ConfigureAwait(false);
                }
            }

            return existingVariableTypeEntityInfo;
        }
    }
}
