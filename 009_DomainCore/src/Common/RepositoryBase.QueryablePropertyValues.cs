using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using Domain.Core.Internals;

namespace Domain.Core.Common
{
    internal partial class RepositoryBase<TModel, TEntity>
    {
        /// <summary>
        /// Streams the distinct values of one property, sorted ascending and restricted by the page
        /// filters. The sequence ends early when the token is cancelled.
        /// </summary>
        private async IAsyncEnumerable<object> GetPropertyValuesOverrideAsync(string propertyName, PageFilters filters, DbContext dbContext,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // For a hierarchical entity only the values of root items (items without a parent) are returned
            if (IsHierarchicalEntity() == true)
            {
                // A page filter for hierarchical entity is necessary in case it is not specified
                // to avoid returning values which must not be returned.
                filters = filters == null ? new PageFilters() : new PageFilters(filters);
                // Root items are those whose ParentId equals null. The copy made above keeps this
                // filter off the caller's PageFilters instance.
                filters.Add(PageFilterItem.CreateSingleValueFilter("ParentId", null, FilterConditionType.Equals));
            }

            // A single ascending sort on the requested property gives the values in that order.
            var property = new List<SortDescription> { new SortDescription(propertyName, SortDirection.Ascending) };

            // The page arguments are both 0; only the sort and filters from this request shape the
            // query.
            var pageRequest = new PageRequest(0, 0, property, filters);

            var paging = new PaginationQueryBuilder<TEntity>(dbContext!)
                .WithPageRequest(pageRequest)
                .IncludeProperties(propertyName)
                .BuildPaginationQuery();

            // The query is run as raw SQL through `FromSqlRaw(...)` with tracking disabled through `AsNoTracking`.
            // Special characters like "(" and ")" in the query string must be escaped for SQLite.
            var query = dbContext
                .Set<TEntity>()
                .FromSqlRaw(Utils.EscapeSqLiteSpecialCharacters(paging!.QueryString!), paging!.Parameters!)
                .SelectDynamic(propertyName)
                .Distinct()
                .AsNoTracking()
                .AsAsyncEnumerable();

            await foreach (var item in query.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // Each value is yielded as it arrives, so the whole result set is never buffered
                // here.
                yield return item;
            }
        }
    }
}
