/*
 * Loads variables by full name from the database and streams them as domain models. The first
 * method loads the named variables with their nested children and passes them to a model builder.
 * The second yields exact full-name matches first. Then, if any requested name contains the
 * separator, it also yields variables that have a parent, were not matched already, and whose
 * name's first element equals one of those separator-containing names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Domain.Core.Common;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using EfCore.Extensions;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableRepository : RepositoryBase<Variable, VariableEntity>
    {
        #region Query Methods
        public override async IAsyncEnumerable<Variable> GetByFullNamesAsync(ICollection<string> fullNames,
            DbContext dbContext, CancellationToken cancellationToken = default)
        {
            var previouslyDownloadedVars =
                await GetVariablesIncludingNestedChildrenAsync(x => fullNames.Contains(x.FullName), null, dbContext, cancellationToken)
                    .ConfigureAwait(false);


            // Models are yielded one by one as the builder produces them, so a caller can stop
            // enumerating early.
            await foreach (var model in
                CreateModelAndFillBindings(previouslyDownloadedVars.AsAsyncEnumerable(), cancellationToken)
                           .ConfigureAwait(false))
                yield return model;
        }

        public override async IAsyncEnumerable<Variable> GetByFullNameAsync(ICollection<string> fullNames,
            DbContext dbContext,
            CancellationToken cancellationToken = default)
        {
            var namesToCheck = fullNames.ToSearchableCollection();
            // Only names containing Separator feed the second lookup; for input {"x",
            // "x<Separator>y"}, only the second name is kept here.
            var namesToMatchFirstElement = namesToCheck.Where(x => x.IndexOf(Separator) >= 0).ToHashedSet();

            var allVarEntities =
                dbContext.Set<VariableEntity>()
                    .AsNoTracking()
                    .Where(v => namesToCheck.Contains(v.FullName))
                    .AsAsyncEnumerable();
            // Records every exact-match id so the later query skips them and no variable is
            // yielded twice.
            var idsFound = new HashSet<Guid>();

            await foreach (var varEntity in
                allVarEntities.WithCancellation(cancellationToken)
                              .ConfigureAwait(false))
            {
                idsFound.Add(varEntity.UniqueId);
                yield return ConvertToModelWithBindings(varEntity);
            }

            // With no separator-containing names, only exact matches are returned.
            if (namesToMatchFirstElement.Count == 0)
                yield break;

            var all = dbContext.Set<VariableEntity>()
                               .AsNoTracking()
                               .Where(v =>
                                          v.ParentId != null
                                          && !idsFound.Contains(v.UniqueId));

            // The first-element comparison runs in memory on the streamed id and name pairs, so
            // every unmatched row that has a parent is read here.
            var ids = await all
                            .Select(v => new { v.UniqueId, v.FullName })
                            .AsAsyncEnumerable()
                            .Where(v => namesToMatchFirstElement.Contains(v.FullName.GetFirstElement()), cancellationToken)
                            .Select(v => v.UniqueId, cancellationToken)
                            .ToListAsync(cancellationToken)
                            .ConfigureAwait(false);

            // If nothing matched, the method ends without the id-based load.
            if (ids.Count == 0)
                yield break;

            var convertOptions = new GetOptions();

            await foreach (var v in
                    GetByIdsOverrideAsync(ids, dbContext, convertOptions, cancellationToken)
                        .ConfigureAwait(false))
                yield return v;
        }
        #endregion
    }
}
