/*
 * Finds where given ids sit within an ordered id collection. It reruns the sorted and filtered
 * list query, limited to those ids. CreateStringInPagingQuery builds that query, and
 * GetIndexIdPairs streams its rows and pairs each one with its position in ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Extensions;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.Common;

internal abstract partial class RepositoryBase<TModel, TEntity> : IRepositoryBase<TModel>
    where TModel : class, IUniqueModel
    where TEntity : class, IEntity
{
    private async IAsyncEnumerable<IndexIdPair> GetIndexIdPairs(PageRequest pageRequest, ICollection<Guid> ids, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var dbContext = CreatePagingDbContext();

        await using var dbContextDisposal = dbContext.ConfigureAwait(false);

        var set = dbContext.Set<TEntity>();

        var queryString = CreateStringInPagingQuery(pageRequest, ids, dbContext);

        var query = set.FromSqlRaw(Utils.EscapeSqLiteSpecialCharacters(queryString.QueryString), queryString.Parameters).AsNoTracking();

        var indexIdPairs = query
            .Select(e => new IndexIdPair
            {
                UniqueId = e.UniqueId
            })
            .AsAsyncEnumerable().WithCancellation(cancellationToken);

        // The index only moves forward, so ids must be in the order the query returns them. For
        // example, ids [a, b, c] with rows b then c give indexes 1 and 2. A row whose id lies
        // before the current index pushes the index past the end, where ElementAt throws.
        var index = 0;

        await foreach (var indexIdPair in indexIdPairs)
        {
            while (indexIdPair.UniqueId.Equals(ids.ElementAt(index)) == false)
            {
                index++;
            }

            indexIdPair.Index = index;

            yield return indexIdPair;
        }
    }

    /// <summary>
    /// The query of the whole sorted and filtered list (no paging), narrowed to the rows of the
    /// given ids, so the rows come back in list order.
    /// </summary>
    private PaginationQueryString CreateStringInPagingQuery(PageRequest pageRequest, ICollection<Guid> ids, DbContext dbContext)
    {
        // The request's own filters are kept and the id filter is added to them, so an id those
        // filters exclude returns no row.
        var filters = new PageFilters(pageRequest.Filters)
        {
            new PageFilterItem(nameof(IEntity.UniqueId), ids.ToList(), FilterConditionType.In)
        };
        var builder = new PaginationQueryBuilder<TEntity>(dbContext)
            .WithPageRequest(new PageRequest(0, 0, pageRequest.SortDescriptions, filters));

        // Hierarchical entities also get the parent-order and hierarchy clauses, built from the
        // parent column names.
        if (IsHierarchicalEntity())
        {
            builder = builder
                .WithParentOrder(ParentOrderColumnName)
                .WithHierarchy(ParentIdColumnName);
        }

        return builder.BuildPaginationQuery();
    }
}
