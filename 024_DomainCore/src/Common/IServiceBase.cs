namespace Domain.Core.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Service base for generic service containing common operations. Inherits IPagedDataProviderService.
    /// </summary>
    public interface IServiceBase : IPagedDataProviderService
    {
        /// <summary>
        /// Fetch the TModel for a given ID.
        /// </summary>
        /// <param name="id">Fetch instance of the TModel by this id.</param>
        /// <returns>
        /// An instance of TModel for the specified id.
        /// </returns>
        Task<TModel> GetByIdAsync<TModel>(Guid id, GetOptions options = null, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Gets the by ids.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="ids">The ids.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of TModel for the specified id.</returns>
        IAsyncEnumerable<TModel> GetByIdsAsync<TModel>(ICollection<Guid> ids = null, GetOptions options = null, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Fetch the TModels for a given names.
        /// </summary>
        /// <param name="fullNames">Fetch instance of the TModel by this name.</param>
        /// <returns>
        ///  list of TModels for the specified names.
        /// </returns>
        IAsyncEnumerable<TModel> GetByNamesAsync<TModel>(ICollection<string> fullNames, GetOptions options = null, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Fetches all objects that match the expression.
        /// You should use IQueryable for constructing Linq-like queries using local data
        /// or IPagedCollection for remote data.
        /// </summary>
        /// <param name="predicate">The expression.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>All objects matching the expression.</returns>
        IAsyncEnumerable<TModel> GetByFilterAsync<TModel>(Expression<Func<TModel, bool>> predicate = null, GetOptions options = null, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Fetches the selected values of all objects that match the expression.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="predicate">The expression.</param>
        /// <param name="selector">The selector.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The selected values of all objects matching the expression.</returns>
        IAsyncEnumerable<TResult> GetByFilterAsync<TModel, TResult>(Expression<Func<TModel, bool>> predicate, Expression<Func<TModel, TResult>> selector, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Gets all items ids by range.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="pageRequest">The page request.</param>
        /// <param name="ranges">The ranges.</param>
        /// <param name="onlyParents">Whether only parents are fetched.</param>
        /// <returns>List of ids in the given ranges.</returns>
        Task<IList<Guid>> GetIdsByRangeAsync<TModel>(PageRequest pageRequest, RangeCollection ranges, bool onlyParents, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Get Count Async.
        /// </summary>
        /// <typeparam name="TModel">The Type of model.</typeparam>
        /// <param name="predicate">Expression for filter.</param>
        /// <param name="options">GetCount Options.</param>
        /// <param name="cancellationToken">Cancellation Token.</param>
        /// <returns>returns variable count.</returns>
        Task<int> GetCountAsync<TModel>(Expression<Func<TModel, bool>> predicate, GetCountOptions options, CancellationToken cancellationToken = default)
                where TModel : class;

        /// <summary>
        /// Resolves names to NameIdPair entries without loading the full models.
        /// </summary>
        IAsyncEnumerable<NameIdPair> GetIdsByNamesAsync<TModel>(ICollection<string> names, CancellationToken cancellationToken = default)
                where TModel : class;

        /// <summary>
        /// Gets the property by range.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="indexRanges">The index ranges.</param>
        /// <param name="selector">The selector.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of property that matches the selected name.</returns>
        Task<IList<TResult>> GetPropertiesByRangeAsync<TResult, TModel>(PageRequest pageRequest, RangeCollection indexRanges, Expression<Func<TModel, TResult>> selector, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Gets the name identifier pairs.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="predicate">The predicate.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of NameIdPair</returns>
        IAsyncEnumerable<NameIdPair> GetNamesAndIdsAsync<TModel>(Expression<Func<TModel, bool>> predicate = null, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Gets the source metadata.
        /// </summary>
        /// <typeparam name="TModel">The type of the t model.</typeparam>
        /// <param name="objectIds">The object ids.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>ObjectMetadata by object id</returns>
        Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync<TModel>(ICollection<Guid> objectIds, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Adds the specified model.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="model">The model.</param>
        /// <param name="operationOptions">The operation options.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of ObjectChangedInfo</returns>
        Task<ChangeInfoCollection> AddAsync<TModel>(TModel model, AddOperationOptions operationOptions = null, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="models">The models.</param>
        /// <param name="operationOptions">The operation options.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of ObjectChangedInfo</returns>
        Task<ChangeInfoCollection> AddRangeAsync<TModel>(IList<TModel> models, AddOperationOptions operationOptions = null, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Adds or Overwrites the specified model.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="model">The model.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of ObjectChangedInfo</returns>
        Task<ChangeInfoCollection> UpdateAsync<TModel>(
            TModel model,
            AddOperationOptions operationOptions = null,
            CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Updates the range.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="models">The models.</param>
        /// <param name="operationOptions">The operation options.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of ObjectChangedInfo</returns>
        Task<ChangeInfoCollection> UpdateRangeAsync<TModel>(
            ICollection<TModel> models,
            AddOperationOptions operationOptions = null,
            CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Applies the patch asynchronous.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="patch">The patch.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of ObjectChangedInfo</returns>
        Task<ChangeInfoCollection> ApplyPatchAsync<TModel>(IPatch<TModel> patch, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Applies several patches to existing models.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="patches">The patches.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of ObjectChangedInfo</returns>
        Task<ChangeInfoCollection> ApplyPatchesAsync<TModel>(ICollection<IPatch<TModel>> patches, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Deletes the object with the specified id.
        /// </summary>
        /// <typeparam name="TModel">The type of models.</typeparam>
        /// <param name="id">The object id needs to be deleted from the specified model.</param>
        /// <param name="deleteOptions">Delete options associated with operation.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of ObjectChangedInfo</returns>
        Task<ChangeInfoCollection> DeleteByIdAsync<TModel>(Guid id, DeleteOperationOption deleteOptions = null, CancellationToken cancellationToken = default)
            where TModel : class;

        /// <summary>
        /// Deletes the by ids.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="ids">The ids.</param>
        /// <param name="deleteOptions">The delete options.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task<ChangeInfoCollection> DeleteByIdsAsync<TModel>(ICollection<Guid> ids, DeleteOperationOption deleteOptions = null, CancellationToken cancellationToken = default)
            where TModel : class;
    }
}
