/*
 * Computes the full names of variable types that are offered as supported UDT types. It loads
 * every variable type together with its children and keeps only root types that have a dimension
 * or children. It then indexes those by FullName and keeps the ones that pass a recursive check of
 * their element and child types, where WSTRING counts only when equipment exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Bellero.Shared.Extensions;

using Domain.Core.Common;
using Domain.Core.VariableManagement;

namespace Bellero.Core
{
    public static class VariableTypeHelper
    {
        /// <summary>
        /// The null check sits outside the async method, so it throws at the call rather than
        /// inside the returned task.
        /// </summary>
        public static Task<List<string>> GetSupportedUdtTypesAsync(IVariableService variableService, bool hasAnyEquipment)
        {
            if (variableService == null)
            {
                throw new ArgumentNullException(nameof(variableService));
            }

            return GetSupportedUdtTypesCoreAsync(variableService, hasAnyEquipment);
        }

        private static async Task<List<string>> GetSupportedUdtTypesCoreAsync(IServiceBase variableService, bool hasAnyEquipment)
        {
            var variableTypes = await variableService.GetByFilterAsync<VariableType>(null, new()
            {
                IncludeChildren = true
            }).Where(variableType => !variableType.ParentId.HasValue
                                     && (!string.IsNullOrEmpty(variableType.Dimension)
                                         || variableType.Children.Count > 0)).ToDictionaryAsync(v => v.FullName)
            .ConfigureAwait(true);

            return variableTypes.Values
                .Where(v => IsVariableTypeValid(v, variableTypes, hasAnyEquipment))
                .Select(v => v.FullName)
                .ToList();
        }

        /// <summary>
        /// A primitive type is valid unless it is WSTRING with no equipment. An array is valid when
        /// its element type is not among the indexed roots or is itself valid. A structure is
        /// invalid when any child resolves to an invalid indexed type or is itself invalid, and any
        /// other kind is valid. Example: a structure with a WSTRING child and hasAnyEquipment false
        /// fails through that child.
        /// </summary>
        private static bool IsVariableTypeValid(VariableType variableType, IDictionary<string, VariableType> allVariableTypes, bool hasAnyEquipment)
        {
            if (VariableType.IsPrimitiveType(variableType.ElementTypeName))
            {
                return variableType.ElementTypeName != "WSTRING" || hasAnyEquipment;
            }

            if (variableType.IsUdtArray)
            {
                return !allVariableTypes.TryGetValue(variableType.ElementTypeName, out var elementType)
                       || IsVariableTypeValid(elementType, allVariableTypes, hasAnyEquipment);
            }

            return !variableType.IsUdtStructure ||
                    !variableType.Children.Any(x => allVariableTypes.TryGetValue(x.ElementTypeName, out var elementType) 
                                                    && !IsVariableTypeValid(elementType, allVariableTypes, hasAnyEquipment)
                                                    || !IsVariableTypeValid(x, allVariableTypes, hasAnyEquipment));
        }
    }
}
