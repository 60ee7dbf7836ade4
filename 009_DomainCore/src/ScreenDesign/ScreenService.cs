/*
 * Edits one screen, identified by a Guid, and reports what changed. It reads the screen's object
 * tree through the screen provider, finds objects in it by name or id, restores properties from
 * backups, applies patches and swaps an object's layout type. Add, delete, restore and
 * property-change calls all end in FinalizeChangesAndNotifyAsync. That method walks the affected
 * objects, records a ChangeInfo for each and updates resources. It then marks the screen dirty and
 * passes the result to UpdateBindingsAndValidateThenPublishAsync. ScreenId, StoreInfo, the
 * provider and the two factories are fixed at construction and shared by every call.
 */
using Bellero.Shared;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign.Internals;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Bellero.Shared.Extensions.LinqExtensions;
using static Bellero.Shared.Extensions.StringExtensions;
using static Domain.Core.Common.PropertyObjectExtensions;
using static Domain.Core.ScreenDesign.Internals.ScreenHelper;

namespace Domain.Core.ScreenDesign
{
    class ScreenService : NonVirtualizedServiceBase, IScreenService
    {
        #region Constructors

        /// <summary>
        /// The resource provider factory and property object factory are resolved once here and
        /// reused by every later call, so each operation uses the same instances.
        /// </summary>
        public ScreenService(Guid screenUniqueId, StoreInfo storeInfo, IScreenProvider screenProvider, IServiceDependencies serviceDependencies)
            : base(storeInfo, serviceDependencies)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }
            _screenProvider = screenProvider ?? throw new ArgumentNullException(nameof(screenProvider));
            _resourceProviderFactory = serviceDependencies.ServiceProvider.GetService<IResourceProviderFactory>();
            _propertyObjectFactory = serviceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();
            ScreenId = screenUniqueId;
        }

        #endregion

        #region Fields

        private readonly IScreenProvider _screenProvider;
        private readonly IResourceProviderFactory _resourceProviderFactory;
        private readonly IPropertyObjectFactory _propertyObjectFactory;

        #endregion

        #region Properties

        /// <summary>
        /// Fixed for the lifetime of the instance; every lookup, dirty mark, save and ChangeInfo
        /// targets this screen.
        /// </summary>
        public Guid ScreenId { get; }

        #endregion

        /// <summary>
        /// Supplies ScreenId to the base class and to the ChangeResult created in
        /// FinalizeChangesAndNotifyAsync when the caller passes none.
        /// </summary>
        protected override Guid? GetScreenId()
        {
            return ScreenId;
        }

        #region Interface Methods

        public Task<PropertyObject> GetScreenAsync(CancellationToken cancellationToken = default)
        {
            return GetScreenAsync(null, cancellationToken);
        }

        /// <summary>
        /// Every call goes to the provider; the lookup helpers below call this once per lookup, so
        /// this class keeps no copy of the tree.
        /// </summary>
        public Task<PropertyObject> GetScreenAsync(ScreenOpenOptions options, CancellationToken cancellationToken = default)
        {
            return _screenProvider.GetScreenAsync(ScreenId, options, cancellationToken);
        }

        /// <summary>
        /// Shared tail of the add, delete, restore, property-change and layout paths. Changes are
        /// recorded and resources updated first, then bindings are optionally prepared inside a
        /// shared validation context. Resources are adjusted next, the screen is marked dirty, and
        /// only then is the result published. The returned collection is the ChangeResult's change
        /// list, which also holds any entries added before the call.
        /// </summary>
        private async Task<ChangeInfoCollection> FinalizeChangesAndNotifyAsync(ChangeType changeType, ICollection<PropertyObject> graphicObjects, NotifyAddRangeOptions options, bool createBindings = false, ICollection<string> propertyFullNames = null, ChangeResult<PropertyObject> changeResult = null)
        {
            if (changeResult == null)
            {
                // Screen can be retrieved (in most cases) without server calls,
                // but not always. Screen Id can be used to get the screen.
                changeResult = new ChangeResult<PropertyObject>(StoreInfo, GetScreenId());
            }
            // The capacity is only a starting size; the list grows when children are included.
            var gosToPatchChanges = new List<PropertyObject>(graphicObjects.Count);
            IResourceProviderService resourceProvider = _resourceProviderFactory.GetProvider(StoreInfo);

            // Children are walked unless options explicitly set IgnoreChildren. Delete, restore
            // and property-change pass null options, so a group passed with two children yields
            // three ChangeInfo entries.
            var objsToIterate = options is { IgnoreChildren: true }
                ? graphicObjects
                : graphicObjects.EnumerateHierarchy(g => g.Children);

            foreach (var graphicObject in objsToIterate)
            {
                gosToPatchChanges.Add(graphicObject);
                ScreenObjectPatcher.UpdateResourceValue(resourceProvider, changeType, graphicObject);
                changeResult.Changes.Add(changeType, CreateChangeInfo(graphicObject, propertyFullNames));
            }

            // The context is disposed by the using block only after publishing, so validation
            // during publish sees the shared context.
            var validationContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);

            using (validationContext)
            {
                var bindingService = GetBindingService();

                IList<BindingInfo> bindingsToCreate = null;
                RemoveBindingArgs removeBindingArgs = null;

                // Bindings are prepared for add, restore and layout changes; delete and
                // property-change notifications pass false and leave both values null.
                if (createBindings)
                {
                    (bindingsToCreate, removeBindingArgs) =
                        ScreenObjectPatcher.PrepareBindingInfoFromObjects(gosToPatchChanges, ScreenId);
                }

                // Removals run before additions, and both lists may already hold entries when the
                // caller supplied its own ChangeResult.
                RemoveResources(changeResult.ResourcesToRemove);
                AddResources(changeResult.ResourcesToAdd);

                // The screen is marked dirty before the changes are published.
                await MarkScreenDirtyAsync().ConfigureAwait(false);
                await UpdateBindingsAndValidateThenPublishAsync(bindingService, changeResult,
                    bindingsToCreate, removeBindingArgs, validationContext.Current, ServiceOperationType.Add, true).ConfigureAwait(false);

                return changeResult.Changes;
            }
        }

        /// <summary>
        /// Only marks the screen dirty; no ChangeInfo is produced and nothing is published.
        /// </summary>
        public Task NotifyChangesAsync()
        {
            return MarkScreenDirtyAsync();
        }

        private Task MarkScreenDirtyAsync()
        {
            return _screenProvider.MarkObjectAsDirtyAsync(ObjectType.Screen, ScreenId);
        }

        /// <summary>
        /// A null options value is replaced by NotifyAddRangeOptions.CreateDefault() before
        /// FinalizeChangesAndNotifyAsync reads IgnoreChildren.
        /// </summary>
        public Task<ChangeInfoCollection> NotifyAddRangeAsync(ICollection<PropertyObject> graphicObjects,
            NotifyAddRangeOptions? options = null, CancellationToken cancellationToken = default)
        {
            options ??= NotifyAddRangeOptions.CreateDefault();
            if (graphicObjects == null)
            {
                throw new ArgumentNullException(nameof(graphicObjects));
            }
            return FinalizeChangesAndNotifyAsync(ChangeType.Add, graphicObjects, options, true);
        }

        /// <summary>
        /// Arguments are checked in this non-async method, so a null argument throws
        /// ArgumentNullException directly to the caller instead of inside the returned task.
        /// </summary>
        public Task<ChangeInfoCollection> RestoreBackupAsync(IList<PropertyObject> backup, IList<Guid> targetObjectIds,
            IList<string> propertiesToRestore, PropertyObjectRestoreOptions restoreOptions = null, CancellationToken cancellationToken = default)
        {
            if (backup == null)
            {
                throw new ArgumentNullException(nameof(backup));
            }

            if (targetObjectIds == null)
            {
                throw new ArgumentNullException(nameof(targetObjectIds));
            }

            if (propertiesToRestore == null)
            {
                throw new ArgumentNullException(nameof(propertiesToRestore));
            }

            return RestoreBackupCoreAsync(backup, targetObjectIds,
                propertiesToRestore, restoreOptions, cancellationToken);
        }

        /// <summary>
        /// Both the backup list and the live objects are keyed by UniqueId. ToDictionary throws
        /// ArgumentException if the backup holds two objects with the same id. Each target id must
        /// be present in both maps, otherwise ObjectNotFoundException is thrown. Targets are
        /// processed in the order given.
        /// </summary>
        private async Task<ChangeInfoCollection> RestoreBackupCoreAsync(IList<PropertyObject> backup, IList<Guid> targetObjectIds,
            IList<string> propertiesToRestore, PropertyObjectRestoreOptions restoreOptions, CancellationToken cancellationToken)
        {
            var backupMap = backup.ToDictionary(b => b.UniqueId);
            // The live objects are looked up in one pass over the current screen tree, which stops
            // once as many matches as ids have been found.
            var objectMap = await GetPropertyObjectsAsync(targetObjectIds, cancellationToken).ConfigureAwait(false);
            var resourceProviderService = _resourceProviderFactory.GetProvider(StoreInfo);

            foreach (var objectId in targetObjectIds)
            {
                if (!backupMap.TryGetValue(objectId, out PropertyObject backupObj))
                {
                    throw new ObjectNotFoundException("Backup not available.");
                }

                if (!objectMap.TryGetValue(objectId, out PropertyObject obj))
                {
                    throw new ObjectNotFoundException(objectId, ObjectType.GraphicObject);
                }

                CopyPropertyValueAndRestoreResources(propertiesToRestore, restoreOptions,
                    obj, backupObj, resourceProviderService);
            }

            // Options are null here, so children of each restored object also get Update entries,
            // and every entry carries the restored property names.
            return await FinalizeChangesAndNotifyAsync(ChangeType.Update, objectMap.Values,
                null, true, propertiesToRestore).ConfigureAwait(false);
        }

        /// <summary>
        /// For each requested property that exists on the live object, the resources its current
        /// value uses are removed. The value is then copied from the backup, and backed-up resource
        /// files are added again when a file map exists for this object. Property names not present
        /// on the object are skipped.
        /// </summary>
        private void CopyPropertyValueAndRestoreResources(IEnumerable<string> propertiesToRestore,
            PropertyObjectRestoreOptions restoreOptions, PropertyObject obj,
            PropertyObject backupObj, IResourceProviderService resourceProviderService)
        {
            (Dictionary<string, PropertyFileNameMap> resourceProperties, string backupDirectory)
                = GetResourcesMapAndBackupDir(obj.UniqueId, restoreOptions);

            foreach (var propertyFullName in propertiesToRestore)
            {
                IProperty property = obj.GetProperty(propertyFullName);

                if (property == null)
                {
                    continue;
                }

                RemoveResourcesUsedByProperty(property);
                _propertyObjectFactory.CopyPropertyValue(backupObj, obj, propertyFullName);

                if (resourceProperties != null)
                {
                    AddResourcesFromProperty(property, resourceProperties, backupDirectory, resourceProviderService);
                }
            }
        }

        private static (Dictionary<string, PropertyFileNameMap> resourceProperties, string backupDirectory)
              GetResourcesMapAndBackupDir(Guid objectId, PropertyObjectRestoreOptions restoreOptions)
        {
            // The pattern is true when restoreOptions, ResourceBackupPath or both are null, or the
            // path is empty. In that case no files are re-added, though old resources are still
            // removed by the caller.
            if (restoreOptions?.ResourceBackupPath?.Length is not > 0)
            {
                return (null, string.Empty);
            }

            // ResourceBackup is keyed by object id. An object without an entry gets a null map,
            // and two entries with the same PropertyFullName make ToDictionary throw
            // ArgumentException.
            Dictionary<string, PropertyFileNameMap> resourceProperties =
                restoreOptions.ResourceBackup.TryGetValue(objectId, out var resourceList)
                ? resourceList.ToDictionary(r => r.PropertyFullName)
                : null;

            return (resourceProperties, restoreOptions.ResourceBackupPath);
        }

        private static void AddResourcesFromProperty(IProperty property,
            Dictionary<string, PropertyFileNameMap> propertyFileNameMaps,
            string backupPath, IResourceProviderService resourceProviderService)
        {
            // Only resource properties whose full name has a saved file entry get a file. For a
            // backup path "bak" and FileName "logo.png" the file is read from
            // bak/Resources/logo.png.
            foreach (var (propObj, resourceValue) in property.EnumerateAllResourceProperties())
            {
                if (propertyFileNameMaps.TryGetValue(propObj.FullName, out var value))
                {
                    string resourcePath = Path.Combine(backupPath, "Resources", value.FileName);
                    // The file is registered under the display value of the resource now held by
                    // the restored property.
                    resourceProviderService.AddFile(resourcePath, resourceValue.DisplayValue);
                }
            }
        }

        private void RemoveResourcesUsedByProperty(IProperty property)
        {
            // The resource values are collected into a list so the Any check and RemoveResources
            // work on the same snapshot.
            var resourcesToRemove = property.EnumerateAllResourceProperties().Select(r => r.resourceValue).ToList();

            if (resourcesToRemove.Any())
            {
                RemoveResources(resourcesToRemove);
            }
        }

        /// <summary>
        /// Delete entries are recorded for each object and, since options are null, for all of its
        /// descendants; no bindings are prepared.
        /// </summary>
        public virtual Task<ChangeInfoCollection> NotifyDeleteRangeAsync(ICollection<PropertyObject> graphicObjects, CancellationToken cancellationToken = default)
        {
            return FinalizeChangesAndNotifyAsync(ChangeType.Delete, graphicObjects, null);
        }

        #endregion

        #region PatchObject

        /// <summary>
        /// The patcher receives the Clone results, not the caller's patch instances.
        /// </summary>
        public async Task<ChangeInfoCollection> ApplyPatchesAsync(ICollection<IPatch<PropertyObject>> patches, CancellationToken cancellationToken = default)
        {
            patches = patches.Select(x => x.Clone()).ToList();
            var validationContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
            using (validationContext)
            {
                ChangeResult<PropertyObject> patchResults = await ServiceDependencies.ServiceProvider.CreateInstance<ScreenObjectPatcher>(StoreInfo)
                    .ApplyPatchesAsync(patches, ScreenId, x => GetPropertyObjectAsync(x, cancellationToken), cancellationToken).ConfigureAwait(false);
                // Unlike the private FinalizeChangesAndNotifyAsync, this path publishes through
                // the base class first and marks the screen dirty afterwards.
                await base.FinalizeChangesAndNotifyAsync(patchResults, ServiceOperationType.Patch, validationContext.Current).ConfigureAwait(false);
                await MarkScreenDirtyAsync().ConfigureAwait(false);
                return patchResults.Changes;
            }
        }

        /// <summary>
        /// Each entry names the object type, subtype, id, name and this screen. Property names are
        /// attached only when the caller passes them.
        /// </summary>
        private ChangeInfo CreateChangeInfo(PropertyObject graphicObject, ICollection<string> propertyFullNames = null)
        {
            var changeInfo = new ChangeInfo(ObjectType.GraphicObject, graphicObject.SubType,
                graphicObject.UniqueId, graphicObject.Name, ScreenId);

            if (propertyFullNames != null)
            {
                changeInfo.PropertyFullNames.AddRange(propertyFullNames);
            }

            return changeInfo;
        }
        #endregion

        #region Layout Type

        public Task<GraphicObject> ChangeLayoutTypeAsync(Guid objectId, LayoutType layoutType,
            GraphicObject? backup, CancellationToken cancellationToken = default)
        {
            return ChangeLayoutTypeCoreAsync(objectId, layoutType, backup, cancellationToken);
        }

        /// <summary>
        /// Replaces an object with a new object of another layout type in the same parent slot. Its
        /// id, name, options and children carry over, and its matching properties come from the
        /// backup or the old object. The old object is published as deleted and the new one as
        /// added. File resources in the new subtree are converted to file-name maps before the add
        /// and released after it.
        /// </summary>
        private async Task<GraphicObject> ChangeLayoutTypeCoreAsync(Guid objectId, LayoutType layoutType,
            GraphicObject? backup, CancellationToken cancellationToken)
        {
            PropertyObject screen = await GetScreenAsync(cancellationToken).ConfigureAwait(false);

            var go = (GraphicObject?)GetPropertyObject(screen, objectId)
                ?? throw new ObjectNotFoundException(objectId, ObjectType.GraphicObject);

            // Checked before the swap; only a change to the screen's first top-level child also
            // changes the screen or content type at the end.
            bool isRootObject = screen.Children[0].UniqueId == go.UniqueId;

            if (!IsLayoutTypeCompatible(layoutType, go.SubType))
            {
                throw Exceptions.InvalidOperation("ObjectType is not LayoutType or Incompatible layout type.");
            }

            var parent = go.Parent ?? throw Exceptions.InvalidOperation("Parent cannot be null");
            // The copy is inserted at the removed object's index, so sibling order is kept; an
            // object at index 2 of four children stays at index 2.
            int index = parent.Children.IndexOf(go);
            parent.Children.RemoveAt(index);

            GraphicObject newLayoutObject = CreateCopy(layoutType.ToString(), go, backup);
            // Resizability depends on the layout type and on whether the parent is a Content
            // object.
            newLayoutObject.IsResizable = IsRootLayoutResizable(layoutType, parent is Content);
            parent.Children.Insert(index, newLayoutObject);

            // This is required to clean up the contained bindings. 
            await FinalizeChangesAndNotifyAsync(ChangeType.Delete, new GraphicObject[] { go }, null).ConfigureAwait(false);

            var resourceProviderService = _resourceProviderFactory.GetProvider(StoreInfo);
            var resourcesToRemove = new List<ResourceValue>();

            // Every file resource in the new object and its descendants is replaced by a
            // ResourceFileNameMap built from its current path and display value. The original
            // values are kept for removal.
            foreach (PropertyObject graphicObject in newLayoutObject.EnumerateSelfAndAllChildren())
            {
                graphicObject.EnumerateLeafProperties().ForEach(property =>
                {
                    if (property.GetValue() is not ResourceValue resValue || resValue.Type != ResourceType.File)
                    {
                        return;
                    }
                    resourcesToRemove.Add(resValue);
                    graphicObject.SetValue(property.FullName,
                        new ResourceFileNameMap(resourceProviderService.GetResourcePath(resValue), resValue.DisplayValue));
                });
            }

            // A separate ChangeResult lets PrepareResultAndSetLayout record binding ids to remove
            // before the add is finalized with it.
            var changeResult = new ChangeResult<PropertyObject>(StoreInfo, ScreenId);

            PrepareResultAndSetLayout(layoutType, backup, newLayoutObject, changeResult, screen);

            await FinalizeChangesAndNotifyAsync(ChangeType.Add, new GraphicObject[] { newLayoutObject },
                null, true, null, changeResult).ConfigureAwait(false);

            // The old resource values are released only after the add has been finalized.
            foreach (var resValue in resourcesToRemove)
            {
                resourceProviderService.RemoveResource(resValue);
            }

            if (isRootObject)
            {
                _screenProvider.ChangeScreenOrContentType(ScreenId, layoutType);
            }

            return newLayoutObject;
        }

        /// <summary>
        /// Acts only when switching to GridLayout without a backup. Bound Width and Height have
        /// their binding ids queued for removal in every case. Their values are reset to null only
        /// when the screen is not a Content object.
        /// </summary>
        private static void PrepareResultAndSetLayout(LayoutType layoutType, GraphicObject? backup, GraphicObject newLayoutObject,
            ChangeResult changeResult, PropertyObject screen)
        {
            if (layoutType == LayoutType.GridLayout && backup is null)
            {
                // Width and Height may be bound, so remove the bindings and reset.
                if (newLayoutObject.GetValue("Width") is BindingValue valueWidth)
                {
                    changeResult.BindingIdsToRemove.Add(valueWidth.BindingId);
                }

                if (newLayoutObject.GetValue("Height") is BindingValue valueHeight)
                {
                    changeResult.BindingIdsToRemove.Add(valueHeight.BindingId);
                }

                // Reset width and height
                if (screen.Type != ObjectType.Content)
                {
                    newLayoutObject.SetValue("Width", null);
                    newLayoutObject.SetValue("Height", null);
                }
            }
        }

        /// <summary>
        /// Creates an object of the new layout type and copies only those properties that the new
        /// type also has as a direct property with the same full name. Name, UniqueId and Options
        /// come from the backup when given, otherwise from the source. The children always come
        /// from the source.
        /// </summary>
        private GraphicObject CreateCopy(string objectType, GraphicObject source, GraphicObject? backup)
        {
            var factory = ServiceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();
            var newObject = factory.CreatePropertyObject<GraphicObject>
                (ObjectType.GraphicObject, objectType);

            // Copy matching properties from source or backup object, if there is a backup.
            var copyPropertiesFrom = backup ?? source;
            copyPropertiesFrom.Properties.Where(
                p => newObject.Properties.GetDirectProperty(p.FullName) != null).ForEach(p =>
                    factory.CopyPropertyValue(copyPropertiesFrom, newObject, p.FullName));

            // Set Ids and options.
            newObject.Name = copyPropertiesFrom.Name;
            // The new object keeps the old UniqueId, so lookups by id in this class find it after
            // the swap.
            newObject.UniqueId = copyPropertiesFrom.UniqueId;
            newObject.Options = copyPropertiesFrom.Options;

            // Move old children.
            var existingChildren = source.Children.ToList();
            source.Children.Clear();
            newObject.Children.AddRange(existingChildren);

            return newObject;
        }

        /// <summary>
        /// The current subtype must parse as a LayoutType, otherwise the answer is false. The same
        /// type is always allowed, and ListViewLayout and ListItemLayout can swap with each other.
        /// GridLayout, TableLayout, VirtualGridLayout and RowLayout can swap among themselves. For
        /// example, TableLayout to RowLayout is allowed but GridLayout to ListViewLayout is not.
        /// </summary>
        private static bool IsLayoutTypeCompatible(LayoutType inputLayoutType, string currentType)
        {
            if (!currentType.TryParseToEnum<LayoutType>(out var currentLayoutType))
            {
                return false;
            }

            if (inputLayoutType == currentLayoutType)
            {
                return true;
            }

            return currentLayoutType switch
            {
                LayoutType.ListViewLayout => inputLayoutType == LayoutType.ListItemLayout,
                LayoutType.ListItemLayout => inputLayoutType == LayoutType.ListViewLayout,
                LayoutType.GridLayout => inputLayoutType
                    is LayoutType.TableLayout or LayoutType.VirtualGridLayout or LayoutType.RowLayout,
                LayoutType.TableLayout => inputLayoutType
                    is LayoutType.GridLayout or LayoutType.VirtualGridLayout or LayoutType.RowLayout,
                LayoutType.VirtualGridLayout => inputLayoutType
                    is LayoutType.GridLayout or LayoutType.TableLayout or LayoutType.RowLayout,
                LayoutType.RowLayout => inputLayoutType
                    is LayoutType.GridLayout or LayoutType.TableLayout or LayoutType.VirtualGridLayout,
                _ => false
            };
        }
        #endregion

        #region Save

        /// <summary>
        /// Records Update entries with the given property names for each model and its descendants,
        /// without preparing bindings.
        /// </summary>
        public Task<ChangeInfoCollection> NotifyPropertyChangeAsync(ICollection<PropertyObject> models, ICollection<string> propertyFullNames, CancellationToken cancellationToken = default)
        {
            return FinalizeChangesAndNotifyAsync(ChangeType.Update, models, null, false, propertyFullNames);
        }

        public Task<bool> SaveAsync(ScreenSaveOptions options = null, CancellationToken cancellationToken = default)
        {
            return _screenProvider.SaveScreenAsync(ScreenId, options, cancellationToken);
        }
        #endregion

        #region GetGraphicObject

        /// <summary>
        /// Names are compared with ==, and the first match is returned, searching the screen itself
        /// and then its descendants; null is returned when none matches.
        /// </summary>
        public Task<PropertyObject> GetPropertyObjectAsync(string objectName, CancellationToken cancellationToken = default)
        {
            if (objectName == null) throw new ArgumentNullException(nameof(objectName));

            return GetPropertyObjectAsync(po => po.Name == objectName);
        }

        /// <summary>
        /// The search stops once every requested name has matched. If two objects share a requested
        /// name and the search reaches both, Dictionary.Add throws ArgumentException.
        /// </summary>
        public Task<IDictionary<string, PropertyObject>> GetPropertyObjectsAsync(ICollection<string> objectNames, CancellationToken cancellationToken = default)
        {
            if (objectNames == null)
            {
                throw new ArgumentNullException(nameof(objectNames));
            }
            objectNames = objectNames.ToSearchableCollection();
            return GetPropertyObjectsAsync(po => objectNames.Contains(po.Name), po => po.Name, objectNames.Count);
        }

        public Task<PropertyObject> GetPropertyObjectAsync(Guid uniqueId,
            CancellationToken cancellationToken = default)
        {
            return GetPropertyObjectAsync(po => po.UniqueId == uniqueId);
        }

        public Task<IDictionary<Guid, PropertyObject>> GetPropertyObjectsAsync(ICollection<Guid> uniqueIds,
            CancellationToken cancellationToken = default)
        {
            if (uniqueIds == null)
            {
                throw new ArgumentNullException(nameof(uniqueIds));
            }
            uniqueIds = uniqueIds.ToSearchableCollection();
            return GetPropertyObjectsAsync(po => uniqueIds.Contains(po.UniqueId), po => po.UniqueId, uniqueIds.Count);
        }

        /// <summary>
        /// Fetches the screen again on each call and returns the first object that matches, or
        /// null.
        /// </summary>
        private async Task<PropertyObject> GetPropertyObjectAsync(Func<PropertyObject, bool> predicate)
        {
            return (await GetScreenAsync().ConfigureAwait(false)).EnumerateSelfAndAllChildren().FirstOrDefault(predicate);
        }

        /// <summary>
        /// Searches an already loaded screen synchronously; used by the layout change after it has
        /// fetched the screen.
        /// </summary>
        private static PropertyObject? GetPropertyObject(PropertyObject screen, Guid objectId)
        {
            return screen.EnumerateSelfAndAllChildren().FirstOrDefault(o => o.UniqueId == objectId);
        }

        /// <summary>
        /// Returns only the objects found, so the result may hold fewer entries than requiredCount;
        /// callers check each key with TryGetValue. requiredCount also sets the dictionary's
        /// starting capacity.
        /// </summary>
        private async Task<IDictionary<TKey, PropertyObject>> GetPropertyObjectsAsync<TKey>(Func<PropertyObject, bool> predicate,
         Func<PropertyObject, TKey> keySelector, int requiredCount) where TKey : notnull
        {
            var screen = await GetScreenAsync().ConfigureAwait(false);

            var graphicObjects = new Dictionary<TKey, PropertyObject>(requiredCount);

            foreach (var graphicObject in
                screen.EnumerateSelfAndAllChildren().Where(predicate))
            {
                graphicObjects.Add(keySelector(graphicObject), graphicObject);
                // Breaking here avoids walking the rest of the tree once all requested keys are
                // found; with a requiredCount of zero the loop stops only at the end of the tree.
                if (requiredCount == graphicObjects.Count)
                {
                    break;
                }
            }
            return graphicObjects;
        }
        #endregion
    }
}
