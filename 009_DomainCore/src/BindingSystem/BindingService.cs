/*
 * Maintains the bindings of one store: it answers queries against that store's cached binding
 * collection and keeps that collection consistent when bindings are set, removed or replaced, or
 * when the objects they reference are deleted, added, renamed or changed. Queries take the
 * collection from the bindings cache for the store, filter it by id, screen, type or expression
 * predicate, and return completed tasks or async sequences. Write paths change Binding objects in
 * place, refresh the availability status of their source properties, and write them back to both
 * the collection and the validation context's cache. They then add the bindings that reference the
 * changed targets and report everything as per-screen BindingChanges, which go to listeners, to
 * validation and to publication. Object changes are applied in a fixed order (delete, add, rename,
 * property change) through one shared dictionary of updated bindings, and a finalize step writes
 * and announces the result.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem.Internal;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Domain.Core.BindingSystem.BindingFactory;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Provides binding related services.
    /// </summary>
    internal class BindingService : IBindingServiceInternal
    {
        /// <summary>
        /// Object type, property name combination used to determine
        /// if a changes to binding target can impact the binding, even
        /// if the binding source does not have any impacted object changes.
        /// </summary>
        /// <remarks>
        /// This is a static readonly variable, so will impact memory footprint.
        /// </remarks>
        private static readonly HashSet<(ObjectType sourceObjectType, string propertyName)>
            ImpactedTypePropertyMap = new HashSet<(ObjectType, string)>
            {
                (ObjectType.ArrayIndirectVariable, "DataType"),
                (ObjectType.ArrayIndirectVariable, "IsArray"),
                (ObjectType.ArrayIndirectVariable, "InputRange"),
                (ObjectType.ArrayIndirectVariable, "Min"),
                (ObjectType.ArrayIndirectVariable, "Max"),
                (ObjectType.ArrayIndirectVariable, "Source"),

                (ObjectType.OutputParameter, "DataType"),
                (ObjectType.OutputParameter, "IsArray"),
                (ObjectType.OutputParameter, "InputRange"),
                (ObjectType.OutputParameter, "Min"),
                (ObjectType.OutputParameter, "Max"),

                (ObjectType.Log, "Value"),

                (ObjectType.Logger, "LoggingRecordCount")
            };

        /// <summary>
        /// Supplies the bindings cache, validation context and service factories, binding factory,
        /// text parser, property definitions, listeners, event manager and change tracker that
        /// every operation here goes through.
        /// </summary>
        private readonly IBindingServiceDependencies _dependencies;
        /// <summary>
        /// Key passed to every GetBindingsCollection and CreateDefault call, so one instance only
        /// ever reads and writes the bindings of this one store.
        /// </summary>
        private readonly StoreInfo _storeInfo;

        /// <summary>
        /// Both arguments are required; a null for either throws before any field is set.
        /// </summary>
        public BindingService(IBindingServiceDependencies dependencies, StoreInfo storeInfo)
        {
            this._dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            _storeInfo = storeInfo ?? throw Exceptions.ArgumentNull(nameof(storeInfo));
        }

        #region IBindingQueryService members
        /// <inheritdoc/>
        public Task<BindingCollection> GetBindingsByObjectIdAsync(Guid objectUniqueId, CancellationToken cancellationToken = default)
        {
            // Runs synchronously against the store's cached collection, so the returned task is
            // already complete and the token is never consulted.
            return Task.FromResult(_dependencies.BindingsCache.GetBindingsCollection(_storeInfo).GetByTargetId(objectUniqueId));
        }

        /// <summary>
        /// Looks up every binding whose target sits on the given screen; like the other queries, it
        /// reads the cache synchronously and wraps the list in a completed task.
        /// </summary>
        public Task<IList<Binding>> GetBindingsByScreenIdAsync(Guid screenUniqueId, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(_dependencies.BindingsCache.GetBindingsCollection(_storeInfo).GetByTargetScreenId(screenUniqueId));
        }

        /// <inheritdoc/>
        public Task<IDictionary<Guid, BindingCollection>> GetBindingsByObjectIdsAsync(
            ICollection<Guid> objectUniqueIds,
            CancellationToken cancellationToken = default)
        {
            // Checked here rather than in the core method so that a null list throws from the
            // public call itself and never reaches the cache.
            if (objectUniqueIds is null)
            {
                throw new ArgumentNullException(nameof(objectUniqueIds));
            }

            return GetBindingsByObjectIdsCoreAsync(objectUniqueIds, cancellationToken);
        }

        /// <summary>
        /// Groups the matching bindings by target object id. For example, two bindings on object A
        /// and one on B give {A: 2 bindings, B: 1 binding}; an id with no bindings gets no key at
        /// all, so callers must not assume every requested id is present.
        /// </summary>
        private Task<IDictionary<Guid, BindingCollection>> GetBindingsByObjectIdsCoreAsync(IEnumerable<Guid> objectUniqueIds, CancellationToken cancellationToken)
        {
            var bindingsCollection = _dependencies.BindingsCache.GetBindingsCollection(_storeInfo);
            IDictionary<Guid, BindingCollection> result = new Dictionary<Guid, BindingCollection>();
            foreach (Binding binding in bindingsCollection.GetByTargetIds(objectUniqueIds))
            {
                // Cancellation is checked once per binding, so a cancelled token stops the
                // grouping part way and throws instead of returning a partial dictionary.
                cancellationToken.ThrowIfCancellationRequested();
                if (!result.TryGetValue(binding.BindingTarget.ObjectId, out BindingCollection collection))
                {
                    collection = new BindingCollection();
                    result.Add(binding.BindingTarget.ObjectId, collection);
                }
                collection.Add(binding);
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Streams the bindings whose target has the given object type, optionally restricted by
        /// target property name. The cached collection is read when enumeration starts, not when
        /// the method is called.
        /// </summary>
        public async IAsyncEnumerable<Binding> GetBindingsByTargetTypeAsync(
            ObjectType targetObjectType,
            ICollection<string> propertyNames,
            bool isExcludeProperties,
            [System.Runtime.CompilerServices.EnumeratorCancellationAttribute]
            CancellationToken cancellationToken = default)
        {
            // A null name list disables filtering. Otherwise the flag chooses the mode: with
            // {"Text"} and isExcludeProperties false only Text bindings pass, and with the flag
            // true every binding except Text bindings passes.
            bool ShouldInclude(Binding x) =>
                propertyNames is null ||
                (isExcludeProperties
                    ? !propertyNames.Contains(x.BindingTarget.PropertyFullName)
                    : propertyNames.Contains(x.BindingTarget.PropertyFullName));

            IndexedBindingCollection bindingsCollection = _dependencies.BindingsCache.GetBindingsCollection(_storeInfo);
            // This await completes at once; everything after it enumerates the in-memory
            // collection synchronously.
            await Task.CompletedTask.ConfigureAwait(false);

            foreach (Binding binding in bindingsCollection.GetByTargetType(targetObjectType).Where(ShouldInclude))
            {
                yield return binding;
            }
        }

        /// <summary>
        /// Returns the one binding on the given target object and property; the property name is
        /// mandatory and a null throws immediately.
        /// </summary>
        public Task<Binding> GetBindingsByObjectIdAsync(
            Guid objectId,
            string propertyName,
            CancellationToken cancellationToken = default)
        {
            if (propertyName is null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            return GetBindingsByObjectIdCoreAsync(objectId, propertyName);
        }

        private Task<Binding> GetBindingsByObjectIdCoreAsync(Guid objectUniqueId, string propertyName)
        {
            return Task.FromResult(_dependencies.BindingsCache.GetBindingsCollection(_storeInfo).GetByTargetId(objectUniqueId, propertyName));
        }

        /// <summary>
        /// Passes the ids straight to the core method; the result is the synchronous id lookup
        /// exposed as an async sequence.
        /// </summary>
        public IAsyncEnumerable<Binding> GetBindingsByBindingIds(ICollection<Guid> bindingIds, CancellationToken cancellationToken = default)
        {
            return GetBindingsByBindingIdsCore(bindingIds);
        }

        private IAsyncEnumerable<Binding> GetBindingsByBindingIdsCore(IEnumerable<Guid> bindingIds)
        {
            var bindingsCollection = _dependencies.BindingsCache.GetBindingsCollection(_storeInfo);
            // The id lookup runs here, when the method is called, and AsAsyncEnumerable only wraps
            // the result it produced.
            return bindingsCollection.GetByIds(bindingIds).AsAsyncEnumerable();
        }

        /// <summary>
        /// The search info is turned into a predicate over bindings; a null selector is passed so
        /// the matching Binding objects themselves are returned.
        /// </summary>
        public IAsyncEnumerable<Binding> GetBindingsAsync(SearchInfoBase searchInfo, CancellationToken cancellationToken = default)
        {
            if (searchInfo is null)
            {
                throw new ArgumentNullException(nameof(searchInfo));
            }

            // Building the predicate depends only on the search info, so it happens before the
            // cache is touched.
            var condition = BindingQueryHelper.BuildSearchPredicate(searchInfo);

            var bindingsCollection = _dependencies.BindingsCache.GetBindingsCollection(_storeInfo);
            return bindingsCollection.GetByFilter<Binding>(condition, null).AsAsyncEnumerable();
        }

        /// <summary>
        /// Only the predicate is required; the selector goes to the collection unchanged and
        /// decides the element type T of the returned list.
        /// </summary>
        public Task<IList<T>> GetByFilterAsync<T>(
            System.Linq.Expressions.Expression<Func<IBindingFilter, bool>> predicate,
            System.Linq.Expressions.Expression<Func<IBindingFilter, T>> selector,
            CancellationToken cancellationToken = default)
        {
            if (predicate is null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            var bindingsCollection = _dependencies.BindingsCache.GetBindingsCollection(_storeInfo);
            var bindings = bindingsCollection.GetByFilter(predicate, selector);
            return Task.FromResult(bindings);
        }

        /// <summary>
        /// Filters first on binding targets and then, if given, on the bindings themselves; only
        /// the target predicate is mandatory, and the other two expressions are passed on as they
        /// are.
        /// </summary>
        public Task<IList<T>> GetByTargetFilterAsync<T>(
            System.Linq.Expressions.Expression<Func<IBindingTargetFilter, bool>> targetPredicate,
            System.Linq.Expressions.Expression<Func<IBindingFilter, bool>> bindingPredicate,
            System.Linq.Expressions.Expression<Func<IBindingFilter, T>> selector,
            CancellationToken cancellationToken = default)
        {
            if (targetPredicate is null)
            {
                throw new ArgumentNullException(nameof(targetPredicate));
            }

            var bindingsCollection = _dependencies.BindingsCache.GetBindingsCollection(_storeInfo);
            var bindings = bindingsCollection.GetByTargetFilter(targetPredicate, bindingPredicate, selector);
            return Task.FromResult(bindings);
        }

        /// <summary>
        /// Mirrors GetByTargetFilterAsync but starts from binding sources; only the source
        /// predicate is mandatory.
        /// </summary>
        public Task<IList<T>> GetBySourceFilterAsync<T>(
            System.Linq.Expressions.Expression<Func<IBindingSourceFilter, bool>> sourcePredicate,
            System.Linq.Expressions.Expression<Func<IBindingFilter, bool>> bindingPredicate,
            System.Linq.Expressions.Expression<Func<IBindingFilter, T>> selector,
            CancellationToken cancellationToken = default)
        {
            if (sourcePredicate is null)
            {
                throw new ArgumentNullException(nameof(sourcePredicate));
            }

            var bindingsCollection = _dependencies.BindingsCache.GetBindingsCollection(_storeInfo);
            var bindings = bindingsCollection.GetBySourceFilter(sourcePredicate, bindingPredicate, selector);
            return Task.FromResult(bindings);
        }
        #endregion IBindingQueryService members

        #region IBindingUpdateCommandService members
        /// <summary>
        /// Wraps the single info in a one-element array; the null validation context and options
        /// make the core method create a default context and default options.
        /// </summary>
        public Task<BindingChangeResult> SetBindingAsync(BindingInfo bindingInfo, CancellationToken cancellationToken = default)
        {
            if (bindingInfo is null)
            {
                throw new ArgumentNullException(nameof(bindingInfo));
            }

            return SetBindingsCoreAsync(
                new[] { bindingInfo },
                validationContext: null,
                options: null,
                cancellationToken);
        }

        /// <summary>
        /// Same path as the single-binding overload, for a whole list, with default context and
        /// options.
        /// </summary>
        public Task<BindingChangeResult> SetBindingsAsync(IList<BindingInfo> bindingInfoCollection, CancellationToken cancellationToken = default)
        {
            if (bindingInfoCollection is null)
            {
                throw new ArgumentNullException(nameof(bindingInfoCollection));
            }

            return SetBindingsCoreAsync(bindingInfoCollection, validationContext: null, options: null, cancellationToken);
        }

        /// <summary>
        /// Full overload: a caller-supplied validation context lets these bindings share status
        /// lookups and cached data with the caller's other work, and the options may list targets
        /// whose existing bindings are removed first.
        /// </summary>
        public Task<BindingChangeResult> SetBindingsAsync(
            IList<BindingInfo> bindingInfos,
            IValidationContext validationContext,
            SetBindingOptions options = null,
            CancellationToken cancellationToken = default)
        {
            if (bindingInfos is null)
            {
                throw Exceptions.ArgumentNull(nameof(bindingInfos));
            }

            return SetBindingsCoreAsync(bindingInfos, validationContext, options, cancellationToken);
        }

        /// <summary>
        /// Creates bindings from the infos, refreshes their source status, removes any bindings the
        /// options ask to replace, writes the new ones to the collection and the validation cache,
        /// then reports them together with the bindings impacted by their targets as Update
        /// changes.
        /// </summary>
        private async Task<BindingChangeResult> SetBindingsCoreAsync(
            IList<BindingInfo> bindingInfoCollection,
            IValidationContext validationContext,
            SetBindingOptions options,
            CancellationToken cancellationToken)
        {
            options ??= new SetBindingOptions();
            List<Binding> bindings = new List<Binding>(bindingInfoCollection.Count);
            // Returns early only when there is nothing to add and nothing to remove; a call with
            // an empty list but target ids to clear still goes on and removes those bindings.
            if (bindingInfoCollection.Count == 0 && options.ObjectIdsToRemoveBinding.Count == 0)
            {
                return BindingChangeResult.CreateDefault();
            }

            // A default context is created only when the caller passed none, so a supplied context
            // keeps whatever it has already cached.
            validationContext ??= _dependencies.ValidationContextFactory.CreateDefault(_storeInfo);

            // A set, so a target with several new bindings is counted once when impacted bindings
            // are looked up.
            HashSet<Guid> targetIds = new HashSet<Guid>();
            await foreach (Binding binding in _dependencies.BindingFactory.CreateBindingsAsync(
                bindingInfoCollection,
                validationContext,
                cancellationToken).ConfigureAwait(false))
            {
                cancellationToken.ThrowIfCancellationRequested();
                targetIds.Add(binding.BindingTarget.ObjectId);
                bindings.Add(binding);
                // Queues the target, converter and source objects for the validation cache while
                // creating, so the status refresh below can be served from that cache.
                AddCacheRequests(binding, validationContext);
            }

            // Runs after all bindings exist, so each source's IsPropertyUndefined flag reflects
            // the current property status before anything is stored.
            await UpdateBindingPropertyStatusAsync(bindings, validationContext).ConfigureAwait(false);

            cancellationToken.ThrowIfCancellationRequested();

            IndexedBindingCollection cache = _dependencies.BindingsCache.GetBindingsCollection(_storeInfo);

            // Removal happens before AddOrUpdateRange; in the other order, new bindings for the
            // same targets would be removed straight after being added.
            if (options.ObjectIdsToRemoveBinding.Count > 0)
            {
                // Remove from the cache any existing binding that is to be updated.
                IList<Binding> removed = cache.RemoveByTargetIds(options.ObjectIdsToRemoveBinding);

                // The true flag tells the validation cache these bindings are gone; the call below
                // passes false for bindings that are present.
                validationContext.Cache.UpdateBindings(removed, true);
            }

            cache.AddOrUpdateRange(bindings);
            validationContext.Cache.UpdateBindings(bindings, false);

            // If the factory produced no binding, the result is empty even when bindings were
            // removed above, so removal-only calls report no changes and notify nobody.
            if (bindings.Count == 0)
            {
                return BindingChangeResult.CreateDefault();
            }
            // Appends bindings whose converter or sources reference the new targets and whose
            // referenced properties are known to affect bindings, so they are re-reported as
            // updated as well.
            bindings.AddRange(GetImpactedBindingsByBindingOperations(cache, targetIds));
            return await FinalizeBindingUpdatesAsync(bindings, validationContext, bindingOptions: options).ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes the status of every source of every binding, one source at a time; the
        /// per-source result of whether the flag changed is discarded here.
        /// </summary>
        private static async Task UpdateBindingPropertyStatusAsync(IEnumerable<Binding> bindings, IValidationContext validationContext)
        {
            foreach (BindingSource bindingSource in bindings.SelectMany(b => b.BindingSources))
            {
                await UpdatePropertyStatusAsync(bindingSource, validationContext).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns true only when the undefined flag actually flips, which is why callers use the
        /// return value as "this binding was modified".
        /// </summary>
        private static async Task<bool> UpdatePropertyStatusAsync(BindingSource bindingSource, IValidationContext validationContext)
        {
            bool propertyIsUndefined = !await IsPropertyAvailableAsync(bindingSource, validationContext).ConfigureAwait(false);
            if (bindingSource.IsPropertyUndefined == propertyIsUndefined)
            {
                return false;
            }

            bindingSource.IsPropertyUndefined = propertyIsUndefined;
            return true;
        }

        /// <summary>
        /// A source without an object id or property name counts as available, so it is never
        /// flagged undefined. Properties on the always-available list skip the cache. Otherwise the
        /// property must appear in the object's status map with Available or ReadOnly; a missing
        /// entry or any other status makes it unavailable.
        /// </summary>
        private static async Task<bool> IsPropertyAvailableAsync(BindingSource bindingSource, IValidationContext validationContext)
        {
            Guid? objectId = bindingSource.ObjectId;
            if (!objectId.HasValue || string.IsNullOrEmpty(bindingSource.PropertyFullName))
            {
                return true;
            }

            string propertyName = bindingSource.PropertyFullName;
            if (VisiblePropertyList.IsPropertyAlwaysAvailable(bindingSource.ObjectType, bindingSource.SubType, propertyName))
            {
                return true;
            }

            return (await validationContext.Cache.GetPropertiesWithStatusAsync(
                bindingSource.ObjectType,
                bindingSource.SubType,
                bindingSource.ObjectId.Value,
                bindingSource.ScreenId).ConfigureAwait(false)).TryGetValue(propertyName, out PropertyStatusInfo info)
                && info.PropertyStatus is PropertyStatus.Available or PropertyStatus.ReadOnly;
        }

        /// <summary>
        /// Get the list of bindings that will get impacted/changed when update operation done on the bindings.
        /// </summary>
        /// <param name="cache">bindings collection.</param>
        /// <param name="objectIds">Updated binding target object ids.</param>
        /// <returns>The list of bindings that will get impacted/changed when update operation done on the updated bindings.</returns>
        private List<Binding> GetImpactedBindingsByBindingOperations(IndexedBindingCollection cache, ICollection<Guid> objectIds)
        {
            // Takes bindings whose converter or any resolved source references one of the ids,
            // then keeps only those that really depend on them. For ids {X}, a binding with source
            // (OutputParameter X, "Min") is kept because that pair is in ImpactedTypePropertyMap;
            // one that only reads (OutputParameter X, "Value") is dropped unless its converter is
            // X.
            List<Binding> impactedBindings = new List<Binding>();

            foreach (Binding binding in GetBindingsImpactedBySourceIds(cache, objectIds))
            {
                var hasImpact = false;
                foreach (BindingSource source in binding.BindingSources)
                {
                    // The property check covers every source of the binding, not only those
                    // pointing at the changed ids; an empty or null property name never counts.
                    hasImpact = (source.PropertyFullName?.Length > 0 && IsPropertyImpactBinding(source, source.PropertyFullName));
                    if (hasImpact)
                    {
                        break;
                    }
                }

                // This specific check is to ensure binding with converters are
                // included in impacted collection.
                if (!hasImpact)
                {
                    // The converter rule is the fallback: a binding whose converter is one of the
                    // changed objects is kept even when none of its source properties is in the
                    // impact list.
                    if (!binding.ConverterId.HasValue
                        || !objectIds.Contains(binding.ConverterId.Value))
                    {
                        continue;
                    }
                }
                impactedBindings.Add(binding);
            }

            return impactedBindings;
        }

        /// <inheritdoc/>
        public Task<BindingChangeResult> RemoveBindingAsync(Guid objectId, string propertyFullName, CancellationToken cancellationToken = default)
        {
            // The property name is required; the result reports the removed binding and any
            // bindings impacted by its removal.
            if (propertyFullName is null)
            {
                throw new ArgumentNullException(nameof(propertyFullName));
            }

            return RemoveBindingImplAsync(objectId, propertyFullName);
        }

        /// <summary>
        /// Removes the binding on this target and property. The impacted bindings are looked up
        /// after the removal, so the removed binding cannot appear among them. Both lists are then
        /// reported with null options, which means they are validated and published.
        /// </summary>
        private async Task<BindingChangeResult> RemoveBindingImplAsync(Guid objectId, string propertyFullName)
        {
            BindingChangeResult results = BindingChangeResult.CreateDefault();

            IndexedBindingCollection cache = _dependencies.BindingsCache.GetBindingsCollection(_storeInfo);
            var updated = cache.RemoveByTargetIdAndProperties(new[] { new TargetIdWithProperty(objectId, propertyFullName) });
            Binding binding = updated.FirstOrDefault();

            // Nothing matched the target and property: an empty result is returned and no listener
            // is notified.
            if (binding is null)
            {
                return results;
            }
            IValidationContext validationContext = _dependencies.ValidationContextFactory.CreateDefault(_storeInfo);
            // Impact is measured against the removed binding's target, so bindings that read that
            // target's binding-affecting properties are re-reported as Update.
            List<Binding> impactedBindings = GetImpactedBindingsByBindingOperations(cache, new[] { binding.BindingTarget.ObjectId });
            await PrepareBindingChangesAndNotifyAsync(updated, BindingChangeType.Remove, validationContext, bindingOptions: null, results).ConfigureAwait(false);
            await PrepareBindingChangesAndNotifyAsync(impactedBindings, BindingChangeType.Update, validationContext, bindingOptions: null, results).ConfigureAwait(false);

            return results;
        }

        /// <summary>
        /// Both the arguments and the validation context are required; the options decide whether
        /// the resulting changes are validated and published.
        /// </summary>
        public Task<BindingChangeResult> RemoveBindingsAsync(
            RemoveBindingArgs removeBindingArgs,
            IValidationContext validationContext,
            BindingOptions options = null,
            CancellationToken cancellationToken = default)
        {
            if (removeBindingArgs is null)
            {
                throw Exceptions.ArgumentNull(nameof(removeBindingArgs));
            }
            if (validationContext is null)
            {
                throw Exceptions.ArgumentNull(nameof(validationContext));
            }

            return RemoveBindingsCoreAsync(removeBindingArgs, validationContext, options);
        }

        /// <summary>
        /// Removes bindings by target id and by binding id, then reports the removed bindings as
        /// Remove and the bindings impacted by their targets as Update.
        /// </summary>
        private async Task<BindingChangeResult> RemoveBindingsCoreAsync(RemoveBindingArgs removeBindingArgs, IValidationContext validationContext, BindingOptions options)
        {
            BindingChangeResult results = BindingChangeResult.CreateDefault();

            IndexedBindingCollection cache = _dependencies.BindingsCache.GetBindingsCollection(_storeInfo);

            // Collects the two removal results into one sequence; either id list may be null or
            // empty, and then it contributes nothing.
            CollectionsCollection<Binding> removed = new CollectionsCollection<Binding>();
            if (removeBindingArgs.TargetIds?.Count > 0)
            {
                removed.Add(cache.RemoveByTargetIds(removeBindingArgs.TargetIds));
            }

            if (removeBindingArgs.BindingIds?.Count > 0)
            {
                removed.Add(cache.RemoveByIds(removeBindingArgs.BindingIds));
            }

            // No id matched anything in the cache, so an empty result is returned and nothing is
            // validated or published.
            if (removed.Count == 0)
            {
                return results;
            }
            // The validation cache is told about the removals before impact is computed, so
            // validation of the impacted bindings sees the removed ones as gone.
            validationContext.Cache.UpdateBindings(removed, true);
            // Ids may repeat when a target lost several bindings; this only means a repeated entry
            // in the id list passed to the impact lookup.
            List<Guid> targetIds = removed.Select(b => b.BindingTarget.ObjectId).ToList();
            List<Binding> impactedBindings = GetImpactedBindingsByBindingOperations(cache, targetIds);
            await PrepareBindingChangesAndNotifyAsync(removed, BindingChangeType.Remove, validationContext, options, results).ConfigureAwait(false);
            await PrepareBindingChangesAndNotifyAsync(impactedBindings, BindingChangeType.Update, validationContext, options, results).ConfigureAwait(false);
            return results;
        }

        /// <summary>
        /// Brings the cached bindings in line with a set of object changes; both the change
        /// collection and the validation context are required.
        /// </summary>
        public Task<BindingChangeResult> UpdateBindingsAsync(ChangeInfoCollection changes, IValidationContext validationContext)
        {
            if (changes is null)
            {
                throw Exceptions.ArgumentNull(nameof(changes));
            }
            if (validationContext is null)
            {
                throw Exceptions.ArgumentNull(nameof(validationContext));
            }

            return UpdateBindingsImplAsync(changes, validationContext);
        }

        /// <summary>
        /// Each change type is applied in turn against the same cache. Deletions clear the object
        /// ids of sources, which lets the add step re-link those sources by name in the same batch.
        /// Renames run after adds. Property changes run last and start from bindings already edited
        /// earlier, which they read from updatedBindings.
        /// </summary>
        private async Task<BindingChangeResult> UpdateBindingsImplAsync(ChangeInfoCollection changes, IValidationContext validationContext)
        {
            IndexedBindingCollection cache = _dependencies.BindingsCache.GetBindingsCollection(_storeInfo);

            Dictionary<Guid, Binding> updatedBindings = new Dictionary<Guid, Binding>();
            // These stay null when the batch has no deletions or renames, and the finalize step
            // treats null as none.
            IDictionary<Guid, Binding> renamedBindings = null;
            NameChangeInfo nameChangeInfo = null;
            IList<Binding> deletedBindings = null;

            // Delete
            ChangeCollectionById changesById = changes.GetChangesGroupedByObjectId(ChangeType.Delete);
            if (changesById.Count > 0)
            {
                deletedBindings = UpdateDeletions(changesById, cache, validationContext);
            }

            // Add
            changesById = changes.GetChangesGroupedByObjectId(ChangeType.Add);
            // Additions are matched by name, because unresolved sources and converters carry only
            // an object name and no id.
            ChangeCollectionByName changesByName = changes.GetChangesGroupedByObjectName(ChangeType.Add);
            if (changesById.Count > 0)
            {
                // Runs only if the batch holds at least one added object; the name grouping alone
                // does not trigger this step.
                await UpdateAdditionsAsync(changesById, changesByName, changes.ScreenUniqueId, cache, validationContext, updatedBindings).ConfigureAwait(false);
            }

            // Rename
            changesById = changes.GetChangesGroupedByObjectId(ChangeType.Rename);
            // Renamed objects are also grouped by name so that sources which never resolved can
            // bind to an object under its new name.
            changesByName = changes.GetChangesGroupedByObjectName(ChangeType.Rename);
            if (changesById.Count > 0)
            {
                (renamedBindings, nameChangeInfo) = await UpdateRenamesAsync(changesById, changesByName, changes.ScreenUniqueId, cache, validationContext, updatedBindings).ConfigureAwait(false);
            }

            // Property Change
            changesById = changes.GetChangesGroupedByObjectId(ChangeType.PropertyChange);
            if (changesById.Count > 0)
            {
                // Property changes can flip source availability or invalidate array-indirect
                // sources, so bindings that read the changed objects are re-examined.
                await UpdatePropertyChangesAsync(changesById, cache, validationContext, updatedBindings).ConfigureAwait(false);
            }

            // Finalize
            return await FinalizeChangesSynchronizationAsync(updatedBindings, renamedBindings?.Values, deletedBindings, nameChangeInfo, cache, validationContext).ConfigureAwait(false);
        }

        /// <summary>
        /// Updates bindings that reference deleted objects. ToList forces the lazy preparation to
        /// run before the cache removal; otherwise it would run afterwards against a different
        /// collection. Bindings of the deleted objects are then dropped and the edited ones written
        /// back.
        /// </summary>
        private IList<Binding> UpdateDeletions(ChangeCollectionById changesById, IndexedBindingCollection cache, IValidationContext validationContext)
        {
            ICollection<Guid> deletedObjectIds = changesById.Keys;
            List<Binding> updatedList = PrepareUpdatedBindingsOnDelete(changesById, cache).ToList();
            cache.RemoveBindingsOfDeletedObjectIds(deletedObjectIds);
            cache.AddOrUpdateRange(updatedList);
            validationContext.Cache.UpdateBindings(updatedList, false);
            return updatedList;
        }

        /// <summary>
        /// A binding met more than once keeps a single entry keyed by its id, holding the last
        /// instance seen.
        /// </summary>
        private async Task UpdateAdditionsAsync(
            ChangeCollectionById changesById,
            ChangeCollectionByName changesByName,
            Guid? screenId,
            IndexedBindingCollection cache,
            IValidationContext validationContext,
            Dictionary<Guid, Binding> updatedBindings)
        {
            await foreach (Binding binding in PrepareUpdatedBindingsOnAddAsync(changesById, changesByName, screenId, cache, validationContext).ConfigureAwait(false))
            {
                updatedBindings[binding.Id] = binding;
            }
        }

        /// <summary>
        /// Renames names stored in bindings, then treats renamed objects as additions so that
        /// unresolved sources can bind to them, then replays cascaded target renames as additions.
        /// It returns the bindings changed only by renaming, plus the old and new names collected
        /// for block targets.
        /// </summary>
        private async Task<(IDictionary<Guid, Binding> renamedBindings, NameChangeInfo nameChangeInfo)> UpdateRenamesAsync(
            ChangeCollectionById changesById,
            ChangeCollectionByName changesByName,
            Guid? screenId,
            IndexedBindingCollection cache,
            IValidationContext validationContext,
            Dictionary<Guid, Binding> updatedBindings)
        {
            // Done before the add passes, so the add matching sees source and target names that
            // have already been renamed.
            var (renamedBindings, cascadedRenameChanges, nameChangeInfo) = PrepareUpdatedBindingsOnRename(changesById, cache);

            await foreach (Binding binding in PrepareUpdatedBindingsOnAddAsync(changesById, changesByName, screenId, cache, validationContext).ConfigureAwait(false))
            {
                updatedBindings[binding.Id] = binding;

                // Remove any binding modified by add changes from renaming tracking,
                // since its modification is tracked as property change.
                renamedBindings.Remove(binding.Id);
            }

            // Need to call this to add or remove converters.
            await foreach (Binding binding in PrepareUpdatedBindingsOnAddAsync(
                cascadedRenameChanges.CollectionById,
                cascadedRenameChanges.CollectionByName,
                screenId,
                cache,
                validationContext).ConfigureAwait(false))
            {
                updatedBindings[binding.Id] = binding;

                // Remove any binding modified by add changes from renaming tracking,
                // since its modification is tracked as property change.
                renamedBindings.Remove(binding.Id);
            }

            // Only bindings still in renamedBindings are later reported as renames; the rest are
            // reported as updated bindings.
            return (renamedBindings, nameChangeInfo);
        }

        /// <summary>
        /// Property-change results overwrite entries from earlier steps with the same id; usually
        /// they are the same instance, because the preparation reads updatedBindings first.
        /// </summary>
        private async Task UpdatePropertyChangesAsync(
            ChangeCollectionById changesById,
            IndexedBindingCollection cache,
            IValidationContext validationContext,
            Dictionary<Guid, Binding> updatedBindings)
        {
            await foreach (Binding binding in PrepareUpdatedBindingsOnPropertyChangeAsync(changesById, cache, validationContext, updatedBindings).ConfigureAwait(false))
            {
                updatedBindings[binding.Id] = binding;
            }
        }

        /// <summary>
        /// Writes updated and renamed bindings to the cache, sends ObjectRename changes for renamed
        /// bindings, and sends Update changes for deleted and updated bindings. It then publishes a
        /// single BindingSourcesModifiedEventArgs listing all of them with the collected name
        /// changes.
        /// </summary>
        private async Task<BindingChangeResult> FinalizeChangesSynchronizationAsync(
            Dictionary<Guid, Binding> updatedBindings,
            ICollection<Binding> renamedBindings,
            IList<Binding> deletedBindings,
            NameChangeInfo nameChangeInfo,
            IndexedBindingCollection cache,
            IValidationContext validationContext)
        {
            List<Binding> deletedAndUpdatedBindings = new List<Binding>();
            List<Binding> allBindings = new List<Binding>();

            if (deletedBindings?.Count > 0)
            {
                deletedAndUpdatedBindings.AddRange(deletedBindings);
                allBindings.AddRange(deletedBindings);
            }
            deletedAndUpdatedBindings.AddRange(updatedBindings.Values);
            allBindings.AddRange(updatedBindings.Values);

            // Deleted-path bindings are left out of this write because UpdateDeletions already
            // stored them in both caches.
            List<Binding> BoundBindings = new List<Binding>();
            BoundBindings.AddRange(updatedBindings.Values);
            if (renamedBindings?.Count > 0)
            {
                BoundBindings.AddRange(renamedBindings);
            }
            cache.AddOrUpdateRange(BoundBindings);
            validationContext.Cache.UpdateBindings(BoundBindings, false);
            if (renamedBindings?.Count > 0)
            {
                // Renames go out before the Update notifications, and NotifyRenamingAsync
                // publishes them itself, with no validation.
                await NotifyRenamingAsync(renamedBindings, validationContext).ConfigureAwait(false);
            }

            // Listeners are still notified of these updates and the result still collects them;
            // only validation and change publication are switched off for them.
            SetBindingOptions bindingOptions = new SetBindingOptions
            {
                SkipPublication = true,
                SkipValidation = true,
            };

            BindingChangeResult results = BindingChangeResult.CreateDefault();
            await PrepareBindingChangesAndNotifyAsync(deletedAndUpdatedBindings, BindingChangeType.Update, validationContext, bindingOptions, results).ConfigureAwait(false);

            if (renamedBindings?.Count > 0)
            {
                allBindings.AddRange(renamedBindings);
            }

            // Published on every call, even when all lists are empty, so subscribers always
            // receive the name change info for the batch.
            _dependencies.EventManager.Publish(new BindingSourcesModifiedEventArgs(allBindings, nameChangeInfo, _storeInfo));

            return results;
        }

        /// <summary>
        /// Lazily yields bindings that an addition affects: converters resolved by name,
        /// array-indirect sources reparsed, unresolved sources linked to added objects, or resolved
        /// sources whose changed properties matter.
        /// </summary>
        private async IAsyncEnumerable<Binding> PrepareUpdatedBindingsOnAddAsync(
            ChangeCollectionById changesById,
            ChangeCollectionByName changesByName,
            Guid? changedScreenId,
            IndexedBindingCollection cache,
            IValidationContext validationContext)
        {
            var impactedBindings = GetBindingsImpactedByAdd(cache, changesByName, changedScreenId);
            foreach (var binding in impactedBindings)
            {
                // Set by the converter step or by the per-source local function, and read after
                // the sources are processed.
                bool modified = false;
                // For newly added objects, the binding converter
                // will have object name only, so check if the conversion is valid,
                // and if so, set the proper object id for converter.
                if (!binding.ConverterId.HasValue 
                    && !string.IsNullOrEmpty(binding.ConverterName))
                {
                    // The converter is looked up by name among the added objects; a converter
                    // whose subtype is neither Scale nor Unit turns a two-way binding into
                    // one-way.
                    ChangeInfo addInfo = changesByName.GetChangeInfo(ObjectType.Converter, binding.ConverterName);
                    if (addInfo is not null)
                    {
                        if (binding.Mode == BindingMode.TwoWay
                            && addInfo.SubType != "Scale"
                            && addInfo.SubType != "Unit")
                        {
                            binding.Mode = BindingMode.OneWay;
                        }
                        modified = true;
                        binding.ConverterId = addInfo.ObjectId;
                    }
                }

                // If array indirect variable is an binding source, we
                // need to reparse, since array indirection can affect
                // what will be the final binding sources.
                bool sourcesReplaced = GetArrayIndirectVariableBindingSources(binding).Any(source => !source.ObjectId.HasValue);
                if (sourcesReplaced)
                {
                    sourcesReplaced = await ReplaceArrayIndirectBindingSourcesAsync(
                        binding,
                        validationContext).ConfigureAwait(false);
                }

                // Reparsed sources come from the factory and are new, so the per-source update
                // below is skipped and the binding is yielded as modified.
                if (sourcesReplaced)
                {
                    yield return binding;
                    continue;
                }

                // Each source is passed to the local function below, which sets the shared
                // modified flag.
                await binding.BindingSources.ForEachAsync(TryUpdateAddAsync).ConfigureAwait(false);

                if (modified)
                {
                    yield return binding;
                }

                // Unresolved sources are linked by name. A source that is already resolved is
                // checked for an impacting property change only while nothing else has marked the
                // binding modified, so the first positive result sticks.
                async Task TryUpdateAddAsync(BindingSource source)
                {
                    bool updated = !source.ObjectId.HasValue
                        && await UpdateSourceOnAddAsync(binding, source, changesByName, validationContext).ConfigureAwait(false);

                    if (updated)
                    {
                        modified = true;
                    }
                    else if (source.ObjectId.HasValue && !modified)
                    {
                        modified = DoesChangesImpactBinding(binding, source, changesById);
                    }
                }
            }
        }

        /// <summary>
        /// Finds candidate bindings: those with a name-only converter that was just added, those
        /// with an unresolved source that is global, on the changed screen or named among the
        /// additions, and any multi-source binding with an array-indirect source. It then adds
        /// nested Log-value readers.
        /// </summary>
        private static IEnumerable<Binding> GetBindingsImpactedByAdd(
            IndexedBindingCollection cache,
            ChangeCollectionByName changesByName,
            Guid? screenId)
        {
            // An empty screen id is treated as no screen, so only sources with a null screen id or
            // a matching name can qualify through the screen test.
            screenId = screenId == Guid.Empty
               ? null
               : screenId;

            // The && clauses bind tighter than ||, so the converter clause and the source clause
            // are alternatives, and inside the source test the array-indirect clause stands on its
            // own.
            var result = cache.GetByFilter(b =>
                b.ConverterId == null
                && !string.IsNullOrEmpty(b.ConverterName)
                && changesByName.ContainsName(ObjectType.Converter, b.ConverterName)
                || b.BindingSources.Any(bs =>
                    bs.ObjectId == null
                    && (bs.ScreenId == null || bs.ScreenId == screenId || changesByName.ContainsName(bs.ObjectType, bs.ObjectFullName))
                    || ((int)bs.ObjectType == (int)ObjectType.ArrayIndirectVariable && b.BindingSources.Count > 1)));

            return result.Concat(GetImpactedNestedBindings(cache, result));
        }

        /// <summary>
        /// Links an unresolved source to the added object of the same type and name, if that object
        /// type is valid in the source's screen context. It copies the id, parents and subtype,
        /// then refreshes the property status; it returns true whenever it linked, even if the
        /// status did not change.
        /// </summary>
        private async Task<bool> UpdateSourceOnAddAsync(
            Binding binding, BindingSource source, ChangeCollectionByName changesByName, IValidationContext validationContext)
        {
            ChangeInfo addChangeInfo = changesByName.GetChangeInfo(source.ObjectType, source.ObjectFullName);
            if (addChangeInfo is null)
            {
                return false;
            }

            if (!BindingHelper.IsBindingSourceTypeValidForContext(source.ObjectType, source.ScreenId))
            {
                return false;
            }

            source.ObjectId = addChangeInfo.ObjectId;
            source.ParentIds = addChangeInfo.ParentIds;
            source.SubType = addChangeInfo.SubType;

            // The added object's full name can differ from the name stored on the source; for
            // Variable sources the binding text is rewritten to the new name before the stored
            // name is replaced.
            if (source.ObjectFullName != addChangeInfo.ObjectFullName)
            {
                if (source.ObjectType == ObjectType.Variable)
                {
                    binding.BindingText = ReplaceBindingTextWithNewSource(
                        binding.BindingText,
                        binding.Type,
                        newSourceName: addChangeInfo.ObjectFullName,
                        oldSourceName: source.ObjectFullName,
                        source.ObjectType,
                        propertyName: source.PropertyFullName);
                }
                source.ObjectFullName = addChangeInfo.ObjectFullName;
            }

            await UpdatePropertyStatusAsync(source, validationContext).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Prepares bindings that gets impacted by renames and updates them.
        /// </summary>
        /// <param name="changesById">Binding target changes grouped by object id.</param>
        /// <param name="cache">Bindings collection to update.</param>
        /// <returns>Renamed bindings.</returns>
        private (IDictionary<Guid, Binding> renamedBindings, ChangeInfoCollectionSet cascadedRenames, NameChangeInfo nameChangeInfo) PrepareUpdatedBindingsOnRename(
            ChangeCollectionById changesById,
            IndexedBindingCollection cache)
        {
            // Applies renames in passes. The first pass handles the given changes; each later pass
            // handles targets that were renamed because one of their sources was renamed. For
            // example, renaming a Variable to W sets an IndirectVariable target bound through
            // VariableName to W, and the next pass renames sources that reference that
            // IndirectVariable.
            var renamedBindings = new Dictionary<Guid, Binding>();
            var cascadedRenames = new ChangeInfoCollectionSet(ChangeType.Rename);
            var nameChangeInfo = new NameChangeInfo();
            var isCascadedRename = false;

            var changesToApply = changesById;

            while (true)
            {
                // Cascaded renames
                var cascadedRenameChanges = new ChangeCollectionById();
                // The first pass matches by target, converter, parent ids and source ids; cascaded
                // passes match only by source id.
                foreach (Binding binding in GetBindingsImpactedByRename(cache, changesToApply, isCascadedRename))
                {
                    if (UpdateTargetAndSourceName(changesToApply, binding, nameChangeInfo, out var hasCascadedRenames))
                    {
                        renamedBindings[binding.Id] = binding;

                        if (hasCascadedRenames)
                        {
                            // The renamed target becomes a new rename change; keying by object id
                            // keeps one change per target in each pass, while cascadedRenames
                            // keeps every target across passes for the later add step.
                            var cascadedRenameChange = new ChangeInfo(binding.BindingTarget.ObjectType, binding.BindingTarget.SubType, binding.BindingTarget.ObjectId, binding.BindingTarget.ObjectFullName).WithParents(binding.BindingTarget.ParentIds);
                            cascadedRenameChanges[cascadedRenameChange.ObjectId] = cascadedRenameChange;
                            cascadedRenames.AddOrUpdate(cascadedRenameChange);
                        }
                    }
                }
                // The loop ends on the first pass that produces no further target renames.
                if (cascadedRenameChanges.Count == 0)
                {
                    break;
                }

                // Later passes look only at the targets renamed in the previous pass, not at the
                // original changes.
                changesToApply = cascadedRenameChanges;
                isCascadedRename = true;
            }

            return (renamedBindings, cascadedRenames, nameChangeInfo);
        }

        /// <summary>
        /// For cascaded renames only bindings that read a renamed target as a source matter; the
        /// first pass also covers converters and parent objects.
        /// </summary>
        private static IEnumerable<Binding> GetBindingsImpactedByRename(IndexedBindingCollection cache, ChangeCollectionById changesById, bool isCascadedRename)
        {
            if (isCascadedRename)
            {
                return cache.GetBySourceFilter(s =>
                    s.ObjectId != null
                    && changesById.ContainsId(s.ObjectId.Value));
            }
            else
            {
                return cache.GetByFilter(b =>
                    b.BindingTarget.ObjectId != null
                    && changesById.ContainsId(b.BindingTarget.ObjectId)
                    || (b.ConverterId != null
                    && changesById.ContainsId(b.ConverterId.Value))
                    || b.BindingTarget.ParentIds != null
                    && b.BindingTarget.ParentIds.Any(changesById.ContainsId)
                    || b.BindingSources.Any(bs =>
                        bs.ObjectId != null
                        && changesById.ContainsId(bs.ObjectId.Value)
                        || bs.ParentIds != null
                        && bs.ParentIds.Any(changesById.ContainsId)));
            }
        }

        /// <summary>
        /// Applies one rename pass to a binding: the converter name, the target name and the source
        /// names with the binding text; it returns true when any of them changed.
        /// </summary>
        private bool UpdateTargetAndSourceName(
            ChangeCollectionById changesById,
            Binding binding,
            NameChangeInfo nameChangeInfo,
            out bool hasCascadedRenames)
        {
            var modified = false;
            // Per-binding record of each source's name before its first rename, used to recover
            // old parent names for block targets.
            Dictionary<Guid, string> bindingSourceOldNameInfo = new Dictionary<Guid, string>();

            if (binding.ConverterId.HasValue)
            {
                if (changesById.TryGetValue(binding.ConverterId.Value, out ChangeInfo change))
                {
                    binding.ConverterName = change.ObjectFullName;
                    modified = true;
                }
            }

            if (RenameTargetIfChanged(binding, changesById))
            {
                modified = true;
            }

            (bool isModified, bool cascadedRenamesPresent) = RenameSourceAndBindingText(binding, changesById, nameChangeInfo, bindingSourceOldNameInfo);
            hasCascadedRenames = cascadedRenamesPresent;
            if (isModified)
            {
                modified = true;
            }

            return modified;
        }

        /// <summary>
        /// Renames the target if it or one of its parents changed; it returns true only when the
        /// stored full name string actually differs afterwards.
        /// </summary>
        private static bool RenameTargetIfChanged(Binding binding, ChangeCollectionById changesById)
        {
            (ChangeInfo change, bool impactIsParent) = GetImpactedChange(changesById, binding.BindingTarget.ObjectId, binding.BindingTarget.ParentIds);
            if (change is null)
            {
                return false;
            }

            string oldFullName = binding.BindingTarget.ObjectFullName;
            binding.BindingTarget.ObjectFullName = Rename(binding.BindingTarget.ObjectFullName, binding.BindingTarget.ObjectType, change.ObjectType, change.ObjectFullName, impactIsParent).newFullName;
            return oldFullName != binding.BindingTarget.ObjectFullName;
        }

        /// <summary>
        /// A change to the object itself wins over changes to its parents; otherwise the first
        /// parent with a change is used. The flag is true even when no parent matched, so callers
        /// check for a null change first.
        /// </summary>
        private static (ChangeInfo change, bool impactIsParent) GetImpactedChange(ChangeCollectionById changesById, Guid objectId, IEnumerable<Guid> parentIds)
        {
            if (changesById.TryGetValue(objectId, out ChangeInfo change))
            {
                return (change, false);
            }

            change = parentIds?.Select(pId => changesById.TryGetValue(pId, out ChangeInfo pChange) ? pChange : null).FirstOrDefault(pChange => pChange is not null);
            return (change, true);
        }

        /// <summary>
        /// Renames every resolved source affected by the changes and rewrites the binding text to
        /// match. It reports modified for any matching source, even if the name comes out the same,
        /// and whether a source rename cascaded into the target name.
        /// </summary>
        private (bool hasRenames, bool hasCascadedRenames) RenameSourceAndBindingText(
            Binding binding, ChangeCollectionById changesById, NameChangeInfo nameChangeInfo, Dictionary<Guid, string> bindingSourceOldNameInfo)
        {
            var modified = false;
            var hasCascadedRenames = false;
            foreach (BindingSource source in binding.BindingSources)
            {
                if (!source.ObjectId.HasValue)
                {
                    continue;
                }

                (ChangeInfo change, bool impactIsParent) = GetImpactedChange(changesById, source.ObjectId.Value, source.ParentIds);
                if (change is null)
                {
                    continue;
                }

                modified = true;
                (string newFullName, string oldParentName) = Rename(source.ObjectFullName, source.ObjectType, change.ObjectType, change.ObjectFullName, impactIsParent);

                // For block targets, a rename of the source's parent is recorded as a name change
                // on the parent object, with the parent's old name taken from the naming helper or
                // from this binding's earlier renames.
                if (impactIsParent
                    && binding.BindingTarget.ObjectType == ObjectType.Block)
                {
                    var sourceOldName = GetOldParentName(change, source.ObjectId.Value, source.ObjectType, bindingSourceOldNameInfo, oldParentName);
                    if (sourceOldName.Length > 0)
                    {
                        nameChangeInfo.SetName(change.ObjectType, change.ObjectId, sourceOldName, change.ObjectFullName);
                    }
                }

                // Must run before the source's stored name is overwritten below, because the old
                // name is what the parser searches for in the text.
                string bindingText = ReplaceBindingTextWithNewSource(
                       binding.BindingText,
                       binding.Type,
                       newFullName,
                       oldSourceName: source.ObjectFullName,
                       objectType: source.ObjectType,
                       propertyName: source.PropertyFullName);
                binding.BindingText = bindingText;

                // Only a real name change is recorded and cascaded; for block targets the first
                // old name of each source is kept so that later parent lookups in the same binding
                // can still find it.
                if (newFullName != source.ObjectFullName)
                {
                    if (binding.BindingTarget.ObjectType == ObjectType.Block)
                    {
                        nameChangeInfo.SetName(source.ObjectType, source.ObjectId.Value, source.ObjectFullName, newFullName);

                        if (!bindingSourceOldNameInfo.ContainsKey(source.ObjectId.Value))
                        {
                            bindingSourceOldNameInfo[source.ObjectId.Value] = source.ObjectFullName;
                        }
                    }

                    source.ObjectFullName = newFullName;
                    if (RenameTargetCascaded(binding, source))
                    {
                        hasCascadedRenames = true;
                    }
                }
            }

            return (modified, hasCascadedRenames);
        }

        /// <summary>
        /// Uses the old parent name reported by the rename when it differs from the new name. If it
        /// equals the new name, the source was already renamed earlier in this binding, so the old
        /// parent name is derived again from the source's recorded original name. The result is
        /// empty when none was recorded, and the caller then records nothing.
        /// </summary>
        private static string GetOldParentName(ChangeInfo change, Guid sourceId, ObjectType sourceType, IReadOnlyDictionary<Guid, string> bindingSourceOldNameInfo, string oldSourceParentName)
        {
            if (oldSourceParentName != change.ObjectFullName)
            {
                return oldSourceParentName;
            }

            if (!bindingSourceOldNameInfo.TryGetValue(sourceId, out string sourceOldName))
            {
                return string.Empty;
            }

            return Rename(sourceOldName, sourceType, change.ObjectType, change.ObjectFullName, true).oldParentName;
        }

        /// <summary>
        /// Renames binding target if it is impacted by rename operation on binding source.
        /// </summary>
        /// <param name="binding">Binding to check for cascaded renames.</param>
        /// <param name="source">Binding source that was renamed.</param>
        /// <returns>True if binding target is renamed, else false.</returns>
        private static bool RenameTargetCascaded(Binding binding, BindingSource source)
        {
            switch (binding.BindingTarget.ObjectType)
            {
                case ObjectType.VariableColumn:
                    if (binding.BindingTarget.PropertyFullName == "VariableName")
                    {
                        string[] targetObjectFullNameParts = binding.BindingTarget.ObjectFullName.SplitObjectNames();
                        string[] sourceObjectFullNameParts = source.ObjectFullName.SplitObjectNames();
                        if (targetObjectFullNameParts.Length < sourceObjectFullNameParts.Length + 1)
                        {
                            return false;
                        }
                        for (int i = 0; i < sourceObjectFullNameParts.Length; i++)
                        {
                            targetObjectFullNameParts[i + 1] = sourceObjectFullNameParts[i];
                        }
                        binding.BindingTarget.ObjectFullName = targetObjectFullNameParts.CombineObjectNames();
                        return true;
                    }
                    break;

                case ObjectType.IndirectVariable:
                    if (binding.BindingTarget.PropertyFullName == "VariableName")
                    {
                        binding.BindingTarget.ObjectFullName = source.ObjectFullName;
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Replaces the binding text with new source name.
        /// </summary>
        /// <remarks>
        /// This method will not update binding sources collection of binding.
        /// </remarks>
        /// <param name="bindingText">Binding text.</param>
        /// <param name="bindingType">Binding type.</param>
        /// <param name="newSourceName">New source name.</param>
        /// <param name="oldSourceName">Old source name.</param>
        /// <param name="objectType">Source type.</param>
        /// <param name="propertyName">Source property name.</param>
        private string ReplaceBindingTextWithNewSource(
            string bindingText,
            BindingType bindingType,
            string newSourceName,
            string oldSourceName,
            ObjectType objectType,
            string propertyName)
        {
            // The property name is the same on both sides, so only the object name changes in the
            // text; the parser result is then passed through FormatBindingText before being
            // returned.
            BindingSourceReplaceInfo replaceInfo = new BindingSourceReplaceInfo()
            {
                NewObjectName = newSourceName,
                ObjectType = objectType,
                OldObjectName = oldSourceName,
                NewPropertyName = propertyName,
                OldPropertyName = propertyName
            };
            bindingText = _dependencies.BindingTextParser.ReplaceBindingSource(replaceInfo, bindingText, bindingType);
            return FormatBindingText(bindingText, bindingType);
        }

        /// <summary>
        /// Returns the new full name and the old parent name; when the flag is true, only the
        /// parent part of the current name is replaced by the changed name.
        /// </summary>
        private static (string newFullName, string oldParentName) Rename(string currentFullName, ObjectType objectType, ObjectType changedObjectType, string changedObjectName, bool isParentRename)
        {
            return ObjectNamingHelper.Rename(currentFullName, objectType, changedObjectType, changedObjectName, isParentRename);
        }

        /// <summary>
        /// Lazily yields only the candidates that CheckAndUpdateBindingForDelete actually changed.
        /// </summary>
        private IEnumerable<Binding> PrepareUpdatedBindingsOnDelete(ChangeCollectionById changesById, IndexedBindingCollection cache)
        {
            var impactedBindings = GetBindingsImpactedByDelete(changesById, cache);
            foreach (var binding in impactedBindings)
            {
                if (CheckAndUpdateBindingForDelete(binding, changesById))
                {
                    yield return binding;
                }
            }
        }

        /// <summary>
        /// A deleted converter loses its id but keeps its name. A source whose object or parent was
        /// deleted loses its id and parents but keeps its name, so a later add of an object with
        /// that name can re-link it. Other sources are checked for impacting property changes until
        /// the binding is already modified.
        /// </summary>
        private bool CheckAndUpdateBindingForDelete(Binding binding, ChangeCollectionById changesById)
        {
            var modified = false;
            if (binding.ConverterId.HasValue
                && changesById.ContainsId(binding.ConverterId.Value))
            {
                binding.ConverterId = null;
                modified = true;
            }

            foreach (BindingSource source in binding.BindingSources)
            {
                if (source.ObjectId.HasValue
                        && (changesById.ContainsId(source.ObjectId.Value)
                            || (source.ParentIds is not null && source.ParentIds.Any(changesById.ContainsId))))
                {
                    source.ObjectId = null;
                    source.ParentIds = null;
                    modified = true;
                    continue;
                }

                if (!modified)
                {
                    modified = DoesChangesImpactBinding(binding, source, changesById);
                }
            }

            return modified;
        }

        /// <summary>
        /// Skips bindings whose target or a target parent is among the deleted objects, since those
        /// are removed wholesale; it keeps bindings whose converter, a source or a source parent
        /// was deleted, plus nested Log-value readers.
        /// </summary>
        private static IEnumerable<Binding> GetBindingsImpactedByDelete(ChangeCollectionById changesById, IndexedBindingCollection cache)
        {
            var result = cache.GetByTargetFilter(
                t => !changesById.ContainsId(t.ObjectId)
                    && (t.ParentIds.Count == 0 || t.ParentIds.All(x => !changesById.ContainsId(x))),
                b => (b.ConverterId != null
                        && changesById.ContainsId(b.ConverterId.Value))
                    || b.BindingSources.Any(bs =>
                        bs.ObjectId != null
                        && changesById.ContainsId(bs.ObjectId.Value)
                        || (bs.ParentIds != null
                            && bs.ParentIds.Any(changesById.ContainsId))));

            return result.Concat(GetImpactedNestedBindings(cache, result));
        }

        /// <summary>
        /// Reexamines bindings that read changed objects, starting from the instance already edited
        /// in this batch if one exists. It downgrades modes for converters whose subtype changed,
        /// reparses array-indirect sources after a Dimension change, and otherwise refreshes each
        /// source's status.
        /// </summary>
        private async IAsyncEnumerable<Binding> PrepareUpdatedBindingsOnPropertyChangeAsync(
            ChangeCollectionById changesById,
            IndexedBindingCollection cache,
            IValidationContext validationContext,
            Dictionary<Guid, Binding> updatedBindings)
        {
            var impactedBindings = GetBindingsImpactedByPropertyChange(cache, changesById.Keys);
            bool DoesDimensionChangesImpactBinding(BindingSource source) =>
                BindingService.DoesDimensionChangesImpactBinding(source, changesById);

            foreach (var binding in impactedBindings)
            {
                // Prefers the instance already edited by the add or rename steps, so those edits
                // are not lost by starting again from the cached copy.
                Binding bindingToUpdate = updatedBindings.GetValueOrDefault(binding.Id) ?? binding;
                bool modified = false;

                if (bindingToUpdate.ConverterId.HasValue
                    && changesById.TryGetValue(bindingToUpdate.ConverterId.Value, out ChangeInfo change))
                {
                    UpdateBindingModeOfConverter(change.SubType, bindingToUpdate);
                }
                
                // If array indirect variable is an binding source, we
                // need to reparse, since array indirection can affect
                // what will be the final binding sources.
                bool sourcesReplaced = GetArrayIndirectVariableBindingSources(bindingToUpdate).Any(DoesDimensionChangesImpactBinding);
                if (sourcesReplaced)
                {
                    sourcesReplaced = await ReplaceArrayIndirectBindingSourcesAsync(
                        bindingToUpdate,
                        validationContext).ConfigureAwait(false);
                }

                if (sourcesReplaced)
                {
                    yield return bindingToUpdate;
                    continue;
                }

                await bindingToUpdate.BindingSources.ForEachAsync(UpdateSource).ConfigureAwait(false);

                if (modified)
                {
                    yield return bindingToUpdate;
                }

                // A status flip marks the binding modified; otherwise the source is checked for an
                // impacting property change only while the binding is not yet modified.
                async Task UpdateSource(BindingSource source)
                {
                    if (await UpdatePropertyStatusAsync(source, validationContext).ConfigureAwait(false))
                    {
                        modified = true;
                    }
                    else if (!modified)
                    {
                        modified = DoesChangesImpactBinding(bindingToUpdate, source, changesById);
                    }
                }
            }
        }

        /// <summary>
        /// Only bindings with more than one source whose text is array indirect are searched for
        /// ArrayIndirectVariable sources; all others yield an empty array without scanning.
        /// </summary>
        private static IEnumerable<BindingSource> GetArrayIndirectVariableBindingSources(Binding binding) =>
            binding.BindingSources.Count > 1 && BindingHelper.IsArrayIndirect(binding.BindingText) ?
            binding.BindingSources.Where(x => x.ObjectType == ObjectType.ArrayIndirectVariable) :
            Array.Empty<BindingSource>(); // optimization for the most common case

        /// <summary>
        /// Only a resolved source whose own object change lists the Dimension property counts.
        /// </summary>
        private static bool DoesDimensionChangesImpactBinding(BindingSource source, ChangeCollectionById changesById)
        {
            if (!source.ObjectId.HasValue)
            {
                return false;
            }

            return changesById.TryGetValue(source.ObjectId.Value, out ChangeInfo change)
                && change.PropertyFullNames.Contains("Dimension");
        }

        /// <summary>
        /// Rebuilds the sources from the binding text and replaces them only when the
        /// array-indirect names differ; it returns false when they match, so the caller goes on to
        /// the per-source checks.
        /// </summary>
        private async Task<bool> ReplaceArrayIndirectBindingSourcesAsync(
            Binding bindingToUpdate,
            IValidationContext validationContext,
            CancellationToken cancellationToken = default)
        {
            var bindingSources = await _dependencies.BindingFactory.CreateBindingSourcesAsync(
                bindingToUpdate.BindingText,
                bindingToUpdate.Type,
                screenId: bindingToUpdate.BindingTarget.ScreenId,
                validationContext,
                cancellationToken).ConfigureAwait(false);
            if (AreSourcesNamesSame(bindingSources, bindingToUpdate.BindingSources))
            {
                return false;
            }

            bindingToUpdate.BindingSources.Clear();
            bindingToUpdate.BindingSources.AddRange(bindingSources);
            return true;
        }

        /// <summary>
        /// Compares pairs by position and only where either side is array indirect. Old
        /// [ArrayIndirect "A", Variable "X"] and new [ArrayIndirect "A", Variable "Y"] count as the
        /// same, while a difference in source count always counts as different.
        /// </summary>
        private static bool AreSourcesNamesSame(IList<BindingSource> newSources, IList<BindingSource> oldSources)
        {
            if (newSources.Count != oldSources.Count)
            {
                return false;
            }

            for (int i = 0; i < newSources.Count; i++)
            {
                var newSource = newSources[i];
                var oldSource = oldSources[i];

                if (newSource.ObjectType != ObjectType.ArrayIndirectVariable && oldSource.ObjectType != ObjectType.ArrayIndirectVariable)
                {
                    continue;
                }

                if (newSource.ObjectFullName != oldSource.ObjectFullName)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A resolved source affects the binding when its object's change lists a binding-affecting
        /// property, when it reads a Log's Value (whichever object changed), or when the binding's
        /// converter is among the changed objects.
        /// </summary>
        private bool DoesChangesImpactBinding(Binding binding, BindingSource source, ChangeCollectionById changesById)
        {
            if (!source.ObjectId.HasValue)
            {
                return false;
            }

            if (changesById.TryGetValue(source.ObjectId.Value, out ChangeInfo change)
                && change.PropertyFullNames.Any(p => p?.Length > 0 && IsPropertyImpactBinding(source, p)))
            {
                return true;
            }

            if (source is not null
                && source.ObjectType == ObjectType.Log
                && source.PropertyFullName == "Value")
            {
                return true;
            }

            if (binding.ConverterId.HasValue)
            {
                return changesById.ContainsId(binding.ConverterId.Value);
            }
            return false;
        }

        /// <summary>
        /// Graphic objects are judged through their property definitions; every other type must
        /// appear with the property name in ImpactedTypePropertyMap.
        /// </summary>
        private bool IsPropertyImpactBinding(BindingSource source, string propertyName)
        {
            if (!source.ObjectId.HasValue)
            {
                return false;
            }

            if (source.ObjectType == ObjectType.GraphicObject)
            {
                return IsGraphicObjectPropertyImpactedBinding(source.ObjectType, source.SubType, propertyName);
            }

            return ImpactedTypePropertyMap.Contains((source.ObjectType, propertyName));
        }

        /// <summary>
        /// Only sub-properties count: a BrushType property under a brush-typed parent, or
        /// ColorIndexEnabled under a Color. A property without a definition or without a parent
        /// returns false.
        /// </summary>
        private bool IsGraphicObjectPropertyImpactedBinding(ObjectType sourceObjectType, string subtype, string propertyName)
        {
            var propertyDef = _dependencies.PropertyDefinitionStore.GetPropertyDefinition(sourceObjectType, subtype, propertyName);
            if (propertyDef?.Parent is null)
            {
                return false;
            }

            if (propertyDef.PropertyType == "BrushType" && BrushTypes.IsBrush(propertyDef.Parent.PropertyType))
            {
                return true;
            }
            
            return propertyDef.PropertyName == "ColorIndexEnabled" // ColorIndexEnabled property of Color structure
                    && propertyDef.Parent.PropertyType == "Color";
        }

        /// <summary>
        /// Get the list of bindings that will get impacted/changed when update operation done on the bindings.
        /// </summary>
        /// <param name="cache">Index binding collection.</param>
        /// <param name="objectIds">Updated binding source object ids.</param>
        /// <returns>The list of bindings that will get impacted/changed when update operation done on the updated bindings.</returns>
        private static IEnumerable<Binding> GetBindingsImpactedByPropertyChange(
            IndexedBindingCollection cache,
            ICollection<Guid> objectIds)
        {
            // Direct readers of the changed objects, plus bindings that read a Log whose Value is
            // fed through an array-indirect source.
            var impactedBindings = GetBindingsImpactedBySourceIds(cache, objectIds);
            return impactedBindings.Concat(GetImpactedNestedBindings(cache, impactedBindings));
        }

        /// <summary>
        /// Matches bindings whose converter or any resolved source is one of the ids; unresolved
        /// sources never match.
        /// </summary>
        private static IList<Binding> GetBindingsImpactedBySourceIds(IndexedBindingCollection cache, ICollection<Guid> objectIds)
        {
            return cache.GetByFilter(b => b.ConverterId != null && objectIds.Contains(b.ConverterId.Value)
                    || b.BindingSources.Any(bs => bs.ObjectId != null && objectIds.Contains(bs.ObjectId.Value)));
        }

        /// <summary>
        /// For each binding feeding a Log's Value from an array-indirect source, the bindings that
        /// read that Log are also returned. For example, if Log L's Value is bound through an
        /// array-indirect source, any binding with L as a source is included.
        /// </summary>
        private static IEnumerable<Binding> GetImpactedNestedBindings(IndexedBindingCollection cache, IList<Binding> bindings)
        {
            HashSet<Guid> additionalSourceIds = new HashSet<Guid>();

            foreach (var binding in bindings)
            {
                if (binding.BindingSources.Any(s => s.ObjectType == ObjectType.ArrayIndirectVariable)
                    && binding.BindingTarget.ObjectType == ObjectType.Log
                    && binding.BindingTarget.PropertyFullName == "Value")
                {
                    additionalSourceIds.Add(binding.BindingTarget.ObjectId);
                }
            }

            return additionalSourceIds.Count > 0
                ? cache.GetBySourceFilter(s => s.ObjectId != null && additionalSourceIds.Contains(s.ObjectId.Value))
                : Array.Empty<Binding>();
        }

        /// <summary>
        /// Rename changes go to the listeners, and then each per-screen collection is published
        /// directly, without validation and without adding to any result.
        /// </summary>
        private async Task NotifyRenamingAsync(ICollection<Binding> bindings, IValidationContext validationContext)
        {
            var bindingChanges = PrepareBindingChanges(bindings, BindingChangeType.ObjectRename, validationContext, bindingOptions: null);
            await NotifyListenersAsync(bindingChanges).ConfigureAwait(false);

            bindingChanges.Select(b => b.Changes).ForEach(PublishChanges);
        }

        #endregion IBindingUpdateCommandService members

        #region IUpdatePropertyStatusForCompatibilityService members

        /// <inheritdoc/>
        public Task UpdateBindingPropertyStatusForCompatibilityAsync(IList<Binding> bindings, IValidationContext validationContext)
        {
            // Both arguments are required; this path refreshes status and stores the bindings
            // without creating or removing any.
            if (bindings is null)
            {
                throw new ArgumentNullException(nameof(bindings));
            }
            if (validationContext is null)
            {
                throw new ArgumentNullException(nameof(validationContext));
            }

            return UpdateBindingPropertyStatusForCompatibilityCoreAsync(bindings, validationContext);
        }

        /// <summary>
        /// Refreshes source status, stores the bindings in both caches and notifies listeners with
        /// the add-object flag set; nothing here validates or publishes the changes.
        /// </summary>
        private async Task UpdateBindingPropertyStatusForCompatibilityCoreAsync(IList<Binding> bindings, IValidationContext validationContext)
        {
            await UpdateBindingPropertyStatusAsync(bindings, validationContext).ConfigureAwait(false);

            _dependencies.BindingsCache.GetBindingsCollection(_storeInfo).AddOrUpdateRange(bindings);
            validationContext.Cache.UpdateBindings(bindings, false);
            var bindingChanges = PrepareBindingChanges(bindings, BindingChangeType.Update, validationContext, new SetBindingOptions() { IsCalledViaAddObjectOperation = true });
            await NotifyListenersAsync(bindingChanges).ConfigureAwait(false);
        }

        #endregion IUpdatePropertyStatusForCompatibilityService members

        #region IBindingReplaceService Members

        /// <summary>
        /// Callback method that can change binding text based on the changes made by replace operation.
        /// </summary>
        /// <param name="replaceInfo">Replace information.</param>
        /// <param name="binding">Binding object.</param>
        /// <param name="validationContext">Validation context.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        private delegate Task<bool> ReplaceCallback(BindingReplaceInfoBase replaceInfo, Binding binding, IValidationContext validationContext, CancellationToken cancellationToken);

        /// <summary>
        /// Binding ids are always required. A text replacement also needs non-empty replace text, a
        /// converter replacement takes a separate path, and any other kind of replace info throws.
        /// </summary>
        public Task<BindingChangeResult> ReplaceBindingsAsync(BindingReplaceInfoBase replaceInfo, CancellationToken cancellationToken = default)
        {
            if (replaceInfo is null)
            {
                throw Exceptions.ArgumentNull(nameof(replaceInfo));
            }
            if (replaceInfo.BindingIds is null || replaceInfo.BindingIds.Count == 0)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(replaceInfo), nameof(replaceInfo.BindingIds));
            }

            if (replaceInfo is BindingReplaceInfo bindingReplaceInfo)
            {
                if (string.IsNullOrEmpty(replaceInfo.ReplaceText))
                {
                    throw Exceptions.ArgumentCannotBeEmpty(nameof(replaceInfo), nameof(replaceInfo.ReplaceText));
                }

                // The text callback rewrites each binding; the shared driver decides which
                // bindings are stored and reported.
                return ReplaceBindingsAsync(bindingReplaceInfo, ReplaceAndUpdateEntityAsync, cancellationToken);
            }
            else if (replaceInfo is BindingConverterReplaceInfo bindingConverterReplaceInfo)
            {
                return ReplaceConverterAsync(bindingConverterReplaceInfo, cancellationToken);
            }

            throw Exceptions.ArgumentInvalid(nameof(replaceInfo), "Value provided for 'replaceInfo' not supported.");
        }
        /// <summary>
        /// Replaces target or source binding in entities based on bindings specified in replace operation.
        /// </summary>
        /// <param name="replaceInfo">Replace information.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task.</returns>
        private async Task<BindingChangeResult> ReplaceBindingsAsync(BindingReplaceInfoBase replaceInfo, ReplaceCallback replaceAction, CancellationToken cancellationToken)
        {
            // Applies the callback to each listed binding that exists in the cache and keeps only
            // those it reports as changed. Those are refreshed, stored and reported together with
            // the bindings impacted by their targets.
            List<Guid> targetIds = new List<Guid>(replaceInfo.BindingIds.Count);
            IValidationContext validationContext = _dependencies.ValidationContextFactory.CreateDefault(_storeInfo);
            IndexedBindingCollection cache = _dependencies.BindingsCache.GetBindingsCollection(_storeInfo);
            List<Binding> bindings = new List<Binding>();
            foreach (var binding in cache.GetByIds(replaceInfo.BindingIds))
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (await replaceAction.Invoke(replaceInfo, binding, validationContext, cancellationToken).ConfigureAwait(false))
                {
                    bindings.Add(binding);
                    targetIds.Add(binding.BindingTarget.ObjectId);
                    AddCacheRequests(binding, validationContext);
                }
            }
            cancellationToken.ThrowIfCancellationRequested();

            // None of the bindings changed, so nothing is stored or reported.
            if (bindings.Count == 0)
            {
                return BindingChangeResult.CreateDefault();
            }

            await UpdateBindingPropertyStatusAsync(bindings, validationContext).ConfigureAwait(false);
            cache.AddOrUpdateRange(bindings);
            validationContext.Cache.UpdateBindings(bindings, false);
            bindings.AddRange(GetImpactedBindingsByBindingOperations(cache, targetIds));
            // Null options mean the resulting Update changes are both validated and published.
            return await FinalizeBindingUpdatesAsync(bindings, validationContext, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Reports the bindings as Update changes and returns the result object that
        /// PrepareBindingChangesAndNotifyAsync filled.
        /// </summary>
        private async Task<BindingChangeResult> FinalizeBindingUpdatesAsync(List<Binding> bindings, IValidationContext validationContext, SetBindingOptions bindingOptions)
        {
            BindingChangeResult results = BindingChangeResult.CreateDefault();
            await PrepareBindingChangesAndNotifyAsync(bindings, BindingChangeType.Update, validationContext, bindingOptions, results).ConfigureAwait(false);
            return results;
        }

        /// <summary>
        /// Queues the target, the converter and each resolved source whose property is not always
        /// available. These are the same sources IsPropertyAvailableAsync would look up in the
        /// validation cache.
        /// </summary>
        private static void AddCacheRequests(Binding binding, IValidationContext validationContext)
        {
            validationContext.Cache.RequestToCache(binding.BindingTarget.ObjectId, binding.BindingTarget.ObjectType, binding.BindingTarget.ScreenId);
            if (binding.ConverterId.HasValue)
            {
                validationContext.Cache.RequestToCache(binding.ConverterId.Value, ObjectType.Converter);
            }

            binding.BindingSources?.ForEach(bindingSource =>
            {
                if (!bindingSource.ObjectId.HasValue)
                {
                    return;
                }

                if (string.IsNullOrEmpty(bindingSource.PropertyFullName)
                    || VisiblePropertyList.IsPropertyAlwaysAvailable(bindingSource.ObjectType, bindingSource.SubType, bindingSource.PropertyFullName))
                {
                    return;
                }

                validationContext.Cache.RequestToCache(bindingSource.ObjectId.Value, bindingSource.ObjectType, bindingSource.ScreenId);
            });
        }

        /// <summary>
        /// Returns false when the new text equals the current text by ordinal comparison. Otherwise
        /// the stored text is formatted, the sources are rebuilt from the unformatted text, and a
        /// VariableColumn target fed by an array-indirect source gets its middle name part
        /// replaced.
        /// </summary>
        private async Task<bool> ReplaceAndUpdateEntityAsync(BindingReplaceInfoBase replaceInfo, Binding binding, IValidationContext validationContext, CancellationToken cancellationToken)
        {
            string newBindingText = await ReplaceBindingText((BindingReplaceInfo)replaceInfo, binding, validationContext, cancellationToken).ConfigureAwait(false);
            if (string.Equals(newBindingText, binding.BindingText, StringComparison.Ordinal))
            {
                return false;
            }

            binding.BindingText = FormatBindingText(newBindingText, binding.Type);

            IList<BindingSource> bindingSources = await _dependencies.BindingFactory.CreateBindingSourcesAsync(
                newBindingText,
                binding.Type,
                screenId: binding.BindingTarget.ScreenId,
                validationContext,
                cancellationToken).ConfigureAwait(false);
            // The old sources are cleared before the new list is checked, so an empty parse leaves
            // the binding with no sources and returns false.
            binding.BindingSources.Clear();

            BindingSource bindingSource = bindingSources.FirstOrDefault();
            if (bindingSource is null)
            {
                return false;
            }

            binding.BindingSources.AddRange(bindingSources);

            if (binding.BindingTarget.ObjectType != ObjectType.VariableColumn
                || bindingSource.ObjectType != ObjectType.ArrayIndirectVariable)
            {
                return true;
            }

            // Only names with at least three parts are rewritten: the first (table) and last
            // (column) parts are kept and everything in between becomes the source name, so [T, V,
            // C] with source S becomes [T, S, C].
            string[] objectNames = binding.BindingTarget.ObjectFullName.SplitObjectNames();
            if (objectNames.Length < 3)
            {
                return true;
            }

            string table = objectNames[0];
            string column = objectNames[objectNames.Length - 1];
            binding.BindingTarget.ObjectFullName =
                PropertyExtensions.JoinPropertyNames(new[] { table, bindingSource.ObjectFullName, column });

            return true;
        }
        /// <summary>
        /// The Replace option takes the replace text as the whole new binding text. Otherwise the
        /// replace text is parsed as a source of the searched type, and that source is put into the
        /// existing text in place of either the named source or the first source.
        /// </summary>
        private async Task<string> ReplaceBindingText(BindingReplaceInfo replaceInfo, Binding binding, IValidationContext validationContext, CancellationToken cancellationToken)
        {
            string newBindingText = string.Empty;

            if (replaceInfo.ReplaceOption == ReplaceOption.Replace)
            {
                newBindingText = replaceInfo.ReplaceText;
            }
            else
            {
                (BindingSourceInfo sourceInfo, _) = await _dependencies.BindingFactory.ParseTextAndGetSourceInfo(
                    replaceInfo.SearchedObjectType,
                    replaceInfo.ReplaceText,
                    screenId: binding.BindingTarget.ScreenId,
                    ignoreBindingTypeValidation: false,
                    validationContext,
                    cancellationToken)
                .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

                BindingSource oldBindingSource = binding.BindingSources.FirstOrDefault();
                // With no existing source there is nothing to replace, and the empty string is
                // returned for the caller to compare against the current text.
                if (oldBindingSource is null)
                {
                    return newBindingText;
                }

                ObjectType newObjectType = sourceInfo.ObjectType;
                // With no name given, the first source's object and property are replaced; with a
                // name, the property of the source having that full name is replaced, and all
                // property occurrences are replaced either way.
                BindingSourceReplaceInfo bindingSourceReplaceInfo = new BindingSourceReplaceInfo()
                {
                    ObjectType = newObjectType,
                    OldObjectName = replaceInfo.ObjectNameToReplace ?? oldBindingSource.ObjectFullName,
                    NewObjectName = sourceInfo.ObjectFullName,
                    OldPropertyName = replaceInfo.ObjectNameToReplace is null
                        ? oldBindingSource.PropertyFullName
                        : binding.BindingSources.FirstOrDefault(x => x.ObjectFullName == replaceInfo.ObjectNameToReplace)?.PropertyFullName,
                    NewPropertyName = sourceInfo.PropertyFullName,
                    ReplaceAllPropertyNames = true
                };

                newBindingText = _dependencies.BindingTextParser.ReplaceBindingSource(bindingSourceReplaceInfo, binding.BindingText, binding.Type);
            }

            return newBindingText;
        }

        /// <summary>
        /// Points every listed binding at the converter named by the replace text. A found
        /// converter sets its id and name and may downgrade the mode; otherwise the id is cleared
        /// and the text is stored as the name for later resolution by an add. Each binding counts
        /// as changed.
        /// </summary>
        private Task<BindingChangeResult> ReplaceConverterAsync(BindingConverterReplaceInfo replaceInfo, CancellationToken cancellationToken)
        {
            ObjectMetadata converterMetadata = null;

            return ReplaceBindingsAsync(replaceInfo, async (converterReplaceInfo, binding, validationContext, cancellationTokenLocal) =>
            {
                cancellationTokenLocal.ThrowIfCancellationRequested();
                
                // Captured across callbacks: once a converter has been found it is reused for the
                // remaining bindings, while a failed lookup is simply tried again for the next
                // binding.
                converterMetadata ??= (await validationContext.Cache.GetObjectMetadataByNameAsync(ObjectType.Converter,
                    new[] { converterReplaceInfo.ReplaceText })
                    .ConfigureAwait(false))
                    .GetValueOrDefault(converterReplaceInfo.ReplaceText);

                if (converterMetadata is not null)
                {
                    binding.ConverterId = converterMetadata.UniqueId;
                    binding.ConverterName = converterMetadata.ObjectFullName;
                    if (binding.ConverterId.HasValue)
                    {
                        UpdateBindingModeOfConverter(converterMetadata.SubType, binding);
                    }
                }
                else
                {
                    binding.ConverterId = null;
                    binding.ConverterName = converterReplaceInfo.ReplaceText;
                }

                return true;
            }, cancellationToken);
        }

        /// <summary>
        /// A converter with a subtype other than Scale or Unit turns a two-way binding into
        /// one-way; a null or empty subtype leaves the mode alone.
        /// </summary>
        private static void UpdateBindingModeOfConverter(string converterType, Binding binding)
        {
            if (!string.IsNullOrEmpty(converterType)
                && converterType != "Scale"
                && converterType != "Unit"
                && binding.Mode == BindingMode.TwoWay)
            {
                binding.Mode = BindingMode.OneWay;
            }
        }

        #endregion IBindingReplaceService Members

        #region Private Methods

        /// <summary>
        /// Updates and fetches all the impacted bindings/changes, and publishes the results.
        /// </summary>
        /// <param name="bindings">Updated bindings.</param>
        /// <param name="changeType">Binding change type.</param>
        /// <param name="validationContext">Validation Context to use.</param>
        /// <param name="bindingOptions">Binding update options.</param>
        /// <param name="results">Result object to which publish.</param>
        private async Task PrepareBindingChangesAndNotifyAsync(ICollection<Binding> bindings, BindingChangeType changeType, IValidationContext validationContext, BindingOptions bindingOptions, BindingChangeResult results)
        {
            // An empty collection is ignored entirely: no validation service is created and no
            // listener is called.
            if (bindings.Count == 0)
            {
                return;
            }

            // Null options validate and publish; the Skip flags turn off each step separately, and
            // the validation service is only created when it will be used.
            var validate = bindingOptions is null || !bindingOptions.SkipValidation;
            var publish = bindingOptions is null || !bindingOptions.SkipPublication;
            IValidationService validationService = validate ? _dependencies.ValidationServiceFactory.CreateValidationService(validationContext) : null;

            // Inform Binding Listeners about binding changes.
            IList<BindingChanges> bindingChanges = PrepareBindingChanges(bindings, changeType, validationContext, bindingOptions);
            // Listeners hear about all screens before any change is validated, published or added
            // to the result.
            await NotifyListenersAsync(bindingChanges).ConfigureAwait(false);

            // For each per-screen collection the changes are added to the result first, then
            // validated, then published.
            await bindingChanges.Select(b => b.Changes).ForEachAsync(async changes =>
            {
                results.AddChanges(changes);
                if (validationService is not null)
                {
                    await validationService.ValidateAsync(changes).ConfigureAwait(false);
                }
                if (publish)
                {
                    PublishChanges(changes);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Groups bindings by target screen, with a null screen mapped to Guid.Empty for grouping
        /// and back to null afterwards. Each binding becomes a PropertyChange on its target object
        /// naming the bound property. For example, two bindings on screen S and one global binding
        /// give two BindingChanges.
        /// </summary>
        private IList<BindingChanges> PrepareBindingChanges(IEnumerable<Binding> bindings, BindingChangeType changeType, IValidationContext validationContext, BindingOptions bindingOptions)
        {
            List<BindingChanges> result = new List<BindingChanges>();
            foreach (var bindingGrouping in bindings.GroupBy(
                b => b.BindingTarget.ScreenId ?? Guid.Empty))
            {
                Guid? screenId = bindingGrouping.Key == Guid.Empty
                    ? null
                    : bindingGrouping.Key;

                BindingChanges bindingChangesByScreen = new BindingChanges(
                    changeType,
                    screenId,
                    _storeInfo,
                    validationContext,
                    bindingOptions);

                bindingGrouping.ForEach(binding =>
                {
                    var change = new ChangeInfo(
                            binding.BindingTarget.ObjectType,
                            binding.BindingTarget.SubType,
                            binding.BindingTarget.ObjectId,
                            binding.BindingTarget.ObjectFullName)
                                .WithParents(binding.BindingTarget.ParentIds);
                    change.PropertyFullNames.Add(binding.BindingTarget.PropertyFullName);
                    bindingChangesByScreen.Changes.Add(ChangeType.PropertyChange, change);
                    bindingChangesByScreen.AddBinding(binding);

                    // Queued again here because these bindings may not have passed through an
                    // earlier cache request, and validation will look up their objects.
                    AddCacheRequests(binding, validationContext);
                });

                result.Add(bindingChangesByScreen);
            }

            return result;
        }

        /// <summary>
        /// Without a listener provider nothing is awaited; otherwise every listener is given every
        /// per-screen change collection.
        /// </summary>
        private Task NotifyListenersAsync(IList<BindingChanges> bindingChanges)
        {
            return _dependencies.BindingListeners is null ?
                Task.CompletedTask :
                _dependencies.BindingListeners.GetListeners().ForEachAsync(listener =>
                (bindingChanges).ForEachAsync(
                    bindingChange => listener.NotifyBindingChangesAsync(
                        bindingChange)));
        }

        /// <summary>
        /// Sends the changes pointed out by the passed in change collection out
        /// to subscribers as a specific broadcast message.
        /// </summary>
        /// <param name="changes">A <see cref="ChangeInfoCollection"/> that contains
        /// the changes to send as a broadcast message.</param>
        protected void PublishChanges(ChangeInfoCollection changes)
        {
            // Without a change tracker the changes are silently not published.
            _dependencies.DataChangeTracker?.PublishAndTrackChanges(changes);
        }
        #endregion Private Methods

        /// <summary>
        /// The replace info is required; converter replacements are checked by name and all others
        /// through the binding factory.
        /// </summary>
        public Task<bool> DoesBindingSourceExist(
            BindingReplaceInfoBase replaceInfo,
            BindingType sourceBindingType,
            CancellationToken cancellationToken = default)
        {
            if (replaceInfo is null)
            {
                throw new ArgumentNullException(nameof(replaceInfo));
            }

            return DoesBindingSourceExistCore(replaceInfo, sourceBindingType, cancellationToken);
        }

        /// <summary>
        /// Parses the text without binding-type validation and returns the first source marked
        /// primary. It returns null when there is none or when parsing throws a BindingException;
        /// other exceptions propagate.
        /// </summary>
        public async Task<BindingSource> GetPrimaryBindingSourceAsync(
            BindingType bindingType,
            string bindingText,
            Guid? screenId,
            CancellationToken cancellationToken = default)
        {
            BindingSource returnVal = null;
            try
            {
                IValidationContext context = _dependencies.ValidationContextFactory.CreateDefault(_storeInfo);
                await foreach ((BindingSourceInfo sourceInfo, Domain.Core.Common.ObjectMetadata objectMetadata) in _dependencies.BindingFactory.ParseTextAndGetSourceInfo(bindingType, bindingText, screenId, ignoreBindingTypeValidation: true, context, cancellationToken).ConfigureAwait(false))
                {
                    if (sourceInfo.IsPrimarySource)
                    {
                        returnVal = CreateBindingSource(sourceInfo, objectMetadata, screenId);
                        break;
                    }
                }
            }
            catch (BindingException)
            {
                // Eat the exception! Do nothing here since we will simply return null.
                // the caller checks for null and decides what to do based on that.
            }

            return returnVal;
        }

        /// <summary>
        /// A converter replacement only needs a converter with that exact name in the validation
        /// cache; other replacements ask the binding factory whether the text names an existing
        /// source of the given binding type.
        /// </summary>
        private async Task<bool> DoesBindingSourceExistCore(
            BindingReplaceInfoBase replaceInfo,
            BindingType sourceBindingType,
            CancellationToken
            cancellationToken = default)
        {
            IValidationContext context = _dependencies.ValidationContextFactory.CreateDefault(_storeInfo);
            if (replaceInfo is BindingConverterReplaceInfo converterReplaceInfo)
            {
                var converters = await context.Cache.GetObjectMetadataByNameAsync(
                    ObjectType.Converter,
                    new[] { converterReplaceInfo.ReplaceText }).ConfigureAwait(false);
                return converters.GetValueOrDefault(converterReplaceInfo.ReplaceText) is not null;
            }

            return await _dependencies.BindingFactory.DoesBindingSourceExist(
                replaceInfo.ReplaceText,
                sourceBindingType,
                context,
                cancellationToken).ConfigureAwait(false);
        }
    }
} //ns
