/*
 * Paged reads over any model class. It offers counts for all items, for a predicate or for page
 * filters, pages streamed as IAsyncEnumerable, single items by index, and positions of ids within
 * the same PageRequest ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.Common
{
    public interface IPagedDataProviderService
    {
        Task<int> GetAllCountAsync<TModel>(CancellationToken cancellationToken = default) where TModel : class;
        Task<int> GetCountAsync<TModel>(Expression<Func<TModel, bool>> predicate, CancellationToken cancellationToken = default) where TModel : class;
        Task<int> GetCountForPagingAsync<TModel>(PageFilters filters, CancellationToken cancellationToken = default) where TModel : class;
        IAsyncEnumerable<TModel> GetByPageAsync<TModel>(PageRequest pageRequest, CancellationToken cancellationToken = default) where TModel : class;
        Task<TModel> GetByIndexAsync<TModel>(PageRequest pageRequest, int index, CancellationToken cancellationToken = default) where TModel : class;
        /// <summary>
        /// Returns int?, so the lookup can report no index instead of a number.
        /// </summary>
        Task<int?> GetIndexByIdAsync<TModel>(PageRequest pageRequest, Guid id, CancellationToken cancellationToken = default) where TModel : class;
        IAsyncEnumerable<IndexIdPair> GetIndicesByIdsAsync<TModel>(PageRequest pageRequest, ICollection<Guid> ids, CancellationToken cancellationToken = default) where TModel : class;
        /// <summary>
        /// Streams the values of one named property as object, so callers must cast them.
        /// </summary>
        IAsyncEnumerable<object> GetPropertyValuesAsync<TModel>(string propertyName, PageFilters filters, CancellationToken cancellationToken = default) where TModel : class;
    }
}
