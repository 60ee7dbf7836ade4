using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Validation data provider service implementation.
    /// </summary>
    /// <seealso cref="IValidationDataProviderService" />
    internal sealed class ValidationDataProviderService : IValidationDataProviderService, IPagedDataProviderService
    {
        private const string ValidationDbName = "Validations.db";

        private readonly IAppEnvService _appEnvService;
        private readonly IDomainServiceProvider _serviceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationDataProviderService"/> class.
        /// </summary>
        /// <param name="appEnvService">The application env service.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <exception cref="ArgumentNullException">
        /// appEnvService
        /// or
        /// serviceProvider
        /// </exception>
        public ValidationDataProviderService(IAppEnvService appEnvService, IDomainServiceProvider serviceProvider)
        {
            _appEnvService = appEnvService ?? throw Exceptions.ArgumentNull(nameof(appEnvService));
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        /// <summary>
        /// Gets the validation data by object unique id.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <param name="storeInfo">The store information.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>An asynchronous task returning <see cref="ValidationModelCollection"/> containing the validation data.</returns>
        public async Task<ValidationModelCollection> GetValidationDataByObjectIdAsync(
            Guid objectId,
            StoreInfo storeInfo,
            CancellationToken cancellationToken = default)
        {
            var dbContext = CreateDbContext(storeInfo);
            await using var disposableDbContext = dbContext.ConfigureAwait(false);

            // Execute query
            var data = new ValidationModelCollection(objectId);
            // No ordering is applied, so the models are added in the order the database returns
            // them.
            await dbContext.Validations
                .AsNoTracking()
                .Where(v => v.ObjectUniqueId == objectId)
                .ForEachAsync(
                    (e) =>
                    {
                        var model = CreateModelFromEntity(e);
                        // CreateModelFromEntity already copies ErrorMessageKey, so this assignment
                        // repeats the same value.
                        model.ErrorMessageKey = e.ErrorMessageKey;
                        data.Add(model);
                    },
                    cancellationToken)
                .ConfigureAwait(false);

            return data;
        }

        /// <summary>
        /// Gets the validation data by object unique ids.
        /// </summary>
        /// <param name="objectIds">The object ids.</param>
        /// <param name="storeInfo">The store information.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>An asynchronous task returning <see cref="ObjectValidationModelCollection"/> contains the validation data grouped by object identifier.</returns>
        public async Task<ObjectValidationModelCollection> GetValidationDataByObjectIdsAsync(
            ICollection<Guid> objectIds,
            StoreInfo storeInfo,
            CancellationToken cancellationToken = default)
        {
            var dbContext = CreateDbContext(storeInfo);
            await using var disposableDbContext = dbContext.ConfigureAwait(false);

            // Execute query
            var data = new ObjectValidationModelCollection();
            await dbContext.Validations
                .AsNoTracking()
                .Where(v => v.ObjectUniqueId != null && objectIds.Contains(v.ObjectUniqueId.Value))
                .ForEachAsync(
                    (e) =>
                    {
                        var model = CreateModelFromEntity(e);
                        model.ErrorMessageKey = e.ErrorMessageKey;

                        // Rows for one object can come in any order, so the group is looked up and
                        // created the first time an object id is seen. This keeps one collection
                        // per object id.
                        if (!data.TryGetValue(e.ObjectUniqueId!.Value, out var group))
                        {
                            group = new ValidationModelCollection(e.ObjectUniqueId.Value);
                            data.Add(group);
                        }

                        group.Add(model);
                    },
                    cancellationToken)
                .ConfigureAwait(false);

            return data;
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <param name="storeInfo">The store information.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>An asynchronous task returning the number of validations matches the specified predicate.</returns>
        /// <exception cref="ArgumentNullException">storeInfo</exception>
        public Task<int> GetCountAsync(
            Expression<Func<ValidationModel, bool>> predicate,
            StoreInfo storeInfo,
            CancellationToken cancellationToken = default)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            // The null check sits in this non-async wrapper so that ArgumentNullException is
            // thrown at the call and is not stored in the returned task.
            return GetCountCoreAsync(predicate, storeInfo, cancellationToken);
        }

        /// <summary>
        /// A null predicate counts every row. Otherwise the model predicate is translated into an
        /// entity predicate so that it can run in SQL.
        /// </summary>
        private async Task<int> GetCountCoreAsync<TModel>(
            Expression<Func<TModel, bool>>? predicate,
            StoreInfo? storeInfo,
            CancellationToken cancellationToken)
        {
            var dbContext = CreateDbContext(storeInfo);
            await using var disposableDbContext = dbContext.ConfigureAwait(false);
            var validations = dbContext.Validations.AsNoTracking();

            if (predicate is null)
            {
                return await validations.CountAsync(cancellationToken).ConfigureAwait(false);
            }

            var translatedPredicate = predicate.Translate<TModel, ValidationEntity, bool>();
            return await validations.CountAsync(translatedPredicate, cancellationToken).ConfigureAwait(false);
        }

        #region IPagintedDataProviderService

        /// <summary>
        /// Gets the page data.
        /// </summary>
        /// <param name="pageRequest">The page request.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>An asynchronous stream containing all validations mathces with specified page request.</returns>
        /// <exception cref="ArgumentNullException">
        /// pageRequest
        /// </exception>
        /// <exception cref="System.NotSupportedException">TModel must be ValidationModel.</exception>
        async IAsyncEnumerable<TModel> IPagedDataProviderService.GetByPageAsync<TModel>(
            PageRequest pageRequest,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Only ValidationModel is supported, because the query reads the validation view
            // entity and the mapper produces ValidationModel. Because this is an async iterator,
            // these checks run on the first MoveNextAsync and not when the method is called.
            if (typeof(TModel) != typeof(ValidationModel))
            {
                throw Exceptions.NotSupported("TModel must be ValidationModel.");
            }

            if (pageRequest == null)
            {
                throw Exceptions.ArgumentNull(nameof(pageRequest));
            }

            // No store info is passed, so this reads the default project-level database and not a
            // per-store one.
            var dbContext = CreateDbContext();
            // The formatter context is created before the context's await-using declaration, so it
            // is disposed after the database context. It needs an open project and throws
            // InvalidOperationException from GetProjectStoreInfo when none is open, even though
            // the query itself runs against the default database.
            using var _ = await InitializeValidationDataFormatterContextAsync(dbContext).ConfigureAwait(false);

            await using var disposableDbContext = dbContext.ConfigureAwait(false);
            var query = new PaginationQueryBuilder<ValidationViewEntity>(dbContext)
                .WithDefaultOrder(nameof(ValidationViewEntity.ErrorLevel))
                .WithSearchProperty(nameof(ValidationViewEntity.ErrorMessageKey))
                .WithSearchProperty(nameof(ValidationViewEntity.LocalizedPropertyName))
                .WithSearchProperty(nameof(ValidationViewEntity.ObjectFullName))
                .WithSearchProperty(nameof(ValidationViewEntity.ObjectType))
                .WithPageRequest(pageRequest)
                .BuildPaginationQuery();

            // Special characters in the raw SQL are escaped before execution, while the values
            // travel as parameters.
            await foreach (var entity in dbContext.Set<ValidationViewEntity>()
                .FromSqlRaw(query.QueryString.EscapeSqLiteSpecialCharacters(), query.Parameters)
                .AsNoTracking()
                .AsAsyncEnumerable()
                .WithCancellation(cancellationToken)
                .ConfigureAwait(false))
            {
                // The cast is valid because TModel was checked to be ValidationModel above.
                yield return CreateModelFromEntity(entity).Cast<TModel>();
            }
        }

        /// <summary>
        /// Gets the page data.
        /// </summary>
        /// <param name="pageRequest">The page request.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>An asynchronous stream containing all validations mathces with specified page request.</returns>
        public IAsyncEnumerable<ValidationModel> GetByPageAsync(
            PageRequest pageRequest,
            CancellationToken cancellationToken = default)
        {
            return ((IPagedDataProviderService)this).GetByPageAsync<ValidationModel>(pageRequest, cancellationToken);
        }

        /// <summary>
        /// Gets the number of validations matches the specified predicate.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// An asynchronous task returning the number of validations matches the specified predicate.
        /// </returns>
        /// <exception cref="System.NotSupportedException">TModel must be ValidationModel.</exception>
        /// <exception cref="ArgumentNullException">
        /// predicate
        /// </exception>
        async Task<int> IPagedDataProviderService.GetCountAsync<TModel>(
            Expression<Func<TModel, bool>>? predicate,
            CancellationToken cancellationToken)
        {
            if (typeof(TModel) != typeof(ValidationModel))
            {
                throw Exceptions.NotSupported("TModel must be ValidationModel.");
            }

            // This explicit implementation rejects a null predicate, whereas the private core
            // count method treats null as count-all.
            if (predicate == null)
            {
                throw Exceptions.ArgumentNull(nameof(predicate));
            }

            var dbContext = CreateDbContext();
            await using var disposableDbContext = dbContext.ConfigureAwait(false);
            var validationModelPredicate = predicate.Translate<TModel, ValidationEntity, bool>();

            var result = await dbContext.Validations
                .AsNoTracking()
                .CountAsync(validationModelPredicate, cancellationToken)
                .ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Gets the number of validations matches the specified predicate.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// An asynchronous task returning the number of validations matches the specified predicate.
        /// </returns>
        public Task<int> GetCountAsync(Expression<Func<ValidationModel, bool>>? predicate, CancellationToken cancellationToken = default)
        {
            return ((IPagedDataProviderService)this).GetCountAsync(predicate, cancellationToken);
        }

        /// <summary>
        /// Gets the count of all records.
        /// </summary>
        /// <returns>An asynchronous task returning the count of all records available with respect to the current page request.</returns>
        Task<int> IPagedDataProviderService.GetAllCountAsync<TModel>(CancellationToken cancellationToken)
        {
            if (typeof(TModel) != typeof(ValidationModel))
            {
                throw Exceptions.NotSupported("TModel must be ValidationModel.");
            }

            // The type check throws synchronously; the count then runs on the default database.
            return GetAllCountAsync(cancellationToken);
        }

        /// <summary>
        /// Gets the count of all records.
        /// </summary>
        /// <returns>
        /// An asynchronous task returning the count of all records available with respect to the current page request.
        /// </returns>
        public async Task<int> GetAllCountAsync(CancellationToken cancellationToken = default)
        {
            var dbContext = CreateDbContext();
            await using var disposableDbContext = dbContext.ConfigureAwait(false);

            var validations = await dbContext.Validations
                .AsNoTracking()
                .CountAsync(cancellationToken)
                .ConfigureAwait(false);

            return validations;
        }

        /// <summary>
        /// Gets the count of unique items in grouped by <see cref="ErrorLevel"/>.
        /// </summary>
        /// <returns>An asynchronous task returning the distinct count of items in underlying store grouped by <see cref="ErrorLevel"/>.</returns>
        public async Task<IDictionary<ErrorLevel, int>> GetCountsByErrorTypeAsync(CancellationToken cancellationToken = default)
        {
            var dbContext = CreateDbContext();
            await using var disposableDbContext = dbContext.ConfigureAwait(false);

            // Every ErrorLevel value is seeded with zero so that levels with no findings still
            // appear in the result. The grouped counts then overwrite those seeds.
            var errorTypes = ((IEnumerable<ErrorLevel>)Enum.GetValues(typeof(ErrorLevel)))
                .Distinct()
                .ToDictionary(e => e, _ => 0);

            await dbContext.Validations
                .AsNoTracking()
                .GroupBy(v => v.ErrorLevel)
                .Select(g => new { Type = g.Key, Count = g.Count() })
                .ForEachAsync(v => errorTypes[v.Type] = v.Count, cancellationToken)
                .ConfigureAwait(false);

            return errorTypes;
        }

        /// <summary>
        /// Gets the count of filtered records.
        /// </summary>
        /// <param name="filters">The properties filters for filtering.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>An asynchronous task returning number of records after filtering all record with respect to current page request.</returns>
        /// <exception cref="System.NotSupportedException">TModel must be ValidationModel.</exception>
        Task<int> IPagedDataProviderService.GetCountForPagingAsync<TModel>(PageFilters filters, CancellationToken cancellationToken)
        {
            if (typeof(TModel) != typeof(ValidationModel))
            {
                throw Exceptions.NotSupported("TModel must be ValidationModel.");
            }

            return GetCountForPagingAsync(filters, cancellationToken);
        }

        /// <summary>
        /// Gets the count of filtered records.
        /// </summary>
        /// <param name="filters">The properties filters for filtering.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>An asynchronous task returning number of records after filtering all record with respect to current page request.</returns>
        public async Task<int> GetCountForPagingAsync(PageFilters filters, CancellationToken cancellationToken = default)
        {
            var dbContext = CreateDbContext();
            // The count query is built over the same view and search properties as the paged
            // query, so the total matches the rows the pages return.
            using var _ = await InitializeValidationDataFormatterContextAsync(dbContext).ConfigureAwait(false);

            await using var disposableDbContext = dbContext.ConfigureAwait(false);
            var query = new PaginationQueryBuilder<ValidationViewEntity>(dbContext)
                .WithDefaultOrder(nameof(ValidationViewEntity.ErrorLevel))
                .WithSearchProperty(nameof(ValidationViewEntity.ErrorMessageKey))
                .WithSearchProperty(nameof(ValidationViewEntity.LocalizedPropertyName))
                .WithSearchProperty(nameof(ValidationViewEntity.ObjectFullName))
                .WithSearchProperty(nameof(ValidationViewEntity.ObjectType))
                .WithFilters(filters)
                .BuildCountQuery();

            // ContinueWith runs only after the scalar query finishes, so cancellation is observed
            // there and not during the query. t.Result rethrows a query failure wrapped in an
            // AggregateException. The scalar is converted with the invariant culture because
            // SQLite may return it as a long or another numeric type.
            return await dbContext.ExecuteScalarAsync(query.QueryString, query.Parameters)
                .ContinueWith(t =>
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        return Convert.ToInt32(t.Result, CultureInfo.InvariantCulture);
                    },
                    cancellationToken)
                .ConfigureAwait(false);
        }

        private Task<IDisposable> InitializeValidationDataFormatterContextAsync(ValidationDbContext dbContext)
        {
            return ValidationDataFormatterContext.InitializeCurrentContextAsync(GetProjectStoreInfo(), _serviceProvider, dbContext);
        }

        /// <summary>
        /// Gets the page data by index.
        /// </summary>
        /// <param name="pageRequest">The page request.</param>
        /// <param name="index"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>
        /// An asynchronous task returning the data in specified page.
        /// </returns>
        /// <exception cref="System.NotSupportedException"></exception>
        Task<TModel> IPagedDataProviderService.GetByIndexAsync<TModel>(
            PageRequest? pageRequest,
            int index,
            CancellationToken cancellationToken)
        {
            // Random access by index is not supported by this provider; callers must page through
            // GetByPageAsync instead.
            throw Exceptions.NotSupported(nameof(GetIndicesByIdsAsync));
        }

        /// <summary>
        /// Gets the page data index.
        /// </summary>
        /// <param name="pageRequest">The page request.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>An asynchronous task returning index of item with specified id in underlying store.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        Task<int?> IPagedDataProviderService.GetIndexByIdAsync<TModel>(
            PageRequest? pageRequest,
            Guid id,
            CancellationToken cancellationToken)
        {
            throw Exceptions.NotSupported(nameof(IPagedDataProviderService.GetIndexByIdAsync));
        }

        /// <summary>
        /// Gets the page data indices.
        /// </summary>
        /// <param name="pageRequest">The page request.</param>
        /// <param name="ids">The identifier.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>An asynchronous task returning the indices of specified identifiers in underlying page data.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public IAsyncEnumerable<IndexIdPair> GetIndicesByIdsAsync<TModel>(
            PageRequest pageRequest,
            ICollection<Guid> ids,
            CancellationToken cancellationToken = default) where TModel : class
        {
            throw Exceptions.NotSupported(nameof(GetIndicesByIdsAsync));
        }

        /// <summary>
        /// Gets the distinct property values associated with columns in the specified page.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="filters"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>An asynchronous stream returning unique values of the specified property.</returns>
        /// <exception cref="ArgumentNullException">
        /// propertyName
        /// </exception>
        IAsyncEnumerable<object?> IPagedDataProviderService.GetPropertyValuesAsync<TModel>(
            string propertyName,
            PageFilters? filters,
            CancellationToken cancellationToken)
        {
            // These checks run eagerly in this non-iterator wrapper, so bad arguments throw at the
            // call instead of on the first enumeration.
            if (typeof(TModel) != typeof(ValidationModel))
            {
                throw Exceptions.NotSupported("TModel must be ValidationModel.");
            }

            if (propertyName == null)
            {
                throw Exceptions.ArgumentNull(nameof(propertyName));
            }

            return GetPropertyValuesCoreAsync(propertyName, filters, cancellationToken);
        }

        private async IAsyncEnumerable<object?> GetPropertyValuesCoreAsync(
            string propertyName,
            PageFilters? filters,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var dbContext = CreateDbContext();
            using var _ = await InitializeValidationDataFormatterContextAsync(dbContext).ConfigureAwait(false);

            await using var disposableDbContext = dbContext.ConfigureAwait(false);

            // Build a pagination request
            var pageRequest = new PageRequest(
                0,
                0,
                new List<SortDescription>
                {
                    new SortDescription(propertyName, SortDirection.Ascending)
                },
                filters);

            // Build a query
            var query = new PaginationQueryBuilder<ValidationViewEntity>(dbContext)
                .WithDefaultOrder(nameof(ValidationViewEntity.ErrorLevel))
                .WithSearchProperty(nameof(ValidationViewEntity.ErrorMessageKey))
                .WithSearchProperty(nameof(ValidationViewEntity.LocalizedPropertyName))
                .WithSearchProperty(nameof(ValidationViewEntity.ObjectFullName))
                .WithSearchProperty(nameof(ValidationViewEntity.ObjectType))
                .WithPageRequest(pageRequest)
                .IncludeProperties(new[] { propertyName })
                .BuildPaginationQuery();

            // Execute query
            await foreach (var value in dbContext.Set<ValidationViewEntity>()
                .FromSqlRaw(query.QueryString.EscapeSqLiteSpecialCharacters(), query.Parameters)
                .SelectDynamic(propertyName)
                .Distinct()
                .AsNoTracking()
                .AsAsyncEnumerable()
                .WithCancellation(cancellationToken)
                .ConfigureAwait(false))
            {
                yield return value;
            }
        }
        #endregion

        /// <summary>
        /// Gets the selected project information.
        /// </summary>
        /// <returns>Selected project information.</returns>
        /// <exception cref="InvalidOperationException">Project not opened.</exception>
        private StoreInfo GetProjectStoreInfo()
        {
            // The project store is built from the currently open project; it throws
            // InvalidOperationException when no project is open.
            return new StoreInfo
            {
                StoreId = _appEnvService.CurrentProjectId ??
                          throw Exceptions.InvalidOperation("Project not opened"),
                StoreType = StoreType.Project
            };
        }

        private ValidationDbContext CreateDbContext(StoreInfo? storeInfo = null)
        {
            // Read where ValidationRepository writes: a null storeInfo, or a store type other than
            // PCO or ACO (the project's own), falls back to the database directly under the
            // project temp path without a store id folder. The paged, count and property value
            // members all rely on this default.
            var databasePath = storeInfo?.StoreType switch
            {
                StoreType.PCO => Path.Combine(_appEnvService.ProjectTempPath,
                    storeInfo.StoreId.ToString(), ValidationDbName),
                StoreType.ACO => Path.Combine(_appEnvService.ACOTempPath,
                    storeInfo.StoreId.ToString(), ValidationDbName),
                _ => Path.Combine(_appEnvService.ProjectTempPath, ValidationDbName)
            };

            // Tracking, lazy loading and change detection are turned off because this service only
            // reads; the per-query AsNoTracking calls repeat the same intent.
            return new ValidationDbContext(databasePath)
            {
                ChangeTracker =
                {
                    LazyLoadingEnabled = false,
                    AutoDetectChangesEnabled = false,
                    QueryTrackingBehavior = QueryTrackingBehavior.NoTracking
                }
            };
        }

        /// <summary>
        /// Maps a raw validation row; the name is copied unformatted and view-only fields are left
        /// at their defaults.
        /// </summary>
        private static ValidationModel CreateModelFromEntity(ValidationEntity entity)
        {
            var model = new ValidationModel
            {
                ObjectUniqueId = entity.ObjectUniqueId,
                ObjectFullName = entity.ObjectFullName,
                UniqueId = entity.Id,
                PropertyFullName = entity.PropertyFullName,
                ObjectType = entity.ObjectType,
                Subtype = entity.Subtype,
                ErrorLevel = entity.ErrorLevel,
                ErrorMessageKey = entity.ErrorMessageKey,
                Metadata = entity.MetaData,
                IsInlineValidation = entity.IsInlineValidation,
                ParentIds = entity.ParentIds.ConvertStringToIds()
            };

            return model;
        }

        /// <summary>
        /// Maps a view row for display, adding the localized property name, source type, script
        /// index and a formatted object name.
        /// </summary>
        private static ValidationModel CreateModelFromEntity(ValidationViewEntity entity)
        {
            var model = new ValidationModel
            {
                ObjectUniqueId = entity.ObjectUniqueId,
                ObjectFullName = FormatObjectName(entity),
                UniqueId = entity.Id,
                PropertyFullName = entity.PropertyFullName,
                ObjectType = entity.ObjectType,
                Subtype = entity.Subtype,
                ErrorLevel = entity.ErrorLevel,
                ErrorMessageKey = entity.ErrorMessageKey,
                Metadata = entity.MetaData,
                IsInlineValidation = entity.IsInlineValidation,
                ParentIds = entity.ParentIds.ConvertStringToIds(),
                LocalizedPropertyName = entity.LocalizedPropertyName,
                SourceObjectType = entity.SourceObjectType,
                ScriptIndex = entity.ScriptIndex,
            };

            return model;
        }

        private static string FormatObjectName(ValidationViewEntity entity)
        {
            // Appends a localized section index to the name when a script index is set and the
            // object is a survey script, or is a section while text script mode is off. For
            // example, a section at index 2 outside text script mode gets "SECTION_INDEX"
            // localized with 2 added after a space. Otherwise the stored full name is returned
            // unchanged.
            if (entity is { ObjectType: ObjectType.SurveyScript, ScriptIndex: { } } || entity.ObjectType == ObjectType.ScriptSection && entity.ScriptIndex != null && !ScriptModeConfiguration.IsTextScriptMode)
            {
                // ScriptIndex is known to be non-null here because both branches of the condition
                // require it, so Value does not throw.
                var formattedObjectName = Internals.DbFunctionsExtensions.LocalizeInternal("SECTION_INDEX", entity.ScriptIndex.Value);
                return entity.ObjectFullName + " " + formattedObjectName;
            }

            return entity.ObjectFullName;
        }
    }
}
