/*
 * Reads one kind of stored object for the domain layer. Callers ask by id, name, filter, count or
 * page, and each query runs against EF Core entities that are then turned into models. Most public
 * methods check their arguments at call time, then hand off to a private async iterator or task
 * that opens a DbContext, awaits or streams a protected virtual Override method, and disposes the
 * context when that work ends. Overrides that return models pass each entity through
 * ConvertToModelWithBindings, which uses the binding provider resolved once in the constructor.
 * Derived classes supply conversion, context creation, source metadata and the add, update, patch
 * and delete steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.Common
{
	internal abstract partial class RepositoryBase<TModel, TEntity> : IRepositoryBase<TModel> where TModel : class, IUniqueModel where TEntity : class, IEntity
	{
		private readonly Type _entityType = typeof(TEntity);
		/// <summary>
		/// Resolved once per repository for its StoreInfo and reused by every
		/// ConvertToModelWithBindings call, so bindings always come from the provider of the store
		/// this instance was built for.
		/// </summary>
		private readonly IBindingQueryProvider _bindingQueryProvider;

		/// <summary>
		/// All three arguments are checked before the provider lookup, so a null service dependency
		/// or store info fails with ArgumentNullException and never reaches GetProvider.
		/// </summary>
		protected RepositoryBase(string? dbFullPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
		{
			DbFullPath = dbFullPath ?? throw new ArgumentNullException(nameof(dbFullPath));
			ServiceDependencies = serviceDependencies ?? throw new ArgumentNullException(nameof(serviceDependencies));
			StoreInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));

			_bindingQueryProvider = ServiceDependencies.ServiceProvider.GetService<IBindingQueryProviderSource>().GetProvider(storeInfo);
		}

		public abstract ObjectType ObjectType { get; }

		public abstract string NamePrefix { get; }

		public string DbFullPath { get; }

		/// <summary>
		/// Called by GetSourceMetadataCoreAsync with a view context that the caller disposes as
		/// soon as the returned task completes, so an implementation must finish all its queries
		/// before completing.
		/// </summary>
		protected abstract Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(
			ICollection<Guid> objectIds, DbContext dbContext,
			CancellationToken cancellationToken);

		protected virtual Guid? GetScreenId()
		{
			return null;
		}

		protected StoreInfo StoreInfo { get; }

		protected IServiceDependencies ServiceDependencies { get; }

		protected IBindingQueryProvider GetBindingQueryProvider()
		{
			return _bindingQueryProvider;
		}
		#region Common

		#region GetById
		/// <summary>
		/// Throws immediately on an empty Guid because this method is not async. When no entity has
		/// the id, the awaited result is null.
		/// </summary>
		public Task<TModel> GetByIdAsync(Guid id, GetOptions? options = null, CancellationToken cancellationToken = default)
		{
			if (id == Guid.Empty)
			{
				throw Exceptions.ArgumentCannotBeEmpty(nameof(id));
			}

			// The overrides read the options unchecked, so a caller that gives none gets the defaults.
			return GetByIdCoreAsync(id, options ?? new GetOptions(), cancellationToken);
		}

		private async Task<TModel?> GetByIdCoreAsync(Guid id, GetOptions? options, CancellationToken cancellationToken)
		{
			// Wrapping the id in a one-element array sends it down the single-id path of
			// GetByIdsOverrideAsync. That path is an equality query read with FirstOrDefault, so
			// this yields either that one model or null.
			return await GetByIdsCoreAsync(new[] {id}, options, cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
		}
		#endregion

		#region GetByIds

		/// <summary>
		/// The ids are passed on unchecked. In BuildSelectQuery a null collection applies no
		/// filter, so every entity is returned in Order. An empty collection matches nothing.
		/// </summary>
		public IAsyncEnumerable<TModel> GetByIdsAsync(ICollection<Guid> ids, GetOptions? options = null, CancellationToken cancellationToken = default)
		{
			return GetByIdsCoreAsync(ids, options ?? new GetOptions(), cancellationToken);
		}

		/// <summary>
		/// The context is opened inside the iterator and re-yielded item by item. The lazy query
		/// from the override therefore runs while the context is still alive, and await using
		/// disposes it when enumeration finishes or the consumer disposes the enumerator.
		/// </summary>
		private async IAsyncEnumerable<TModel> GetByIdsCoreAsync(ICollection<Guid>? ids, GetOptions? options, [EnumeratorCancellation] CancellationToken cancellationToken)
		{
			// SQL storage reads through CreateDbContext; any other storage value reads through the
			// view context.
			await using DbContextBase dbContext = StoreInfo.Storage != Storage.Sql ? CreateViewDbContext() : CreateDbContext();

			var enumerable = GetByIdsOverrideAsync(ids, dbContext, options, cancellationToken).ConfigureAwait(false);

			await foreach (TModel item in enumerable)
			{
				yield return item;
			}
		}

		/// <summary>
		/// The shape of the query depends on the number of ids. With ids {a} there is one equality
		/// match and no ordering. With ids {a, b} the query becomes a Contains filter ordered by
		/// Order. A null collection gives the whole set ordered by Order.
		/// </summary>
		protected virtual IAsyncEnumerable<TModel> GetByIdsOverrideAsync(
			ICollection<Guid>? ids, DbContext dbContext, GetOptions? options, CancellationToken cancellationToken)
		{
			IQueryable<TEntity> query = BuildSelectQuery(dbContext, ids).AsNoTracking();

			if (ids is not {Count: 1})
			{
				return query
					.OrderBy(e => e.Order).AsAsyncEnumerable()
					.Select(ConvertToModelWithBindings, cancellationToken);
			}

			// The single-id case runs the query synchronously when the override is called, rather
			// than while the result is enumerated. The entity, or nothing, is then wrapped as an
			// async sequence.
			TEntity? entity = query.FirstOrDefault();

			return entity == null ? AsyncEnumerableExtensions.Empty<TModel>() : new[] {ConvertToModelWithBindings(entity)}.AsAsyncEnumerable();
		}

		/// <summary>
		/// A null collection means no id filter. A count of one compares UniqueId with the first
		/// id. Any other count, zero included, uses Contains, so an empty collection yields no
		/// rows.
		/// </summary>
		protected static IQueryable<TEntity> BuildSelectQuery(DbContext dbContext, ICollection<Guid>? ids)
		{
			IQueryable<TEntity> queryable = dbContext.Set<TEntity>().AsNoTracking();

			if (ids == null) return queryable;

			return ids.Count != 1
				? queryable.Where(e => ids.Contains(e.UniqueId))
				: queryable.Where(e => e.UniqueId == ids.First());
		}

		/// <summary>
		/// The model is returned untouched when IsBindingTarget is false or the model is not a
		/// PropertyObject. Otherwise bindings are set on the same instance, children included,
		/// before it is returned.
		/// </summary>
		protected TModel ConvertToModelWithBindings(TEntity entity)
		{
			TModel model = ConvertToModel(entity);

			if (!IsBindingTarget || model is not PropertyObject propertyObject)
			{
				return model;
			}

			IBindingQueryProvider? bindingQueryProvider = GetBindingQueryProvider();
			FillObjectWithBindings(propertyObject, bindingQueryProvider, fillChildren: true);

			return model!;
		}

		/// <summary>
		/// SetBindings is applied to the root first. When fillChildren is true, it is then applied
		/// to every object that EnumerateHierarchy yields from the direct children, each expanded
		/// through its own EnumerateChildren.
		/// </summary>
		protected static void FillObjectWithBindings(PropertyObject propertyObject, IBindingQueryProvider bindingQueryProvider, bool fillChildren)
		{
			bindingQueryProvider.SetBindings(propertyObject);

			if (!fillChildren) return;

			propertyObject
				.EnumerateChildren()
				.EnumerateHierarchy(po => po.EnumerateChildren())
				.ForEach(obj => bindingQueryProvider.SetBindings(obj));
		}
		#endregion

		#region GetByNames

		/// <summary>
		/// A null collection throws at call time. An empty collection returns an empty sequence
		/// without opening a context.
		/// </summary>
		public IAsyncEnumerable<TModel> GetByNamesAsync(ICollection<string> fullNames, GetOptions? options = null, CancellationToken cancellationToken = default)
		{
			if (fullNames == null) throw Exceptions.ArgumentNull(nameof(fullNames));

			return fullNames.Count == 0 ? AsyncEnumerableExtensions.Empty<TModel>() : GetByNamesCoreAsync(fullNames, options ?? new GetOptions(), cancellationToken);
		}

		/// <summary>
		/// Unlike the id and filter reads, name lookups always use the view context, whatever the
		/// storage.
		/// </summary>
		protected virtual async IAsyncEnumerable<TModel> GetByNamesCoreAsync(ICollection<string> fullNames, GetOptions? options, [EnumeratorCancellation] CancellationToken cancellationToken)
		{
			await using DbContextBase dbContext = CreateViewDbContext();

			var enumerable = GetByNamesOverrideAsync(fullNames, dbContext, options, cancellationToken).ConfigureAwait(false);

			await foreach (TModel model in enumerable)
			{
				yield return model;
			}
		}

		protected virtual IAsyncEnumerable<TModel> GetByNamesOverrideAsync(
			ICollection<string> fullNames, DbContext dbContext, GetOptions? options, CancellationToken cancellationToken)
		{
			// Names must match exactly through Contains. The cast means TEntity has to implement
			// INamedEntity for the Name filter to apply. Results come back ordered by Order and
			// converted with bindings.
			return dbContext.Set<TEntity>().AsNoTracking()
				.Where(e => fullNames.Contains(((INamedEntity)e).Name))
				.OrderBy(e => e.Order).AsAsyncEnumerable()
				.Select(ConvertToModelWithBindings, cancellationToken);
		}

		#endregion

		#region GetByFilter

		/// <summary>
		/// This method is itself an async iterator, so nothing runs and no context is opened until
		/// the sequence is first enumerated. Options default to a fresh GetOptions.
		/// </summary>
		public async IAsyncEnumerable<TModel> GetByFilterAsync(Expression<Func<TModel, bool>>? predicate, GetOptions? options = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			options ??= new GetOptions();
			await using DbContextBase dbContext = StoreInfo.Storage != Storage.Sql ? CreateViewDbContext() : CreateDbContext();

			var enumerable = GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken).ConfigureAwait(false);

			await foreach (TModel model in enumerable)
			{
				yield return model;
			}
		}

		/// <summary>
		/// The model predicate is rewritten into an entity predicate by Translate. A null predicate
		/// leaves the set unfiltered, so every entity is returned in Order.
		/// </summary>
		protected virtual IAsyncEnumerable<TModel> GetByFilterOverrideAsync(Expression<Func<TModel, bool>>? predicate, DbContext dbContext, GetOptions? options, CancellationToken cancellationToken)
		{
			IQueryable<TEntity> query = dbContext.Set<TEntity>().AsNoTracking();

			if (predicate != null)
			{
				Expression<Func<TEntity, bool>> selector = predicate.Translate<TModel, TEntity, bool>();
				query = query.Where(selector);
			}

			return query
				.OrderBy(e => e.Order).AsAsyncEnumerable()
				.Select(ConvertToModelWithBindings, cancellationToken);
		}

		/// <summary>
		/// Shared by GetNamesAndIdsOverrideAsync. It applies the same Translate step as the filter
		/// reads but leaves ordering to the caller.
		/// </summary>
		protected static IQueryable<TEntity> BuildSelectQuery(DbContext dbContext, Expression<Func<TModel, bool>>? predicate)
		{
			IQueryable<TEntity> queryable = dbContext.Set<TEntity>().AsNoTracking();

			if (predicate == null) return queryable;

			Expression<Func<TEntity, bool>> selector = predicate.Translate<TModel, TEntity, bool>();
			queryable = queryable.Where(selector);

			return queryable;
		}

		/// <summary>
		/// A null selector throws at call time. A null predicate means all entities.
		/// </summary>
		public IAsyncEnumerable<TResult> GetByFilterAsync<TResult>(Expression<Func<TModel, bool>>? predicate, Expression<Func<TModel, TResult>> selector, CancellationToken cancellationToken = default)
		{
			if (selector == null)
			{
				throw Exceptions.ArgumentNull(nameof(selector));
			}

			return GetByFilterCoreAsync(predicate, selector, cancellationToken);
		}

		private async IAsyncEnumerable<TResult> GetByFilterCoreAsync<TResult>(Expression<Func<TModel, bool>>? predicate, Expression<Func<TModel, TResult>> selector, [EnumeratorCancellation] CancellationToken cancellationToken)
		{
			await using DbContextBase dbContext = StoreInfo.Storage != Storage.Sql ? CreateViewDbContext() : CreateDbContext();

			var enumerable = GetByFilterOverrideAsync(predicate, selector, dbContext, cancellationToken).ConfigureAwait(false);

			await foreach (TResult model in enumerable)
			{
				yield return model;
			}
		}

		/// <summary>
		/// Results are projections, not models, so no bindings are filled. Distinct removes
		/// repeats: selecting a field whose values are X, X and Y across three entities yields X
		/// and Y. No OrderBy is applied, so the order is whatever the database returns.
		/// </summary>
		protected virtual IAsyncEnumerable<TResult> GetByFilterOverrideAsync<TResult>(Expression<Func<TModel, bool>>? predicate, Expression<Func<TModel, TResult>> selector, DbContext dbContext, CancellationToken cancellationToken)
		{
			IQueryable<TEntity> setQuery = dbContext.Set<TEntity>().AsNoTracking();

			if (predicate != null)
			{
				Expression<Func<TEntity, bool>> whereSelector = predicate.Translate<TModel, TEntity, bool>();
				setQuery = setQuery.Where(whereSelector);
			}

			var distinctSelector = selector.Translate<TModel, TEntity, TResult>();

			return setQuery.Select(distinctSelector).Distinct().AsAsyncEnumerable();
		}

		#endregion

		#region GetIds

		/// <summary>
		/// Both checks run at call time because this method is not an iterator: a null collection
		/// throws ArgumentNull, and an entity type that is not named throws InvalidOperation.
		/// </summary>
		public virtual IAsyncEnumerable<NameIdPair> GetIdsByNamesAsync(ICollection<string> names, CancellationToken cancellationToken = default)
		{
			if (names == null) throw Exceptions.ArgumentNull(nameof(names));
			if (!IsNamedEntity()) throw Exceptions.InvalidOperation($"{typeof(TEntity)} is not an INamedEntity.");

			return GetIdsByNamesCoreAsync(names, cancellationToken);
		}

		private async IAsyncEnumerable<NameIdPair> GetIdsByNamesCoreAsync(ICollection<string> names, [EnumeratorCancellation] CancellationToken cancellationToken)
		{
			await using DbContextBase dbContext = CreateViewDbContext();

			// The lambda reads Name, so it binds to the INamedEntity-typed overload, which filters
			// by name directly on the entity set.
			var enumerable = GetNamesAndIdsOverrideAsync(dbContext, predicate: e => names.Contains(e.Name), cancellationToken).ConfigureAwait(false);

			await foreach (NameIdPair nameId in enumerable)
			{
				yield return nameId;
			}
		}

		/// <summary>
		/// A null predicate is allowed and lists every entity. Only the named-entity check runs at
		/// call time.
		/// </summary>
		public virtual IAsyncEnumerable<NameIdPair> GetNamesAndIdsAsync(Expression<Func<TModel, bool>>? predicate, CancellationToken cancellationToken = default)
		{
			if (!IsNamedEntity()) throw Exceptions.InvalidOperation($"{typeof(TEntity)} is not an INamedEntity.");

			return GetNamesAndIdsCoreAsync(predicate, cancellationToken);
		}

		private async IAsyncEnumerable<NameIdPair> GetNamesAndIdsCoreAsync(Expression<Func<TModel, bool>>? predicate, [EnumeratorCancellation] CancellationToken cancellationToken)
		{
			await using DbContextBase dbContext = CreateViewDbContext();

			var enumerable = GetNamesAndIdsOverrideAsync(dbContext, predicate, cancellationToken).ConfigureAwait(false);

			await foreach (NameIdPair nameId in enumerable)
			{
				yield return nameId;
			}
		}

		/// <summary>
		/// Names and ids of the entities matching the model predicate, in entity order; a null
		/// predicate lists every entity. TEntity must implement INamedEntity.
		/// </summary>
		protected virtual async IAsyncEnumerable<NameIdPair> GetNamesAndIdsOverrideAsync(DbContext dbContext, Expression<Func<TModel, bool>>? predicate, [EnumeratorCancellation] CancellationToken cancellationToken)
		{
			// Reuses the predicate overload of BuildSelectQuery, so a null predicate lists every
			// entity.
			IQueryable<TEntity> query = BuildSelectQuery(dbContext, predicate);

			await foreach (NameIdPair nameId in SelectNamesAndIds(query).AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
			{
				yield return nameId;
			}
		}

		/// <summary>
		/// Names and ids of the entities matching a predicate over their name, in entity order.
		/// </summary>
		protected virtual async IAsyncEnumerable<NameIdPair> GetNamesAndIdsOverrideAsync(DbContext dbContext, Expression<Func<INamedEntity, bool>> predicate, [EnumeratorCancellation] CancellationToken cancellationToken)
		{
			// Translate maps the INamedEntity parameter onto TEntity, so the name predicate runs
			// in the query against the entity set.
			IQueryable<TEntity> query = dbContext.Set<TEntity>().AsNoTracking().Where(predicate.Translate<INamedEntity, TEntity, bool>());

			await foreach (NameIdPair nameId in SelectNamesAndIds(query).AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
			{
				yield return nameId;
			}
		}

		/// <summary>
		/// The cast is needed because TEntity is constrained only to IEntity. The projection reads
		/// UniqueId and Name in Order.
		/// </summary>
		private static IQueryable<NameIdPair> SelectNamesAndIds(IQueryable<TEntity> query)
		{
			return query
				.OrderBy(e => e.Order)
				.Select(e => new NameIdPair { UniqueId = e.UniqueId, Name = ((INamedEntity)e).Name });
		}

		#endregion

		#region GetCount

		/// <summary>
		/// The predicate is declared nullable but rejected at call time. Passing null options here
		/// makes the count use the view context.
		/// </summary>
		public Task<int> GetCountAsync(Expression<Func<TModel, bool>>? predicate, CancellationToken cancellationToken = default)
		{
			if (predicate == null) throw Exceptions.ArgumentNull(nameof(predicate));

			return GetCountCoreAsync(predicate, options: null, cancellationToken);
		}

		public Task<int> GetCountAsync(Expression<Func<TModel, bool>>? predicate, GetCountOptions? options, CancellationToken cancellationToken = default)
		{
			if (predicate == null) throw Exceptions.ArgumentNull(nameof(predicate));

			return GetCountCoreAsync(predicate, options, cancellationToken);
		}

		private async Task<int> GetCountCoreAsync(Expression<Func<TModel, bool>>? predicate, GetCountOptions? options, CancellationToken cancellationToken)
		{
			// ?? binds tighter than ?:, so null options or DoNotUseView false select the view
			// context, and only DoNotUseView true selects CreateDbContext.
			DbContextBase dbContext = options?.DoNotUseView ?? false ? CreateDbContext() : CreateViewDbContext();
			// The count is awaited inside this method, not returned directly, so the context is
			// disposed only after the database call completes.
			await using ConfiguredAsyncDisposable configuredDbContext = dbContext.ConfigureAwait(false);

			return await GetCountOverrideAsync(predicate, dbContext, cancellationToken).ConfigureAwait(false);
		}

		protected virtual Task<int> GetCountOverrideAsync(Expression<Func<TModel, bool>>? predicate, DbContext dbContext, CancellationToken cancellationToken)
		{
			Expression<Func<TEntity, bool>> selector = predicate.Translate<TModel, TEntity, bool>();

			// Counting runs in the database through CountAsync with the translated predicate, and
			// no entities are loaded.
			return dbContext.Set<TEntity>().AsNoTracking().CountAsync(selector, cancellationToken);
		}
		#endregion

		#region GetSourceMetadata

		public Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync(ICollection<Guid> objectIds, CancellationToken cancellationToken = default)
		{
			// Checked at call time so a null collection fails before any context is created.
			if (objectIds == null) throw new ArgumentNullException(nameof(objectIds));

			return GetSourceMetadataCoreAsync(objectIds, cancellationToken);
		}

		private async Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataCoreAsync(ICollection<Guid> objectIds, CancellationToken cancellationToken)
		{
			DbContextBase dbContext = CreateViewDbContext();
			await using ConfiguredAsyncDisposable configuredDbContext = dbContext.ConfigureAwait(false);

			return await GetSourceMetadataOverrideAsync(objectIds, dbContext, cancellationToken).ConfigureAwait(false);
		}

		#endregion

		#region GetAllCount

		/// <summary>
		/// Always uses CreateDbContext, never the view context, and counts every row of the entity
		/// set.
		/// </summary>
		public virtual Task<int> GetAllCountAsync(CancellationToken cancellationToken = default)
		{
			return GetAllCountCoreAsync(cancellationToken);
		}

		private async Task<int> GetAllCountCoreAsync(CancellationToken cancellationToken)
		{
			DbContextBase dbContext = CreateDbContext();
			await using ConfiguredAsyncDisposable configuredDbContext = dbContext.ConfigureAwait(false);

			return await GetAllCountOverrideAsync(dbContext, cancellationToken).ConfigureAwait(false);
		}

		protected virtual Task<int> GetAllCountOverrideAsync(DbContext dbContext, CancellationToken cancellationToken)
		{
			return dbContext.Set<TEntity>().AsNoTracking().CountAsync(cancellationToken);
		}
		#endregion


		#endregion

		#region Paging
		/// <summary>
		/// The filters are passed on unchecked. The count runs against the context from
		/// CreatePagingDbContext.
		/// </summary>
		public Task<int> GetCountForPagingAsync(PageFilters filters, CancellationToken cancellationToken = default)
		{
			return GetCountForPagingCoreAsync(filters, cancellationToken);
		}

		private async Task<int> GetCountForPagingCoreAsync(PageFilters filters, CancellationToken cancellationToken)
		{
			DbContextBase dbContext = CreatePagingDbContext();
			await using ConfiguredAsyncDisposable configuredDbContext = dbContext.ConfigureAwait(false);

			return await GetCountForPagingOverrideAsync(filters, dbContext, cancellationToken).ConfigureAwait(false);
		}

		protected virtual async Task<int> GetCountForPagingOverrideAsync(PageFilters filters, DbContext dbContext, CancellationToken cancellationToken)
		{
			// The count is built as raw SQL, not LINQ. Hierarchical entities add the parent-order
			// and parent-id columns, so the count follows the same hierarchy rules as the page
			// query.
			PaginationQueryBuilder<TEntity> queryBuilder = new PaginationQueryBuilder<TEntity>(dbContext).WithFilters(filters);

			if (IsHierarchicalEntity())
			{
				string? parentOrderColumnName = ParentOrderColumnName;

				queryBuilder = queryBuilder
					.WithParentOrder(parentOrderColumnName)
					.WithHierarchy(ParentIdColumnName);
			}

			PaginationQueryString queryString = queryBuilder.BuildCountQuery();
			object? obj = await dbContext.ExecuteScalarAsync(queryString.QueryString, queryString.Parameters).ConfigureAwait(false);

			// A null scalar, or any value TryConvert cannot turn into an int, is reported as a
			// count of 0.
			return PrimitiveValueConverter.TryConvert(obj, out int count) ? count : 0;
		}

		public IAsyncEnumerable<TModel> GetByPageAsync(PageRequest pageRequest, CancellationToken cancellationToken = default)
		{
			// Checked here because GetByPageCoreAsync receives the request as given.
			if (pageRequest == null) throw Exceptions.ArgumentNull(nameof(pageRequest));

			return GetByPageCoreAsync(pageRequest, cancellationToken);
		}

		protected virtual IAsyncEnumerable<TModel> GetByPageOverrideAsync(PageRequest pageRequest, DbContext dbContext, PaginationQueryString paginationQueryString, CancellationToken cancellationToken)
		{
			// The built query text passes through Utils.EscapeSqLiteSpecialCharacters before
			// FromSqlRaw, and the values travel separately in Parameters. Ordering comes from the
			// built SQL, since no OrderBy is added here.
			return dbContext.Set<TEntity>()
				.FromSqlRaw(Utils.EscapeSqLiteSpecialCharacters(paginationQueryString.QueryString), paginationQueryString.Parameters)
				.AsNoTracking()
				.AsAsyncEnumerable()
				.Select(ConvertToModelWithBindings, cancellationToken);
		}

		public Task<TModel?> GetByIndexAsync(PageRequest pageRequest, int index, CancellationToken cancellationToken = default)
		{
			// Only the request is checked at this point; the index goes on unchecked to WithIndex.
			if (pageRequest == null) throw Exceptions.ArgumentNull(nameof(pageRequest));

			
			return GetByIndexCoreAsync(pageRequest, index, cancellationToken);
		}

		/// <summary>
		/// Builds a request narrowed to one index and expects at most one row; SingleOrDefaultAsync
		/// returns null when the index yields zero rows and throws when it yields several.
		/// </summary>
		private async Task<TModel?> GetByIndexCoreAsync(PageRequest pageRequest, int index, CancellationToken cancellationToken)
		{
			PageRequest modifiedPageRequest = pageRequest.WithIndex(index);
			TModel? pageModel = await GetByPageCoreAsync(modifiedPageRequest, cancellationToken).SingleOrDefaultAsync(cancellationToken).ConfigureAwait(false);

			return pageModel;
		}

		public virtual Task<int?> GetIndexByIdAsync(PageRequest pageRequest, Guid id, CancellationToken cancellationToken = default)
		{
			if (pageRequest == null) throw Exceptions.ArgumentNull(nameof(pageRequest));
			// Both checks run at call time. An empty Guid is rejected just as in GetByIdAsync.
			if (id == Guid.Empty) throw Exceptions.ArgumentCannotBeEmpty(nameof(id));
			
			return GetIndexByIdCoreAsync(pageRequest, id, cancellationToken);
		}
		#endregion

		#region Helper methods
		/// <summary>
		/// Returning false makes ConvertToModelWithBindings skip binding setup for every model this
		/// repository reads.
		/// </summary>
		protected virtual bool IsBindingTarget => true;

		/// <summary>
		/// Override this method if your entity parent column naming is not "ParentId".
		/// </summary>
		protected virtual string ParentIdColumnName => "ParentId";

		/// <summary>
		/// Override this method if your entity parent order column naming is other than "Order" e.g 'ParentOrder'.
		/// Providing null value will result in default Order naming.
		/// </summary>
		protected virtual string? ParentOrderColumnName => null;

		protected abstract Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<TModel> models, CancellationToken cancellationToken);
		protected abstract Task<TEntity> PrepareModelsAndChangesForAddAsync(TModel model, AddOperationOptions? operationOptions, ExistingEntityInfo existingEntityInfo, ChangeResult<TModel> results, CancellationToken cancellationToken);
		protected abstract ChangeInfo CreateChangeInfo(TModel model);
		protected abstract Task<TEntity> PrepareModelsAndChangesForUpdateAsync(TModel model, TEntity entity, AddOperationOptions? operationOptions,
			UpdateEntityInfo<TEntity> existingEntityInfo, ChangeResult<TModel> patchResult, CancellationToken cancellationToken);
		protected abstract Task<TEntity> PrepareModelsAndPatchResultsAsync(TEntity entity, TModel model, PatchEntityInfo<TEntity, TModel> existingEntityInfo, IPatch<TModel> patch, ChangeResult<TModel> patchResults);

		protected abstract IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<TEntity> deleteQuery);

		/// <summary>
		/// Called for every entity read through ConvertToModelWithBindings. If it returns a
		/// PropertyObject, that same instance then receives bindings.
		/// </summary>
		protected abstract TModel ConvertToModel(TEntity entity);

		protected abstract TEntity ConvertToEntity(TModel model);

		/// <summary>
		/// Each caller disposes the returned context when its read ends, so every call must hand
		/// out a context the caller can own. It serves SQL-storage reads by id and filter, counts
		/// with DoNotUseView and GetAllCountAsync.
		/// </summary>
		protected abstract DbContextBase CreateDbContext();
		#endregion
	}
}
