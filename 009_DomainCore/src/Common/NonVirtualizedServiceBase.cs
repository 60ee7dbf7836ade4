/*
 * Base for domain services that apply a patch result and then bring bindings, resources,
 * validation and change publication in line with it. FinalizeChangesAndNotifyAsync is the usual
 * entry: it collects bindings and resources from patched list items and removes and adds resource
 * files. It then hands off to UpdateBindingsAndValidateThenPublishAsync, which removes, updates
 * and creates bindings with their own validation and publication suppressed, then validates and
 * publishes all collected change groups. Store-dependent calls resolve their store through
 * StoreInfo, which falls back to the currently open project.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.Common
{
	internal abstract class NonVirtualizedServiceBase
	{
		private StoreInfo _storeInfo;

		protected NonVirtualizedServiceBase(StoreInfo storeInfo, IServiceDependencies serviceDependencies)
		{
			ServiceDependencies = serviceDependencies ?? throw new ArgumentNullException(nameof(serviceDependencies));
			_storeInfo = storeInfo;
		}

		protected IServiceDependencies ServiceDependencies { get; }
		protected IAppEnvService AppEnvService => ServiceDependencies.AppEnvService;

		protected StoreInfo StoreInfo
		{
			// A non-project store given at construction or assigned later is returned as is. A
			// null or project store is replaced by the open project's store info, so a service
			// built for a project follows whichever project is current; with no project open the
			// getter throws InvalidOperation.
			get
			{
				if (_storeInfo != null && _storeInfo.StoreType != StoreType.Project)
				{
					return _storeInfo;
				}

				return ServiceDependencies.ProjectStoreInfo ?? throw InvalidOperation("Project is not opened.");
			}

			set => _storeInfo = value;
		}

		protected IBindingServiceInternal GetBindingService() =>
			ServiceDependencies.ServiceFactory.GetService<IBindingServiceInternal>(StoreInfo);

		protected async Task FinalizeChangesAndNotifyAsync<TModel>(ChangeResult<TModel> patchResults, ServiceOperationType operationType, IValidationContext validationContext) where TModel : class
		{
			if (patchResults == null)
			{
				throw InvalidOperation($"{nameof(patchResults)} instance cannot be null");
			}

			// Requests caching of the objects named in the patch changes before the binding work
			// below.
			validationContext.Cache.RequestToCacheChangedObjects(patchResults.Changes);
			var bindingService = GetBindingService();

			// Must run before the checks below, because it fills BindingsToCreate and
			// ResourcesToAdd with values found in patched list items.
			PrepareBindingsAndResourcesForListPatch(patchResults);

			RemoveBindingArgs removedBindingArgs = null;
			// Binding removal is requested only when there are binding ids or object ids to
			// remove; a null argument makes the later step skip removal.
			if (patchResults.BindingIdsToRemove.Count > 0 || patchResults.ObjectIdsToRemoveBindings.Count > 0)
			{
				removedBindingArgs = new RemoveBindingArgs(patchResults.BindingIdsToRemove, patchResults.ObjectIdsToRemoveBindings);
			}
			// Old resources are removed before new ones are added, both through the current
			// store's resource provider.
			if (patchResults.ResourcesToRemove.Count > 0)
			{
				RemoveResources(patchResults.ResourcesToRemove);
			}

			if (patchResults.ResourcesToAdd.Count > 0)
			{
				AddResources(patchResults.ResourcesToAdd);
			}

			await UpdateBindingsAndValidateThenPublishAsync(bindingService, patchResults, patchResults.BindingsToCreate, removedBindingArgs, validationContext,
				operationType).ConfigureAwait(false);
		}

		protected void RemoveResources(System.Collections.Generic.ICollection<ResourceValue> resourcesToRemove)
		{
			if (resourcesToRemove.Count == 0)
			{
				return;
			}

			var resourceProviderService = ServiceDependencies.ServiceProvider.GetService<IResourceProviderFactory>().GetProvider(StoreInfo);

			resourcesToRemove.ForEach(resourceProviderService.RemoveResource);
		}

		protected void AddResources(System.Collections.Generic.ICollection<ResourceValue> resourcesToAdd)
		{
			if (resourcesToAdd.Count == 0)
			{
				return;
			}

			var resourceProviderService = ServiceDependencies.ServiceProvider.GetService<IResourceProviderFactory>().GetProvider(StoreInfo);
			foreach (var resource in resourcesToAdd)
			{
				// Resources whose path comes back null or empty are skipped.
				var resourceFilePath = resourceProviderService.GetResourcePath(resource);
				if (!string.IsNullOrEmpty(resourceFilePath))
				{
					resourceProviderService.AddFile(resourceFilePath, resource.DisplayValue);
				}
			}
		}

		protected async Task UpdateBindingsAndValidateThenPublishAsync<TModel>(
			IBindingServiceInternal bindingService, ChangeResult<TModel> changeResults,
			System.Collections.Generic.IList<BindingInfo> bindingsToCreate,
			RemoveBindingArgs removeBindingArgs,
			IValidationContext validationContext,
			ServiceOperationType operationType,
			bool publish = true) where TModel : class
		{
			// The binding operations below neither validate nor publish on their own; their
			// results are gathered in allChanges and validated and published together at the end.
			// IsCalledViaAddObjectOperation is set only for Add operations.
			var bindingOptions = new SetBindingOptions { SkipPublication = true, SkipValidation = true, IsCalledViaAddObjectOperation = operationType == ServiceOperationType.Add };
			var allChanges = BindingChangeResult.CreateDefault();
			allChanges.AddChanges(changeResults.Changes);

			if (removeBindingArgs != null)
			{
				var bindingRemoveResults = await bindingService.RemoveBindingsAsync(removeBindingArgs, validationContext, bindingOptions).ConfigureAwait(false);
				allChanges.AddChanges(bindingRemoveResults);
			}
			// Change entries for new bindings are appended to changeResults.Changes before
			// UpdateBindingsAsync runs, so the binding update sees the target properties that are
			// about to receive bindings.
			if (bindingsToCreate?.Count > 0)
			{
				AddChangesForBindingsToCreate(changeResults, bindingsToCreate);
			}

			var updatedBindings = await UpdateBindingsAsync(bindingService, changeResults, validationContext, changeResults.Changes).ConfigureAwait(false);
			allChanges.AddChanges(updatedBindings);
			// New bindings are set only after existing bindings have been removed and updated.
			if (bindingsToCreate?.Count > 0)
			{
				var setBindingResults = await bindingService.SetBindingsAsync(bindingsToCreate, validationContext, bindingOptions).ConfigureAwait(false);
				allChanges.AddChanges(setBindingResults);
			}

			await FillAdditionalDataForValidationAsync(changeResults, validationContext).ConfigureAwait(false);

			// With publish false, the groups are still validated but not published.
			await ValidateThenPublishAsync(allChanges, validationContext, publish).ConfigureAwait(false);
		}

		private static void AddChangesForBindingsToCreate<TModel>(ChangeResult<TModel> changeResults, System.Collections.Generic.IEnumerable<BindingInfo> bindings) where TModel : class
		{
			foreach (var bindingInfo in bindings)
			{
				// Each binding becomes a ValueUpdated entry for its target object, carrying the
				// parent ids, the screen id when present and the bound property's full name.
				var changeInfo = new ChangeInfo(bindingInfo.ObjectType, bindingInfo.SubType, bindingInfo.TargetId, bindingInfo.TargetObjectFullName)
					.WithParents(bindingInfo.TargetParentIds);
				if (bindingInfo.ScreenId != null)
				{
					changeInfo = changeInfo.WithScreen(bindingInfo.ScreenId.Value);
				}
				changeInfo.PropertyFullNames.Add(bindingInfo.TargetPropertyFullName);

				changeResults.Changes.Add(ChangeType.ValueUpdated, changeInfo);
			}
		}

		private static Task<BindingChangeResult> UpdateBindingsAsync(IBindingServiceInternal bindingService,
			ChangeResult changeResults, IValidationContext validationContext, ChangeInfoCollection changes)
		{
			// A fresh collection with the same store and screen id is filled, so merging
			// AdditionalChanges does not add them to the caller's Changes collection.
			var combinedChanges = new ChangeInfoCollection(changes.StoreInfo, changes.ScreenUniqueId);
			combinedChanges.AddRange(changes);
			if (changeResults.AdditionalChanges.Any())
			{
				combinedChanges.AddRange(changeResults.AdditionalChanges);
			}

			return bindingService.UpdateBindingsAsync(combinedChanges, validationContext);
		}

		protected virtual Task FillAdditionalDataForValidationAsync<TModel>(ChangeResult<TModel> changeResults, IValidationContext validationContext) where TModel : class => Task.CompletedTask;

		private async Task ValidateThenPublishAsync(GroupedChangeInfoCollection allChanges, IValidationContext validationContext, bool publish)
		{
			// Groups are handled one at a time; each is cached and fully validated before it is
			// published.
			foreach (var bindingChange in allChanges)
			{
				validationContext.Cache.RequestToCacheChangedObjects(bindingChange);
				await ValidateAsync(bindingChange, validationContext).ConfigureAwait(false);

				if (publish)
				{
					PublishChanges(bindingChange);
				}
			}
		}

		private static void PrepareBindingsAndResourcesForListPatch<TModel>(ChangeResult<TModel> patchResults) where TModel : class
		{
			foreach (var listChange in patchResults.ListChanges)
			{
				// Each list change must point at a model that is a PropertyObject whose changed
				// property is an IListProperty; anything else throws NotSupported.
				var model = patchResults.Models[listChange.ObjectId];
				var propertyObject = model as PropertyObject ?? throw NotSupported(ServiceErrorMessages.InvalidType(model.GetType()));
				if (propertyObject.GetProperty(listChange.ChangedListPropertyFullName) is not IListProperty changedProperty)
				{
					throw NotSupported(ServiceErrorMessages.InvalidType(nameof(changedProperty)));
				}

				PrepareBindingsAndResourcesFromListProperty(propertyObject, changedProperty, listChange.ChangeStartIndex,
					patchResults.Changes.ScreenUniqueId, patchResults);
			}
		}

		private static void PrepareBindingsAndResourcesFromListProperty(PropertyObject propertyObject, IListProperty listProperty, int startIndex,
			Guid? screenId, ChangeResult changeResult)
		{
			// A BindingValue becomes a BindingInfo for the owning object in BindingsToCreate, a
			// ResourceValue goes to ResourcesToAdd, and other values are ignored.
			void AddBindingAndResourceValue(IProperty property)
			{
				var value = property.GetValue();
				if (value is BindingValue bindingValue)
				{
					var bindingInfo = bindingValue.CreateBindingInfo(propertyObject.Type, propertyObject.SubType, propertyObject.UniqueId, propertyObject.FullName, property.FullName,
						propertyObject.ParentIds, screenId);
					changeResult.BindingsToCreate.Add(bindingInfo);
				}
				else if (value is ResourceValue resourceValue)
				{
					changeResult.ResourcesToAdd.Add(resourceValue);
				}
			}


			// Only items from startIndex on are scanned: with Count 5 and startIndex 3, items 3
			// and 4 are visited, and a startIndex at or past Count adds nothing. Items that are
			// collections also have all their nested properties checked.
			for (var i = startIndex; i < listProperty.Count; i++)
			{
				var childProperty = listProperty[i];
				AddBindingAndResourceValue(childProperty);

				if (childProperty is not IPropertyCollection childPropertyCollection)
				{
					continue;
				}

				foreach (var grandChild in childPropertyCollection.EnumerateAllProperties())
				{
					AddBindingAndResourceValue(grandChild);
				}
			}
		}

		/// <summary>
		/// Does nothing when no change tracker is set.
		/// </summary>
		protected void PublishChanges(ChangeInfoCollection changes) => ServiceDependencies.DataChangeTracker?.PublishAndTrackChanges(changes);

		protected Task ValidateAsync(ChangeInfoCollection changes, IValidationContext validationContext) =>
			ServiceDependencies.ValidationServiceFactory.CreateValidationService(validationContext).ValidateAsync(changes);


		/// <summary>
		/// Subclasses override this to give CreateChanges a screen id; the default leaves it null.
		/// </summary>
		protected virtual Guid? GetScreenId() => null;

		public ChangeInfoCollection CreateChanges() => new ChangeInfoCollection(StoreInfo, GetScreenId());
	}
}
