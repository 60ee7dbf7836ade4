/*
 * Applies patches to loaded model/entity pairs, deletes rows by id, and returns the ids found at
 * index ranges of a sorted, filtered page query. A patch run prepares each object once, gives the
 * prepared entities to an override hook, bulk-updates them, and only then pushes the models to the
 * cache. A delete opens a transaction, reads change info for the matching rows, removes them, and
 * commits. A range lookup reads one block of rows that covers every range, maps the raw rows to
 * entities, and then picks ids range by range. GetByIdsForPatchAsync streams model/entity pairs,
 * with binding values filled in when the repository is a binding target.
 */
using System.Data;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Newtonsoft.Json;
using Domain.Core.BindingSystem;
using Domain.Core.Extensions;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.PropertySystem.Properties;
using JetBrains.Annotations;

namespace Domain.Core.Common
{
    internal abstract partial class RepositoryBase<TModel, TEntity> : IRepositoryBase<TModel>
        where TModel : class, IUniqueModel
        where TEntity : class, IEntity
    {
        /// <summary>
        /// Kept static so that IsNamedEntity checks against the same Type object on each call.
        /// </summary>
        private static readonly Type NamedEntityType = typeof(INamedEntity);

        protected async Task<ChangeResult<TModel>> ApplyPatchesAsync(DbContext dbContext, PatchEntityInfo<TEntity, TModel> existingEntityInfo, ICollection<IPatch<TModel>> patches, CancellationToken cancellationToken)
        {
            var patchResult = CreatePatchResult();
            // Sized for the worst case, in which every patch yields an entity.
            var entities = new List<TEntity>(patches.Count);
            foreach (var patch in patches)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The pair is looked up before the duplicate check, so the object of every patch
                // must already be in existingEntityInfo.Models.
                var modelPair = existingEntityInfo.Models[patch.ObjectId];
                // Only the first prepared patch per object is applied. For patches A1 and A2 on
                // the same id, A1 is prepared and recorded and A2 is skipped. If A1 yields no
                // entity, A2 still gets its turn.
                if (patchResult.Models.ContainsKey(patch.ObjectId))
                {
                    continue;
                }

                var entity = await PrepareModelsAndPatchResultsAsync(modelPair.Entity, modelPair.Model, existingEntityInfo, patch, patchResult).ConfigureAwait(false);
                // A null entity means nothing to persist, so the model is left out of the result
                // and the update.
                if (entity is null)
                {
                    continue;
                }

                patchResult.Models.Add(patch.ObjectId, modelPair.Model);
                entities.Add(entity);
            }

            // The hook runs after every patch is prepared and before the bulk update, so an
            // override sees the complete entity list.
            OnModelPreparationCompletedForPatch(entities, existingEntityInfo, patchResult);
            await UpdateBulkAsync(dbContext, entities, patchResult, new AddOperationOptions(), cancellationToken).ConfigureAwait(false);
            // Runs only after UpdateBulkAsync returns, so a failed update leaves the cache
            // untouched.
            PushToCache(patchResult.Models.Values);
            return patchResult;
        }

        protected virtual void OnModelPreparationCompletedForPatch(List<TEntity> entities, PatchEntityInfo<TEntity, TModel> existingEntityInfo, ChangeResult<TModel> patchResult) { }

        /// <summary>
        /// Also serves as the empty result of a delete and as the default update result.
        /// </summary>
        protected virtual ChangeResult<TModel> CreatePatchResult()
        {
            return new ChangeResult<TModel>(this.StoreInfo, GetScreenId());
        }

        protected virtual ChangeResult<TModel> CreateUpdateResult()
        {
            return CreatePatchResult();
        }

        internal async Task<bool> DeleteDbAsync()
        {
            // The context is created and disposed here, so callers pass no context.
            var dbContext = CreateDbContext();
            await using (dbContext.ConfigureAwait(false))
            {
                return await dbContext.DeleteDbAsync().ConfigureAwait(false);
            }
        }

        public Task<ChangeResult<TModel>> DeleteByIdAsync(Guid id, DeleteOperationOption deleteOptions = null, CancellationToken cancellationToken = new CancellationToken())
        {
            return DeleteByIdsAsync(new[] { id }, deleteOptions, cancellationToken);
        }

        public Task<ChangeResult<TModel>> DeleteByIdsAsync([NotNull] ICollection<Guid> ids, DeleteOperationOption deleteOperation = null, CancellationToken cancellationToken = new CancellationToken())
        {
            if (ids is null)
            {
                throw Exceptions.ArgumentNull(nameof(ids));
            }

            // An empty id list returns an empty result at once, without opening a context or
            // transaction.
            if (ids.Count == 0)
            {
                return Task.FromResult(CreatePatchResult());
            }

            // Validation happens outside the async method, so a null argument throws at the call
            // itself rather than when the task is awaited.
            return DeleteByIdsCoreAsync(ids, deleteOperation, cancellationToken);
        }

        protected async Task<ChangeResult<TModel>> DeleteByIdsCoreAsync(ICollection<Guid> ids, DeleteOperationOption deleteOperation, CancellationToken cancellationToken)
        {
            var dbContext = CreateDbContext();
            await using (dbContext.ConfigureAwait(false))
            {
                // The override runs inside this transaction. If it throws, CommitAsync is never
                // reached and the transaction is disposed uncommitted, which EF Core rolls back.
                var tx = await dbContext.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
                await using (tx.ConfigureAwait(false))
                {
                    var results = await DeleteByIdsOverrideAsync(ids, dbContext, deleteOperation, cancellationToken).ConfigureAwait(false);
                    await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
                    return results;
                }
            }
        }

        protected virtual async Task<ChangeResult<TModel>> DeleteByIdsOverrideAsync(ICollection<Guid> uniqueIds, DbContext dbContext, DeleteOperationOption deleteOptions, CancellationToken cancellationToken)
        {
            // No tracking is needed, because these rows are only read to describe the delete.
            var deleteQuery = dbContext.Set<TEntity>().AsNoTracking().Where(e => uniqueIds.Contains(e.UniqueId));
            var deletedChangeInfo = BuildChangeInfoQueryForDelete(deleteQuery).AsAsyncEnumerable();
            var results = CreatePatchResult();
            // Awaited before the delete, so the change-info query still finds the rows it reports.
            await results.Changes.AddRangeAsync(ChangeType.Deleted, deletedChangeInfo).ConfigureAwait(false);
            await dbContext.DeleteByIdsAsync<TEntity>(uniqueIds, cancellationToken).ConfigureAwait(false);
            return results;
        }

        /// <summary>
        /// The view and paging contexts default to the regular context unless a subclass supplies
        /// another.
        /// </summary>
        protected virtual DbContextBase CreateViewDbContext() { return CreateDbContext(); }

        protected virtual DbContextBase CreatePagingDbContext() { return CreateDbContext(); }

        protected virtual string GetNamePrefix(TModel model) => NamePrefix;

        private bool IsNamedEntity() => NamedEntityType.IsAssignableFrom(_entityType);

        private bool IsHierarchicalEntity() => typeof(IHierarchicalEntity).IsAssignableFrom(_entityType);

        private PaginationQueryString CreateRangeQueryString(PageRequest pageRequest,
            Range index,
            DbContext dbContext)
        {
            // EndIndex is inclusive, so the row count is End − Start + 1. For example, Range(10,
            // 14) becomes a page of 5 rows starting at 10, with the caller's sorts and filters
            // kept.
            var partialIndexPp = new PageRequest(index.StartIndex, index.EndIndex - index.StartIndex + 1, pageRequest.SortDescriptions, pageRequest.Filters);
            var query = new PaginationQueryBuilder<TEntity>(dbContext).WithPageRequest(partialIndexPp);
            if (this.IsHierarchicalEntity())
            {
                // Hierarchical entities are also ordered by their parent-order column and grouped
                // by parent id, so the indexes match the tree order.
                query = query.WithParentOrder(ParentOrderColumnName).WithHierarchy(ParentIdColumnName);
            }

            return query.BuildPaginationQuery();
        }

        /// <remarks>
        /// Range.EndIndex is inclusive.
        /// </remarks>
        public Task<IList<Guid>> GetIdsByRangeAsync([NotNull] PageRequest pageRequest, [NotNull] RangeCollection ranges, bool onlyParents, CancellationToken cancellationToken = new CancellationToken())
        {
            if (pageRequest is null)
            {
                throw Exceptions.ArgumentNull(nameof(pageRequest));
            }

            if (ranges is null)
            {
                throw Exceptions.ArgumentNull(nameof(ranges));
            }

            return GetIdsByRangeCoreAsync(pageRequest, ranges, onlyParents, cancellationToken);
        }

        private async Task<IList<Guid>> GetIdsByRangeCoreAsync([NotNull] PageRequest pageRequest, [NotNull] RangeCollection ranges, bool onlyParents, CancellationToken cancellationToken)
        {
            // One query covers every range. For example, ranges [2..4] and [10..12] give the span
            // [2..12], which is 11 rows.
            var minMax = GetMinMaxRange(ranges);
            await using var dbContext = CreatePagingDbContext();
            // The isolation level depends on the provider. The transaction is never committed,
            // only disposed, because the method only reads.
            await using var tx = (dbContext.IsSqlite()
                ? await dbContext.Database.BeginTransactionAsync(IsolationLevel.ReadUncommitted, cancellationToken).ConfigureAwait(false)
                : await dbContext.Database.BeginTransactionAsync(IsolationLevel.Snapshot, cancellationToken).ConfigureAwait(false)
                ).ConfigureAwait(false);

            var pageResult = await dbContext.GetDataRangeAsync<TEntity>(CreateRangeQueryString(pageRequest, minMax, dbContext), GetMapper, cancellationToken).ConfigureAwait(false);
            // Turns a position in the block into an absolute index. With a span starting at 2, the
            // first row gets index 2.
            var indexedList = pageResult.Select((m, i) => new { Index = i + minMax.StartIndex, Entity = m }).ToList();
            var resultsIndexes = new List<Guid>();
            foreach (var range in ranges)
            {
                // Both ends are inclusive. Overlapping ranges pick the same rows again.
                var partialList = indexedList.Where(m => m.Index >= range.StartIndex && m.Index <= range.EndIndex).Select(m => m.Entity.UniqueId).ToList();
                resultsIndexes.AddRange(partialList);
            }

            // Duplicates are removed only when onlyParents is set. Otherwise ids keep range order
            // and repeat when ranges overlap.
            return onlyParents ? resultsIndexes.Distinct().ToList() : resultsIndexes;
        }

        /// <summary>
        /// Builds an entity from the current row: each mapped property is read from its column
        /// (when the row has it) and converted back from the stored form.
        /// </summary>
        private static TEntity GetMapper(DbContext dbContext, System.Data.Common.DbDataReader reader)
        {
            // The true argument allows a non-public constructor. If TEntity is not in the model,
            // the entity is returned with default values.
            var entity = (TEntity)Activator.CreateInstance(typeof(TEntity), true);
            var entityType = dbContext.Model.FindEntityType(typeof(TEntity));
            if (entityType == null)
            {
                return entity;
            }

            // Column names are matched case-insensitively. Two columns whose names differ only in
            // case make ToDictionary throw.
            var ordinals = Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => i, StringComparer.OrdinalIgnoreCase);
            foreach (var property in entityType.GetProperties())
            {
                // Properties that have no CLR property, have no setter, or have no column in the
                // result keep their default values.
                if (property.PropertyInfo == null || !property.PropertyInfo.CanWrite || !ordinals.TryGetValue(property.GetColumnName(), out var ordinal))
                {
                    continue;
                }

                var value = reader.IsDBNull(ordinal) ? null : reader.GetValue(ordinal);
                // The property's own converter takes precedence over the converter of its type
                // mapping.
                var converter = property.GetValueConverter() ?? property.GetTypeMapping().Converter;
                if (value != null && converter != null)
                {
                    value = converter.ConvertFromProvider(value);
                }

                // After conversion a value may still differ from the CLR type, for example a
                // number stored for an enum, so ConvertStoredValue closes the gap.
                property.PropertyInfo.SetValue(entity, ConvertStoredValue(value, property.ClrType));
            }

            return entity;
        }

        private static object ConvertStoredValue(object value, Type type)
        {
            // Nullable targets are unwrapped. Null, or a value already of the target type, passes
            // through unchanged.
            var targetType = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || targetType.IsInstanceOfType(value))
            {
                return value;
            }

            if (targetType.IsEnum)
            {
                // An enum can be stored either as its name or as its underlying number.
                return value is string name ? Enum.Parse(targetType, name) : Enum.ToObject(targetType, value);
            }

            if (targetType == typeof(Guid))
            {
                // A Guid can come back as raw bytes or as text.
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(PrimitiveValueConverter.ConvertToString(value));
            }

            // The invariant culture keeps the conversion of text independent of the current
            // thread's culture.
            return Convert.ChangeType(value, targetType, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static Range GetMinMaxRange(RangeCollection ranges)
        {
            // The starting values are the extremes, so the first range replaces both. For example,
            // [5..7] and [1..3] give [1..7].
            var globalMinimum = int.MaxValue;
            var globalMaximum = int.MinValue;
            foreach (var range in ranges)
            {
                globalMinimum = Math.Min(range.StartIndex, globalMinimum);
                globalMaximum = Math.Max(range.EndIndex, globalMaximum);
            }

            return new Range(globalMinimum, globalMaximum);
        }

        internal async IAsyncEnumerable<ModelPair<TModel, TEntity>> GetByIdsForPatchAsync(ICollection<Guid> uniqueIds, DbContext dbContext, Action<TEntity> prepareEntityCallback, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Bindings are loaded once for all ids, and only when the repository is a binding
            // target.
            var allBindings = IsBindingTarget
                ? await GetBindingsForPatchAsync(uniqueIds, cancellationToken).ConfigureAwait(false)
                : null;

            var query = dbContext.Set<TEntity>().AsNoTracking().Where(e => uniqueIds.Contains(e.UniqueId));
            await foreach (var storeModel in BuildQueryForPatchEntity(query).AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // The callback can adjust the raw entity before it is converted to a model.
                prepareEntityCallback?.Invoke(storeModel);
                var model = ConvertToModel(storeModel);

                if (model is PropertyObject propertyObject)
                {
                    // The model and each nested child get binding values from the lookup, matched
                    // by their own UniqueId. Objects with no bindings are left alone.
                    var objectsWithBindings = propertyObject.EnumerateSelfAndAllChildren();
                    objectsWithBindings.ForEach(obj =>
                    {
                        var bindingCollection = allBindings?.GetValueOrDefault(obj.UniqueId);
                        if (bindingCollection?.Count > 0)
                        {
                            ServiceHelper.FillBindingValues(obj, bindingCollection);
                        }
                    });
                }

                // Each pair is yielded as soon as the query produces its row, so callers can start
                // before the whole set is read.
                yield return new ModelPair<TModel, TEntity>(model, storeModel);
            }
        }
    }
}
