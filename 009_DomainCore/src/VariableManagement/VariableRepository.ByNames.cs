/*
 * Streams variables looked up by full name from a view database context, loading their child
 * variables only when the options ask for it. The with-children path can hand its results to
 * GetChildrenWithBindings. That method collects the distinct root variables, loads every entity
 * whose root parent is one of them, attaches each child to its parent's Children list, and yields
 * the roots only once that work is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableRepository : RepositoryBase<Variable, VariableEntity>
    {
        #region Getters

        #region ByName

        protected override async IAsyncEnumerable<Variable> GetByNamesCoreAsync(ICollection<string> fullNames, GetOptions? options = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            options ??= new GetOptions();

            var dbContext = CreateViewDbContext();
            // The context is disposed when this iterator ends, so the inner sequence is consumed
            // and re-yielded here instead of being returned unenumerated.
            await using var dbContextScope = dbContext.ConfigureAwait(false);

            var result = options.IncludeChildren
                ? GetByNamesWithChildrenAsync(fullNames, dbContext, cancellationToken)
                : GetByNamesWithoutChildrenAsync(fullNames, dbContext, cancellationToken);

            await foreach (var variable in result.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                yield return variable;
            }
        }
        #endregion

        public async IAsyncEnumerable<Variable> GetChildrenWithBindings(IAsyncEnumerable<Variable> variables, DbContext dbContext, int expectedCount, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var variablesDictionary = new Dictionary<Guid, Variable>();
            // Math.Max keeps the capacity at least 1, so a zero or negative expectedCount still
            // gives a valid capacity.
            var addedVariables = new List<Variable>(Math.Max(expectedCount, 1));

            await foreach (var variable in variables.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // A change in the dictionary count means the UniqueId is new, so a variable that
                // appears twice is yielded only once.
                var prev = variablesDictionary.Count;
                variablesDictionary[variable.UniqueId] = variable;
                if (prev != variablesDictionary.Count)
                {
                    addedVariables.Add(variable);
                }
            }

            // The query ordered by Order appends each child to its parent's Children list in that
            // order.
            await foreach (var childEntity in PrepareChildVariablesHierarchy(variablesDictionary.Keys, dbContext.Set<VariableEntity>().AsNoTracking().Where(e => e.RootParentId != null && variablesDictionary.Keys.Contains(e.RootParentId.Value)).OrderBy(v => v.Order).AsAsyncEnumerable(), cancellationToken).ConfigureAwait(false))
            {
                if (childEntity.ParentId == null)
                {
                    throw Exceptions.InvalidOperation($"For child variable {nameof(childEntity.ParentId)} can not be never null");
                }

                variablesDictionary[childEntity.ParentId.Value].Children.Add(ConvertToModelWithBindings(childEntity));
            }

            // Roots are yielded only after every child has been attached, so callers see complete
            // Children lists.
            foreach (var variable in addedVariables)
            {
                yield return variable;
            }
        }
        #endregion
    }
}
