/*
 * Loads variables together with their descendants, and assembles flat sequences into parent–child
 * trees. GetVariables filters in the database, then fetches the matched rows plus every row whose
 * RootParentId points at a match, and streams them flat as models. The other two methods buffer a
 * flat sequence into a dictionary keyed by UniqueId. They attach each item to its parent's
 * Children and yield only the top-level items once all are linked.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations;
using Domain.Core.Common;
using EfCore.Extensions;
using Bellero.Shared;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableRepository : RepositoryBase<Variable, VariableEntity>
    {
        public async IAsyncEnumerable<Variable> GetVariables(DbContext dbContext, [EnumeratorCancellation] CancellationToken cancellationToken = default, Expression<Func<Variable, bool>>? predicate = null)
        {
            var currentQuery = dbContext.Set<VariableEntity>().AsNoTracking();
            if (predicate != null)
            {
                // The predicate is written against the Variable model, so it is rewritten for the
                // entity type before EF Core translates it.
                var translatedPredicate = predicate.Translate<Variable, VariableEntity, bool>();
                currentQuery = currentQuery.Where(translatedPredicate);
            }
            // Ids are read first so the next query can match the filtered rows and all their
            // descendants in one round trip.
            var ids = await currentQuery.Select(x => x.UniqueId).ToListAsync(cancellationToken).ConfigureAwait(false);
            var variablesWithAllChildren =
                dbContext
                    .Set<VariableEntity>()
                    .AsNoTracking()
                    .Where(v => ids.Contains(v.UniqueId) || (v.RootParentId != null && ids.Contains(v.RootParentId.Value)))
                    .AsAsyncEnumerable();
            await foreach (var variableEntity in variablesWithAllChildren.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // Rows are yielded flat; children are not attached here.
                yield return this.ConvertToModelWithBindings(variableEntity);
            }
        }

        public async IAsyncEnumerable<VariableEntity> GetVariablesWithChildVariables(IAsyncEnumerable<VariableEntity> allChildren, ICollection<Guid> rootVariableIds, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // ToDictionaryAsync throws on a duplicate UniqueId; the null comparer means default
            // Guid equality.
            var dictionaryResult = await allChildren.ToDictionaryAsync(x => x.UniqueId, null, cancellationToken).ConfigureAwait(false);
            var variables = new List<VariableEntity>();
            foreach (var variable in dictionaryResult.Values)
            {
                if (variable.ParentId == null)
                {
                    throw Exceptions.InvalidOperation($"for child variable ParentId cannot be null");
                }
                var parentId = variable.ParentId.Value;
                // For example, with roots {A}, rows B(parent A) and C(parent B) yield only B, with
                // C in its Children.
                if (rootVariableIds.Contains(parentId))
                {
                    variables.Add(variable);
                }
                else
                {
                    // Any other parent must be among the buffered rows, or the indexer throws
                    // KeyNotFoundException.
                    dictionaryResult[parentId].Children.Add(variable);
                }
            }
            foreach (var variable in variables)
            {
                yield return variable;
            }
        }

        public async IAsyncEnumerable<Variable> GetVariablesInternal(IAsyncEnumerable<Variable> variablesWithAllChildren, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {

            var dictionaryResult = await variablesWithAllChildren.ToDictionaryAsync(x => x.UniqueId, null, cancellationToken).ConfigureAwait(false);

            var variables = new List<Variable>();
            foreach (var variableEntityWithChild in dictionaryResult.Values)
            {
                if (variableEntityWithChild.ParentId != null)
                {
                    // A null ParentId marks a root here, instead of membership in a
                    // caller-supplied id set.
                    dictionaryResult[variableEntityWithChild.ParentId.Value].Children.Add(variableEntityWithChild);
                }
                else
                {
                    variables.Add(variableEntityWithChild);
                }
            }
            foreach (var item in variables)
            {
                yield return item;
            }
        }
    }
}
