/*
 * Defines data access for one model type in a store. It covers counts, paged and ranged reads,
 * lookups by id, name or predicate, and add, update, patch and delete. Every write returns a
 * ChangeResult<TModel>, and the plural forms take a whole collection in one call. Every method
 * takes a CancellationToken, which is optional in all but GetPropertiesByRangeAsync.
 */
using System.Linq.Expressions;
using Domain.Core.BindingSystem;
using EfCore.Extensions;

namespace Domain.Core.Common
{
    internal interface IRepositoryBase<TModel>
        where TModel : class
    {
        /// <summary>
        /// Returns the <see cref="ObjectType"/> of the repository
        /// </summary>
        ObjectType ObjectType { get; }

        /// <summary>
        /// Counts every model with no filter, unlike the predicate overloads below.
        /// </summary>
        Task<int> GetAllCountAsync(CancellationToken cancellationToken = default);

        Task<int> GetCountAsync(
            Expression<Func<TModel, bool>> predicate,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Same predicate count, with GetCountOptions passed along.
        /// </summary>
        Task<int> GetCountAsync(
            Expression<Func<TModel, bool>> predicate,
            GetCountOptions options,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Counts against PageFilters rather than a predicate expression.
        /// </summary>
        Task<int> GetCountForPagingAsync(
            PageFilters filters,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns an IAsyncEnumerable, so callers consume the page with await foreach instead of
        /// receiving a list.
        /// </summary>
        IAsyncEnumerable<TModel> GetByPageAsync(
            PageRequest pageRequest,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns ids for the positions in a RangeCollection under the page request; onlyParents
        /// limits which ids come back.
        /// </summary>
        Task<IList<Guid>> GetIdsByRangeAsync(
            PageRequest pageRequest,
            RangeCollection ranges,
            bool onlyParents,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Together with GetIndexByIdAsync, this maps between a position in the page request's
        /// ordering and a model. The index result is a nullable int?, which leaves room for an id
        /// that has no index.
        /// </summary>
        Task<TModel> GetByIndexAsync(
            PageRequest pageRequest,
            int index,
            CancellationToken cancellationToken = default);

        Task<int?> GetIndexByIdAsync(
            PageRequest pageRequest,
            Guid id,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Batch form of the index lookup, yielding IndexIdPair entries for a collection of ids.
        /// </summary>
        IAsyncEnumerable<IndexIdPair> GetIndicesByIdsAsync(
            PageRequest pageRequest,
            ICollection<Guid> ids,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Streams the values of one property, named by a string, across items matching
        /// PageFilters; each element is typed object.
        /// </summary>
        IAsyncEnumerable<object> GetPropertyValuesAsync(
            string propertyName,
            PageFilters filters,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Projects a selector over index ranges of a page. Its CancellationToken has no default,
        /// so it must be supplied.
        /// </summary>
        Task<IList<TResult>> GetPropertiesByRangeAsync<TResult>(
            PageRequest pageRequest,
            RangeCollection indexRanges,
            Expression<Func<TModel, TResult>> selector,
            CancellationToken cancellationToken);

        /// <summary>
        /// Lookups by id, by ids and by full names take optional GetOptions, which default to null.
        /// </summary>
        Task<TModel> GetByIdAsync(
            Guid id,
            GetOptions options = null,
            CancellationToken cancellationToken = default);

        IAsyncEnumerable<TModel> GetByIdsAsync(
            ICollection<Guid> ids,
            GetOptions options = null,
            CancellationToken cancellationToken = default);

        IAsyncEnumerable<TModel> GetByNamesAsync(
            ICollection<string> fullNames,
            GetOptions options = null,
            CancellationToken cancellationToken = default);

        IAsyncEnumerable<TModel> GetByFilterAsync(
            Expression<Func<TModel, bool>> predicate,
            GetOptions options = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// This GetByFilterAsync projects each match through a selector and takes no GetOptions.
        /// </summary>
        IAsyncEnumerable<TResult> GetByFilterAsync<TResult>(
            Expression<Func<TModel, bool>> predicate,
            Expression<Func<TModel, TResult>> selector,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Both name members return NameIdPair entries, chosen either by a name collection or by a
        /// predicate.
        /// </summary>
        IAsyncEnumerable<NameIdPair> GetIdsByNamesAsync(
            ICollection<string> names,
            CancellationToken cancellationToken = default);

        IAsyncEnumerable<NameIdPair> GetNamesAndIdsAsync(
            Expression<Func<TModel, bool>> predicate,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns ObjectMetadata keyed by Guid for the requested ids.
        /// </summary>
        Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync(
            ICollection<Guid> objectIds,
            CancellationToken cancellationToken = default);

        Task<ChangeResult<TModel>> AddAsync(
            TModel model,
            AddOperationOptions operationOptions = null,
            CancellationToken cancellationToken = default);

        Task<ChangeResult<TModel>> AddRangeAsync(
            IList<TModel> models,
            AddOperationOptions operationOptions = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates reuse AddOperationOptions rather than a separate option type.
        /// </summary>
        Task<ChangeResult<TModel>> UpdateAsync(
            TModel model,
            AddOperationOptions operationOptions = null,
            CancellationToken cancellationToken = default);

        Task<ChangeResult<TModel>> UpdateRangeAsync(
            IList<TModel> models,
            AddOperationOptions operationOptions = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Patches are IPatch&lt;TModel&gt; objects; ApplyPatchesAsync takes a collection of them.
        /// </summary>
        Task<ChangeResult<TModel>> ApplyPatchAsync(
            IPatch<TModel> patch,
            CancellationToken cancellationToken = default);

        Task<ChangeResult<TModel>> ApplyPatchesAsync(
            ICollection<IPatch<TModel>> patches,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// The option parameter is named deleteOptions here but deleteOperation in
        /// DeleteByIdsAsync, which matters to callers using named arguments.
        /// </summary>
        Task<ChangeResult<TModel>> DeleteByIdAsync(
            Guid id,
            DeleteOperationOption deleteOptions = null,
            CancellationToken cancellationToken = default);

        Task<ChangeResult<TModel>> DeleteByIdsAsync(
            ICollection<Guid> ids,
            DeleteOperationOption deleteOperation = null,
            CancellationToken cancellationToken = default);
    }
}
