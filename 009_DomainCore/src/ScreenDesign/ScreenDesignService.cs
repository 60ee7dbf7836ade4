/*
 * Manages the tree of screens, contents, folders and master screens by asking a screen design
 * repository to make each edit and then finishing the work the edit implies. Add, remove, replace,
 * move and restore operations get one or more change collections back from the repository. Each
 * collection goes through PerformPostOperationAsync inside one shared validation context. That
 * step expands the changes to child objects, updates resource references, writes files for new
 * navigation items, marks the owning screen dirty, updates bindings, validates and publishes, and
 * restores local variables and scripts from a backup folder. Backups write object data, local
 * variables, scripts and copied file resources into a folder tree with a hierarchy file. Patch
 * application runs side effects afterwards: renames, id changes, mirroring onto navigation
 * switches and navigation type changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Extensions;
using Domain.Core.ScreenDesign.Internals;
using Domain.Core.Serialization;
using Domain.Core.VariableManagement;
using Domain.Core.Scripting;
using static Bellero.Shared.Exceptions;
using Domain.Core.PropertySystem;
using RestoreOptions = Domain.Core.VariableManagement.LocalVariableRestoreOptions;
using Bellero.Shared.Extensions;
using Bellero.Shared.Serialization;
using Domain.Core.ValidationSystem;

namespace Domain.Core.ScreenDesign
{
    internal class ScreenDesignService : NonVirtualizedServiceBase, IScreenDesignService
    {
        /// <summary>
        /// These names are shared by the backup writer (TakeBackUpOfMetadataAndObjectAsync) and the
        /// restore reader (RestoreLocalVariableAndScriptAsync). If the two disagree, restores find
        /// no file and quietly skip that part.
        /// </summary>
        private const string LocalVariablesBackUpFileName = "LocalVariables.dat";
        private const string ScriptsBackUpFileName = "Scripts.dat";

        /// <summary>
        /// The repository performs the actual tree edits and returns change collections. Nearly
        /// every public method here either forwards to it directly or post-processes what it
        /// returns.
        /// </summary>
        private readonly IScreenDesignRepository _screenDesignRepository;

        private readonly IResourceProviderFactory _resourceProviderFactory;

        /// <summary>
        /// Writes Folder.dat or Screen.dat for new items and backups, and reads Folder.dat back
        /// when a folder is replaced from a backup.
        /// </summary>
        private readonly IPropertyObjectSerializer _propertyObjectSerializer;

        /// <summary>
        /// Builds the patches that copy folder or screen property values onto the navigation switch
        /// placed on a master screen.
        /// </summary>
        private readonly IPatchFactory _patchFactory;
        /// <summary>
        /// Used only when a folder is replaced, to convert the master screens of its child folders
        /// to a child or parent layout.
        /// </summary>
        private readonly IMasterScreenModifierFactory _screenModifierFactory;

        /// <summary>
        /// serviceDependencies is checked before anything else because its ServiceProvider supplies
        /// every other collaborator, including the event manager. The repository argument is
        /// required as well.
        /// </summary>
        public ScreenDesignService(IScreenDesignRepository screenDesignRepository,
                                   IServiceDependencies serviceDependencies)
            : base(null, serviceDependencies)
        {
            if (serviceDependencies == null)
            {
                throw new ArgumentNullException(nameof(serviceDependencies));
            }
            _screenDesignRepository = screenDesignRepository ?? throw new ArgumentNullException(nameof(screenDesignRepository));

            _resourceProviderFactory = serviceDependencies.ServiceProvider.GetService<IResourceProviderFactory>();
            _propertyObjectSerializer = serviceDependencies.ServiceProvider.GetService<IPropertyObjectSerializer>();
            _patchFactory = serviceDependencies.ServiceProvider.GetService<IPatchFactory>();
            _screenModifierFactory = serviceDependencies.ServiceProvider.GetService<IMasterScreenModifierFactory>();

            var eventManager = serviceDependencies.ServiceProvider.GetService<IEventManager>();
            // Once subscribed, this instance runs OnObjectModifiedEvent for every
            // ObjectModifiedEventArgs published through the event manager, not only for screen
            // design objects.
            eventManager.Subscribe<ObjectModifiedEventArgs>(OnObjectModifiedEvent);
        }

        /// <summary>
        /// Does nothing for null arguments. Otherwise it asks the repository to refresh its current
        /// resolution, but only when the project's target resolution was updated. Because the
        /// handler is async void, whoever raises the event does not wait for the refresh to finish.
        /// </summary>
        private async void OnObjectModifiedEvent(ObjectModifiedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            if (IsTargetResolutionChanged(e))
            {
                await _screenDesignRepository.UpdateCurrentResolutionAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only Project modifications are considered. Among their Update entries, any entry whose
        /// PropertyFullNames collection contains exactly "TargetInfo.Resolution" yields true. For
        /// example, a project update listing "Name" and "TargetInfo.Resolution" returns true; a
        /// project update listing only "Name" returns false; a Screen-only modification returns
        /// false without looking at its changes.
        /// </summary>
        private static bool IsTargetResolutionChanged(ObjectModifiedEventArgs e)
        {
            if (e.ObjectTypes.Contains(ObjectType.Project))
            {
                var modifiedChangeInfo = e.ChangeInfo.GetChanges(ChangeType.Update);
                // GetChanges gives null when the collection holds no changes of that kind. With no
                // project updates there is nothing to compare.
                if (modifiedChangeInfo == null)
                {
                    return false;
                }
                return modifiedChangeInfo.Any(p => p.PropertyFullNames.Contains("TargetInfo.Resolution"));
            }
            return false;
        }

        /// <summary>
        /// Finishes one change collection produced by the repository and returns the navigation
        /// infos of the navigation items it added. Graphic objects are not included in that result.
        /// The steps run in a fixed order: expand children, update resources, write files, mark the
        /// screen dirty, optionally open it for edit, update bindings with validation and
        /// publishing plus the restore, and finally validate text scripts. Every public add,
        /// remove, replace, move and restore path funnels its collections through here.
        /// </summary>
        private async Task<ICollection<UniqueObjectInfoBase>> PerformPostOperationAsync(ChangeInfoCollection changes,
                                                                                        IValidationContext validationContext,
                                                                                        bool removeScriptModeErrorBlocks = false,
                                                                                        ScreenAddOptions? options = null,
                                                                                        CancellationToken cancellationToken = default)
        {
            List<UniqueObjectInfoBase> addedObjectInfo = new List<UniqueObjectInfoBase>();
            // Only screen navigation collections carry the screen id, the backup path and the
            // added and removed object maps used below. Any other collection, or an empty one,
            // returns an empty list and causes no side effects.
            if (changes is not ScreenNavigationChangeInfoCollection screenNavigationChangeInfoCollection || changes.Count <= 0)
            {
                return addedObjectInfo;
            }
            // This call appends entries for every descendant to the collection itself. It also
            // returns the added and removed objects together with their descendants, so the
            // resource and binding steps see whole subtrees rather than only the roots.
            var (addedObjectsInfo, removedObjects) = GetPropertyObjectIncludingChildrenAndUpdateChanges(screenNavigationChangeInfoCollection);

            // One resource provider for the current store is used for both the add and the delete
            // passes.
            IResourceProviderService resourceProvider = _resourceProviderFactory.GetProvider(StoreInfo);
            List<PropertyObject> navigationAddedObjects = new List<PropertyObject>();
            // Starts true and is cleared when the screen named by the changes was itself added as
            // a navigation item or was among the removed objects. A screen that was created or
            // deleted in this change set is therefore not marked dirty as an edited screen. For
            // example, adding a button to existing screen S leaves the flag true, so S is marked
            // dirty; adding S itself clears the flag.
            var isScreenModified = true;
            foreach (var item in addedObjectsInfo)
            {
                ScreenObjectPatcher.UpdateResourceValue(resourceProvider, ChangeType.Add, item);
                // Graphic objects (such as navigation switches) are not navigation items. They get
                // resource handling but no folder and no saved file of their own.
                if (item.Type != ObjectType.GraphicObject)
                {
                    navigationAddedObjects.Add(item);
                    if (changes.ScreenUniqueId == item.UniqueId)
                    {
                        isScreenModified = false;
                    }
                }
            }
            foreach (var item in removedObjects)
            {
                // Every removed object releases its resource references. Unlike the add loop,
                // graphic objects removed from the screen are also compared with the screen id
                // here.
                ScreenObjectPatcher.UpdateResourceValue(resourceProvider, ChangeType.Delete, item);
                if (changes.ScreenUniqueId == item.UniqueId)
                {
                    isScreenModified = false;
                }
            }
            // Each added navigation item is looked up again in the repository. The info found
            // there decides the folder path the object file is written to, and that same info is
            // what the method returns.
            foreach (var item in navigationAddedObjects)
            {
                var objectInfo = _screenDesignRepository.GetNavigationObject(item.UniqueId);
                string path = NavigationHelper.GetPath(objectInfo, AppEnvService);

                await CreateDirectoryAndSaveObjectFileAsync(item, path!).ConfigureAwait(false);
                addedObjectInfo.Add(objectInfo);
            }
            // Marking dirty needs a screen id on the changes and a navigation object the
            // repository still knows. A null lookup skips the step.
            if (isScreenModified && changes.ScreenUniqueId != null)
            {
                var screenInfo = GetNavigationObject(changes.ScreenUniqueId.Value);
                if (screenInfo != null)
                {
                    await _screenDesignRepository.MarkObjectAsDirtyAsync(screenInfo.ObjectType!, screenInfo.UniqueId).ConfigureAwait(false);
                }
            }
            // Opening for edit happens only after the new items' folders and files have been
            // written. Binding updates and text script validation both follow it.
            await OpenScreensForEditIfRequiredAsync(changes, options, cancellationToken).ConfigureAwait(false);
            await UpdateBindingsAndValidateAndRestoreAsync(screenNavigationChangeInfoCollection, addedObjectsInfo, navigationAddedObjects, removeScriptModeErrorBlocks, validationContext, cancellationToken).ConfigureAwait(false);
            await ValidateTextScriptsOnAddAsync(addedObjectInfo, validationContext, cancellationToken).ConfigureAwait(false);
            return addedObjectInfo;
        }

        /// <summary>
        /// Runs only in text script mode. Each added Screen, Content or MasterScreen is registered
        /// with an empty array of section indices; folders are skipped. If nothing qualifies, the
        /// validator is never requested.
        /// </summary>
        private static async Task ValidateTextScriptsOnAddAsync(IEnumerable<UniqueObjectInfoBase> addedObjectInfo,
            IValidationContext validationContext,
            CancellationToken cancellationToken)
        {
            if (!ScriptModeConfiguration.IsTextScriptMode)
            {
                return;
            }
            var sections = new SectionIndices();
            foreach (var info in addedObjectInfo.Where(x => x.ObjectType is ObjectType.Screen
                                                        or ObjectType.Content or ObjectType.MasterScreen))
            {
                sections.AddSectionIndices(info.UniqueId, Array.Empty<int>());
            }
            if (!sections.Any())
            {
                return;
            }
            await validationContext
                .ServiceFactory.GetService<ITextScriptValidator>()
                .ValidateSectionsAsync(sections, validationContext.StoreInfo, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Opens the changed screen for editing through the repository, but only when the options
        /// ask for it and the changes name a screen. The loaded screen is not used here. Only
        /// AddScreenOrContentCoreAsync passes options, so every other path skips this step.
        /// </summary>
        private Task OpenScreensForEditIfRequiredAsync(ChangeInfoCollection changes,
            ScreenAddOptions? options,
            CancellationToken cancellationToken)
        {
            // Null options and OpenForEdit values other than true are treated the same way.
            if (!(options?.OpenForEdit == true) || !changes.ScreenUniqueId.HasValue)
                return Task.CompletedTask;
            return _screenDesignRepository.GetScreenAsync(
                changes.ScreenUniqueId.Value,
                new ScreenOpenOptions { ForEdit = true },
                cancellationToken);
        }

        /// <summary>
        /// Updates bindings, validates and publishes for the change set as an Add operation. After
        /// that it restores backed-up local variables and scripts into the screen. The publishing
        /// call receives the changes after they have been expanded with child entries in
        /// PerformPostOperationAsync.
        /// </summary>
        private async Task UpdateBindingsAndValidateAndRestoreAsync(ScreenNavigationChangeInfoCollection changes,
                                                                    ICollection<PropertyObject> addedObjectsInfo,
                                                                    ICollection<PropertyObject> navigationAddedObjects,
                                                                    bool removeScriptModeErrorBlocks,
                                                                    IValidationContext validationContext,
                                                                    CancellationToken cancellationToken)
        {
            // The changed objects are put into the shared validation cache before the binding and
            // validation call that uses the same context.
            validationContext.Cache.RequestToCacheChangedObjects(changes);
            var bindingService = GetBindingService();

            IList<BindingInfo>? relatedBindings = null;
            RemoveBindingArgs? removeBindingArgs = null;
            // Binding info is prepared only from the added objects, including their descendants.
            // When nothing was added, both binding arguments stay null and only the change result
            // is published.
            if (addedObjectsInfo.Any())
            {
                (relatedBindings, removeBindingArgs) = ScreenObjectPatcher.PrepareBindingInfoFromObjects(addedObjectsInfo, changes.ScreenUniqueId);
            }
            // ServiceOperationType.Add is passed for every change set that reaches this method,
            // including those coming from remove, move and replace paths.
            await this.UpdateBindingsAndValidateThenPublishAsync(bindingService,
                                                                  new ChangeResult<PropertyObject>(changes),
                                                                  relatedBindings,
                                                                  removeBindingArgs,
                                                                  validationContext,
                                                                  ServiceOperationType.Add,
                                                                  true).ConfigureAwait(false);

            if (navigationAddedObjects.Count > 0)
            {
                // Local variables and scripts are restored only when a navigation item (not just a
                // graphic object) was added, the changes name a screen, and a backup path was recorded.
                // With no backup path, a new screen starts without restored variables or scripts.
                if (changes.ScreenUniqueId.HasValue && !string.IsNullOrEmpty(changes.BackUpPathForLocalVariableAndScriptRestore))
                {
                    await RestoreLocalVariableAndScriptAsync(changes.ScreenUniqueId.Value, changes.BackUpPathForLocalVariableAndScriptRestore!, changes.AssignNewId, removeScriptModeErrorBlocks, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Reads the files written during backup from backupPath. Each file is optional, and a
        /// missing one skips that restore. Local variables are restored before scripts.
        /// assignNewIds applies to both restores, while removeScriptModeErrorBlocks applies only to
        /// scripts.
        /// </summary>
        private async Task RestoreLocalVariableAndScriptAsync(Guid screenId, string backupPath, bool assignNewIds, bool removeScriptModeErrorBlocks, CancellationToken cancellationToken)
        {
            var localVariablesFullPath = Path.Combine(backupPath, LocalVariablesBackUpFileName);
            if (File.Exists(localVariablesFullPath))
            {
                await ServiceDependencies.ServiceFactory
                    .GetService<ILocalVariableService>(StoreInfo, screenId)
                    .RestoreAsync(localVariablesFullPath, new RestoreOptions() { AssignNewIds = assignNewIds }, cancellationToken).ConfigureAwait(false);
            }

            var scriptFullPath = Path.Combine(backupPath, ScriptsBackUpFileName);
            if (File.Exists(scriptFullPath))
            {
                 await ServiceDependencies.ServiceFactory
                    .GetService<IScriptBlockServiceFactory>()
                    .GetService(screenId, StoreInfo)
                    .RestoreAsync(scriptFullPath,
                                  new ScriptBlockRestoreOptions
                                  {
                                      AssignNewIds = assignNewIds,
                                      RemoveScriptModeErrorBlocks = removeScriptModeErrorBlocks
                                  },
                                  cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Creates the directory, which does nothing if it already exists. It then writes
        /// Folder.dat for Folder and ContentFolder objects and Screen.dat for every other type,
        /// master screens and contents included. New items are written without bindings, and
        /// backups pass includeBinding true. Any exception from either step is turned into an
        /// InvalidOperation error with a fixed message.
        /// </summary>
        private async Task CreateDirectoryAndSaveObjectFileAsync(PropertyObject propertyObject, string path, bool includeBinding = false)
        {
            try
            {
                Directory.CreateDirectory(path);
                await _propertyObjectSerializer.SerializeAsync(Path.Combine(path, propertyObject.Type == ObjectType.Folder || propertyObject.Type == ObjectType.ContentFolder ? "Folder.dat" : "Screen.dat"), propertyObject, new PropertyObjectSerializationOptions { IncludeBinding = includeBinding }).ConfigureAwait(false);
            }
            catch (Exception)
            {
                throw InvalidOperation("folder structure creation failed.");
            }
        }

        /// <summary>
        /// Returns the (added, removed) objects including their descendants. Neither result is
        /// null: an empty array stands in when the collection has no Add or Delete changes. The
        /// collection is changed in place, since child change entries are appended under the
        /// matching change type. Adds are expanded before deletes.
        /// </summary>
        private static (ICollection<PropertyObject>, ICollection<PropertyObject>) GetPropertyObjectIncludingChildrenAndUpdateChanges(ScreenNavigationChangeInfoCollection changeInfoCollection)
        {
            ICollection<PropertyObject>? addedObjectsInfo = null, removedObjects = null;

            var addedItems = changeInfoCollection.GetChanges(ChangeType.Add);
            if (addedItems is not null)
            {
                // GetAddedObjects must hold an object for every added change's ObjectId; a missing
                // key makes the dictionary indexer throw.
                var (newAddedChangeInfoList, newAddedChildObjects) = GetChangeInfoAndPropertyObjects(ChangeType.Add,
                    addedItems, changeInfoCollection.GetAddedObjects(), changeInfoCollection);
                changeInfoCollection.AddRange(ChangeType.Add, newAddedChangeInfoList);
                addedObjectsInfo = newAddedChildObjects;
            }

            var removedItems = changeInfoCollection.GetChanges(ChangeType.Delete);
            if (removedItems is not null)
            {
                var (newRemovedChangeInfoList, newRemovedChildObjects) = GetChangeInfoAndPropertyObjects(ChangeType.Delete,
                    removedItems, changeInfoCollection.GetRemovedObjects(), changeInfoCollection);
                changeInfoCollection.AddRange(ChangeType.Delete, newRemovedChangeInfoList);
                removedObjects = newRemovedChildObjects;
            }

            return (addedObjectsInfo ?? Array.Empty<PropertyObject>(), removedObjects ?? Array.Empty<PropertyObject>());
        }

        /// <summary>
        /// Takes each changed object from the map and walks all of its descendants. Each change
        /// yields a list of new child change entries and the flat object list of roots followed by
        /// their descendants. For example, adding folder F that holds screen S, which holds button
        /// B, gives the objects [F, S, B] and child entries for S and B.
        /// </summary>
        private static (IList<ChangeInfo>, ICollection<PropertyObject>) GetChangeInfoAndPropertyObjects(
            ChangeType changeType,
            IEnumerable<ChangeInfo> changeInfo,
            IReadOnlyDictionary<Guid, PropertyObject> propertyObjectCollection,
            ScreenNavigationChangeInfoCollection changeInfoCollection)
        {
            List<ChangeInfo> changeInfoList = new List<ChangeInfo>();
            List<PropertyObject> objectList = new List<PropertyObject>();

            foreach (var item in changeInfo)
            {
                // A change whose ObjectId is missing from the map throws KeyNotFoundException
                // here.
                var propertyObject = propertyObjectCollection[item.ObjectId];
                objectList.Add(propertyObject);
                foreach (var (newChangeInfo, childPropertyObject) in CreateChangeInfoAndGetChildrenObject(
                           propertyObject,
                           item.ObjectType == ObjectType.GraphicObject ? changeInfoCollection.ScreenUniqueId
                           : propertyObject.UniqueId))
                {
                    // For removals, child change entries are kept only under a removed graphic object.
                    // Removing a folder or screen already removes its subtree, but objects nested
                    // in a graphic object need their own entries. Child objects are still added to the
                    // returned list in both cases, so their resources are released.
                    if (changeType != ChangeType.Delete || item.ObjectType == ObjectType.GraphicObject)
                    {
                        changeInfoList.Add(newChangeInfo);
                    }
                    objectList.Add(childPropertyObject);
                }
            }
            return (changeInfoList, objectList);
        }

        /// <summary>
        /// Returns a lazily built sequence with one (ChangeInfo, child) pair per descendant, so
        /// nothing is created until the caller iterates. A null parentId, which happens for a
        /// graphic object when the changes name no screen, builds each entry from the child alone.
        /// Otherwise screen element types use FromPropertyObject with the parent id, and other
        /// types get a ChangeInfo assembled from type, subtype, id, full name and the parent id.
        /// </summary>
        private static IEnumerable<(ChangeInfo, PropertyObject)> CreateChangeInfoAndGetChildrenObject(PropertyObject propertyObject, Guid? parentId)
        {
            var children = propertyObject.Children.EnumerateHierarchy(p => p.EnumerateChildren());
            return children.Select((child) => (parentId == null ? ChangeInfo.FromPropertyObject(child) :
                                                child.Type.IsScreenElementType()
                                                    ? ChangeInfo.FromPropertyObject(child, parentId.Value)
                                                    : new ChangeInfo(child.Type, child.SubType,
                                                    child.UniqueId, child.FullName, parentId.Value), child));
        }

        /// <summary>
        /// The repository may return several change collections. Each one is post-processed in
        /// order under one shared validation context, and the result joins the added navigation
        /// infos from all of them.
        /// </summary>
        public async Task<ICollection<UniqueObjectInfoBase>> AddNavigationFolderAsync(NavigationType navigationType, int order, Guid? parentId = null, CancellationToken cancellationToken = default)
        {
            var changesList = await _screenDesignRepository.CreateNavigationFolderAsync(navigationType, order, parentId, cancellationToken).ConfigureAwait(false);
            var addedItems = new List<UniqueObjectInfoBase>();
            // The using declaration keeps the shared context alive until the method returns, after
            // every post-operation has finished.
            using var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
            foreach (var changes in changesList)
            {
                addedItems.AddRange(await PerformPostOperationAsync(changes, sharedContext.Current, cancellationToken: cancellationToken).ConfigureAwait(false));
            }
            return addedItems;
        }

        /// <summary>
        /// Follows the same pattern as AddNavigationFolderAsync. Content folders take no parent id,
        /// so only the order places the new folder.
        /// </summary>
        public async Task<ICollection<UniqueObjectInfoBase>> AddContentFolderAsync(int order, CancellationToken cancellationToken = default)
        {
            var changesList = await _screenDesignRepository.CreateContentFolderAsync(order, cancellationToken).ConfigureAwait(false);
            var addedItems = new List<UniqueObjectInfoBase>();
            using var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
            foreach (var changes in changesList)
            {
                addedItems.AddRange(await PerformPostOperationAsync(changes, sharedContext.Current, cancellationToken: cancellationToken).ConfigureAwait(false));
            }
            return addedItems;
        }

        /// <summary>
        /// Only Screen or Content is accepted; any other type throws before the repository is
        /// called. IsContent is derived from the type. OpenForEdit is not set here, so whether the
        /// screen opens depends on the default of ScreenAddOptions.
        /// </summary>
        public Task<ICollection<UniqueObjectInfoBase>> AddNavigationScreenItemAsync(ObjectType objectType, LayoutType layoutType, int id, int order, Guid? parentId = null, CancellationToken cancellationToken = default)
        {
            if (objectType is not (ObjectType.Screen or ObjectType.Content))
            {
                throw ArgumentOutOfRange(nameof(objectType));
            }
            var options = new ScreenAddOptions(
                objectType == ObjectType.Content,
                layoutType, id)
            {
                Order = order,
                ParentId = parentId
            };
            return AddScreenOrContentCoreAsync(options, cancellationToken);
        }

        /// <summary>
        /// Lets callers build the options themselves, for example to request OpenForEdit. Null
        /// options throw at call time rather than inside the returned task.
        /// </summary>
        public Task<ICollection<UniqueObjectInfoBase>> AddScreenOrContentAsync(ScreenAddOptions options, CancellationToken cancellationToken = default)
        {
            if (options is null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            return AddScreenOrContentCoreAsync(options, cancellationToken);
        }

        /// <summary>
        /// IsContent selects AddContentAsync or AddScreenAsync. The options are passed on to
        /// post-processing so that a new screen can be opened for edit.
        /// </summary>
        private async Task<ICollection<UniqueObjectInfoBase>> AddScreenOrContentCoreAsync(ScreenAddOptions options,
            CancellationToken cancellationToken)
        {
            var changesList = options.IsContent
                ? await _screenDesignRepository.AddContentAsync(options.LayoutType, options.Id, options.Order, options.ParentId, cancellationToken).ConfigureAwait(false)
                : await _screenDesignRepository.AddScreenAsync(options.LayoutType, options.Id, options.Order, options.ParentId, cancellationToken).ConfigureAwait(false);
            var addedItems = new List<UniqueObjectInfoBase>();
            using var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
            foreach (var changes in changesList)
            {
                addedItems.AddRange(await PerformPostOperationAsync(changes, sharedContext.Current, options: options, cancellationToken: cancellationToken).ConfigureAwait(false));
            }
            return addedItems;
        }

        /// <summary>
        /// The repository receives this service instance as an argument.
        /// removeScriptModeErrorBlocks is passed on to post-processing, where it reaches the script
        /// restore that uses the backup path recorded in each change set.
        /// </summary>
        public async Task<ICollection<UniqueObjectInfoBase>> AddWithOverwriteAsync(ICollection<UniqueObjectInfoBase> objectsInfo,
                                                                                 Guid? parentId,
                                                                                 int startOrderForInsert,
                                                                                 NavigationRootFolderType rootFolderType,
                                                                                 string backupFolderPath,
                                                                                 bool removeScriptModeErrorBlocks,
                                                                                 CancellationToken cancellationToken)
        {
            var changesList = await _screenDesignRepository.AddWithOverwriteAsync(objectsInfo, parentId, startOrderForInsert, rootFolderType, backupFolderPath, this, cancellationToken).ConfigureAwait(false);

            var addedItems = new List<UniqueObjectInfoBase>();
            using var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
            foreach (var changes in changesList)
            {
                addedItems.AddRange(await PerformPostOperationAsync(changes, sharedContext.Current, removeScriptModeErrorBlocks, cancellationToken: cancellationToken).ConfigureAwait(false));
            }
            return addedItems;
        }

        /// <summary>
        /// Because this wrapper is not async, a null map throws at call time instead of failing the
        /// returned task.
        /// </summary>
        public Task RemoveItemsWithReplaceAsync(IDictionary<Guid, UniqueObjectInfoBase> replaceByInfo,
                                              NavigationRootFolderType navigationRootFolderType,
                                              string backupFolderPath,
                                              CancellationToken cancellationToken)
        {
            if (replaceByInfo is null)
            {
                throw new ArgumentNullException(nameof(replaceByInfo));
            }
            return RemoveItemsWithReplaceCoreAsync(replaceByInfo, navigationRootFolderType, backupFolderPath, cancellationToken);
        }

        /// <summary>
        /// Maps each existing item id to the info of its replacement, or to null, which means
        /// remove the item. All repository edits for every entry are collected first.
        /// Post-processing runs at the end in one shared validation context. Each item type is
        /// handled differently: folders keep their identity and take on new properties, while
        /// screens and contents are removed and restored from the backup.
        /// </summary>
        public async Task RemoveItemsWithReplaceCoreAsync(IDictionary<Guid, UniqueObjectInfoBase> replaceByInfo,
                                                            NavigationRootFolderType navigationRootFolderType,
                                                            string backupFolderPath,
                                                            CancellationToken cancellationToken)
        {
            List<ScreenNavigationChangeInfoCollection> changes = new List<ScreenNavigationChangeInfoCollection>();
            // Holds the ids of items that get a replacement; a null replacement is not added. It
            // lets a child skip modifying a parent that is itself being replaced.
            HashSet<Guid> itemToReplaceIds = new HashSet<Guid>();
            // Holds the numeric Id values of replacing folders. Child folders whose Id is in this
            // set keep their master screen as it is when the parent is replaced.
            HashSet<int> existingReplaceFolderIds = new HashSet<int>();

            foreach (var (existingId, replaceBy) in replaceByInfo)
            {
                if (replaceBy is not null)
                {
                    itemToReplaceIds.Add(existingId);
                }
                if (replaceBy is ScreenFolderInfo replacingFolderInfo)
                {
                    existingReplaceFolderIds.Add(replacingFolderInfo.Id);
                }
            }

            foreach (var (existingId, replaceBy) in replaceByInfo)
            {
                // An id the repository no longer knows is skipped without error.
                var objectInfo = _screenDesignRepository.GetNavigationObject(existingId);
                if (objectInfo == null)
                {
                    continue;
                }
                var itemType = objectInfo.ObjectType;
                switch (itemType)
                {
                    // modifyParent is true only when the folder has a parent and that parent is
                    // not being replaced. For example, with {P -> infoP, C -> infoC} and C inside
                    // P, C gets false. With {P -> null, C -> infoC}, C gets true, because removals
                    // are not in itemToReplaceIds.
                    case ObjectType.Folder:
                        var parentFolder = objectInfo.GetParentFolder();
                        var modifyParent = false;
                        if (parentFolder != null)
                        {
                            modifyParent = !itemToReplaceIds.Contains(parentFolder.UniqueId);
                        }

                        if (replaceBy == null)
                        {
                            changes.AddRange(await RemoveItemAsync(objectInfo, modifyParent, cancellationToken).ConfigureAwait(false));
                        }
                        else
                        {
                            // The existing folder keeps its unique id. Its Folder.dat and
                            // resources are read from the backup path of the replacing info, its
                            // properties are copied over, and its master screen is removed and
                            // restored from that backup. After that, the master screen id,
                            // navigation type and initial screen id of the in-memory info are
                            // taken from the replacing info.
                            var existingFolder = ((ScreenFolderInfo)objectInfo);
                            string folderToReplaceWith = NavigationHelper.GetPath(replaceBy, backupFolderPath)!;

                            var folderInfo = await _propertyObjectSerializer.DeserializeAsync<Folder>(Path.Combine(folderToReplaceWith, "Folder.dat"), null).ConfigureAwait(false);
                            ScreenDesignRepository.RestoreResources(folderInfo, folderToReplaceWith);

                            await ReplaceFolderPropertiesAsync(objectInfo.UniqueId, folderInfo, modifyParent, cancellationToken).ConfigureAwait(false);
                            changes.AddRange(await _screenDesignRepository.RemoveAndRestoreMasterScreenAsync(existingFolder.MasterScreenId, folderToReplaceWith, cancellationToken).ConfigureAwait(false));

                            var folderInfoToReplaceWith = (ScreenFolderInfo)replaceBy;
                            existingFolder.MasterScreenId = folderInfoToReplaceWith.MasterScreenId;
                            existingFolder.NavigationType = folderInfoToReplaceWith.NavigationType;
                            existingFolder.InitialScreenId = folderInfoToReplaceWith.InitialScreenId;
                            // This runs after NavigationType was overwritten above, so each child
                            // folder is compared with the folder's new navigation type.
                            await ChangeExistingChildMasterScreensOnParentReplace(existingFolder, existingReplaceFolderIds, changes, cancellationToken).ConfigureAwait(false);
                        }
                        break;
                    // A content folder replacement copies only folder properties, with
                    // updateParent false. No master screen or resources are restored for it.
                    case ObjectType.ContentFolder:
                        if (replaceBy == null)
                        {
                            changes.AddRange(await RemoveItemAsync(objectInfo, false, cancellationToken).ConfigureAwait(false));
                        }
                        else
                        {
                            string folderWithNewProperties = NavigationHelper.GetPath(replaceBy, backupFolderPath)!;
                            ContentFolder replaceWithPropertyInfo = await _propertyObjectSerializer.DeserializeAsync<ContentFolder>(Path.Combine(folderWithNewProperties, "Folder.dat"), null).ConfigureAwait(false);

                            await ReplaceFolderPropertiesAsync(objectInfo.UniqueId, replaceWithPropertyInfo, false, cancellationToken).ConfigureAwait(false);
                        }
                        break;
                    // A screen is removed in every case and then, if a replacement is given,
                    // restored from the backup under the same parent. A screen at the root uses
                    // Guid.Empty as its parent key. The restore passes throwOnError false.
                    case ObjectType.Screen:
                        parentFolder = objectInfo.GetParentFolder();
                        modifyParent = false;
                        if (parentFolder != null)
                        {
                            modifyParent = !itemToReplaceIds.Contains(parentFolder.UniqueId);
                        }

                        changes.AddRange(await RemoveItemAsync(objectInfo, modifyParent, cancellationToken).ConfigureAwait(false));
                        if (replaceBy != null)
                        {
                            MultiValueDictionary<Guid, UniqueObjectInfoBase> parentObjectInfo = new MultiValueDictionary<Guid, UniqueObjectInfoBase>()
                            {
                                { parentFolder?.UniqueId ?? Guid.Empty, replaceBy }
                            };
                            changes.AddRange(await _screenDesignRepository.RestoreDataFromBackUpAsync(parentObjectInfo, navigationRootFolderType, backupFolderPath, modifyParent, throwOnError: false, cancellationToken: cancellationToken).ConfigureAwait(false));
                        }
                        break;
                    // Same as the screen case, except the parent is never modified for contents.
                    case ObjectType.Content:
                        ContentInfo contentInfo = (ContentInfo)objectInfo;
                        parentFolder = contentInfo.GetParentFolder();
                        changes.AddRange(await RemoveItemAsync(objectInfo, false, cancellationToken).ConfigureAwait(false));
                        if (replaceBy != null)
                        {
                            MultiValueDictionary<Guid, UniqueObjectInfoBase> parentObjectInfo = new MultiValueDictionary<Guid, UniqueObjectInfoBase>()
                            {
                                { parentFolder?.UniqueId ?? Guid.Empty, replaceBy }
                            };
                            changes.AddRange(await _screenDesignRepository.RestoreDataFromBackUpAsync(parentObjectInfo, navigationRootFolderType, backupFolderPath, false, throwOnError: false, cancellationToken: cancellationToken).ConfigureAwait(false));
                        }
                        break;
                    // Any other type throws and stops the loop. Changes collected so far are not
                    // post-processed because the final loop is never reached.
                    default:
                        throw InvalidOperation($"Object with {objectInfo.ObjectType} type can not be delete");
                }
            }

            // Post-processing waits until every removal and restore is in the list, so all change
            // sets share one validation context.
            using var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
            foreach (var screenNavigationChangeCollection in changes)
            {
                await PerformPostOperationAsync(screenNavigationChangeCollection, sharedContext.Current, cancellationToken: cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Looks only at the direct child folders of the replaced folder whose numeric Id is not
        /// among the replacing folders. For each, it loads the master screen and appends a
        /// conversion change: ConvertMasterScreenAsChild when the child's navigation type equals
        /// the folder's, otherwise ConvertMasterScreenAsParent. That master screen is then marked
        /// dirty. The caller post-processes the appended changes together with its own.
        /// </summary>
        private async Task ChangeExistingChildMasterScreensOnParentReplace(ScreenFolderInfo existingFolder,
                                                                         ICollection<int> existingReplaceFolderIds,
                                                                         ICollection<ScreenNavigationChangeInfoCollection> changes,
                                                                         CancellationToken cancellationToken)
        {
            List<ScreenFolderInfo> childFolders = existingFolder.Children.OfType<ScreenFolderInfo>().ToList();
            foreach (var childFolder in childFolders)
            {
                // The match is made on numeric Id values taken from the replacing infos, not on
                // unique ids.
                if (!existingReplaceFolderIds.Contains(childFolder.Id))
                {
                    // The nullable result is cast straight to MasterScreen, so the child folder's
                    // master screen must exist.
                    MasterScreen masterScreen = (MasterScreen?)await GetPropertyObjectAsync(childFolder.MasterScreenId, ObjectType.MasterScreen, cancellationToken).ConfigureAwait(false);
                    var screenModifier = _screenModifierFactory.GetMasterScreenModifier(childFolder.NavigationType, StoreInfo, masterScreen);
                    changes.Add(childFolder.NavigationType == existingFolder.NavigationType
                        ? screenModifier.ConvertMasterScreenAsChild()
                        : screenModifier.ConvertMasterScreenAsParent());
                    await _screenDesignRepository.MarkObjectAsDirtyAsync(masterScreen.Type, masterScreen.UniqueId).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Unlike the replace path, restore passes modifyParent true and throwOnError true to the
        /// repository. Each returned change set is then post-processed in one shared context.
        /// </summary>
        public async Task RestoreDataFromBackUpAsync(MultiValueDictionary<Guid, UniqueObjectInfoBase> parentWithRestoredObjectInfo,
                                                       NavigationRootFolderType rootFolderType,
                                                       string backupFolderPath,
                                                       CancellationToken cancellationToken)
        {
            var changesList = await _screenDesignRepository.RestoreDataFromBackUpAsync(parentWithRestoredObjectInfo, rootFolderType, backupFolderPath, true, throwOnError: true, cancellationToken: cancellationToken).ConfigureAwait(false);
            using var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
            foreach (var screenNavigationChangeCollection in changesList)
            {
                await PerformPostOperationAsync(screenNavigationChangeCollection, sharedContext.Current, cancellationToken: cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Every removal is made in the repository before any post-processing. An unknown id throws
        /// at that point: items removed earlier in the loop stay removed, but their post-processing
        /// does not run. The method returns true whenever it completes.
        /// </summary>
        public async Task<bool> RemoveNavigationItemsAsync(ICollection<Guid> objectIds, CancellationToken cancellationToken = default)
        {
            if (objectIds is null)
            {
                throw new ArgumentNullException(nameof(objectIds));
            }
            var changes = new List<ScreenNavigationChangeInfoCollection>();

            foreach (var objectId in objectIds)
            {
                var objectInfo = _screenDesignRepository.GetNavigationObject(objectId) ?? throw InvalidOperation($"Object not found with {objectId} id for delete");

                changes.AddRange(await RemoveItemAsync(objectInfo, true, cancellationToken).ConfigureAwait(false));
            }

            using var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
            foreach (var change in changes)
            {
                await PerformPostOperationAsync(change, sharedContext.Current, cancellationToken: cancellationToken).ConfigureAwait(false);
            }

            return true;
        }

        /// <summary>
        /// Dispatches on the item type. modifyParent is used only for screens; folder, content
        /// folder and content deletions ignore it. Unsupported types throw.
        /// </summary>
        private async Task<IList<ScreenNavigationChangeInfoCollection>> RemoveItemAsync(UniqueObjectInfoBase objectInfo,
                                                                        bool modifyParent,
                                                                        CancellationToken cancellationToken)
        {
            var changes = new List<ScreenNavigationChangeInfoCollection>();
            switch (objectInfo.ObjectType)
            {
                case ObjectType.Folder:
                    var folderInfo = (ScreenFolderInfo)objectInfo;
                    var changeCollection = await _screenDesignRepository.DeleteNavigationFolderAsync(folderInfo, cancellationToken).ConfigureAwait(false);
                    changes.AddRange(changeCollection);
                    break;
                case ObjectType.ContentFolder:
                    var contentFolderInfo = (ContentFolderInfo)objectInfo;
                    var changesCollection = await _screenDesignRepository.DeleteContentFolderAsync(contentFolderInfo, cancellationToken).ConfigureAwait(false);
                    changes.AddRange(changesCollection);
                    break;
                case ObjectType.Screen:
                    var screenChanges = await _screenDesignRepository.RemoveScreenAsync(objectInfo, modifyParent, cancellationToken).ConfigureAwait(false);
                    changes.AddRange(screenChanges);
                    break;
                case ObjectType.Content:
                    var contentChanges = await _screenDesignRepository.RemoveContentAsync(objectInfo.UniqueId, cancellationToken).ConfigureAwait(false);
                    changes.AddRange(contentChanges);
                    break;
                default:
                    throw InvalidOperation($"Object with {objectInfo.ObjectType} type can not be delete");
            }
            return changes;
        }

        /// <summary>
        /// Moves through the repository, post-processes each change set, and then records a data
        /// change under ObjectType.ContentFolder for this store. The result is true whenever the
        /// method completes.
        /// </summary>
        public async Task<bool> MoveScreenNavigationItemAsync(Guid sourceId, Guid? targetId,
                                                        int provideSpecificOrder = -1, CancellationToken cancellationToken = default)
        {
            var changesList = await _screenDesignRepository.MoveScreenNavigationItemAsync(sourceId, targetId, provideSpecificOrder, cancellationToken).ConfigureAwait(false);

            using var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
            foreach (var changes in changesList)
            {
                await PerformPostOperationAsync(changes, sharedContext.Current, cancellationToken: cancellationToken).ConfigureAwait(false);
            }
            ServiceDependencies.DataChangeTracker.TrackChanges(ObjectType.ContentFolder, StoreInfo);

            return true;
        }

        /// <summary>
        /// Records a data change under ObjectType.ScreensFolder before the move starts. It returns
        /// the repository task directly, so this path has no post-processing.
        /// </summary>
        public Task MoveContentItemAsync(Guid sourceId, Guid? targetId,
                                               bool isMoveAfterTarget = true,
                                               int provideSpecificOrder = -1,
                                               CancellationToken cancellationToken = default)
        {
            ServiceDependencies.DataChangeTracker.TrackChanges(ObjectType.ScreensFolder, StoreInfo);
            return _screenDesignRepository.MoveContentItemAsync(sourceId, targetId, isMoveAfterTarget, provideSpecificOrder, cancellationToken);
        }

        public Task<PropertyObject?> GetScreensFolderAsync()
        {
            return _screenDesignRepository.GetScreensFolderAsync();
        }

        public Task<PropertyObject?> GetSystemKeypadAsync(ObjectType objectType)
        {
            return _screenDesignRepository.GetSystemKeypadAsync(objectType);
        }

        public async Task<ScreenDesignHierarchyInfo> GetScreenDesignHierarchyInfoAsync(CancellationToken cancellationToken = default)
        {
            return await _screenDesignRepository.GetScreenDesignHierarchyInfoAsync(cancellationToken).ConfigureAwait(false);
        }

        public ICollection<UniqueObjectInfoBase> GetRootChildren(NavigationRootFolderType navigationRootFolderType)
        {
            return _screenDesignRepository.GetRootChildren(navigationRootFolderType);
        }

        public Task<int> GetTotalCountAsync(NavigationRootFolderType navigationRootFolderType)
        {
            return _screenDesignRepository.GetTotalCountAsync(navigationRootFolderType);
        }

        /// <summary>
        /// Used by the backup, replace, binding and patch paths here as their single source of
        /// property objects.
        /// </summary>
        public Task<PropertyObject?> GetPropertyObjectAsync(Guid objectId, ObjectType objectType, CancellationToken cancellationToken = default)
        {
            return _screenDesignRepository.GetPropertyObjectAsync(objectId, objectType, cancellationToken);
        }

        public IAsyncEnumerable<PropertyObject> GetPropertyObjectsAsync(ICollection<Guid> objectIds, ObjectType objectType, CancellationToken cancellationToken = default)
        {
            return _screenDesignRepository.GetPropertyObjectsAsync(objectIds, objectType, cancellationToken);
        }

        /// <summary>
        /// Writes each object under backupRoot/Screens or backupRoot/Contents, one folder per
        /// unique id, and then saves the hierarchy file from the backup root. With includeChildren
        /// false, an object whose parent folder is also listed is still backed up but adds no
        /// separate hierarchy, because the parent's filtered hierarchy covers it. For example, ids
        /// {F, S} with S inside F back up both objects but yield one hierarchy, built from F and
        /// limited to the listed ids.
        /// </summary>
        public async Task TakeBackUpAsync(ICollection<Guid> objectIds,
                                            string backupRootFolderPath,
                                            NavigationRootFolderType rootFolderType,
                                            bool includeChildren = true,
                                            CancellationToken cancellationToken = default)
        {
            // Both arguments are checked before any directory or file is written.
            backupRootFolderPath = backupRootFolderPath ?? throw ArgumentNull(nameof(backupRootFolderPath));
            objectIds = objectIds ?? throw ArgumentNull(nameof(objectIds));

            IResourceProviderService resourceProviderService = _resourceProviderFactory.GetProvider(StoreInfo);
            List<Hierarchy> hierarchies = new List<Hierarchy>();

            string objectRootFolder = Path.Combine(backupRootFolderPath, rootFolderType == NavigationRootFolderType.Screen ? "Screens" : "Contents");
            foreach (var unqiueId in objectIds)
            {
                var objectInfo = await TakeBackUpAtBackUpLocationAsync(unqiueId, objectRootFolder, resourceProviderService,
                    includeChildren, cancellationToken).ConfigureAwait(false);

                var parentFolder = objectInfo.GetParentFolder();
                Hierarchy? hierarchy;
                if (!includeChildren)
                {
                    if (parentFolder != null && objectIds.Contains(parentFolder.UniqueId))
                    {
                        continue;
                    }
                    hierarchy = NavigationHelper.GetHierarchy(objectInfo, objectIds);
                }
                else
                {
                    hierarchy = NavigationHelper.GetHierarchy(objectInfo);
                }
                // A null hierarchy from NavigationHelper is left out of the saved list.
                if (hierarchy is not null)
                {
                    hierarchies.Add(hierarchy);
                }
            }
            await NavigationHelper.SaveHierarchyAsync(backupRootFolderPath, rootFolderType, hierarchies, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Backs up the object and, for folder-like infos, walks its children recursively. With
        /// includeChildren false only MasterScreen children are backed up, so a folder's master
        /// screen is included even when other children are not. The results of the recursive calls
        /// are discarded. An id the repository does not know throws.
        /// </summary>
        private async Task<UniqueObjectInfoBase> TakeBackUpAtBackUpLocationAsync(Guid objectId,
                                                                                    string backupRootFolderPath,
                                                                                    IResourceProviderService resourceProviderService,
                                                                                    bool includeChildren = true,
                                                                                    CancellationToken cancellationToken = default)
        {
            var objectInfo = _screenDesignRepository.GetNavigationObject(objectId) ??
                throw InvalidOperation($"Object with {objectId} id not found for backup");

            await TakeBackUpOfMetadataAndObjectAsync(backupRootFolderPath, objectInfo, resourceProviderService, cancellationToken).ConfigureAwait(false);

            if (objectInfo is not INavigationFolderObjectInfo folderObjectInfo)
            {
                return objectInfo;
            }
            foreach (var child in folderObjectInfo.GetChildrenObjects())
            {
                if (!includeChildren)
                {
                    if (child.ObjectType == ObjectType.MasterScreen)
                    {
                        await TakeBackUpAtBackUpLocationAsync(child.UniqueId, backupRootFolderPath, resourceProviderService, false, cancellationToken).ConfigureAwait(false);
                    }
                    continue;
                }
                await TakeBackUpAtBackUpLocationAsync(child.UniqueId, backupRootFolderPath, resourceProviderService, true, cancellationToken).ConfigureAwait(false);
            }
            return objectInfo;
        }

        /// <summary>
        /// Writes one object's backup in a fixed order: the object file with bindings; local
        /// variables and scripts for screen-like types; copies of file resources with a name map;
        /// and finally the metadata.
        /// </summary>
        private async Task TakeBackUpOfMetadataAndObjectAsync(string backupRootFolderPath,
                                                UniqueObjectInfoBase objectInfo,
                                                IResourceProviderService resourceProviderService,
                                                CancellationToken cancellationToken)
        {
            var objectData = await GetPropertyObjectAsync(objectInfo.UniqueId, objectInfo.ObjectType, cancellationToken).ConfigureAwait(false);

            var objectInfoPath = Path.Combine(backupRootFolderPath, objectInfo.UniqueId.ToString());
            // Folders and master screens both get a folder here, keyed by a unique id.
            if (objectInfo.ObjectType == ObjectType.MasterScreen)
            {
                // A master screen is backed up into the backup folder of its parent folder.
                objectInfoPath = Path.Combine(backupRootFolderPath, objectInfo.GetParentFolder().UniqueId.ToString());
            }

            // includeBinding is true so that bindings are kept in the backup copy, unlike files
            // written for newly added items.
            await CreateDirectoryAndSaveObjectFileAsync(objectData, objectInfoPath, includeBinding: true).ConfigureAwait(false);
            // Folders write no LocalVariables.dat or Scripts.dat, so a master screen sharing its
            // parent folder's directory does not collide with the folder's own files.
            if (objectInfo.ObjectType is ObjectType.Screen or ObjectType.Content or ObjectType.MasterScreen)
            {
                await ServiceDependencies
                   .ServiceFactory
                   .GetService<ILocalVariableService>(StoreInfo, objectData.UniqueId)
                   .BackupAsync(Path.Combine(objectInfoPath, LocalVariablesBackUpFileName), cancellationToken).ConfigureAwait(false);

                await ServiceDependencies.ServiceFactory
                    .GetService<IScriptBlockServiceFactory>()
                    .GetService(objectData.UniqueId, StoreInfo)
                    .BackupAsync(Path.Combine(objectInfoPath, ScriptsBackUpFileName), cancellationToken).ConfigureAwait(false);
            }

            MultiValueDictionary<Guid, PropertyFileNameMap> propertyResourceFileMap = new MultiValueDictionary<Guid, PropertyFileNameMap>();
            // Covers the object itself and every descendant. Objects with subtype
            // "NavigationSwitch" are skipped, so their file resources are not copied here.
            foreach (var graphicObject in objectData.EnumerateSelfAndAllChildren())
            {
                if (graphicObject.SubType == "NavigationSwitch")
                {
                    continue;
                }

                graphicObject.EnumerateLeafProperties().ForEach(property =>
                {
                    // Only leaf properties that hold a ResourceValue of type File are copied; any
                    // other value is ignored.
                    if (property.GetValue() is not ResourceValue resourceValue ||
                        resourceValue.Type != ResourceType.File)
                    {
                        return;
                    }
                    // Each copy gets a fresh GUID name that keeps the original extension, so two
                    // resources both shown as "logo.png" are saved as "<guid1>.png" and
                    // "<guid2>.png" without clashing.
                    var propertyNameMapping = new PropertyFileNameMap()
                    {
                        FileName = Guid.NewGuid().ToString() + Path.GetExtension(resourceValue.DisplayValue),
                        PropertyFullName = property.FullName,
                        ResourceValue = resourceValue
                    };

                    // One object id can map to several files, one for each file-valued property.
                    propertyResourceFileMap.Add(graphicObject.UniqueId, propertyNameMapping);

                    var pathToSave = Path.Combine(objectInfoPath, Internals.Constants.ResourceValueFolder, propertyNameMapping.FileName);
                    resourceProviderService.CopyFile(propertyNameMapping.ResourceValue, pathToSave);
                });
            }

            // The name map file is written only when at least one file was copied. A Folder object
            // writes its own file name, so a master screen's map in the same directory is not
            // overwritten.
            if (propertyResourceFileMap.Any())
            {
                var resourceFilePath = Path.Combine(objectInfoPath, objectData.Type != ObjectType.Folder ? Internals.Constants.ResourceValueFilePath : Internals.Constants.FolderResourceValueFilePath);
                Serializer.SerializeToFile(propertyResourceFileMap, resourceFilePath);
            }
            await NavigationHelper.SaveObjectInfoToMetadata(objectInfoPath, objectInfo, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// A screen service is resolved on every call, bound to the given screen id and the current
        /// store.
        /// </summary>
        private IScreenService GetScreenService(Guid screenUniqueId)
        {
            return ServiceDependencies.ServiceProvider.GetService<IScreenServiceFactory>()
                .GetScreenService(screenUniqueId, StoreInfo);
        }

        /// <summary>
        /// Passes no open options, unlike OpenScreensForEditIfRequiredAsync, which asks for
        /// ForEdit.
        /// </summary>
        public Task<PropertyObject?> GetScreenAsync(Guid screenUniqueId, CancellationToken cancellationToken = default)
        {
            return _screenDesignRepository.GetScreenAsync(screenUniqueId, null, cancellationToken);
        }

        /// <summary>
        /// Copies properties from sourceFolder onto the existing folder, which keeps its unique id,
        /// and publishes one Rename and one Update change as a Patch. Both Folder and ContentFolder
        /// receive Name and Description. A Folder also receives navigation type, initial screen id,
        /// label, security level and icon. Only Folder or ContentFolder sources are accepted, and
        /// the existing folder must be known both as a navigation object and as a property object.
        /// </summary>
        public async Task ReplaceFolderPropertiesAsync(Guid existingFolderId, PropertyObject sourceFolder, bool updateParent, CancellationToken cancellationToken)
        {
            if (sourceFolder is null)
            {
                throw new ArgumentNullException(nameof(sourceFolder));
            }
            if (sourceFolder.Type != ObjectType.Folder && sourceFolder.Type != ObjectType.ContentFolder)
            {
                throw NotSupported("Only Folder and ContentFolder supported for ReplaceFolder");
            }
            var objectInfo = GetNavigationObject(existingFolderId);
            if (objectInfo is null)
            {
                throw InvalidOperation("object not found to set the value");
            }
            var existingFolder = await GetPropertyObjectAsync(existingFolderId, objectInfo.ObjectType, cancellationToken).ConfigureAwait(false);
            if (existingFolder is null)
            {
                throw InvalidOperation("object not found to set the value");
            }

            existingFolder.Name = sourceFolder.Name;
            // A null screen id is used because a folder is not part of any screen.
            ChangeResult<PropertyObject> results = new ChangeResult<PropertyObject>(StoreInfo, null);
            ChangeInfo infoRenamed = ChangeInfo.FromPropertyObject(existingFolder);
            results.Changes.Add(ChangeType.Rename, infoRenamed);

            existingFolder.SetValue("Description", sourceFolder.GetValue("Description"));
            var propertyChangeInfo = ChangeInfo.FromPropertyObject(existingFolder);
            propertyChangeInfo.PropertyFullNames.Add("Description");

            if (sourceFolder.Type == ObjectType.Folder)
            {
                IResourceProviderService resourceProvider = _resourceProviderFactory.GetProvider(StoreInfo);
                existingFolder.SetValue("NavigationType", sourceFolder.GetValue("NavigationType"));
                existingFolder.SetValue("InitialScreenID", sourceFolder.GetValue("InitialScreenID"));
                // The label is handled by the binding logic. A bound label becomes a binding, and
                // a plain label is written through its own patch or published change. updateParent
                // decides whether the navigation switch is updated as part of that.
                await SetOrRemoveBindingImpAsync(existingFolder, "NavigationSwitch.Label", sourceFolder.GetValue("NavigationSwitch.Label"), updateParent, cancellationToken).ConfigureAwait(false);

                var sourceSecurityLevel = sourceFolder.GetValue("NavigationSwitch.SecurityLevel");
                existingFolder.SetValue("NavigationSwitch.SecurityLevel", sourceSecurityLevel);

                // The old icon resource is released before the new value is set, so the provider
                // does not keep a resource that nothing references. A ResourceFileNameMap value,
                // as read from a backup, is added to the provider as a file first. Any other value
                // is copied as it is.
                if (existingFolder.GetValue("NavigationSwitch.IconPath") is ResourceValue oldValue)
                {
                    resourceProvider.RemoveResource(oldValue);
                }
                var newValue = sourceFolder.GetValue("NavigationSwitch.IconPath");
                if (newValue is ResourceFileNameMap resourceFileNameMap)
                {
                    newValue = resourceProvider.AddFile(resourceFileNameMap.ActualFilePath, resourceFileNameMap.UserFilePath);
                }
                existingFolder.SetValue("NavigationSwitch.IconPath", newValue);
                // Only when updateParent is set are the security level and icon mirrored to the
                // navigation switch on the master screen. The switch property names come from the
                // mapper, and the patches go through that master screen's screen service.
                if (updateParent)
                {
                    (var navigationSwitchControl, var masterScreenId) = await NavigationSwitchHelper.GetNavigationSwitchInfoAsync(this,
                       existingFolder.Type, existingFolder.UniqueId, cancellationToken).ConfigureAwait(false);
                    // Without a navigation switch there is nothing to patch on the master screen.
                    if (navigationSwitchControl != null)
                    {
                        ICollection<IPatch<PropertyObject>> navigationPatches = new List<IPatch<PropertyObject>>();
                        navigationPatches.AddRange(NavigationSwitchHelper.CreatePatch(_patchFactory, navigationSwitchControl.UniqueId, NavigationSwitchHelper.ScreenAndNavigationSwitchPropertyMapper["NavigationSwitch.SecurityLevel"], existingFolder.GetValue("NavigationSwitch.SecurityLevel")));
                        navigationPatches.AddRange(NavigationSwitchHelper.CreatePatch(_patchFactory, navigationSwitchControl.UniqueId, NavigationSwitchHelper.ScreenAndNavigationSwitchPropertyMapper["NavigationSwitch.IconPath"], existingFolder.GetValue("NavigationSwitch.IconPath")));

                        await GetScreenService(masterScreenId).ApplyPatchesAsync(navigationPatches, cancellationToken).ConfigureAwait(false);
                    }
                }
                // The label is not listed, because SetOrRemoveBindingImpAsync records its change
                // separately.
                propertyChangeInfo.PropertyFullNames.AddRange(new string[] { "NavigationType",
                                                    "InitialScreenID",
                                                    "NavigationSwitch.IconPath",
                                                    "NavigationSwitch.SecurityLevel"});
            }

            results.Changes.Add(ChangeType.Update, propertyChangeInfo);
            // The changed objects are cached in the shared context before the changes are
            // finalized and published.
            using var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
            sharedContext.Current.Cache.RequestToCacheChangedObjects(results.Changes);
            await this.FinalizeChangesAndNotifyAsync(results, ServiceOperationType.Patch, sharedContext.Current).ConfigureAwait(false);
        }

        /// <summary>
        /// The public entry updates navigation switches in every case. The object must be known as
        /// a navigation object.
        /// </summary>
        public async Task SetOrRemoveBindingAsync(Guid objectId, string propertyFullName, object value, CancellationToken cancellationToken = default)
        {
            var objectInfo = GetNavigationObject(objectId);
            if (objectInfo is null)
            {
                throw InvalidOperation("object not found to set the value");
            }
            var propertyObject = await GetPropertyObjectAsync(objectId, objectInfo.ObjectType, cancellationToken).ConfigureAwait(false);

            await SetOrRemoveBindingImpAsync(propertyObject, propertyFullName, value, updateNavigationSwitches: true, cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Chooses between three outcomes. If the new value is a binding, the binding is set and
        /// nothing else is written. If the current value is a binding and the new one is not, the
        /// binding is removed and the plain value is then written as well. With no binding
        /// involved, only the plain value is written. Plain values go through ApplyPatchesAsync
        /// when updateNavigationSwitches is set, so the patch side effects run. Otherwise they are
        /// set directly and published as an Update.
        /// </summary>
        private async Task SetOrRemoveBindingImpAsync(PropertyObject propertyObject, string propertyFullName, object value, bool updateNavigationSwitches, CancellationToken cancellationToken = default)
        {
            if (propertyObject == null)
            {
                throw InvalidOperation("object not found to set the value");
            }

            var currentValue = propertyObject.GetValue(propertyFullName);
            // Only Screen, MasterScreen and Content objects are their own screen; folders get a
            // null screen id.
            var screenId = propertyObject.Type == ObjectType.Screen ||
                           propertyObject.Type == ObjectType.MasterScreen ||
                           propertyObject.Type == ObjectType.Content
                               ? propertyObject.UniqueId
                               : default(Guid?);
            var bindingService = GetBindingService();
            var bindingValue = value as BindingValue;
            // Example: the current value is bound and the new value is the plain string "Home".
            // The binding is removed, the switch binding is removed if switches are updated, and
            // execution falls through to write "Home" below.
            if (bindingValue is not null ||
                currentValue is BindingValue)
            {
                if (bindingValue is null)
                {
                    await bindingService.RemoveBindingAsync(propertyObject.UniqueId, propertyFullName, cancellationToken).ConfigureAwait(false);

                    if (updateNavigationSwitches)
                    {
                        await UpdateNavigationSwitchOnSetOrRemoveBindingAsync(new ObjectInfoBase(propertyObject.Type, propertyObject.UniqueId), propertyFullName, value, bindingService, cancellationToken).ConfigureAwait(false);
                    }
                }
                else
                {
                    // The binding info carries no subtype, and its screen id is the object's own
                    // id for screen-like objects or null for folders.
                    var objectInfo = new ObjectInfoBase(propertyObject.Type, null, propertyObject.UniqueId, screenId);
                    var newBindingInfo = NavigationSwitchHelper.CreateBindingInfo(bindingValue, objectInfo, propertyObject.Name, propertyFullName);
                    await bindingService.SetBindingAsync(newBindingInfo, cancellationToken).ConfigureAwait(false);

                    // Returning here keeps the binding value from also being written as a plain
                    // property value.
                    if (!updateNavigationSwitches)
                    {
                        return;
                    }
                    await UpdateNavigationSwitchOnSetOrRemoveBindingAsync(new ObjectInfoBase(propertyObject.Type, propertyObject.UniqueId),
                                                                        propertyFullName,
                                                                        value,
                                                                        bindingService,
                                                                        cancellationToken).ConfigureAwait(false);
                    return;
                }
            }

            // The patch path also marks the object dirty and mirrors the value to the navigation
            // switch through PerformSpecifActionsOnPatch.
            if (updateNavigationSwitches)
            {
                var patches = NavigationSwitchHelper.CreatePatch(_patchFactory, propertyObject.UniqueId,
                                                                    propertyFullName, value);
                await ApplyPatchesAsync(
                    patches,
                    propertyObject.Type,
                    screenId,
                    cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // The change entry names only the one property, and the value is set on this
                // in-memory object before publishing.
                ChangeResult<PropertyObject> changeResult = new ChangeResult<PropertyObject>(StoreInfo, screenId);
                ChangeInfo changeInfo = ChangeInfo.FromPropertyObject(propertyObject);
                changeInfo.PropertyFullNames.Add(propertyFullName);
                changeResult.Changes.Add(ChangeType.Update, changeInfo);
                propertyObject.SetValue(propertyFullName, value);
                using var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
                sharedContext.Current.Cache.RequestToCacheChangedObjects(changeResult.Changes);
                await this.FinalizeChangesAndNotifyAsync(changeResult, ServiceOperationType.Patch, sharedContext.Current).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Mirrors a binding set or removal onto the navigation switch that reflects the given
        /// property. It does nothing when no switch is found, or when neither the new nor the
        /// switch's current value is a binding. Plain values reach the switch through patches
        /// instead.
        /// </summary>
        internal async Task UpdateNavigationSwitchOnSetOrRemoveBindingAsync(ObjectInfoBase objectInfoBase,
                                    string propertyFullName, object value,
                                    IBindingService bindingService,
                                    CancellationToken cancellationToken)
        {
            (var navigationSwitch, var navigationPropertyFullName, Guid masterScreenId) = await NavigationSwitchHelper.GetNavigationSwitchInfoAsync(this,
           objectInfoBase.Type, objectInfoBase.UniqueId, propertyFullName, cancellationToken).ConfigureAwait(false);

            if (navigationSwitch is null)
            {
                return;
            }
            var currentValue = navigationSwitch.GetValue(navigationPropertyFullName);

            var bindingValue = value as BindingValue;
            if (bindingValue is not null || currentValue is BindingValue)
            {
                if (bindingValue is null)
                {
                    await bindingService.RemoveBindingAsync(navigationSwitch.UniqueId, navigationPropertyFullName, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    try
                    {
                        var objectInfo = new ObjectInfoBase(navigationSwitch.Type, navigationSwitch.SubType, navigationSwitch.UniqueId, masterScreenId);
                        // The binding info lists the master screen id as well, since the switch
                        // lives on that master screen.
                        var newBindingInfo = NavigationSwitchHelper.CreateBindingInfo(bindingValue, objectInfo, navigationSwitch.Name, navigationPropertyFullName, new[] { masterScreenId });
                        await bindingService.SetBindingAsync(newBindingInfo, cancellationToken).ConfigureAwait(false);
                    }
                    catch (BindingException) { }
                }
            }
        }

        public UniqueObjectInfoBase? GetNavigationObject(Guid objectId)
        {
            return _screenDesignRepository.GetNavigationObject(objectId);
        }

        public IDictionary<Guid, UniqueObjectInfoBase?> GetNavigationObjects(ICollection<Guid> objectIds)
        {
            return _screenDesignRepository.GetNavigationObjects(objectIds);
        }

        /// <summary>
        /// Returns numeric ids as long values, unlike the unique ids used by most other members.
        /// </summary>
        public HashSet<long> GetExistingNavigationObjectIds(NavigationRootFolderType navigationRootFolderType)
        {
            return _screenDesignRepository.GetExistingNavigationObjectIds(navigationRootFolderType);
        }

        public bool IsNavigationObjectExist(ObjectType objectType, string name)
        {
            return _screenDesignRepository.IsNavigationObjectExist(objectType, name);
        }

        public ICollection<ScreenInfo> GetAllScreenInfo()
        {
            return _screenDesignRepository.GetAllScreenInfo();
        }

        public ICollection<ContentInfo> GetAllContentInfo()
        {
            return _screenDesignRepository.GetAllContentInfo();
        }

        public IDictionary<int, UniqueObjectInfoBase> GetNavigationObjectByIds(ICollection<int> ids, NavigationRootFolderType navigationObjectType)
        {
            return _screenDesignRepository.GetNavigationObjectByIds(ids, navigationObjectType);
        }

        public int GetNavigationObjectIndexByUniqueId(Guid objectUniqueId)
        {
            return _screenDesignRepository.GetNavigationObjectIndexByUniqueId(objectUniqueId);
        }

        /// <summary>
        /// Patches are cloned first, so the caller's instances are not the ones handed to the
        /// patcher. A new patcher is created for each call and loads objects through
        /// GetPropertyObjectAsync using the single objectType given, so every patch in one call is
        /// treated as that type. Side effects run before publishing, and the returned changes come
        /// from the patcher.
        /// </summary>
        public async Task<ChangeInfoCollection> ApplyPatchesAsync(ICollection<IPatch<PropertyObject>> patches,
            ObjectType objectType,
            Guid? screenId,
            CancellationToken cancellationToken = default)
        {
            patches = patches.Select(x => x.Clone()).ToList();

            using var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
            var patchResults = await (ServiceDependencies.ServiceProvider.CreateInstance<ScreenObjectPatcher>(StoreInfo)
                        .ApplyPatchesAsync(patches, screenId, async x => await GetPropertyObjectAsync(x, objectType, cancellationToken).ConfigureAwait(false), cancellationToken)
                        ).ConfigureAwait(false);

            // Renames, id changes, switch mirroring and navigation type changes all finish before
            // the patch changes are finalized and published.
            await PerformSpecifActionsOnPatch(patches, objectType, cancellationToken).ConfigureAwait(false);

            await this.FinalizeChangesAndNotifyAsync(patchResults, ServiceOperationType.Patch, sharedContext.Current).ConfigureAwait(false);
            return patchResults.Changes;
        }

        /// <summary>
        /// Handles each patch in turn. It marks the object dirty and then acts on the first
        /// operation of each kind it finds. For example, a patch with both
        /// "NavigationSwitch.SecurityLevel" and "NavigationSwitch.IconPath" operations mirrors only
        /// whichever of the two comes first.
        /// </summary>
        private async Task PerformSpecifActionsOnPatch(ICollection<IPatch<PropertyObject>> patches, ObjectType objectType,
                                                                  CancellationToken cancellationToken = default)
        {
            foreach (var patch in patches)
            {
                await _screenDesignRepository.MarkObjectAsDirtyAsync(objectType, patch.ObjectId).ConfigureAwait(false);

                var renamePatchProperty = patch.Operations.FirstOrDefault(x => x.Path == "Name");
                if (renamePatchProperty != null)
                {
                    await ApplyRenamePatch(objectType, patch.ObjectId, renamePatchProperty, cancellationToken).ConfigureAwait(false);
                }

                var idPatchName = patch.Operations.FirstOrDefault(x => x.Path == "ScreenID" || x.Path == "ContentID");
                if (idPatchName != null)
                {
                    // The operation value must be a boxed int; any other boxed type makes the
                    // unboxing cast throw.
                    await _screenDesignRepository.ChangeIdAsync(patch.ObjectId, (int)idPatchName.Value, cancellationToken).ConfigureAwait(false);
                }

                var navigationSwitchReflectionProperty = patch.Operations.FirstOrDefault(x => NavigationSwitchHelper.ScreenAndNavigationSwitchPropertyMapper.ContainsKey(x.Path));
                if (navigationSwitchReflectionProperty != null)
                {
                    await UpdateNavigationSwitchAsync(objectType, patch.ObjectId, navigationSwitchReflectionProperty.Path,
                        navigationSwitchReflectionProperty.Value, cancellationToken).ConfigureAwait(false);
                }

                // Each patch triggers at most one type-specific follow-up: one property per
                // folder, screens folder or master screen patch.
                switch (objectType)
                {
                    case ObjectType.Folder:
                        var initialScreenIdPatchName = patch.Operations.FirstOrDefault(x => x.Path == "InitialScreenID");
                        if (initialScreenIdPatchName != null)
                        {
                            // Also unboxed as int, so the operation value must hold an int.
                            await _screenDesignRepository.ChangeInitialScreenIdAsync(patch.ObjectId, (int)initialScreenIdPatchName.Value, cancellationToken).ConfigureAwait(false);
                        }

                        break;
                    case ObjectType.ScreensFolder:
                        var screensRootPatch = patch.Operations.FirstOrDefault(x => x.Path == "Icon.NumberOfRows" || x.Path == "Icon.NumberOfColumns" || x.Path == "Slide.ShowSwitch");
                        if (screensRootPatch != null)
                        {
                            await _screenDesignRepository.ModifyOnScreensFolderPropertyChangeAsync(screensRootPatch.Path, cancellationToken).ConfigureAwait(false);
                        }
                        break;
                    case ObjectType.MasterScreen:
                        var masterPatch = patch.Operations.FirstOrDefault(x => x.Path == "EnableHeader" || x.Path == "EnableFooter");
                        if (masterPatch != null)
                        {
                            await _screenDesignRepository.ModifyOnEnableHeaderFooterChangeAsync(patch.ObjectId, masterPatch.Path, cancellationToken).ConfigureAwait(false);
                        }
                        break;
                }
                // A navigation type change produces its own change collections. They are
                // post-processed in a separate shared context, not the one ApplyPatchesAsync
                // opened.
                var navigationTypePatch = patch.Operations.FirstOrDefault(x => x.Path == "NavigationType");
                if (navigationTypePatch != null)
                {
                    // The operation value must be a boxed NavigationType or a compatible integral
                    // value for this cast.
                    var changesList = await _screenDesignRepository.ChangeNavigationTypeAsync(patch.ObjectId, (NavigationType)navigationTypePatch.Value, cancellationToken).ConfigureAwait(false);
                    using (var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo))
                    {
                        foreach (var changes in changesList)
                        {
                            await PerformPostOperationAsync(changes, sharedContext.Current, cancellationToken: cancellationToken).ConfigureAwait(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the property name to the matching switch property and applies the value to the
        /// switch through the master screen's screen service. It does nothing when no switch
        /// exists.
        /// </summary>
        private async Task UpdateNavigationSwitchAsync(ObjectType objectType, Guid objectId, string propertyName, object value, CancellationToken cancellationToken)
        {
            (var navigationSwitch, var navigationPropertyFullName, Guid masterScreenId) = await NavigationSwitchHelper.GetNavigationSwitchInfoAsync(this,
                objectType, objectId, propertyName, cancellationToken).ConfigureAwait(false);
            if (navigationSwitch == null)
            {
                return;
            }
            var screenService = GetScreenService(masterScreenId);
            var patches = NavigationSwitchHelper.CreatePatch(_patchFactory, navigationSwitch.UniqueId,
                navigationPropertyFullName, value);

            await screenService.ApplyPatchesAsync(patches, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Only Folder, Screen, Content and ContentFolder objects are renamed in the repository.
        /// Other types, such as master screens, are ignored here. The new name is taken from the
        /// operation value's ToString.
        /// </summary>
        private async Task ApplyRenamePatch(ObjectType objectType, Guid objectId, PatchOperation renamePatch,
                                                            CancellationToken cancellationToken)
        {
            switch (objectType)
            {
                case ObjectType.Folder:
                case ObjectType.Screen:
                case ObjectType.Content:
                case ObjectType.ContentFolder:
                    await _screenDesignRepository.RenameNavigationObjectAsync(objectId, renamePatch.Value.ToString(), cancellationToken).ConfigureAwait(false);
                    break;
            }
        }
    }
}
