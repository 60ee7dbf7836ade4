/*
 * Serves alarm objects and enforces alarm limits on top of a generic virtualized service base.
 * Three types, AllAlarm, SystemErrorGroup and OperationLog, are handled as static objects: every
 * read, metadata and patch override checks IsStaticObject and, for these types, reads or patches
 * the single instance held by a new AlarmCommonObjectStore instead of calling the base
 * implementation. Deleting a static object is rejected. Before adds, group and per-group alarm
 * counts are checked against the configured limits. Binding changes that touch an alarm's
 * VariableName property are turned into Renamed changes and validated.
 */
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.AlarmManagement
{
    /// <summary>
    /// Provides operations for managing Alarms within a specific resource context.
    /// Handles retrieval, patching, deletion and limit validation for Alarm objects.
    /// </summary>
    internal partial class AlarmService : VirtualizedServiceBase, IAlarmService, IBindingListener
    {
        /// <summary>
        /// Keys passed to ApplicationLimitExceededException, telling apart the alarm-group limit
        /// from the alarms-per-group limit.
        /// </summary>
        private const string ApplicationLimitAlarmGroupKey = "APPLICATION_LIMIT_ALARM_GROUP";
        private const string ApplicationLimitAlarmKey = "APPLICATION_LIMIT_ALARM";
        private readonly IInMemoryObjectStoreFactory _objectStoreFactory;

        /// <summary>
        /// A null objectStoreFactory throws at once. The base service receives null as its first
        /// argument and a repository factory built from the dependencies' service provider.
        /// </summary>
        public AlarmService(IServiceDependencies serviceDependencies, IInMemoryObjectStoreFactory objectStoreFactory)
            : base(null, new AlarmRepositoryFactory(serviceDependencies.ServiceProvider), serviceDependencies)
        {
            _objectStoreFactory = objectStoreFactory ?? throw new ArgumentNullException(nameof(objectStoreFactory));
        }

        /// <summary>
        /// Sums come from the concrete group repository, so CreateRepository must return an
        /// AlarmGroupRepository for the cast to succeed.
        /// </summary>
        public Task<double> CalculateAlarmGroupSizeAsync(CancellationToken cancellationToken = default)
        {
            return CreateRepository<AlarmGroup>()
                .Cast<AlarmGroupRepository>()
                .CalculateAlarmGroupSizeAsync(cancellationToken);
        }

        public Task<double> CalculateAlarmSizeAsync(CancellationToken cancellationToken = default)
        {
            return CreateRepository<AlarmObject>()
                .Cast<AlarmRepository>()
                .CalculateAlarmSizeAsync(cancellationToken);
        }

        /// <summary>
        /// Each of these three getters builds a fresh common object store through
        /// GetCommonObjectStore, so no store instance is kept between calls.
        /// </summary>
        public Task<AllAlarm> GetAllAlarmAsync(CancellationToken cancellationToken = default)
            => GetCommonObjectStore().GetAllAlarmAsync(cancellationToken);

        public Task<OperationLog> GetOperationLogAsync(CancellationToken cancellationToken = default)
            => GetCommonObjectStore().GetOperationLogAsync(cancellationToken);

        public Task<SystemErrorGroup> GetSystemErrorGroupAsync(CancellationToken cancellationToken = default)
            => GetCommonObjectStore().GetSystemErrorGroupAsync(cancellationToken);

        #region Protected Overrides

        /// <summary>
        /// A static object is matched by comparing its UniqueId with the requested id; the result
        /// is null when the single instance does not match.
        /// </summary>
        protected override Task<TModel> GetByIdOverrideAsync<TModel>(Guid id, GetOptions options, CancellationToken cancellationToken)
        {
            if (!IsStaticObject<TModel>())
            {
                return base.GetByIdOverrideAsync<TModel>(id, options, cancellationToken);
            }

            // The model is cast to IUniqueModel inside the filter, so static types must implement
            // that interface.
            return GetStaticObjectAsync<TModel>(model => model.Cast<IUniqueModel>().UniqueId == id, cancellationToken);
        }

        /// <summary>
        /// For static types the result holds at most one object, because only one instance exists
        /// per type.
        /// </summary>
        protected override IAsyncEnumerable<TModel> GetByIdsOverrideAsync<TModel>(ICollection<Guid> ids, GetOptions options, CancellationToken cancellationToken)
        {
            if (!IsStaticObject<TModel>())
            {
                return base.GetByIdsOverrideAsync<TModel>(ids, options, cancellationToken);
            }

            return GetStaticObjectByIdsAsync<TModel>(ids, cancellationToken);
        }

        /// <summary>
        /// Retrieving a Static object by Ids.
        /// Calling in the Service method that retrieving many Alarm objects - by list of ids.
        /// </summary>
        /// <typeparam name="TModel">Class that represents Alarm.</typeparam>
        /// <param name="ids">List of object ids.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The Alarm objects.</returns>
        private async IAsyncEnumerable<TModel> GetStaticObjectByIdsAsync<TModel>(ICollection<Guid> ids,
            [System.Runtime.CompilerServices.EnumeratorCancellationAttribute] CancellationToken cancellationToken) where TModel : class
        {
            // A null id list matches the instance unconditionally, so all static objects of that
            // type are returned.
            var result = await GetStaticObjectAsync<TModel>(m =>
            {
                if (ids == null) return true;
                var id = m.Cast<IUniqueModel>().UniqueId;
                return ids.Contains(id);
            }, cancellationToken).ConfigureAwait(false);

            // A non-matching instance yields an empty sequence rather than a null element.
            if (result != null)
            {
                yield return result;
            }
        }

        protected override IAsyncEnumerable<TModel> GetByNamesOverrideAsync<TModel>(ICollection<string> fullNames,
            GetOptions options, CancellationToken cancellationToken = default)
        {
            if (!IsStaticObject<TModel>())
            {
                return base.GetByNamesOverrideAsync<TModel>(fullNames, options, cancellationToken);
            }
            return GetStaticObjectByNameAsync<TModel>(fullNames, cancellationToken);
        }

        private async IAsyncEnumerable<TModel> GetStaticObjectByNameAsync<TModel>(
            ICollection<string> fullNames, [System.Runtime.CompilerServices.EnumeratorCancellationAttribute] CancellationToken cancellationToken) where TModel : class
        {
            // Matching uses the object's Name against the list of full names, so the name must be
            // the full name.
            var result = await GetStaticObjectAsync<TModel>(m =>
            {
                var name = m.Cast<PropertyObject>().Name;
                return fullNames.Contains(name);
            }, cancellationToken).ConfigureAwait(false);

            if (result != null)
            {
                yield return result;
            }
        }

        protected override IAsyncEnumerable<TModel> GetByFilterOverrideAsync<TModel>(Expression<Func<TModel, bool>> predicate, GetOptions options, CancellationToken cancellationToken)
        {
            if (!IsStaticObject<TModel>())
            {
                return base.GetByFilterOverrideAsync<TModel>(predicate, options, cancellationToken);
            }
            return GetStaticObjectByFilterAsync(predicate, cancellationToken);
        }

        private async IAsyncEnumerable<TModel> GetStaticObjectByFilterAsync<TModel>(Expression<Func<TModel, bool>> predicate,
            [System.Runtime.CompilerServices.EnumeratorCancellationAttribute] CancellationToken cancellationToken) where TModel : class
        {
            // A null predicate matches everything. The expression is compiled inside the filter,
            // which GetStaticObjectAsync invokes at most once per call.
            var result = await GetStaticObjectAsync<TModel>(
                m => predicate == null || predicate.Compile().Invoke(m), cancellationToken).ConfigureAwait(false);
            if (result != null)
            {
                yield return result;
            }
        }

        /// <summary>
        /// Chooses the store getter by the exact requested type, tests the filter, and fills
        /// binding values only on a match. Any type other than the three static ones throws
        /// NotSupportedException.
        /// </summary>
        private async Task<TModel> GetStaticObjectAsync<TModel>(Func<TModel, bool> filter, CancellationToken cancellationToken)
            where TModel : class
        {
            var modelType = typeof(TModel);
            PropertyObject data;

            if (modelType == typeof(AllAlarm))
            {
                data = await GetAllAlarmAsync(cancellationToken).ConfigureAwait(false);
            }
            else if (modelType == typeof(SystemErrorGroup))
            {
                data = await GetSystemErrorGroupAsync(cancellationToken).ConfigureAwait(false);
            }
            else if (modelType == typeof(OperationLog))
            {
                data = await GetOperationLogAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                throw new NotSupportedException(ServiceErrorMessages.InvalidType(modelType));
            }

            // The filter sees the object before binding values are filled, so predicates on bound
            // properties are evaluated against unfilled values.
            var model = data.Cast<TModel>();
            if (filter != null && !filter(model))
            {
                return null;
            }

            // Binding values are filled on the PropertyObject, and the same instance is returned
            // as the model cast.
            await FillBindingValues(data, cancellationToken).ConfigureAwait(false);
            return model;
        }

        protected override Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync<TModel>(ICollection<Guid> objectIds,
          CancellationToken cancellationToken)
        {
            if (!IsStaticObject<TModel>())
            {
                return base.GetSourceMetadataOverrideAsync<TModel>(objectIds, cancellationToken);
            }

            return GetStaticObjectMetadataAsync<TModel>(objectIds, cancellationToken);
        }

        /// <summary>
        /// Returns an empty dictionary when the static instance does not match the ids; otherwise
        /// one entry keyed by the object's own UniqueId.
        /// </summary>
        private async Task<IDictionary<Guid, ObjectMetadata>> GetStaticObjectMetadataAsync<TModel>(ICollection<Guid> objectIds,
           CancellationToken cancellationToken) where TModel : class
        {
            var result = new Dictionary<Guid, ObjectMetadata>();
            // A null objectIds list matches the instance through GetStaticObjectByIdsAsync, so
            // metadata is still returned.
            var model = await GetStaticObjectByIdsAsync<TModel>(objectIds, cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            if (model == null)
            {
                return result;
            }

            var obj = model.Cast<PropertyObject>();
            result[obj.UniqueId] = ObjectMetadata.FromPropertyObject(obj);
            return result;
        }

        protected override IAsyncEnumerable<TResult> GetByFilterOverrideAsync<TModel, TResult>(Expression<Func<TModel, bool>> predicate,
            Expression<Func<TModel, TResult>> selector, CancellationToken cancellationToken)
        {
            if (!IsStaticObject<TModel>())
            {
                return base.GetByFilterOverrideAsync(predicate, selector, cancellationToken);
            }

            return GetStaticObjectByFilterAsync(predicate, selector, cancellationToken);
        }

        private async IAsyncEnumerable<TResult> GetStaticObjectByFilterAsync<TModel, TResult>(Expression<Func<TModel, bool>> predicate,
        Expression<Func<TModel, TResult>> selector, [System.Runtime.CompilerServices.EnumeratorCancellationAttribute] CancellationToken cancellationToken) where TModel : class
        {
            // Compiled once per enumeration and then applied to each filtered object, which for
            // static types is at most one.
            var selectorCompiled = selector.Compile();
            await foreach (var property in GetStaticObjectByFilterAsync(predicate, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                yield return selectorCompiled(property);
            }
        }

        protected override Task<ChangeResult<TModel>> DeleteByIdsOverrideAsync<TModel>(ICollection<Guid> ids,
            IValidationContext validationContext, DeleteOperationOption deleteOptions, CancellationToken cancellationToken)
        {
            // Static objects exist as single shared instances and cannot be deleted; any attempt
            // throws NotSupported.
            if (IsStaticObject<TModel>())
            {
                throw Bellero.Shared.Exceptions.NotSupported(ServiceErrorMessages.InvalidType(typeof(TModel)));
            }
            return base.DeleteByIdsOverrideAsync<TModel>(ids, validationContext, deleteOptions, cancellationToken);
        }

        /// <summary>
        /// Patching for Alarm objects.
        /// Static objects are patched in the common object store, all others by the base service.
        /// </summary>
        protected override async Task<ChangeInfoCollection> ApplyPatchesOverrideAsync<TModel>
            (ICollection<IPatch<TModel>> patches, IValidationContext validationContext, CancellationToken cancellationToken)
        {
            if (!IsStaticObject<TModel>())
            {
                return await base.ApplyPatchesOverrideAsync(patches, validationContext, cancellationToken).ConfigureAwait(false);
            }

            // The common object store applies the patches itself. The finalize and notify step
            // then runs for the patch result before its changes are returned.
            var patchResult = await GetCommonObjectStore().ApplyPatches(patches, cancellationToken).ConfigureAwait(false);
            await FinalizeChangesAndNotifyAsync(patchResult, ServiceOperationType.Patch, validationContext).ConfigureAwait(false);
            return patchResult.Changes;
        }

        protected override Task ValidateLimitAndPrepareForAddAsync<TModel>(ICollection<TModel> models, AddOperationOptions operationOptions)
        {
            // A null options object does not skip the check; only an explicit IgnoreLimits of true
            // does.
            if (operationOptions?.IgnoreLimits == true)
            {
                return Task.CompletedTask;
            }

            var modelType = typeof(TModel);

            if (modelType == typeof(AlarmGroup))
            {
                // Example: limit 10 with 8 groups stored; adding 2 gives 10 and passes, while
                // adding 3 gives 11 and throws.
                return ValidateAlarmGroupCountAsync(models.Count);
            }

            if (modelType == typeof(AlarmObject))
            {
                // AddToAlarm - Add many Alarm objects
                return ValidateAlarmPerGroupCountAsync(models.OfType<AlarmObject>());
            }

            // All other model types are added without a limit check.
            return Task.CompletedTask;
        }
        #endregion

        protected override async Task FillAdditionalDataForValidationAsync<TModel>(
            ChangeResult<TModel> changeResults, IValidationContext validationContext)
        {
            // Base data is filled first; variable info is added only when the change models form a
            // dictionary of AlarmObject.
            await base.FillAdditionalDataForValidationAsync(changeResults, validationContext).ConfigureAwait(false);

            if (changeResults.Models is IDictionary<Guid, AlarmObject> alarms)
            {
                await FillVariableInfoAsync(alarms, validationContext).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Resolves variable info for Alarm objects by reading their bound variable IDs from cache,
        /// then delegating to <see cref="AlarmRepoHelper"/>.
        /// </summary>
        private async Task FillVariableInfoAsync(IDictionary<Guid, AlarmObject> models,
            IValidationContext validationContext, CancellationToken cancellationToken = default)
        {
            // Returns early for no alarms, so the cache is not queried.
            if (models.Count == 0)
            {
                return;
            }

            var variableIds = new HashSet<Guid>();

            foreach (var model in models.Values)
            {
                // Each alarm must already be in the validation cache; a miss throws
                // InvalidOperationException.
                var cache = await validationContext.Cache
                    .GetPropertiesAsync(model.Type, model.UniqueId)
                    .ConfigureAwait(false) ?? throw new InvalidOperationException("Ingredient should Present in Cache");

                // Only the first binding source's ObjectId is used. Alarms without a VariableName
                // binding, or whose source has no id, add nothing. The HashSet removes duplicates
                // when several alarms share a variable.
                if (cache.TryGetPropertyValue<BindingValue>("VariableName", out var bindingValue))
                {
                    var id = bindingValue.BindingSources.First().ObjectId;
                    if (id.HasValue)
                    {
                        variableIds.Add(id.Value);
                    }
                }   
            }

            // The helper is skipped when no alarm is bound to a variable.
            if (variableIds.Count == 0)
            {
                return;
            }

            await AlarmRepoHelper.FillVariableInfoAsync(ServiceDependencies, StoreInfo, models, variableIds, cancellationToken).ConfigureAwait(false);
        }

        #region Private Methods

        /// <summary>
        /// Compares exact types, so subclasses of the three static types are not treated as static.
        /// </summary>
        private static bool IsStaticObject<TModel>()
        {
            var objectType = typeof(TModel);
            return objectType == typeof(AllAlarm)
                || objectType == typeof(SystemErrorGroup)
                || objectType == typeof(OperationLog);
        }

        private AlarmCommonObjectStore GetCommonObjectStore()
        {
            // A new store is built on every call from the factory, the service factory and the
            // current StoreInfo.
            return new AlarmCommonObjectStore(_objectStoreFactory, ServiceDependencies.ServiceFactory, StoreInfo);
        }

        private async Task ValidateAlarmGroupCountAsync(int newCount)
        {
            // The count of existing groups plus the number being added must not exceed the limit;
            // reaching it exactly is allowed.
            int maxAlarmGroups = ServiceDependencies.Limits.AlarmGroup;
            if (await GetAllCountAsync<AlarmGroup>().ConfigureAwait(false) + newCount > maxAlarmGroups)
            {
                // Reached AlarmGroup Limit
                throw new ApplicationLimitExceededException(ApplicationLimitAlarmGroupKey, maxAlarmGroups);
            }
        }

        private async Task ValidateAlarmPerGroupCountAsync(IEnumerable<AlarmObject> alarmObjects)
        {
            int maxAlarmPerGroups = ServiceDependencies.Limits.AlarmPerGroup;

            // Counts the new alarms per parent group. The first alarm for a group creates an entry
            // with count 1, and each later one adds one to that group's tally.
            var groupNameAndCount = new Dictionary<Guid, ChildrenCountInfo>();
            foreach (var parentId in alarmObjects.Select(a => a.AlarmGroupId))
            {
                if (!groupNameAndCount.TryGetValue(parentId, out var info))
                {
                    info = new ChildrenCountInfo(parentId, string.Empty, 1);
                    groupNameAndCount.Add(info.ParentId, info);
                    continue;
                }

                info.ChildrenCount += 1;
            }

            var repo = CreateRepository<AlarmGroup>().Cast<AlarmGroupRepository>();
            // The repository is asked only for groups that receive new alarms. Example: limit 5,
            // two new alarms in group A, which already holds 4; 4 + 2 = 6 exceeds 5 and throws. A
            // group the repository does not return is not checked.
            await foreach (var childInfo in repo.GetAlarmCountByGroupAsync(groupNameAndCount.Keys).ConfigureAwait(false))
            {
                var existingCount = groupNameAndCount[childInfo.ParentId].ChildrenCount;
                if (childInfo.ChildrenCount + existingCount > maxAlarmPerGroups)
                {
                    // Reached Alarm Count Limit
                    throw new ApplicationLimitExceededException(ApplicationLimitAlarmKey, maxAlarmPerGroups);
                }
            }
        }

        /// <summary>
        /// Resolves the binding values of a static object through the binding service before it is
        /// returned.
        /// </summary>
        private Task FillBindingValues(PropertyObject model, CancellationToken cancellationToken)
        {
            return ServiceHelper.FillBindingValuesAsync(GetBindingService(), model, cancellationToken);
        }

        /// <summary>
        /// A null change set throws before any work; the checks and updates run in
        /// NotifyBindingChangesCoreAsync.
        /// </summary>
        Task IBindingListener.NotifyBindingChangesAsync(BindingChanges bindingChanges)
        {
            if (bindingChanges is null)
            {
                throw new ArgumentNullException(nameof(bindingChanges));
            }

            return NotifyBindingChangesCoreAsync(bindingChanges);
        }

        private async Task NotifyBindingChangesCoreAsync(BindingChanges bindingChanges)
        {
            // Bindings set as part of adding an object produce no rename changes here.
            if (bindingChanges.Options is SetBindingOptions setBindingOptions
                && setBindingOptions.IsCalledViaAddObjectOperation)
            {
                return;
            }

            // Stops when none of the changed bindings concern alarms.
            var bindings = bindingChanges.GetBindings(ObjectType.Alarm);
            if (!bindings.Any())
            {
                return;
            }

            ChangeInfoCollection renameChanges = null;

            // For moved bindings, the recorded modifications of VariableName become Renamed
            // changes, and the bindings are not updated from this branch. An empty set of such
            // modifications leads to the early return below.
            if (bindingChanges.ChangeType == BindingChangeType.Moved)
            {
                // Collect the recorded modifications of the alarms' variable names.
                var renameObjectChanges = bindingChanges.Changes
                    .GetChanges(ChangeType.Modified)?.Where(c => c.ObjectType == ObjectType.Alarm && c.PropertyFullNames.Contains("VariableName"));
                
                if (renameObjectChanges != null)
                {
                    renameChanges = CreateChanges();
                    renameChanges.AddRange(ChangeType.Renamed, renameObjectChanges);
                }
            }
            else
            {
                // For other change types, each binding targeting an alarm's VariableName becomes a
                // Renamed change carrying the name from PrepareName. The target must have exactly
                // one parent id, or Single throws.
                renameChanges = CreateChanges();
                renameChanges.AddRange(ChangeType.Renamed,
                bindings
                    .Where(b => b.BindingTarget.ObjectType == ObjectType.Alarm && b.BindingTarget.PropertyFullName == "VariableName")
                    .Select(b => new ChangeInfo(b.BindingTarget.ObjectType, b.BindingTarget.SubType, b.BindingTarget.ObjectId,
                        PrepareName(b), b.BindingTarget.ParentIds.Single())));

                if (renameChanges.Count > 0)
                {
                    // Bindings are updated only when at least one rename was produced.
                    await GetBindingService().UpdateBindingsAsync(renameChanges, bindingChanges.ValidationContext).ConfigureAwait(false);
                }
            }

            // No validation runs when there is nothing renamed.
            if (renameChanges == null || renameChanges.Count == 0)
            {
                return;
            }

            // Validation uses the validation context carried by the binding change.
            await ValidateAsync(renameChanges, bindingChanges.ValidationContext).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the new alarm name from the first and last segments of the target's full name
        /// with the single source's full name appended between them. Example: a target split into
        /// A, B, C with source S gives A, then S, then C joined by AppendObjectName. More than one
        /// source makes Single throw.
        /// </summary>
        private static string PrepareName(Binding binding)
        {
            var objectNames = binding.BindingTarget.ObjectFullName.SplitObjectNames();
            var sourceObjectName = binding.BindingSources.Single().ObjectFullName;
            return objectNames[0]
                .AppendObjectName(sourceObjectName)
                .AppendObjectName(objectNames[objectNames.Length - 1]);
        }
        #endregion
    }
}
