/*
 * Provides the index lookup, distinct-value, range-read, add, update and patch operations of a
 * generic repository that maps TModel objects to TEntity rows. Read paths build raw SQL with
 * PaginationQueryBuilder over a paging DbContext, escape it, and project rows through FromSqlRaw.
 * Add and update share a pipeline: report progress, load existing entity info, run virtual
 * validation and preparation hooks per model, write all prepared entities in one bulk operation,
 * then push the prepared models into the shared validation cache. Patching collects the target
 * ids, loads entity/model pairs with their bindings, validates every patch, and only then applies
 * them. Public entry points check arguments and hand off to methods that create and dispose a
 * context for the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Internals;
using Domain.Core.ValidationSystem;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Newtonsoft.Json;
using static System.String;

namespace Domain.Core.Common
{
    internal abstract partial class RepositoryBase<TModel, TEntity> : IRepositoryBase<TModel>
        where TModel : class, IUniqueModel
        where TEntity : class, IEntity
    {
        /// <summary>
        /// Finds the position of a single id within the filtered, sorted result set described by
        /// pageRequest. The query projects only UniqueId, and the method returns that row's Index,
        /// or null when the query produces no row.
        /// </summary>
        private async Task<int?> GetIndexByIdCoreAsync(PageRequest pageRequest, Guid id,
            CancellationToken cancellationToken)
        {
            // The context is disposed by the await using below once the method returns;
            // ConfigureAwait(false) applies to that asynchronous disposal.
            var dbContext = CreatePagingDbContext();
            await using var disposable = dbContext.ConfigureAwait(false);

            var builder = new PaginationQueryBuilder<TEntity>(dbContext)
                .WithPageRequest(pageRequest)
                .IncludeProperties(nameof(IEntity.UniqueId));

            // Hierarchical entities get parent ordering and hierarchy columns, the same setup the
            // range reads below use, so that an index returned here lines up with the positions
            // those reads page over.
            if (IsHierarchicalEntity())
            {
                builder = builder
                    .WithParentOrder(ParentOrderColumnName)
                    .WithHierarchy(ParentIdColumnName);
            }

            // BuildItemIndexQuery yields plain SQL text with no separate parameter list, unlike
            // BuildPaginationQuery, so the string is escaped before being handed to FromSqlRaw.
            var queryString = builder.BuildItemIndexQuery(new[] {id});
            // FirstOrDefaultAsync yields null when nothing matches, and the null-conditional
            // access then turns that into a null index.
            var idPair = await dbContext.Set<IndexIdPair>()
                .FromSqlRaw(Utils.EscapeSqLiteSpecialCharacters(queryString))
                .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

            return idPair?.Index;
        }

        /// <summary>
        /// The checks live outside the iterator so that a null argument throws as soon as this
        /// method is called instead of on the first MoveNextAsync.
        /// </summary>
        public IAsyncEnumerable<IndexIdPair> GetIndicesByIdsAsync(PageRequest pageRequest,
            ICollection<Guid> ids,
            CancellationToken cancellationToken = default)
        {
            if (ids == null)
            {
                throw new ArgumentNullException(nameof(ids));
            }

            if (pageRequest == null)
            {
                throw Exceptions.ArgumentNull(nameof(pageRequest));
            }

            return GetIndicesByIdsCoreAsync(pageRequest, ids, cancellationToken);
        }

        /// <summary>
        /// Same query setup as the single-id lookup, but streams every returned pair; the context
        /// stays open until enumeration ends or the enumerator is disposed.
        /// </summary>
        private async IAsyncEnumerable<IndexIdPair> GetIndicesByIdsCoreAsync(PageRequest pageRequest,
            ICollection<Guid> ids,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var dbContext = CreatePagingDbContext();
            await using var disposable = dbContext.ConfigureAwait(false);

            var builder = new PaginationQueryBuilder<TEntity>(dbContext)
                .WithPageRequest(pageRequest)
                .IncludeProperties(nameof(IEntity.UniqueId));

            if (IsHierarchicalEntity())
            {
                builder = builder
                    .WithParentOrder(ParentOrderColumnName)
                    .WithHierarchy(ParentIdColumnName);
            }

            var queryString = builder.BuildItemIndexQuery(ids);
            // EnumeratorCancellation lets a token passed through WithCancellation by the caller
            // reach this parameter, and the token is forwarded again to the EF stream.
            await foreach (var idPair in dbContext.Set<IndexIdPair>()
                .FromSqlRaw(Utils.EscapeSqLiteSpecialCharacters(queryString))
                .AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                yield return idPair;
            }
        }

        /// <summary>
        /// Only propertyName is checked eagerly; filters is passed on unchecked and may be null.
        /// </summary>
        public IAsyncEnumerable<object> GetPropertyValuesAsync(string propertyName,
            PageFilters filters,
            CancellationToken cancellationToken = default)
        {
            if (propertyName == null)
            {
                throw Exceptions.ArgumentNull(nameof(propertyName));
            }

            return GetPropertyValuesCoreAsync(propertyName, filters, cancellationToken);
        }

        /// <summary>
        /// The context is created and owned here so the overridable enumerator receives one that
        /// remains open for its whole enumeration.
        /// </summary>
        private async IAsyncEnumerable<object> GetPropertyValuesCoreAsync(string propertyName, PageFilters filters,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var dbContext = CreatePagingDbContext();
            await using var disposable = dbContext.ConfigureAwait(false);

            await foreach (var propValue in GetPropertyValuesOverrideAsync(propertyName, filters, dbContext, cancellationToken)
                .WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                yield return propValue;
            }
        }

        /// <summary>
        /// Builds a selector for one property chosen by name at runtime, translates it onto the
        /// entity, and streams the distinct values of that property across all rows matching the
        /// filters. For propertyName "Name" the lambda is p =&gt; p.Name typed Func&lt;TModel,
        /// string&gt;; a name that is not a property of TModel makes Expression.Property throw
        /// ArgumentException.
        /// </summary>
        protected virtual async IAsyncEnumerable<object> GetPropertyValuesOverrideAsync(
            string propertyName,
            PageFilters filters,
            DbContext dbContext,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            ParameterExpression parameter = Expression.Parameter(typeof(TModel), "p");
            Expression propertyExpression = Expression.Property(parameter, propertyName);

            // The delegate type is assembled with MakeGenericType because the property type is
            // only known once the expression has been built, so the lambda stays untyped.
            var selector = Expression.Lambda(typeof(Func<,>).MakeGenericType(typeof(TModel), propertyExpression.Type),
                propertyExpression, parameter);

            // The cast yields null if translation returns something other than a lambda; the
            // assertion only fires in debug builds.
            var translatedSelector = selector.Translate<TModel, TEntity>() as LambdaExpression;
            Debug.Assert(translatedSelector != null, "Translated expression is null.");

            // Start index 0 with a count of int.MaxValue and no sort descriptions covers every
            // filtered row; WithDistinctValueOf limits the result to unique values of the
            // property.
            var builder = new PaginationQueryBuilder<TEntity>(dbContext)
                .WithPageRequest(new PageRequest(0, int.MaxValue, null, filters))
                .WithDistinctValueOf(propertyName);

            var builderQueryString = builder.BuildPaginationQuery();
            var query = dbContext.Set<TEntity>()
                .FromSqlRaw(Utils.EscapeSqLiteSpecialCharacters(builderQueryString.QueryString),
                    builderQueryString.Parameters).Select(translatedSelector);


            await foreach (var value in query.AsAsyncEnumerable()
                .WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                yield return value;
            }
        }

        /// <summary>
        /// All three arguments are checked before any asynchronous work so that a null throws at
        /// call time.
        /// </summary>
        public Task<IList<TResult>> GetPropertiesByRangeAsync<TResult>(PageRequest pageRequest,
            RangeCollection indexRanges,
            Expression<Func<TModel, TResult>> selector,
            CancellationToken cancellationToken)
        {
            if (pageRequest == null)
            {
                throw new ArgumentNullException(nameof(pageRequest));
            }

            if (indexRanges == null)
            {
                throw new ArgumentNullException(nameof(indexRanges));
            }

            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            return GetPropertiesByRangeCoreAsync(pageRequest, indexRanges, selector, cancellationToken);
        }

        /// <summary>
        /// Runs one paged query per range and appends each range's results to a single list in the
        /// order the ranges are enumerated. The translated selector is built once and reused for
        /// every range.
        /// </summary>
        private async Task<IList<TResult>> GetPropertiesByRangeCoreAsync<TResult>(PageRequest pageRequest,
            RangeCollection indexRanges,
            Expression<Func<TModel, TResult>> selector, CancellationToken cancellationToken)
        {
            var dbContext = CreatePagingDbContext();
            await using var disposable = dbContext.ConfigureAwait(false);

            var result = new List<TResult>();
            var translatedSelector = selector.Translate<TModel, TEntity, TResult>();

            foreach (var range in indexRanges)
            {
                // EndIndex is inclusive, so the count is End minus Start plus one: a range from 10
                // to 19 becomes PageRequest(10, 10) with the caller's sorting and filters kept.
                var originalRange = new PageRequest(range.StartIndex, range.EndIndex - range.StartIndex + 1,
                    pageRequest.SortDescriptions, pageRequest.Filters);

                var builder = new PaginationQueryBuilder<TEntity>(dbContext)
                    .WithPageRequest(originalRange);

                if (IsHierarchicalEntity())
                {
                    builder = builder
                        .WithParentOrder(ParentOrderColumnName)
                        .WithHierarchy(ParentIdColumnName);
                }

                var builderQueryString = builder.BuildPaginationQuery();
                var query = dbContext.Set<TEntity>()
                    .FromSqlRaw(Utils.EscapeSqLiteSpecialCharacters(builderQueryString.QueryString),
                        builderQueryString.Parameters)
                    .Select(translatedSelector);

                // Rows are appended as they stream in, so within a range the list keeps the order
                // produced by the built query.
                await query.ForEachAsync(v => result.Add(v), cancellationToken).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Convenience overload that caches models under this repository's own ObjectType.
        /// </summary>
        protected virtual void PushToCache(ICollection<TModel> objects)
        {
            PushToCache(objects, ObjectType);
        }

        /// <summary>
        /// Converts each object into a property info collection using the converter registered for
        /// the object type, store and current screen, then adds those collections to the shared
        /// validation context's cache under the same screen id. Null entries are dropped by OfType,
        /// and the projection is lazy, so conversions run only as the cache enumerates it.
        /// </summary>
        protected void PushToCache(IEnumerable objects, ObjectType objectType)
        {
            var validationContext = ServiceDependencies.ValidationContextFactory.GetShared(StoreInfo);
            var screenId = GetScreenId();

            var converter =
                ServiceDependencies.SourceInfoProviderFactory.GetModelToPropertyCollectionConverter(objectType, StoreInfo,
                    screenId);

            // Without a converter no cache entries can be produced, so the call fails with
            // NotSupported instead of skipping the cache.
            if (converter == null)
            {
                throw Exceptions.NotSupported("Model to PropertyInfoCollection Converter not found.");
            }

            var belleRoInfos =
                objects.OfType<object>().Select(o => converter.ConvertToPropertyInfoCollection(o));

            validationContext.Cache.AddToCache(belleRoInfos, objectType, screenId);
        }

        /// <summary>
        /// A single model goes through the same path as a batch by wrapping it in a one-element
        /// array.
        /// </summary>
        public Task<ChangeResult<TModel>> AddAsync(TModel model,
            AddOperationOptions operationOptions = null,
            CancellationToken cancellationToken = default)
        {
            if (model == null)
            {
                throw Exceptions.ArgumentNull(nameof(model));
            }

            return AddRangeAsync(new[] {model}, operationOptions, cancellationToken);
        }

        public Task<ChangeResult<TModel>> AddRangeAsync(IList<TModel> models,
            AddOperationOptions operationOptions = null,
            CancellationToken cancellationToken = default)
        {
            if (models == null)
            {
                throw Exceptions.ArgumentNull(nameof(models));
            }

            return AddRangeCoreAsync(models, operationOptions, cancellationToken);
        }

        /// <summary>
        /// Null options fall back to defaults; the context stays alive until preparation and the
        /// bulk insert have both completed.
        /// </summary>
        private async Task<ChangeResult<TModel>> AddRangeCoreAsync(IList<TModel> models,
            AddOperationOptions operationOptions,
            CancellationToken cancellationToken)
        {
            operationOptions ??= AddOperationOptions.CreateDefault();
            var dbContext = CreateDbContext();
            await using var disposable = dbContext.ConfigureAwait(false);
            return await PrepareModelsAndAddAsync(models, operationOptions, dbContext, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Empty hook. It runs after existing entity info is loaded and before any entity is
        /// prepared or written, so an override that throws stops the whole batch without any
        /// insert.
        /// </summary>
        protected virtual void ValidateAdd(IList<TModel> models, bool ignoreLimits, ExistingEntityInfo existingEntityInfo)
        {
        }

        /// <summary>
        /// The order matters: existing info must be loaded first because both ValidateAdd and the
        /// preparation step read it.
        /// </summary>
        protected virtual async Task<ChangeResult<TModel>> PrepareModelsAndAddAsync(IList<TModel> models,
            AddOperationOptions operationOptions,
            DbContext dbContext,
            CancellationToken cancellationToken)
        {
            operationOptions.ReportProgress(0, models.Count, "PREPARING_DATA");
            var existingEntityInfo = await GetExistingEntityInfoForAddAsync(dbContext, models, cancellationToken)
                .ConfigureAwait(false);
            ValidateAdd(models, operationOptions.IgnoreLimits, existingEntityInfo);
            return await PrepareModelsAndAddCoreAsync(models, operationOptions,
                dbContext, existingEntityInfo, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns each model into an entity, fixes its order, records it in the results, and then
        /// inserts all prepared entities in one bulk write before caching the models. A null entity
        /// from preparation skips that model entirely, with no result entry and no progress report.
        /// </summary>
        protected async Task<ChangeResult<TModel>> PrepareModelsAndAddCoreAsync(IList<TModel> models,
            AddOperationOptions operationOptions,
            DbContext dbContext,
            ExistingEntityInfo existingEntityInfo,
            CancellationToken cancellationToken)
        {
            var results = CreatePatchResult();
            var entities = new List<TEntity>(models.Count);
            int progress = 0;
            var totalCount = models.Count;

            foreach (var model in models)
            {
                progress++;
                // Cancellation is checked once per model; since nothing is inserted until after
                // the loop, cancelling here leaves the database untouched.
                cancellationToken.ThrowIfCancellationRequested();

                var entity = await PrepareModelsAndChangesForAddAsync(model, operationOptions,
                    existingEntityInfo, results, cancellationToken).ConfigureAwait(false);

                if (entity != null)
                {
                    // A negative order stops the batch before any insert.
                    if (entity.Order < 0)
                    {
                        throw Exceptions.InvalidOperation("Order must be positive number");
                    }

                    //If a new entity has order 0, then we adjust the order to the maximum value. Prefer last entity if AddOperationOptions is LastInLiist.
                    if (entity.Order == 0 || operationOptions.AddOperationOption == AddOperationOption.LastInList)
                    {
                        // The pre-increment writes back into the shared existingEntityInfo, so
                        // successive models continue the sequence: with MaxOrder 7, two new
                        // entities get orders 8 and 9, and MaxOrder ends at 9.
                        entity.Order = ++existingEntityInfo.MaxOrder;
                    }

                    // removeExisting is false here, whereas the update path passes true.
                    PrepareBindingInfos(model, results, false);

                    results.Models.Add(model.UniqueId, model);
                    entities.Add(entity);

                    operationOptions.ReportProgress(progress, totalCount, "PREPARING_DATA");
                }
            }

            // The hook sees the complete results and existingEntityInfo after every model has been
            // prepared but before the insert runs.
            await OnModelPreparationCompletedForAddAsync(existingEntityInfo, results).ConfigureAwait(false);

            // When every model was skipped no insert runs, but the cache push and status report
            // below still happen.
            if (entities.Any())
            {
                await InsertBulkAsync(dbContext, entities, operationOptions, cancellationToken)
                    .ConfigureAwait(false);
            }

            PushToCache(results.Models.Values);

            operationOptions.ReportStatus();

            return results;
        }

        /// <summary>
        /// Repositories that are not binding targets skip binding preparation entirely.
        /// </summary>
        protected void PrepareBindingInfos(object model, ChangeResult results, bool removeExisting)
        {
            if (!IsBindingTarget)
            {
                return;
            }

            PatchHelper.PrepareBindingInfos(model, results, removeExisting);
        }

        protected virtual Task OnModelPreparationCompletedForAddAsync(ExistingEntityInfo existingEntityInfo,
            ChangeResult<TModel> results)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the bulk insert built by the override. When the options report an open transaction,
        /// the operation is flagged as having an explicit transaction. Per-batch progress goes to
        /// the options as "SAVING_DATA", and a final 1 of 1 is reported afterwards so completion is
        /// always signalled.
        /// </summary>
        protected async Task InsertBulkAsync(DbContext dbContext, IList<TEntity> entities,
            AddOperationOptions operationOptions, CancellationToken cancellationToken)
        {
            var operation = InsertBulkOverride(dbContext, entities);

            if (operationOptions.HasTransaction)
            {
                operation.HasExplicitTransaction();
            }

            await operation.WithProgressReporter((idx, count) =>
                    operationOptions.ReportProgress(idx, count, "SAVING_DATA"))
                .ExecuteAsync(cancellationToken).ConfigureAwait(false);

            operationOptions.ReportProgress(1, 1, "SAVING_DATA");
        }

        /// <summary>
        /// Default insert uses the context's InsertBulk; derived repositories can replace the
        /// operation.
        /// </summary>
        protected virtual InsertOperation<TEntity> InsertBulkOverride(DbContext dbContext, IList<TEntity> entities)
        {
            return dbContext.InsertBulk(entities);
        }

        public Task<ChangeResult<TModel>> UpdateAsync(TModel model,
            AddOperationOptions operationOptions = null,
            CancellationToken cancellationToken = default)
        {
            if (model == null)
            {
                throw Exceptions.ArgumentNull(nameof(model));
            }

            return UpdateRangeAsync(new[] {model}, operationOptions, cancellationToken);
        }

        public Task<ChangeResult<TModel>> UpdateRangeAsync(IList<TModel> models,
            AddOperationOptions operationOptions = null,
            CancellationToken cancellationToken = default)
        {
            if (models == null)
            {
                throw Exceptions.ArgumentNull(nameof(models));
            }

            return UpdateRangeCoreAsync(models, operationOptions, cancellationToken);
        }

        /// <summary>
        /// Mirrors the add entry point: default options when null, and a context that lives until
        /// the update has finished.
        /// </summary>
        private async Task<ChangeResult<TModel>> UpdateRangeCoreAsync(IList<TModel> models,
            AddOperationOptions operationOptions,
            CancellationToken cancellationToken)
        {
            operationOptions ??= AddOperationOptions.CreateDefault();
            var dbContext = CreateDbContext();
            await using var disposable = dbContext.ConfigureAwait(false);

            return await PrepareModelsAndUpdateAsync(models, operationOptions, dbContext, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Loads the current entities for all model ids, lets each model be prepared against its
        /// entity, and collects the results. A model with no stored entity throws
        /// ObjectNotFoundException before anything is written, and any change of Order throws
        /// NotSupported. Saving only runs when results.Changes holds at least one entry, whether
        /// added here for a rename or by the preparation method.
        /// </summary>
        protected virtual async Task<ChangeResult<TModel>> PrepareModelsAndUpdateAsync(IList<TModel> models,
            AddOperationOptions operationOptions,
            DbContextBase dbContext, CancellationToken cancellationToken)
        {
            operationOptions.ReportProgress(0, models.Count, "PREPARING_DATA");

            var uniqueIds = models.Select(m => m.UniqueId).ToList(models.Count);

            var existingEntityInfo = await GetExistingEntityInfoForUpdateAsync(uniqueIds, dbContext, cancellationToken)
                .ConfigureAwait(false);
            var results = CreateUpdateResult();

            var progress = 0;
            int idx = 0;
            var totalCount = models.Count;
            var entities = new List<TEntity>(models.Count);

            while (idx < models.Count)
            {
                TModel model = models[idx];

                progress++;
                cancellationToken.ThrowIfCancellationRequested();
                // GetValueOrDefault yields null for an id not found in the database, which the
                // next check turns into an exception.
                var entity = existingEntityInfo.Entities.GetValueOrDefault(model.UniqueId);

                if (entity == null)
                {
                    throw new ObjectNotFoundException(model.UniqueId, ObjectType);
                }

                // Order and name are captured before preparation because
                // PrepareModelsAndChangesForUpdateAsync may change or replace the entity, and the
                // values before and after are compared below.
                var oldOrder = entity.Order;
                var oldName = (entity as INamedEntity)?.Name;
                entity = await PrepareModelsAndChangesForUpdateAsync(model, entity,
                    operationOptions, existingEntityInfo, results, cancellationToken).ConfigureAwait(false);

                if (entity != null)
                {
                    var newOrder = entity.Order;
                    var newName = (entity as INamedEntity)?.Name;

                    if (newOrder != oldOrder)
                    {
                        throw Exceptions.NotSupported("Name and Order change is not supported by update");
                    }

                    // A rename such as "A" to "B" is recorded as an Updated change; entities that
                    // are not INamedEntity give null on both sides and record nothing here.
                    if (newName != oldName)
                    {
                        results.Changes.Add(ChangeType.Updated, CreateChangeInfo(model));
                    }
                    
                    // The index advances whether or not preparation returns an entity; a null
                    // result skips the model.
                    idx++;

                    results.Models.Add(model.UniqueId, model);
                    // removeExisting is true so the model's binding infos are prepared as
                    // replacements for what is already stored.
                    PrepareBindingInfos(model, results, true);
                    entities.Add(entity);
                    operationOptions.ReportProgress(progress, totalCount, "PREPARING_DATA");
                }
                else
                {
                    idx++;
                }
            }

            // Runs after every model is prepared, whether or not anything will be saved.
            OnModelPreparationCompletedForUpdate(existingEntityInfo, results);

            operationOptions.ReportProgress(1, 1, "PREPARING_DATA");

            if (results.Changes.Count > 0)
            {
                operationOptions.ReportProgress("SAVING_DATA");
                await UpdateBulkAsync(dbContext, entities, results, operationOptions, cancellationToken)
                    .ConfigureAwait(false);
                operationOptions.ReportProgress(1, 1, "SAVING_DATA");
            }

            // Prepared models are cached even when no change was recorded and nothing was saved.
            PushToCache(results.Models.Values);

            operationOptions.ReportStatus();

            return results;
        }

        protected virtual void OnModelPreparationCompletedForUpdate(UpdateEntityInfo<TEntity> existingEntityInfo,
            ChangeResult<TModel> patchResult)
        {
        }

        /// <summary>
        /// Reads without change tracking; the id list is applied as a Contains filter, and
        /// BuildQueryForPatchEntity lets derived repositories shape the query. The rows are keyed
        /// by UniqueId for lookup in the update loop.
        /// </summary>
        protected virtual async Task<UpdateEntityInfo<TEntity>> GetExistingEntityInfoForUpdateAsync(ICollection<Guid> uniqueIds,
            DbContextBase dbContext,
            CancellationToken cancellationToken)
        {
            var queryable = dbContext.Set<TEntity>().AsNoTracking().Where(e => uniqueIds.Contains(e.UniqueId));
            var dictionary = await BuildQueryForPatchEntity(queryable).ToDictionaryAsync(e => e.UniqueId, cancellationToken)
                .ConfigureAwait(false);

            return new UpdateEntityInfo<TEntity>(dictionary);
        }

        /// <summary>
        /// Writes the entities in one bulk update, then the extra patch data, and commits only if
        /// this method opened the transaction. If any step throws, the commit is never reached and
        /// the finally block disposes the transaction.
        /// </summary>
        protected virtual async Task UpdateBulkAsync(DbContext dbContext, IList<TEntity> entities,
            ChangeResult<TModel> patchResult, AddOperationOptions operationOptions, CancellationToken cancellationToken)
        {
            BulkDbTransaction transaction = null;

            try
            {
                var updateOperation = dbContext.UpdateBulk(entities);

                if (!operationOptions.HasTransaction)
                {
                    // The flag is set on the caller's options object, so it stays true after this
                    // method returns.
                    operationOptions.HasTransaction = true;
                    transaction = await dbContext.BeginTransactionForBulkInsertAsync(cancellationToken)
                        .ConfigureAwait(false);
                    updateOperation.HasExplicitTransaction();
                }

                // Hook that runs with the built operation before it executes.
                PreparePreUpdateInitializationCommands(updateOperation, entities, patchResult);

                await updateOperation.WithProgressReporter((idx, count) =>
                        operationOptions.ReportProgress(idx, count, "SAVING_DATA"))
                    .ExecuteAsync(cancellationToken).ConfigureAwait(false);

                // When a transaction was opened above, these extra writes run inside it, before
                // the commit.
                await WriteAdditionalPatchDataAsync(dbContext, patchResult, cancellationToken).ConfigureAwait(false);

                if (transaction != null)
                {
                    await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
                }

                operationOptions.ReportProgress(1, 1, "SAVING_DATA");
            }
            finally
            {
                if (transaction != null)
                {
                    await transaction.DisposeAsync().ConfigureAwait(false);
                }
            }
        }

        protected virtual void PreparePreUpdateInitializationCommands(InsertOperation<TEntity> updateOperation,
            IList<TEntity> entities, ChangeResult<TModel> patchResult)
        {
        }

        protected virtual Task WriteAdditionalPatchDataAsync(DbContext dbContext,
            ChangeResult<TModel> patchResult,
            CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// A single patch uses the batch path through a one-element array.
        /// </summary>
        public Task<ChangeResult<TModel>> ApplyPatchAsync(IPatch<TModel> patch,
            CancellationToken cancellationToken = default)
        {
            if (patch == null)
            {
                throw Exceptions.ArgumentNull(nameof(patch));
            }

            return ApplyPatchesCoreAsync(new[] {patch}, cancellationToken);
        }

        public Task<ChangeResult<TModel>> ApplyPatchesAsync(ICollection<IPatch<TModel>> patches,
            CancellationToken cancellationToken = default)
        {
            if (patches == null)
            {
                throw Exceptions.ArgumentNull(nameof(patches));
            }

            return ApplyPatchesCoreAsync(patches, cancellationToken);
        }

        private Task<ChangeResult<TModel>> ApplyPatchesCoreAsync(ICollection<IPatch<TModel>> patches,
            CancellationToken cancellationToken)
        {
            return ApplyPatchesOverrideAsync(patches, cancellationToken);
        }

        /// <summary>
        /// Runs four steps in order: collect ids, load existing entities and models, validate every
        /// patch, and apply them, so one invalid patch stops the batch before any is applied. The
        /// context is disposed before AddAdditionalChangesAsync runs, so that hook gets only the
        /// patches and results.
        /// </summary>
        protected virtual async Task<ChangeResult<TModel>> ApplyPatchesOverrideAsync(
            ICollection<IPatch<TModel>> patches,
            CancellationToken cancellationToken)
        {
            ChangeResult<TModel> patchResult;

            var dbContext = CreateDbContext();
            await using (dbContext.ConfigureAwait(false))
            {
                cancellationToken.ThrowIfCancellationRequested();

                var uniqueIds = GetUniqueIdsFromPatches(patches, cancellationToken);

                var existingEntityInfo =
                    await GetExistingEntityInfoForPatchAsync(uniqueIds, dbContext, cancellationToken)
                        .ConfigureAwait(false);

                ValidatePatches(existingEntityInfo, patches, cancellationToken);

                patchResult = await ApplyPatchesAsync(dbContext, existingEntityInfo, patches, cancellationToken)
                    .ConfigureAwait(false);
            }

            await AddAdditionalChangesAsync(patches, patchResult).ConfigureAwait(false);

            return patchResult;
        }

        protected virtual Task AddAdditionalChangesAsync(ICollection<IPatch<TModel>> patches, ChangeResult<TModel> patchResult)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The HashSet removes duplicates, so three patches touching two objects produce two ids
        /// for the database query.
        /// </summary>
        private static ICollection<Guid> GetUniqueIdsFromPatches(ICollection<IPatch<TModel>> patches,
            CancellationToken cancellationToken)
        {
            var uniqueIds = new HashSet<Guid>();

            foreach (var patch in patches)
            {
                cancellationToken.ThrowIfCancellationRequested();
                uniqueIds.Add(patch.ObjectId);
            }

            return uniqueIds;
        }

        protected virtual async Task<PatchEntityInfo<TEntity, TModel>> GetExistingEntityInfoForPatchAsync(
            ICollection<Guid> uniqueIds,
            DbContext dbContext,
            CancellationToken cancellationToken)
        {
            // The models come with the names already in use, so a rename can be checked against
            // them in ValidatePatchOverride.
            return await GetPatchEntityInfo(uniqueIds, dbContext, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gathers the enumerated pairs into a dictionary keyed by model UniqueId; the null
        /// comparer means the default Guid comparison.
        /// </summary>
        protected Task<Dictionary<Guid, ModelPair<TModel, TEntity>>> GetEntitiesAndModels(
            ICollection<Guid> uniqueIds,
            DbContext dbContext,
            CancellationToken cancellationToken)
        {
            return EnumerateModelsAsync(uniqueIds, dbContext,
                null, cancellationToken).ToDictionaryAsync(m => m.Model.UniqueId, null, cancellationToken).AsTask();
        }

        /// <summary>
        /// Loads the matching entities with tracking, optionally adjusts each through the callback
        /// before conversion, converts them to models, then applies stored bindings to the models
        /// whose ids were loaded. All rows are read and bindings applied before the first pair is
        /// yielded; bindings for ids with no loaded entity are ignored.
        /// </summary>
        protected async IAsyncEnumerable<ModelPair<TModel, TEntity>> EnumerateModelsAsync(ICollection<Guid> uniqueIds,
            DbContext dbContext,
            Action<TEntity> prepareEntityCallback,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var dictionary = new Dictionary<Guid, ModelPair<TModel, TEntity>>();
            var queryable = dbContext.Set<TEntity>().Where(e => uniqueIds.Contains(e.UniqueId));

            queryable = BuildQueryForPatchEntity(queryable);

            await queryable.ForEachAsync(e =>
            {
                prepareEntityCallback?.Invoke(e);
                var model = ConvertToModel(e);
                var modelExt = new ModelPair<TModel, TEntity>(model, e);
                dictionary.Add(model.UniqueId, modelExt);
            }, cancellationToken).ConfigureAwait(false);

            // Bindings are fetched only after the entity query has finished streaming.
            var bindings = await GetBindingsForPatchAsync(uniqueIds, cancellationToken).ConfigureAwait(false);

            foreach (var (uniqueId, bindingCollection) in bindings)
            {
                if (dictionary.TryGetValue(uniqueId, out var pair))
                {
                    pair.Model.ApplyBindings(bindingCollection);
                }
            }

            foreach (var value in dictionary.Values)
            {
                yield return value;
            }
        }

        /// <summary>
        /// Default source of bindings is the store's binding service, queried with the same ids as
        /// the entities.
        /// </summary>
        protected virtual Task<IDictionary<Guid, BindingSystem.BindingCollection>> GetBindingsForPatchAsync(ICollection<Guid> uniqueIds,
            CancellationToken cancellationToken)
        {
            var bindingService = GetBindingService();
            return bindingService.GetBindingsByObjectIdsAsync(uniqueIds, cancellationToken);
        }

        /// <summary>
        /// Identity by default; the update and patch loading paths both pass their queries through
        /// here, so an override affects both.
        /// </summary>
        protected virtual IQueryable<TEntity> BuildQueryForPatchEntity(IQueryable<TEntity> queryable)
        {
            return queryable;
        }

        /// <summary>
        /// The binding service is resolved for this repository's store on every call.
        /// </summary>
        protected BindingSystem.IBindingServiceInternal GetBindingService()
        {
            return ServiceDependencies.ServiceFactory.GetService<BindingSystem.IBindingServiceInternal>(StoreInfo);
        }

        /// <summary>
        /// Each patch must target an object present in the loaded models, otherwise
        /// ObjectNotFoundException is thrown; found ones are then passed to the override with their
        /// entity.
        /// </summary>
        protected virtual void ValidatePatches(PatchEntityInfo<TEntity, TModel> existingEntityInfo,
            ICollection<IPatch<TModel>> patches,
            CancellationToken cancellationToken)
        {
            foreach (var patch in patches)
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                if (!existingEntityInfo.Models.TryGetValue(patch.ObjectId, out var entity))
                {
                    throw new ObjectNotFoundException(patch.ObjectId, ObjectType);
                }

                ValidatePatchOverride(existingEntityInfo, patch, entity.Entity);
            }
        }

        /// <summary>
        /// Checks only renames of named entities. Just the first operation whose Path is "Name" is
        /// considered and its value is converted to a string. For an entity named "Alpha", a patch
        /// setting "Beta" throws InvalidNameException when "Beta" is in ExistingNames.
        /// </summary>
        protected virtual void ValidatePatchOverride(PatchEntityInfo<TEntity, TModel> existingEntityInfo, IPatch<TModel> patch, TEntity entity)
        {
            if (entity is not INamedEntity namedEntity)
            {
                return;
            }
            
            var nameOperation = patch.Operations.FirstOrDefault(p => p.Path == nameof(INamedEntity.Name));

            if (nameOperation == null)
            {
                return;
            }
            
            var newName = PrimitiveValueConverter.ConvertToString(nameOperation.Value);
            
            if (newName == namedEntity.Name)
            {
                return;
            }
            //newname == existing name should not trigger exception. 
            if (existingEntityInfo.ExistingNames.Contains(newName))
            {
                throw new InvalidNameException(Format("Another object with name '{0}' already exists for Type '{1}'.", newName, ObjectType));
            }
        }
    }
}
