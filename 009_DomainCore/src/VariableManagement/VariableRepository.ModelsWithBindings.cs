/*
 * Converts a stream of variable entities into models, fetches bindings for all of them in one
 * batched call, and attaches any found before yielding each model. The whole source stream is read
 * and converted first, so callers receive nothing until it completes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableRepository : RepositoryBase<Variable, VariableEntity>
    {
        private async IAsyncEnumerable<Variable> GetModelsAsync(IAsyncEnumerable<VariableEntity> entities, [EnumeratorCancellation]CancellationToken cancellationToken)
        {
            var variables = new List<Variable>();
            // A set, so a repeated id is sent to the binding lookup only once.
            var ids = new HashSet<Guid>();

            await foreach (var entity in entities.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                var model = ConvertToModel(entity);
                ids.Add(model.UniqueId);
                variables.Add(model);
            }

            // Bindings
            var allBindings = await GetBindingService().GetBindingsByObjectIdsAsync(ids, cancellationToken).ConfigureAwait(false);
            foreach (var variable in variables)
            {
                // A null or empty result, or a missing id, leaves the variable without binding
                // values, but it is still yielded.
                if (allBindings?.Count > 0 && allBindings.TryGetValue(variable.UniqueId, out var bindings))
                {
                    ServiceHelper.FillBindingValues(variable, bindings);
                }
                yield return variable;
            }
        }
    }
}
