/*
 * Looks up models by id, by full name, or by their position in a sorted and filtered result. Each
 * lookup opens its own database context and disposes it when the lookup ends. The id and name
 * lookups stream results from the override hooks. The position lookup first runs a one-row
 * pagination query to read a single UniqueId, then resolves that id through GetByIdsOverrideAsync
 * on the same context.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Bellero.Shared.Extensions;

using Microsoft.EntityFrameworkCore;

using Domain.Core.Internals;

#endregion

namespace Domain.Core.Common
{
    internal abstract partial class RepositoryBase<TModel, TEntity> : IRepositoryBase<TModel>
    where TModel : class, IUniqueModel
    where TEntity : class, IEntity
    {
        #region Query
        #region GetByIds
        #region GetByIdsInternal
        /// <summary>
        /// The context is disposed only when enumeration completes or the enumerator is disposed,
        /// so callers must finish or dispose the stream.
        /// </summary>
        protected async IAsyncEnumerable<TModel> GetByIdsInternal(
            ICollection<Guid> ids,
            GetOptions options,
            [EnumeratorCancellation] CancellationToken cancellationToken = default
        )
        {
            // Null options are replaced with defaults before reaching the override.
            options ??= new GetOptions();

            var dbContext = CreateViewDbContext();
            await using var configuredDbContext = dbContext.ConfigureAwait(false);

            await foreach (var model in GetByIdsOverrideAsync(ids, dbContext, options, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                yield return model;
            }
        }
        #endregion
        #endregion

        #region GetByIndex
        /// <summary>
        /// Negative indexes return null without touching the database.
        /// </summary>
        protected async Task<TModel> GetByIndexAsync(int index, PageRequest pageRequest, CancellationToken cancellationToken)
        {
            if (index < 0)
                return null;

            // The caller's sort and filters are kept, but the page size is forced to 1, so the
            // page number becomes the row position: index 3 selects exactly one row.
            var request = new PageRequest(index, 1, pageRequest.SortDescriptions, pageRequest.Filters);

            var context = CreatePagingDbContext();
            await using var configuredContext = context.ConfigureAwait(false);

            // Only UniqueId is projected, so the query yields a single scalar value.
            var queryBuilder = new PaginationQueryBuilder<TEntity>(context)
                .WithPageRequest(request)
                .IncludeProperties(nameof(IEntity.UniqueId));

            // Hierarchical entities are ordered by parent and walked through the hierarchy, so
            // positions follow the tree.
            if (IsHierarchicalEntity())
            {
                queryBuilder = queryBuilder
                    .WithParentOrder(ParentOrderColumnName)
                    .WithHierarchy(ParentIdColumnName);
            }

            var query = queryBuilder.BuildPaginationQuery();

            var scalar = await context.ExecuteScalarAsync(query.QueryString, query.Parameters).ConfigureAwait(false);

            // If no row is found or the value is not a Guid, the result is null.
            if (!PrimitiveValueConverter.TryConvert(scalar, out Guid nodeId))
                return null;

            var options = new GetOptions();

            // The context is reused before its disposal, and default options are applied.
            var result = await GetByIdsOverrideAsync(new[] { nodeId }, context, options, cancellationToken)
                .FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false);

            return result;
        }
        #endregion

        #region GetByNames
        /// <summary>
        /// Works like GetByIdsInternal, but keyed by full names through GetByNamesOverrideAsync.
        /// </summary>
        protected async IAsyncEnumerable<TModel> GetByNamesInternal(
            ICollection<string> fullNames,
            GetOptions options,
            [EnumeratorCancellation] CancellationToken cancellationToken = default
        )
        {
            options ??= new GetOptions();

            var viewDbContext = CreateViewDbContext();
            await using var configuredViewDbContext = viewDbContext.ConfigureAwait(false);

            await foreach (var model in GetByNamesOverrideAsync(fullNames, viewDbContext, options, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                yield return model;
            }
        }
        #endregion
        #endregion
    }
}
