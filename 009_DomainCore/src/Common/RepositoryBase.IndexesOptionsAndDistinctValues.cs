/*
 * Exposes three asynchronous streaming queries on the repository. Each one opens its own
 * short-lived paging or view DbContext, runs a single query and yields rows one at a time as they
 * are read. GetItemIndexesAsync builds raw SQL through PaginationQueryBuilder to pair each
 * requested id with its index under the page request. GetOptionsAsync projects entities to name/id
 * pairs, with an optional filter. GetDistinctValuesAsync lists the distinct non-null values of one
 * column after the page filters are applied.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Extensions;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;

#endregion

namespace Domain.Core.Common
{
    internal abstract partial class RepositoryBase<TModel, TEntity> : IRepositoryBase<TModel>
        where TModel : class, IUniqueModel
        where TEntity : class, IEntity
    {
        #region Methods

        public async IAsyncEnumerable<IndexIdPair> GetItemIndexesAsync(PageRequest pageRequest, ICollection<Guid> ids,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var viewDbContext = CreatePagingDbContext();
            // The context is disposed only when the caller finishes or disposes the enumerator, so
            // it stays open across every yield.
            await using var _ = viewDbContext.ConfigureAwait(false);

            var builder = new PaginationQueryBuilder<TEntity>(viewDbContext)
                .WithPageRequest(pageRequest)
                .IncludeProperties(nameof(IEntity.UniqueId));

            // Hierarchical entities get parent ordering and hierarchy added to the builder, so the
            // index query takes the parent columns into account.
            if (IsHierarchicalEntity())
            {
                builder = builder.WithParentOrder(ParentOrderColumnName).WithHierarchy(ParentIdColumnName);
            }

            // The SQL is built from the requested ids and escaped before EF runs it. The result
            // rows are materialized directly as IndexIdPair.
            var sql = builder.BuildItemIndexQuery(ids);
            var query = viewDbContext.Set<IndexIdPair>()
                .FromSqlRaw(sql.EscapeSqLiteSpecialCharacters())
                .AsAsyncEnumerable()
                .WithCancellation(cancellationToken);

            await foreach (var tuple in query.ConfigureAwait(false))
            {
                yield return tuple;
            }
        }

        public async IAsyncEnumerable<NameIdPair> GetOptionsAsync(
            Expression<Func<TModel, bool>> predicate,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var viewDbContext = CreateViewDbContext();
            await using var _ = viewDbContext.ConfigureAwait(false);

            // A null predicate means no filtering. Otherwise the model-level expression is
            // translated to an entity expression so EF can turn it into SQL.
            var query = predicate == null
                ? viewDbContext.Set<TEntity>().AsNoTracking()
                    .Select(e => new NameIdPair { UniqueId = e.UniqueId, Name = ((INamedEntity)e).Name })
                : viewDbContext.Set<TEntity>().AsNoTracking()
                    .Where(predicate.Translate<TModel, TEntity, bool>())
                    .Select(e => new NameIdPair { UniqueId = e.UniqueId, Name = ((INamedEntity)e).Name });

            var list = query
                .AsAsyncEnumerable()
                .WithCancellation(cancellationToken);

            await foreach (var item in list.ConfigureAwait(false))
            {
                yield return item;
            }
        }

        public async IAsyncEnumerable<object> GetDistinctValuesAsync(string propertyName, PageFilters filters,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var viewDbContext = CreateViewDbContext();
            await using var _ = viewDbContext.ConfigureAwait(false);

            // Only the first segment of a dotted path picks the order property. For example,
            // "Category.Name" gives "Category".
            var dbEntity = propertyName.Split('.')[0];
            var orderProperty = InternalUtils.GetOrderPropertyName(dbEntity);
            // When no mapped column is found, the raw property name is used as the column.
            var dbColumn = viewDbContext.GetColumnName<TEntity>(propertyName) ?? propertyName;

            var query = viewDbContext.Set<TEntity>().AsNoTracking().Apply(filters);
            // Null values are filtered out before Distinct, so the stream never yields null.
            var values = (from e in query
                          let val = EF.Property<object>(e, dbColumn)
                          let order = EF.Property<int?>(e, orderProperty)
                          where val != null
                          orderby order
                          orderby val ascending
                          select val
                         ).Distinct().AsAsyncEnumerable().WithCancellation(cancellationToken);

            await foreach (var val in values.ConfigureAwait(false))
            {
                yield return val;
            }
        }

        #endregion
    }
}
