using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.Common;

/// <summary>
///Base repository class with implementagtion of abstract part of repository methods
/// </summary>
internal abstract partial class RepositoryBase<TModel, TEntity> : IRepositoryBase<TModel> where TModel : class, IUniqueModel
    where TEntity : class, IEntity
{
    /// <summary>
    /// Returns the requested page of data as an asynchronous stream
    /// </summary>
    /// <param name="pageRequest"><see cref="PageRequest"/></param>
    /// <param name="cancellationToken"></param>
    private async IAsyncEnumerable<TModel> GetByPageCoreAsync(PageRequest pageRequest,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var dbContext = CreatePagingDbContext();
        // The context is created for this stream alone and disposed when enumeration ends or is
        // abandoned.
        await using (dbContext.ConfigureAwait(false))
        {
            var paginationQueryBuilder = new PaginationQueryBuilder<TEntity>(dbContext).WithPageRequest(pageRequest);
            // Tree-shaped entities are ordered by parent first so that children arrive after the
            // rows they hang under.
            if (IsHierarchicalEntity())
            {
                paginationQueryBuilder = paginationQueryBuilder
                    .WithParentOrder(ParentOrderColumnName)
                    .WithHierarchy(ParentIdColumnName);
            }

            var paginationQueryString = paginationQueryBuilder.BuildPaginationQuery();

            var fetchedData = GetByPageOverrideAsync(pageRequest, dbContext, paginationQueryString, cancellationToken);
            // The page is streamed while the paging context is still open; enumerating lazily here
            // keeps the context alive until the caller stops iterating, and cancellation from the
            // consumer flows into the underlying query.
            await foreach (var element in fetchedData.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                yield return element;
            }
        }
    }

    /// <summary>
    /// Get entities with their models and, for named entities, the names already in use
    /// </summary>
    /// <param name="uniqueIds"><see cref="IUniqueModel.UniqueId"/></param>
    internal async Task<PatchEntityInfo<TEntity, TModel>> GetPatchEntityInfo(ICollection<Guid> uniqueIds,
        DbContext dbContext, CancellationToken cancellationToken)
    {
        var entitesAndModels = await GetEntitiesAndModels(uniqueIds, dbContext, cancellationToken).ConfigureAwait(false);

        // fetching for named entities
        ICollection<string>? existedNames = null;
        if (IsNamedEntity())
        {
            // Every stored name is loaded, not just those of the patched records, so a new name
            // can be checked against the whole set; untracked because the rows are only read.
            existedNames = await dbContext.Set<TEntity>()
                .AsNoTracking()
                .Select(e => ((INamedEntity)e).Name)
                .AsAsyncEnumerable()
                .ToHashSetAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        // For entities without names the set stays null.
        return new PatchEntityInfo<TEntity, TModel>(entitesAndModels, existedNames);
    }
}
