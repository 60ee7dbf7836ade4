/*
 * Loads every binding whose target is one of the given objects or lists one of them among its
 * parent ids, then groups those bindings by the object id of each binding's own target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;

namespace Domain.Core.VariableManagement
{
    internal static class VariableManagementHelper
    {
        internal static async Task<IDictionary<Guid, BindingCollection>> GetBindingsForPatchAsync(
            ObjectType objectType,
            ICollection<Guid> uniqueIds,
            IBindingServiceInternal bindingService,
            CancellationToken cancellationToken)
        {
            // The ids are converted before the filter because the filter calls Contains once for
            // each target and once for each of its parent ids.
            uniqueIds = uniqueIds.ToSearchableCollection();
            var bindings = await bindingService
                .GetByTargetFilterAsync<Binding>(
                    target => uniqueIds.Contains(target.ObjectId) ||
                              target.ParentIds.Any(uniqueIds.Contains), cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            // Keys are each binding target's ObjectId and not necessarily a requested id: a
            // binding matched only through ParentIds is filed under its own target id. Requested
            // ids with no bindings get no entry.
            var dictionary = new Dictionary<Guid, BindingCollection>();
            foreach (var binding in bindings)
            {
                if (!dictionary.TryGetValue(binding.BindingTarget.ObjectId, out var bindingCollection))
                {
                    bindingCollection = new BindingCollection();
                    dictionary.Add(binding.BindingTarget.ObjectId, bindingCollection);
                }

                bindingCollection.Add(binding);
            }

            return dictionary;
        }
    }
}
