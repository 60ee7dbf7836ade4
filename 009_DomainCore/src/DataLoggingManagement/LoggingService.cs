using Bellero.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.BindingSystem;
using Bellero.Shared.Extensions;
using Domain.Core.ImportExport;
using Domain.Core.ValidationSystem;
using Domain.Core.DataLoggingManagement.ImportExport;
using Domain.Core.PropertySystem;
using System.Linq.Expressions;

namespace Domain.Core.DataLoggingManagement
{
    /// <summary>
    /// Service for managing <see cref="AllDataLogging" />.
    /// </summary>
    internal partial class LoggingService : VirtualizedServiceBase, ILoggingService, IBindingListener
    {
        private readonly IInMemoryObjectStoreFactory _objectStoreFactory;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingService" /> class.
        /// </summary>
        /// <param name="serviceDependencies">Service dependencies.</param>
        /// <param name="objectStoreFactory">In memory object store.</param>
        /// <exception cref="ArgumentNullException"><paramref name="objectStoreFactory" /> is null.</exception>
        public LoggingService(IServiceDependencies serviceDependencies, IInMemoryObjectStoreFactory objectStoreFactory)
            : base(null, new LoggingRepositoryFactory(serviceDependencies.ServiceProvider), serviceDependencies)
        {
            // The object store factory is required, because the built-in configuration object is
            // read and patched only through it.
            _objectStoreFactory = objectStoreFactory ?? throw new ArgumentNullException(nameof(objectStoreFactory));
        }

        #endregion
        #region Methods

        /// <summary>
        /// Gets all the logging (configuration).
        /// </summary>
        /// <param name="cancellationToken">The <see cref="CancellationToken" /> to monitor for cancellation requests.</param>
        /// <returns><see cref="AllDataLogging" /></returns>
        public Task<AllDataLogging> GetAllLoggingAsync(CancellationToken cancellationToken = default)
        {
            // Call async method in object store
            return GetCommonObjectStore().GetAllLoggingAsync(cancellationToken);
        }

        /// <summary>
        /// Gets an item of type <typeparamref name="TModel"/> with the specified <paramref name="id"/>.
        /// Derived services should override this method to implement custom logic.
        /// </summary>
        /// <typeparam name="TModel">The type of the item to fetch.</typeparam>
        /// <param name="id">The id of the item to fetch.</param>
        /// <param name="options">Options to configure the get operation.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken" /> to monitor for cancellation requests.</param>
        /// <returns>An item with the specified <paramref name="id" /> or <c>null if the item is not found.</c></returns>
        protected override Task<TModel> GetByIdOverrideAsync<TModel>(Guid id, GetOptions options, CancellationToken cancellationToken)
        {
            // The built-in AllDataLogging configuration lives in the in-memory object store and
            // not in the repository. Only that type is routed away from the base storage path.
            if (!IsStaticObject<TModel>())
            {
                return base.GetByIdOverrideAsync<TModel>(id, options, cancellationToken);
            }

            // A match by id still goes through the filter, so a different id gives null and not
            // some other object.
            return GetStaticObjectAsync<TModel>(model => model.Cast<IUniqueModel>().UniqueId == id, cancellationToken);
        }

        /// <summary>
        /// Gets the items of type <typeparamref name="TModel"/> with the specified <paramref name="ids"/>.
        /// Derived services should override this method to implement custom logic.
        /// </summary>
        /// <typeparam name="TModel">The type of the item to fetch.</typeparam>
        /// <param name="ids">The ids of the items to fetch.</param>
        /// <param name="options">Options to configure the get operation.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken" /> to monitor for cancellation requests.</param>
        /// <returns>The items with the specified <paramref name="ids" /> found in the system.</returns>
        protected override IAsyncEnumerable<TModel> GetByIdsOverrideAsync<TModel>(ICollection<Guid> ids, GetOptions options, CancellationToken cancellationToken)
        {
            if (!IsStaticObject<TModel>())
            {
                return base.GetByIdsOverrideAsync<TModel>(ids, options, cancellationToken);
            }

            return GetStaticObjectByIdsAsync<TModel>(ids, cancellationToken);
        }

        private async IAsyncEnumerable<TModel> GetStaticObjectByIdsAsync<TModel>(ICollection<Guid> ids, [EnumeratorCancellation] CancellationToken cancellationToken) where TModel : class
        {
            // Check filter
            var model = await GetStaticObjectAsync<TModel>(m => ids?.Contains(m.Cast<IUniqueModel>().UniqueId) ?? true, cancellationToken).ConfigureAwait(false);
            if (model != null)
            {
                yield return model;
            }
        }

        /// <summary>
        /// Gets the items of type <typeparamref name="TModel"/> with the specified <paramref name="fullNames"/>.
        /// </summary>
        /// <typeparam name="TModel">The type of the item to fetch.</typeparam>
        /// <param name="fullNames">The names of the items to fetch.</param>
        /// <param name="options">Options to configure the get operation.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken" /> to monitor for cancellation requests.</param>
        /// <returns>The items with the specified <paramref name="fullNames" /> found in the system.</returns>
        protected override IAsyncEnumerable<TModel> GetByNamesOverrideAsync<TModel>(ICollection<string> fullNames, GetOptions options, CancellationToken cancellationToken = default)
        {
            if (!IsStaticObject<TModel>())
            {
                return base.GetByNamesOverrideAsync<TModel>(fullNames, options, cancellationToken);
            }

            return GetStaticObjectByNameAsync<TModel>(fullNames, cancellationToken);
        }

        private async IAsyncEnumerable<TModel> GetStaticObjectByNameAsync<TModel>(ICollection<string> fullNames, [EnumeratorCancellation] CancellationToken cancellationToken) where TModel : class
        {
            // Check filter
            var model = await GetStaticObjectAsync<TModel>(m => fullNames.Contains(m.Cast<PropertyObject>().Name), cancellationToken).ConfigureAwait(false);
            if (model != null)
            {
                yield return model;
            }
        }

        /// <summary>
        /// Gets the items of type <typeparamref name="TModel"/> with the specified search predicate.
        /// </summary>
        /// <typeparam name="TModel">The type of the items to fetch.</typeparam>
        /// <param name="predicate">The filter predicate. If NULL, all the items of the type are returned.</param>
        /// <param name="options">Options to configure the get operation.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken" /> to monitor for cancellation requests.</param>
        /// <returns>The items including the collection matching the search criteria.</returns>
        protected override IAsyncEnumerable<TModel> GetByFilterOverrideAsync<TModel>(Expression<Func<TModel, bool>> predicate, GetOptions options, CancellationToken cancellationToken)
        {
            if (!IsStaticObject<TModel>())
            {
                return base.GetByFilterOverrideAsync<TModel>(predicate, options, cancellationToken);
            }

            return GetStaticObjectByFilterAsync<TModel>(predicate, cancellationToken);
        }

        private async IAsyncEnumerable<TModel> GetStaticObjectByFilterAsync<TModel>(Expression<Func<TModel, bool>> predicate, [EnumeratorCancellation] CancellationToken cancellationToken) where TModel : class
        {
            // Check filter
            var model = await GetStaticObjectAsync<TModel>(m => predicate == null || predicate.Compile().Invoke(m), cancellationToken).ConfigureAwait(false);
            if (model != null)
            {
                yield return model;
            }
        }

        /// <summary>
        /// Gets the metadata on the source objects. These source objects are objects from which the binding values are fetched / set.
        /// </summary>
        /// <typeparam name="TModel">The type of the model the by which the objects are bound.</typeparam>
        /// <param name="objectIds">List of IDs of the bound objects.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Key - object id; Value - source object metadata.</returns>
        protected override Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync<TModel>(ICollection<Guid> objectIds, CancellationToken cancellationToken)
        {
            // Delegate to the regular get method if object type is not static
            if (!IsStaticObject<TModel>())
            {
                return base.GetSourceMetadataOverrideAsync<TModel>(objectIds, cancellationToken);
            }

            return GetStaticObjectMetadataAsync<TModel>(objectIds, cancellationToken);
        }

        private async Task<IDictionary<Guid, ObjectMetadata>> GetStaticObjectMetadataAsync<TModel>(ICollection<Guid> objectIds, CancellationToken cancellationToken) where TModel : class
        {
            var metadatas = new Dictionary<Guid, ObjectMetadata>();

            // The metadata is looked up through the same id filter. A missing object or an id that
            // does not match gives an empty dictionary and not an error.
            var model = await GetStaticObjectByIdsAsync<TModel>(objectIds, cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            if (model == null)
            {
                return metadatas;
            }

            // Return the object metadata
            var propertyObject = model.Cast<PropertyObject>();
            // The metadata is keyed by the object's own UniqueId, so the dictionary holds at most
            // one entry.
            var metadata = ObjectMetadata.FromPropertyObject(propertyObject, null);
            metadatas[propertyObject.UniqueId] = metadata;
            return metadatas;
        }

        /// <summary>
        /// Applies the patches to the objects in the database.
        /// </summary>
        /// <typeparam name="TModel">Type of the model.</typeparam>
        /// <param name="patches">List of patches.</param>
        /// <param name="validationContext">Validation context.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Changes that were made while applying the patches.</returns>
        protected override async Task<ChangeInfoCollection> ApplyPatchesOverrideAsync<TModel>(ICollection<IPatch<TModel>> patches, IValidationContext validationContext, CancellationToken cancellationToken)
        {
            if (!IsStaticObject<TModel>())
            {
                return await base.ApplyPatchesOverrideAsync<TModel>(patches, validationContext, cancellationToken).ConfigureAwait(false);
            }

            // Apply patches on object in object store
            var patchResult = await GetCommonObjectStore().ApplyPatches(patches, cancellationToken).ConfigureAwait(false);

            // Perform the post change operations
            await FinalizeChangesAndNotifyAsync(patchResult, ServiceOperationType.Patch, validationContext).ConfigureAwait(false);

            // Only the changes are returned, the same as on the storage path.
            return patchResult.Changes;
        }

        private async Task<TModel> GetStaticObjectAsync<TModel>(Func<TModel, bool> filter, CancellationToken cancellationToken) where TModel : class
        {
            // Get the type of the model
            var modelType = typeof(TModel);

            // Look for the model
            PropertyObject model;
            if (modelType == typeof(AllDataLogging))
            {
                model = await GetAllLoggingAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Not a valid type
                throw new NotSupportedException(ServiceErrorMessages.InvalidType(modelType));
            }

            // Check filter
            var typedModel = model.Cast<TModel>();
            // A model that fails the filter is returned as null before any binding values are
            // filled, so no binding work is spent on it.
            if (filter != null && !filter(typedModel))
            {
                return default(TModel);
            }

            // Fill the binding values
            await FillBindingValues(model, cancellationToken).ConfigureAwait(false);

            // Return content as the requested type
            return typedModel;
        }

        private static bool IsStaticObject<TModel>() => typeof(TModel) == typeof(AllDataLogging);

        private Task FillBindingValues(PropertyObject model, CancellationToken cancellationToken)
        {
            return ServiceHelper.FillBindingValuesAsync(GetBindingService(), model, cancellationToken);
        }

        /// <summary>
        /// Deletes the objects with the specified ids.
        /// Derived services should override this method to implement custom logic.
        /// </summary>
        /// <typeparam name="TModel">The type of items to be deleted.</typeparam>
        /// <param name="ids">The IDs of the items to be deleted.</param>
        /// <param name="validationContext">The validation context.</param>
        /// <param name="deleteOptions">Options to perform the delete operation.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        protected override Task<ChangeResult<TModel>> DeleteByIdsOverrideAsync<TModel>(ICollection<Guid> ids, IValidationContext validationContext, DeleteOperationOption deleteOptions, CancellationToken cancellationToken)
        {
            // Check for static types
            if (IsStaticObject<TModel>())
            {
                // The built-in configuration object cannot be deleted, whatever ids are passed.
                throw Exceptions.NotSupported(ServiceErrorMessages.InvalidType(typeof(TModel)), null);
            }

            return base.DeleteByIdsOverrideAsync<TModel>(ids, validationContext, deleteOptions, cancellationToken);
        }

        /// <summary>
        /// Validates the limits for the objects passed to the add method.
        /// </summary>
        /// <param name="models">The models to be validated.</param>
        /// <param name="operationOptions">Operation options.</param>
        protected override Task ValidateLimitAndPrepareForAddAsync<TModel>(ICollection<TModel> models, AddOperationOptions operationOptions)
        {
            // If limits should be ignored, return
            if (operationOptions?.IgnoreLimits == true)
            {
                return Task.CompletedTask;
            }

            // Check if max limits have been reached
            var type = typeof(TModel);
            // Limits are checked only for groups and records. Every other type is added without a
            // count check.
            if (type == typeof(LoggingGroup))
            {
                // Limit the number of logging groups
                return ValidateLoggingGroupCountAsync(models.Count);
            }
            if (type == typeof(LoggingRecord))
            {
                // Limit the number of logging records
                return ValidateLoggingRecordCountPerGroupAsync(models.OfType<LoggingRecord>());
            }

            // Done
            return Task.CompletedTask;
        }

        private async Task ValidateLoggingRecordCountPerGroupAsync(IEnumerable<LoggingRecord> loggingRecords)
        {
            // Init
            var maxLoggingRecords = ServiceDependencies.Limits.VariablePerLoggingGroup;
            // Incoming records are counted per parent group id. The name is left empty because
            // only the id and the count are used here.
            var groupNameAndCount = new Dictionary<Guid, ChildrenCountInfo>();

            // How many logging records will be on each group?
            foreach (var groupId in loggingRecords.Select(a => a.LoggingGroupId))
            {
                if (!groupNameAndCount.TryGetValue(groupId, out var countInFile))
                {
                    // The first record seen for a group starts its count at 1, and each later one
                    // adds to it.
                    countInFile = new ChildrenCountInfo(groupId, String.Empty, 1);
                    groupNameAndCount.Add(countInFile.ParentId, countInFile);
                }
                else
                {
                    countInFile.ChildrenCount++;
                }
            }

            // How many logging records are already on those groups?
            var repository = this.CreateRepository<LoggingGroup>().Cast<LoggingGroupRepository>();
            // Only groups the repository reports are checked. For each one the stored count is
            // added to the incoming count for that group, so 8 stored plus 3 incoming against a
            // limit of 10 gives 11 and the whole add is rejected.
            await foreach (var countInStore in repository.GetRecordCountByGroupAsync(groupNameAndCount.Keys).ConfigureAwait(false))
            {
                // Is the limit about to be exceeded?
                var countInFile = groupNameAndCount[countInStore.ParentId].ChildrenCount;
                // The check uses ">" and not ">=", so a group may reach exactly the limit but not
                // go past it.
                if (countInStore.ChildrenCount + countInFile > maxLoggingRecords)
                {
                    throw new ApplicationLimitExceededException("APPLICATION_LIMIT_LOGGING_RECORD", maxLoggingRecords);
                }
            }
        }

        private async Task ValidateLoggingGroupCountAsync(int newCount)
        {
            // Validate max loggings
            var maxLoggingGroups = ServiceDependencies.Limits.LoggingGroup;
            // The groups already stored and all the groups in this add are counted together. With
            // 5 stored, 2 new and a limit of 6, the total is 7 and the add fails before anything
            // is written.
            if (await GetAllCountAsync<LoggingGroup>().ConfigureAwait(false) + newCount > maxLoggingGroups)
            {
                throw new ApplicationLimitExceededException("APPLICATION_LIMIT_LOGGING_GROUP", maxLoggingGroups);
            }
        }

        /// <summary>
        /// Exports the objects into a file.
        /// </summary>
        /// <param name="exportParams">Export params.</param>
        /// <param name="progressReporter">Reporter for progress.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Result of the export operation.</returns>
        public Task<ExportResult> ExportAsync(ExportParams exportParams, ProgressReporter progressReporter, CancellationToken cancellationToken = default)
        {
            // A new exporter is created from the service provider for each call, so no exporter
            // state carries over from one export to the next.
            var exporter = ServiceDependencies.ServiceProvider.CreateInstance<LoggingExporter>();
            return exporter.ExportAsync(exportParams, progressReporter, cancellationToken);
        }

        /// <summary>
        /// Imports the objects from a import file.
        /// </summary>
        /// <param name="importParams">Import params.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Result of the import operation.</returns>
        public Task<ImportResult> ImportAsync(ImportParams importParams, CancellationToken cancellationToken = default)
        {
            // A new importer is created for each call, in the same way as the exporter.
            var importer = ServiceDependencies.ServiceProvider.CreateInstance<LoggingImporter>();
            return importer.ImportAsync(importParams, cancellationToken);
        }

        private LoggingCommonObjectStore GetCommonObjectStore()
        {
            // A new store wrapper is made on every call. It is built from the shared factory and
            // the current store info, so no store state is kept in this service.
            return new LoggingCommonObjectStore(_objectStoreFactory, StoreInfo);
        }

        Task IBindingListener.NotifyBindingChangesAsync(BindingChanges bindingChanges)
        {
            // The null check runs here, before the async part starts, so a null argument throws at
            // once and is not stored in the returned task.
            if (bindingChanges == null)
            {
                throw new ArgumentNullException(nameof(bindingChanges));
            }

            return NotifyBindingChangesCoreAsync(bindingChanges);
        }

        private async Task NotifyBindingChangesCoreAsync(BindingChanges bindingChanges)
        {
            // When this method is invoked when adding objects, ignore since the server will update the client when the previous server validation is done
            if (bindingChanges.Options is SetBindingOptions options && options.IsCalledViaAddObjectOperation)
            {
                return;
            }

            // Get the bindings targeted at the objects in this service
            var bindings = bindingChanges.GetBindings(ObjectType.LoggingRecord);
            // When none of the bindings target logging records, there is no group count to
            // refresh.
            if (!bindings.Any())
            {
                // No bindings
                return;
            }

            // Group by parent objects
            var parentIds = new HashSet<Guid>();
            var changes = CreateChanges();
            foreach (var targetParticipant in bindings.Select(b => b.BindingTarget))
            {
                // New parent?
                var loggingGroupId = targetParticipant.ParentIds[0];
                // Several records can share one group. The set makes each group get only one
                // change entry, so its count is recomputed once per notification and not once per
                // binding.
                if (parentIds.Add(loggingGroupId))
                {
                    // Add a change for each parent location
                    var loggingGroupFullName = targetParticipant.ObjectFullName.SplitObjectNames()[0];
                    var changeInfo = new ChangeInfo(ObjectType.LoggingGroup, loggingGroupId, loggingGroupFullName);
                    // Only the record count property is marked as changed. This makes the binding
                    // service refresh just that derived value on the group.
                    changeInfo.PropertyFullNames.Add(nameof(LoggingGroup.LoggingRecordCount));
                    changes.Add(ChangeType.PropertyChanged, changeInfo);
                }
            }

            // Check if there are any object to check to update
            if (!changes.Any())
            {
                return;
            }

            // Update the bindings and notify the UI
            var bindingChangeResult = await GetBindingService().UpdateBindingsAsync(changes, bindingChanges.ValidationContext).ConfigureAwait(false);
            // Each changed set is cached in the validation context before it is validated. This
            // lets validation see the updated objects without reading them again.
            foreach (ChangeInfoCollection changeInfoCollection in bindingChangeResult)
            {
                bindingChanges.ValidationContext.Cache.RequestToCacheChangedObjects(changeInfoCollection);
                await ValidateAsync(changeInfoCollection, bindingChanges.ValidationContext).ConfigureAwait(false);
            }
        }
        #endregion
    }
}
