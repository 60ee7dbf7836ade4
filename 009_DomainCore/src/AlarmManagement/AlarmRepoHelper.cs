using Bellero.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.AlarmManagement
{
    internal static class AlarmRepoHelper
    {
        /// <summary>
        /// Alarm kayıtlarının bağlı oldukları değişkenlerin veri tipi bilgisini doldurur
        /// </summary>
        internal static async Task FillVariableInfoAsync(Common.IServiceDependencies serviceDependencies, Common.StoreInfo storeInfo, IDictionary<Guid, AlarmObject> models, ICollection<Guid> variableIds, CancellationToken cancellationToken)
        {
            var variableService = serviceDependencies.ServiceFactory.GetService<VariableManagement.IVariableService>(storeInfo);

            // One filtered query fetches just id and data type for all requested variables;
            // duplicate UniqueIds would make ToDictionaryAsync throw.
            var variablesTyps = await variableService.GetByFilterAsync<VariableManagement.Variable, RecipeManagement.VariableDataTypeInfo>(v => variableIds.Contains(v.UniqueId), v => new RecipeManagement.VariableDataTypeInfo(v.UniqueId, v.DataType), cancellationToken)
                .ToDictionaryAsync(v => v.UniqueId, cancellationToken: cancellationToken).ConfigureAwait(false);

            // Alarms are updated in place through the dictionary values.
            foreach (var item in models.Values)
            {
                // Only variable bindings are resolved, and only through their first binding
                // source; alarms with another binding type, no sources, a non-Guid object id or an
                // id missing from the lookup keep their current VariableType.
                if (item.VariableName?.BindingType is BindingSystem.BindingType.Variable && item.VariableName.BindingSources.FirstOrDefault()?.ObjectId is Guid variableId &&
                   variablesTyps.TryGetValue(variableId, out var variable))
                    item.VariableType = variable.DataType;
            }
        }
    }
}
