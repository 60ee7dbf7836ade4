/*
 * Serves the navigation tree and the screen objects of one open project through the Store
 * property. Store reloads the tree and empties both caches whenever the current project id differs
 * from the one it was loaded for. Objects are cached by unique id, and the screens folder and
 * keypads by type; each cache is filled under its own semaphore with a check before and after
 * taking it. Adding, moving, renumbering or removing an item changes the tree first, then the
 * cache, where new entries start dirty, and then, through a master screen modifier, the switches
 * on the folder's master screen. The result is returned as ScreenNavigationChangeInfoCollection
 * lists. SaveAsync writes dirty entries, then the item directories, then the tree; binding
 * notifications rewrite property values in objects that are already cached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;

namespace Domain.Core.ScreenDesign.Internals
{
    /// <summary>
    /// Keeps the navigation tree (screens, contents, folders and their master screens) of the open
    /// project and the screen objects loaded from it. The tree comes from the screen design store;
    /// each object is read from its folder under the project's "Screens" or "Contents" directory
    /// the first time it is asked for, and stays cached until the project is closed. Changed
    /// objects are written back when they are saved or when the project is saved.
    /// </summary>
    internal class ScreenDesignRepository : IScreenDesignRepository, IBindingListener, ICachedDataStore
    {
        /// <summary>
        /// Services are not kept in fields: each property in the Services region asks this provider
        /// on every access.
        /// </summary>
        private readonly IDomainServiceProvider _serviceProvider;
        /// <summary>
        /// Guards _store and _storeProjectId together in Store and CloseAsync, so a close cannot
        /// run between the project check and the reload, and both fields always change as a pair.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Lets only one screen object load at a time. Combined with the second TryGetValue inside
        /// the lock, two callers asking for the same id read the file once. A SemaphoreSlim is used
        /// because the load awaits, and await is not allowed inside a lock statement.
        /// </summary>
        private readonly SemaphoreSlim _objectLoadLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// A lock of its own for the screens folder and the keypads, so loading one of them never
        /// waits on a screen load. GetOrLoadAsync fetches the screens folder before it takes
        /// _objectLoadLock, so neither lock is ever held while the other is taken.
        /// </summary>
        private readonly SemaphoreSlim _systemObjectLoadLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Loaded navigation objects (screens, contents, folders, master screens) keyed by unique
        /// id. Entries created by AddToCache start dirty; entries read from a file start clean.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, CacheEntry> _objects = new ConcurrentDictionary<Guid, CacheEntry>();
        /// <summary>
        /// Keyed by type because the project has one ScreensFolder, one SystemNumericKeypad and one
        /// SystemStringKeypad.
        /// </summary>
        private readonly ConcurrentDictionary<ObjectType, CacheEntry> _systemObjects = new ConcurrentDictionary<ObjectType, CacheEntry>();
        /// <summary>
        /// Null until Store is first read, and again after CloseAsync. SaveAsync reads this field
        /// directly, so a save never loads a tree.
        /// </summary>
        private IScreenDesignStore _store;
        /// <summary>
        /// The project id that _store was loaded for. Store compares it with CurrentProjectId;
        /// SaveAsync and CloseAsync compare it with StoreInfo.StoreId.
        /// </summary>
        private Guid? _storeProjectId;

        /// <summary>
        /// Only keeps the provider; no tree or object is read until Store is first used.
        /// </summary>
        public ScreenDesignRepository(IDomainServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        #region Services

        private IAppEnvService AppEnvService => _serviceProvider.GetService<IAppEnvService>();

        private IPropertyObjectSerializer Serializer => _serviceProvider.GetService<IPropertyObjectSerializer>();

        private IScreenDesignFactory Factory => _serviceProvider.GetService<IScreenDesignFactory>();

        private IMasterScreenModifierFactory ModifierFactory => _serviceProvider.GetService<IMasterScreenModifierFactory>();

        /// <summary>
        /// Read anew on each use. A null ProjectStoreInfo raises InvalidOperation, and that
        /// exception reaches CreateChanges, the master screen modifiers and FillBindingValuesAsync,
        /// since all of them read this property.
        /// </summary>
        private StoreInfo StoreInfo =>
            _serviceProvider.GetService<IServiceDependencies>().ProjectStoreInfo ?? throw Exceptions.InvalidOperation("Project is not opened.");

        /// <summary>
        /// The navigation tree of the current project. It is loaded on first use, and again (with
        /// an empty object cache) when another project has been opened since.
        /// </summary>
        private IScreenDesignStore Store
        {
            // Every public member that touches the tree goes through this getter, so a project
            // switch is noticed on the next call, whatever that call is.
            get
            {
                lock (_syncRoot)
                {
                    // With no project open, every caller of Store fails here instead of working on
                    // the previous project's tree.
                    var projectId = AppEnvService.CurrentProjectId ?? throw Exceptions.InvalidOperation("Project is not opened.");
                    // Example: the tree was loaded for project A and project B is now current; A
                    // differs from B, so the caches are cleared and B's tree is loaded. Reading
                    // Store again for B finds a match and returns the same instance.
                    if (_store == null || _storeProjectId != projectId)
                    {
                        // The caches are emptied before the new tree is loaded, so objects of the
                        // old project are never returned under the new project's unique ids.
                        ClearCache();
                        var store = _serviceProvider.GetService<IScreenDesignStore>();
                        // The fields are assigned only after Load returns. If Load throws, _store
                        // and _storeProjectId keep their old values, so the next access tries
                        // again; the caches stay empty.
                        store.Load();
                        _store = store;
                        _storeProjectId = projectId;
                    }

                    return _store;
                }
            }
        }

        #endregion

        #region IScreenProvider

        /// <summary>
        /// Returns null for an id that is not in the tree, or whose file does not exist. Otherwise
        /// it returns the same instance the cache holds, so changes made to it are what
        /// SaveScreenAsync and SaveAsync write.
        /// </summary>
        public async Task<PropertyObject> GetScreenAsync(Guid screenUniqueId, ScreenOpenOptions options = null, CancellationToken cancellationToken = default)
        {
            var objectInfo = Store.GetNavigationObject(screenUniqueId);
            return objectInfo == null ? null : await GetOrLoadAsync(objectInfo, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes a loaded screen to its own file, or to options.FilePath when one is given. Only
        /// a write to its own file clears the dirty flag. Returns false when the screen is not
        /// loaded.
        /// </summary>
        public async Task<bool> SaveScreenAsync(Guid screenUniqueId, ScreenSaveOptions options = null, CancellationToken cancellationToken = default)
        {
            var objectInfo = Store.GetNavigationObject(screenUniqueId);
            // Only a cached screen can be saved: a screen that was never loaded returns false here
            // even when its file exists.
            if (objectInfo == null || !_objects.TryGetValue(screenUniqueId, out var cacheEntry))
            {
                return false;
            }

            // Example: with options null or FilePath "", the path is the object's own file under
            // its directory; with FilePath set, the screen is written there as a copy.
            var filePath = string.IsNullOrEmpty(options?.FilePath) ? GetObjectFilePath(objectInfo) : options.FilePath;
            // IncludeBindings is true only when options set it to true; null options or a false
            // flag both give false.
            await SaveObjectAsync(cacheEntry.Object, filePath, options?.IncludeBindings == true).ConfigureAwait(false);
            // A copy to another path leaves the entry dirty, so the next project save still writes
            // the screen's own file.
            if (string.IsNullOrEmpty(options?.FilePath))
            {
                cacheEntry.IsDirty = false;
            }

            return true;
        }

        /// <summary>
        /// The identifier is the object's unique id; for the screens folder and the keypads the
        /// object type alone names the object.
        /// </summary>
        public Task MarkObjectAsDirtyAsync(ObjectType objectType, object objectIdentifier)
        {
            // The two checks are independent. A system entry of this type is marked whatever the
            // identifier is; for Screen or Content types no system entry exists, so only the
            // second check can apply.
            if (_systemObjects.TryGetValue(objectType, out var systemEntry))
            {
                systemEntry.IsDirty = true;
            }

            // The identifier has to be a boxed Guid: any other identifier marks nothing here. An
            // object that is not cached is not marked either, since nothing of it has been changed
            // in memory.
            if (objectIdentifier is Guid objectId && _objects.TryGetValue(objectId, out var cacheEntry))
            {
                cacheEntry.IsDirty = true;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the tree entry changes; the cached screen object is left as it is.
        /// </summary>
        public void ChangeScreenOrContentType(Guid objectId, LayoutType newLayoutType)
        {
            Store.ChangeScreenOrContentType(objectId, newLayoutType);
        }

        #endregion

        #region Add

        /// <summary>
        /// The new folder gets the next free screen id and name, and a master screen built from
        /// the template of its navigation type. Inside a folder of the same navigation type the
        /// master screen is set up as a child, otherwise as a parent.
        /// </summary>
        public async Task<ICollection<ScreenNavigationChangeInfoCollection>> CreateNavigationFolderAsync(NavigationType navigationType, int order, Guid? parentId = null, CancellationToken cancellationToken = default)
        {
            // The tree is read once and kept in a local, so every step below works on the same
            // instance.
            var store = Store;
            // An unknown parentId, or one that names no screen folder, throws before any id, name
            // or order is taken.
            var parent = GetScreenFolder(parentId);
            // No id is preferred, so the store picks the next free one. A negative result means
            // the range is used up.
            var id = store.GetNextAvailableId(NavigationRootFolderType.Screen);
            if (id < 0)
            {
                throw Exceptions.InvalidOperation("No free screen id is left for a new folder.");
            }

            var folderInfo = NavigationHelper.CreateNavigationFolderInfo(navigationType, id, store.GetNextAvailableName(ObjectType.Folder));
            // A non-negative order moves the siblings from there on back by one place before the
            // folder exists. A negative order asks the store for the next free order.
            folderInfo.Order = PrepareOrder(store, ObjectType.Folder, NavigationRootFolderType.Screen, parentId, order);
            var folder = Factory.CreateFolder(folderInfo);

            // The template is read fresh on every call and its ids are renewed, so each folder
            // gets an independent master screen.
            var masterScreen = await CreateMasterScreenAsync(navigationType).ConfigureAwait(false);
            // The modifier is chosen by the new folder's navigation type, which is also the type
            // the master screen was built from.
            var modifier = ModifierFactory.GetMasterScreenModifier(navigationType, StoreInfo, masterScreen);
            // The whole new master screen is reported as added below, so the switches this adds
            // need no changes of their own.
            _ = parent != null && parent.NavigationType == navigationType
                ? modifier.ConvertMasterScreenAsChild()
                : modifier.ConvertMasterScreenAsParent();
            // The folder info names its master screen before it is added, so the tree never holds
            // the folder without that link.
            folderInfo.MasterScreenId = masterScreen.UniqueId;

            // The folder goes in first, because the master screen is added under the folder's
            // unique id, which has to be in the tree already.
            store.Add(folderInfo, parentId);
            var masterScreenInfo = CreateMasterScreenInfo(masterScreen);
            store.Add(masterScreenInfo, folderInfo.UniqueId);
            // Both cache entries start dirty, so the next project save writes them even when
            // nothing else saves them first.
            AddToCache(folderInfo, folder);
            AddToCache(masterScreenInfo, masterScreen);

            // The folder is reported with no screen id and the master screen with its own id, the
            // same rule IsScreenType applies when items are removed.
            var changes = new List<ScreenNavigationChangeInfoCollection>
            {
                CreateChanges(null).Add(ChangeType.Add, ChangeInfo.FromPropertyObject(folder), folder),
                CreateChanges(masterScreen.UniqueId).Add(ChangeType.Add, ChangeInfo.FromPropertyObject(masterScreen), masterScreen)
            };
            // Runs after store.Add, so the new folder is among the parent's ordered children, and
            // its position there gives the switch index. At the root (parent null) no switch is
            // added.
            await AddToParentMasterScreenAsync(parent, folderInfo, folder, changes, cancellationToken).ConfigureAwait(false);
            return changes;
        }

        /// <summary>
        /// Content folders always sit at the root, have no master screen and no switch anywhere.
        /// Task.FromResult is used because nothing here awaits.
        /// </summary>
        public Task<ICollection<ScreenNavigationChangeInfoCollection>> CreateContentFolderAsync(int order, CancellationToken cancellationToken = default)
        {
            var store = Store;
            var folderInfo = NavigationHelper.CreateContentFolder(store.GetNextAvailableName(ObjectType.ContentFolder));
            folderInfo.Order = PrepareOrder(store, ObjectType.ContentFolder, NavigationRootFolderType.Content, null, order);
            var folder = Factory.CreateContentFolder(folderInfo);

            store.Add(folderInfo, null);
            AddToCache(folderInfo, folder);

            ICollection<ScreenNavigationChangeInfoCollection> changes = new[]
            {
                CreateChanges(null).Add(ChangeType.Add, ChangeInfo.FromPropertyObject(folder), folder)
            };
            return Task.FromResult(changes);
        }

        public Task<ICollection<ScreenNavigationChangeInfoCollection>> AddScreenAsync(LayoutType layoutType, int id, int order, Guid? parentId = null, CancellationToken cancellationToken = default)
        {
            return AddScreenOrContentAsync(ObjectType.Screen, layoutType, id, order, parentId, cancellationToken);
        }

        public Task<ICollection<ScreenNavigationChangeInfoCollection>> AddContentAsync(LayoutType layoutType, int id, int order, Guid? parentId = null, CancellationToken cancellationToken = default)
        {
            return AddScreenOrContentAsync(ObjectType.Content, layoutType, id, order, parentId, cancellationToken);
        }

        /// <summary>
        /// An id below 1 or one already in use is replaced by the next free id of the root. A
        /// screen added to a folder also gets its switch on the folder's master screen.
        /// </summary>
        private async Task<ICollection<ScreenNavigationChangeInfoCollection>> AddScreenOrContentAsync(ObjectType objectType, LayoutType layoutType, int id, int order, Guid? parentId, CancellationToken cancellationToken)
        {
            // Screens and contents share this path; the root type decides which id range and which
            // sibling list apply.
            var store = Store;
            var isContent = objectType == ObjectType.Content;
            var rootFolderType = isContent ? NavigationRootFolderType.Content : NavigationRootFolderType.Screen;
            // The parent only has to be some folder type (INavigationFolderObjectInfo): a screen
            // or content id given as the parent throws here, before the store is changed.
            if (parentId.HasValue && !(store.GetNavigationObject(parentId.Value) is INavigationFolderObjectInfo))
            {
                throw Exceptions.InvalidOperation($"Folder with id {parentId.Value} not found");
            }

            // Example: with id 5 free, the result is 5; with 5 in use, or an id below 1, the
            // store's next free id is taken. A negative result means none is left.
            id = store.GetNextAvailableId(rootFolderType, id);
            if (id < 0)
            {
                throw Exceptions.InvalidOperation($"No free id is left for a new {objectType}.");
            }

            UniqueObjectInfoBase objectInfo = isContent
                ? NavigationHelper.CreateContentInfo(layoutType, id)
                : NavigationHelper.CreateScreenInfo(ObjectType.Screen, layoutType, id);
            // The caller gives no name; the store picks the next free one for the type.
            objectInfo.Name = store.GetNextAvailableName(objectType);
            objectInfo.Order = PrepareOrder(store, objectType, rootFolderType, parentId, order);

            // The screen object gets the info's unique id and name, so the cache key, the file
            // path and the reported changes all agree.
            var screen = Factory.CreateScreen(objectType, layoutType, id);
            screen.UniqueId = objectInfo.UniqueId;
            screen.Name = objectInfo.Name;

            store.Add(objectInfo, parentId);
            AddToCache(objectInfo, screen);

            var changes = new List<ScreenNavigationChangeInfoCollection>
            {
                CreateChanges(screen.UniqueId).Add(ChangeType.Add, ChangeInfo.FromPropertyObject(screen), screen)
            };
            // The parent is looked up again after store.Add. A content folder is not a
            // ScreenFolderInfo, so contents never get a switch, and nor does an item placed at the
            // root.
            await AddToParentMasterScreenAsync(objectInfo.GetParentFolder() as ScreenFolderInfo, objectInfo, screen, changes, cancellationToken).ConfigureAwait(false);
            return changes;
        }

        /// <summary>
        /// Reads the master screen template of the navigation type. Every object of the copy gets
        /// a new unique id, so master screens made from one template never share ids.
        /// </summary>
        public async Task<MasterScreen> CreateMasterScreenAsync(NavigationType navigationType)
        {
            // A new copy is read for every call, so master screens made from one template never
            // share an instance.
            var masterScreen = await Serializer.DeserializeAsync<MasterScreen>(NavigationHelper.GetTemplatePath(navigationType)).ConfigureAwait(false);
            // The ids are renewed before the master screen is stored or cached anywhere, so no
            // entry is keyed by a template id.
            AssignNewUniqueIds(masterScreen);
            masterScreen.Name = Constants.MasterScreen;
            masterScreen.MasterScreenType = navigationType;
            // The screens folder is taken from its cache, or loaded or created there, so every
            // master screen refers to the same object.
            masterScreen.RootScreensFolder = await GetScreensFolderAsync().ConfigureAwait(false);
            return masterScreen;
        }

        #endregion

        #region Remove

        /// <summary>
        /// Removes the folder with everything below it. The folder's switch is removed from its
        /// parent's master screen, and the directories of the removed items are deleted.
        /// </summary>
        public async Task<ICollection<ScreenNavigationChangeInfoCollection>> DeleteNavigationFolderAsync(ScreenFolderInfo objectInfo, CancellationToken cancellationToken = default)
        {
            if (objectInfo == null)
            {
                throw new ArgumentNullException(nameof(objectInfo));
            }

            var store = Store;
            var changes = new List<ScreenNavigationChangeInfoCollection>();
            // The switch is removed first, while the folder is still in the tree and its parent
            // can be found.
            await RemoveFromParentMasterScreenAsync(objectInfo, changes, cancellationToken).ConfigureAwait(false);

            // The folder comes first and then all its descendants. Each one is loaded and reported
            // as deleted before any directory is removed, because loading reads from those
            // directories.
            var removedInfos = new List<UniqueObjectInfoBase> { objectInfo };
            removedInfos.AddRange(objectInfo.EnumerateAllChildren());
            await AddRemoveChangesAsync(removedInfos, changes, cancellationToken).ConfigureAwait(false);

            // Items are stored side by side under the root, so the folder's children have
            // directories of their own. Master screens live in their folder's directory.
            foreach (var child in removedInfos.Skip(1).Where(x => x.ObjectType != ObjectType.MasterScreen))
            {
                DeleteDirectory(NavigationHelper.GetPath(child, AppEnvService));
            }

            // The tree changes only after every change has been collected.
            store.Delete(objectInfo.UniqueId);
            // Dropping the entries means dirty ones are no longer written by the next project
            // save.
            RemoveFromCache(removedInfos);
            return changes;
        }

        public async Task<ICollection<ScreenNavigationChangeInfoCollection>> DeleteContentFolderAsync(ContentFolderInfo objectInfo, CancellationToken cancellationToken = default)
        {
            if (objectInfo == null)
            {
                throw new ArgumentNullException(nameof(objectInfo));
            }

            var store = Store;
            var changes = new List<ScreenNavigationChangeInfoCollection>();
            var removedInfos = new List<UniqueObjectInfoBase> { objectInfo };
            // Only the direct children are collected, and no master screen is involved.
            removedInfos.AddRange(objectInfo.GetChildrenObjects());
            await AddRemoveChangesAsync(removedInfos, changes, cancellationToken).ConfigureAwait(false);

            foreach (var child in removedInfos.Skip(1))
            {
                DeleteDirectory(NavigationHelper.GetPath(child, AppEnvService));
            }

            store.Delete(objectInfo.UniqueId);
            RemoveFromCache(removedInfos);
            return changes;
        }

        /// <summary>
        /// modifyParent false leaves the switch on the parent's master screen, for a screen that
        /// is about to be put back.
        /// </summary>
        public async Task<ICollection<ScreenNavigationChangeInfoCollection>> RemoveScreenAsync(UniqueObjectInfoBase objectInfo, bool modifyParent, CancellationToken cancellationToken = default)
        {
            if (objectInfo == null)
            {
                throw new ArgumentNullException(nameof(objectInfo));
            }

            var store = Store;
            var changes = new List<ScreenNavigationChangeInfoCollection>();
            // With modifyParent true, the switch is removed while the screen is still in its
            // folder, so its number and parent are still known.
            if (modifyParent)
            {
                await RemoveFromParentMasterScreenAsync(objectInfo, changes, cancellationToken).ConfigureAwait(false);
            }

            // The screen is loaded, if it is not cached yet, only so that it can be reported as
            // deleted.
            await AddRemoveChangesAsync(new[] { objectInfo }, changes, cancellationToken).ConfigureAwait(false);
            store.Delete(objectInfo.UniqueId);
            RemoveFromCache(new[] { objectInfo });
            return changes;
        }

        public async Task<ICollection<ScreenNavigationChangeInfoCollection>> RemoveContentAsync(Guid objectUniqueId, CancellationToken cancellationToken = default)
        {
            var store = Store;
            // Unlike RemoveScreenAsync, the content is found by id here, and an unknown id throws.
            // Contents have no switches, so no master screen changes.
            var objectInfo = store.GetNavigationObject(objectUniqueId) ?? throw Exceptions.InvalidOperation($"Content with id {objectUniqueId} not found");
            var changes = new List<ScreenNavigationChangeInfoCollection>();
            await AddRemoveChangesAsync(new[] { objectInfo }, changes, cancellationToken).ConfigureAwait(false);
            store.Delete(objectUniqueId);
            RemoveFromCache(new[] { objectInfo });
            return changes;
        }

        /// <summary>
        /// Puts the master screen read from replaceByPath in place of the given one, in the same
        /// folder. The new master screen's local variables and scripts come from the same path.
        /// </summary>
        public async Task<ICollection<ScreenNavigationChangeInfoCollection>> RemoveAndRestoreMasterScreenAsync(Guid objectId, string replaceByPath, CancellationToken cancellationToken = default)
        {
            if (replaceByPath == null)
            {
                throw new ArgumentNullException(nameof(replaceByPath));
            }

            var store = Store;
            // The master screen must be in the tree and sit under a screen folder, or nothing is
            // changed.
            var objectInfo = store.GetNavigationObject(objectId) ?? throw Exceptions.InvalidOperation($"Master screen with id {objectId} not found");
            var folderInfo = objectInfo.GetParentFolder() as ScreenFolderInfo ?? throw Exceptions.InvalidOperation($"Master screen with id {objectId} has no folder");

            var changes = new List<ScreenNavigationChangeInfoCollection>();
            // The old master screen is reported, deleted and dropped before the new one is read,
            // so a replacement carrying the same unique id does not clash with it.
            await AddRemoveChangesAsync(new[] { objectInfo }, changes, cancellationToken).ConfigureAwait(false);
            store.Delete(objectId);
            RemoveFromCache(new[] { objectInfo });

            // The unique ids are kept as read from the file, unlike RestoreMasterScreenAsync,
            // which renews them when they clash.
            var masterScreen = await Serializer.DeserializeAsync<MasterScreen>(Path.Combine(replaceByPath, Constants.DefaultScreenFileName)).ConfigureAwait(false);
            // Resource copies are mapped by the ids just read, before anything can change them.
            RestoreResources(masterScreen, replaceByPath);
            masterScreen.RootScreensFolder = await GetScreensFolderAsync().ConfigureAwait(false);

            var masterScreenInfo = CreateMasterScreenInfo(masterScreen);
            // The replacement goes under the same folder, with the fixed master screen name and
            // order 0 given by CreateMasterScreenInfo.
            store.Add(masterScreenInfo, folderInfo.UniqueId);
            AddToCache(masterScreenInfo, masterScreen);

            var addChanges = CreateChanges(masterScreen.UniqueId);
            // Tells callers where to restore the new master screen's local variables and scripts
            // from.
            addChanges.BackUpPathForLocalVariableAndScriptRestore = replaceByPath;
            changes.Add(addChanges.Add(ChangeType.Add, ChangeInfo.FromPropertyObject(masterScreen), masterScreen));
            return changes;
        }

        #endregion

        #region Change

        public Task<bool> ChangeIdAsync(Guid objectUniqueId, int id, CancellationToken cancellationToken = default)
        {
            var objectInfo = Store.GetNavigationObject(objectUniqueId);
            // An unknown id gives null, which fails this type test too, so both an unknown object
            // and one without a number return false.
            if (!(objectInfo is IIdSupportedObjectInfo idSupportedObjectInfo))
            {
                return Task.FromResult(false);
            }

            return ChangeIdCoreAsync(objectInfo, idSupportedObjectInfo.Id, id, cancellationToken);
        }

        private async Task<bool> ChangeIdCoreAsync(UniqueObjectInfoBase objectInfo, int oldId, int newId, CancellationToken cancellationToken)
        {
            // The same number returns true without touching the store or marking the master screen
            // dirty.
            if (oldId == newId)
            {
                return true;
            }

            // The tree is renumbered before the switch, which GetMasterScreenModifierAsync marks
            // dirty.
            Store.ChangeId(objectInfo.UniqueId, newId);
            // The switch of the object on its folder's master screen navigates by this id.
            if (objectInfo.GetParentFolder() is ScreenFolderInfo parent)
            {
                var (modifier, _) = await GetMasterScreenModifierAsync(parent, cancellationToken).ConfigureAwait(false);
                // The new number comes first. Example: renumbering screen 3 to 7 calls
                // ModifyOnChangeId(7, 3).
                modifier.ModifyOnChangeId(newId, oldId);
            }

            return true;
        }

        public Task<bool> RenameNavigationObjectAsync(Guid objectId, string newName, CancellationToken cancellationToken = default)
        {
            // Always returns true. Only the tree entry is renamed; the cached object's Name is not
            // changed here.
            Store.Rename(objectId, newName);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Every master screen follows the project's current resolution.
        /// </summary>
        public async Task UpdateCurrentResolutionAsync()
        {
            // Unlike the other members, this returns quietly when no project is open instead of
            // letting Store throw.
            if (AppEnvService.CurrentProjectId == null)
            {
                return;
            }

            // ToList takes a snapshot before any await. Each master screen is loaded if needed and
            // marked dirty.
            foreach (var folderInfo in Store.GetAllObjectInfo().OfType<ScreenFolderInfo>().ToList())
            {
                var (modifier, _) = await GetMasterScreenModifierAsync(folderInfo, CancellationToken.None).ConfigureAwait(false);
                modifier.ModifyOnTargetResolutionChange();
            }
        }

        /// <summary>
        /// Rebuilds the folder's master screen for the new navigation type. The master screens
        /// of its child folders are then set up as children when they share the new type, and as
        /// parents otherwise.
        /// </summary>
        public async Task<IList<ScreenNavigationChangeInfoCollection>> ChangeNavigationTypeAsync(Guid folderUniqueId, NavigationType newType, CancellationToken cancellationToken = default)
        {
            var store = Store;
            var folderInfo = store.GetNavigationObject(folderUniqueId) as ScreenFolderInfo ?? throw Exceptions.InvalidOperation($"Folder with id {folderUniqueId} not found");
            var changes = new List<ScreenNavigationChangeInfoCollection>();
            // Switching to the current type returns an empty list and marks nothing.
            if (folderInfo.NavigationType == newType)
            {
                return changes;
            }

            // The modifier is picked while the folder still has its old type, because
            // ChangeFolderType runs only afterwards.
            var (modifier, _) = await GetMasterScreenModifierAsync(folderInfo, cancellationToken).ConfigureAwait(false);
            var folderChildren = new List<PropertyObject>();
            // The children are loaded in switch order. Items without a file are left out, so this
            // list can be shorter than the folder's ordered children.
            foreach (var child in GetOrderedChildren(folderInfo))
            {
                var childObject = await GetOrLoadAsync(child, cancellationToken).ConfigureAwait(false);
                if (childObject != null)
                {
                    folderChildren.Add(childObject);
                }
            }

            // The parent's type is passed on, and it is null for a folder at the root.
            changes.Add(modifier.ModifyOnChangeNavigationType(newType, folderInfo.Parent?.NavigationType, folderChildren));
            store.ChangeFolderType(folderUniqueId, newType);

            // Only direct child folders are converted. Example: a folder changes to type X; a
            // child folder of type X becomes a child and the others become parents, and deeper
            // folders are not touched.
            foreach (var childFolder in folderInfo.Children.OfType<ScreenFolderInfo>().ToList())
            {
                var (childModifier, _) = await GetMasterScreenModifierAsync(childFolder, cancellationToken).ConfigureAwait(false);
                changes.Add(childFolder.NavigationType == newType ? childModifier.ConvertMasterScreenAsChild() : childModifier.ConvertMasterScreenAsParent());
            }

            return changes;
        }

        public async Task ChangeInitialScreenIdAsync(Guid folderId, int initialScreenId, CancellationToken cancellationToken)
        {
            var folderInfo = Store.GetNavigationObject(folderId) as ScreenFolderInfo ?? throw Exceptions.InvalidOperation($"Folder with id {folderId} not found");
            // The value is set on the tree's own info object, and then the master screen follows
            // it.
            folderInfo.InitialScreenId = initialScreenId;
            var (modifier, _) = await GetMasterScreenModifierAsync(folderInfo, cancellationToken).ConfigureAwait(false);
            modifier.ModifyOnChangeInitialScreenId(initialScreenId);
        }

        /// <summary>
        /// A setting of the screens folder changed: every master screen takes it over.
        /// </summary>
        public async Task ModifyOnScreensFolderPropertyChangeAsync(string propertyName, CancellationToken cancellationToken)
        {
            // Every screen folder's master screen is loaded if needed and marked dirty by the
            // modifier lookup.
            foreach (var folderInfo in Store.GetAllObjectInfo().OfType<ScreenFolderInfo>().ToList())
            {
                var (modifier, _) = await GetMasterScreenModifierAsync(folderInfo, cancellationToken).ConfigureAwait(false);
                modifier.ModifyOnScreensFolderPropertyChange(propertyName);
            }
        }

        public async Task ModifyOnEnableHeaderFooterChangeAsync(Guid masterScreenId, string propertyName, CancellationToken cancellationToken)
        {
            // An unknown id, or a file that does not read as a MasterScreen, throws from
            // GetMasterScreenAsync.
            var masterScreen = await GetMasterScreenAsync(masterScreenId, cancellationToken).ConfigureAwait(false);
            // The modifier is chosen by the master screen's own MasterScreenType, not by its
            // folder.
            ModifierFactory.GetMasterScreenModifier(masterScreen.MasterScreenType, StoreInfo, masterScreen).ModifyOnEnableHeaderFooterChange(propertyName);
            // Marked here because GetMasterScreenModifierAsync, which would mark it, is not used.
            MarkDirty(masterScreenId);
        }

        #endregion

        #region Move

        /// <summary>
        /// A folder as target takes the item as its last child (or at provideSpecificOrder); a
        /// screen as target gives the item its place in the screen's folder; no target means the
        /// root. The switches on the master screens of the old and the new folder follow.
        /// </summary>
        public async Task<IList<ScreenNavigationChangeInfoCollection>> MoveScreenNavigationItemAsync(Guid sourceId, Guid? targetId, int provideSpecificOrder = -1, CancellationToken cancellationToken = default)
        {
            var store = Store;
            // Only screen items (screens and folders) can be moved this way; content items go
            // through MoveContentItemAsync.
            var source = store.GetNavigationObject(sourceId) as ScreenObjectInfoBase ?? throw Exceptions.InvalidOperation($"Object with id {sourceId} not found to move");
            var order = provideSpecificOrder;
            ScreenFolderInfo newParent;
            // An unknown target throws. A target that is neither a screen folder nor a screen,
            // such as a content, reaches the default case and throws.
            switch (targetId.HasValue ? store.GetNavigationObject(targetId.Value) ?? throw Exceptions.InvalidOperation($"Target with id {targetId} not found") : null)
            {
                case null:
                    newParent = null;
                    break;
                case ScreenFolderInfo targetFolder:
                    newParent = targetFolder;
                    break;
                case ScreenObjectInfoBase targetScreen:
                    newParent = targetScreen.Parent;
                    // A screen as target passes its own order on. PrepareOrder then moves the
                    // target and the siblings after it back by one place, so the source lands just
                    // before the target. Example: a target at order 2 gives the source 2 and moves
                    // the target to 3.
                    order = order < 0 ? targetScreen.Order : order;
                    break;
                default:
                    throw Exceptions.InvalidOperation("Screens can only be moved to screens and folders");
            }

            var oldParent = source.Parent;
            // The source is detached before PrepareOrder, so its old place does not count among
            // the siblings that are shifted or used to find the next order.
            oldParent?.Remove(source);
            source.SetParentFolder(null);
            // The order is prepared under the new parent, or at the root when the new parent is
            // null.
            source.Order = PrepareOrder(store, source.ObjectType, NavigationRootFolderType.Screen, newParent?.UniqueId, order);
            source.SetParentFolder(newParent);
            newParent?.Add(source);

            var changes = new List<ScreenNavigationChangeInfoCollection>();
            // Compared by reference. A move within the same folder only moves the switch to the
            // new index, and no changes are reported.
            if (oldParent != null && oldParent == newParent)
            {
                var (modifier, _) = await GetMasterScreenModifierAsync(newParent, cancellationToken).ConfigureAwait(false);
                // The index is read after the reorder, from the same ordered list that gives every
                // switch position.
                modifier.ModifyChildIndex(GetOrderedChildren(newParent).IndexOf(source), source.Id);
                return changes;
            }

            if (oldParent != null)
            {
                var (modifier, _) = await GetMasterScreenModifierAsync(oldParent, cancellationToken).ConfigureAwait(false);
                // The old folder's switch is found by the item's number.
                changes.Add(modifier.RemoveChildItem(source.Id));
            }

            // Null when the item has no file, and AddToParentMasterScreenAsync then adds no
            // switch.
            var sourceObject = await GetOrLoadAsync(source, cancellationToken).ConfigureAwait(false);
            await AddToParentMasterScreenAsync(newParent, source, sourceObject, changes, cancellationToken).ConfigureAwait(false);

            // A moved folder's own master screen role is checked again. Example: moved to the
            // root, it becomes a parent; moved into a folder of its own type, it becomes a child.
            if (source is ScreenFolderInfo movedFolder)
            {
                var (modifier, _) = await GetMasterScreenModifierAsync(movedFolder, cancellationToken).ConfigureAwait(false);
                changes.Add(newParent != null && newParent.NavigationType == movedFolder.NavigationType ? modifier.ConvertMasterScreenAsChild() : modifier.ConvertMasterScreenAsParent());
            }

            return changes;
        }

        /// <summary>
        /// A content folder as target takes a content as its last child; any other target gives
        /// the item the place before or after it; no target means the root.
        /// </summary>
        public Task MoveContentItemAsync(Guid sourceId, Guid? targetId, bool isMoveAfterTarget = true, int provideSpecificOrder = -1, CancellationToken cancellationToken = default)
        {
            var store = Store;
            var source = store.GetNavigationObject(sourceId) ?? throw Exceptions.InvalidOperation($"Object with id {sourceId} not found to move");
            var target = targetId.HasValue ? store.GetNavigationObject(targetId.Value) ?? throw Exceptions.InvalidOperation($"Target with id {targetId} not found") : null;
            var order = provideSpecificOrder;
            ContentFolderInfo newParent;
            switch (target)
            {
                case null:
                    newParent = null;
                    break;
                // A content folder target takes the item only when the source is a content. A
                // content folder dropped on a content folder falls to the default case and is
                // placed next to it at the root.
                case ContentFolderInfo targetFolder when source is ContentInfo:
                    newParent = targetFolder;
                    break;
                default:
                    newParent = target.GetParentFolder() as ContentFolderInfo;
                    // Example: with a target at order 4, the item gets 5 when moved after it and 4
                    // when moved before it; PrepareOrder then frees that place.
                    order = order < 0 ? (isMoveAfterTarget ? target.Order + 1 : target.Order) : order;
                    break;
            }

            source.GetParentFolder()?.Remove(source);
            var content = source as ContentInfo;
            // Only a content item is reattached. A content folder stays at the root, and only its
            // order changes.
            content?.SetParentFolder(null);
            source.Order = PrepareOrder(store, source.ObjectType, NavigationRootFolderType.Content, newParent?.UniqueId, order);
            if (content != null)
            {
                content.SetParentFolder(newParent);
                newParent?.Add(content);
            }

            // Nothing awaits: contents have no switches and no master screen is touched.
            return Task.CompletedTask;
        }

        #endregion

        #region Backup and restore

        /// <summary>
        /// Restores each object of the backup under its parent (Guid.Empty for the root). An
        /// object whose unique id is still in use is restored as a copy with new ids; a name or
        /// number already in use is replaced by the next free one. With throwOnError false an
        /// object that fails is left out and the others are restored.
        /// </summary>
        public async Task<ICollection<ScreenNavigationChangeInfoCollection>> RestoreDataFromBackUpAsync(MultiValueDictionary<Guid, UniqueObjectInfoBase> parentWithRestoredObjectInfo, NavigationRootFolderType rootFolderType,
            string backupFolderPath, bool modifyParent, bool throwOnError, CancellationToken cancellationToken)
        {
            if (parentWithRestoredObjectInfo == null)
            {
                throw new ArgumentNullException(nameof(parentWithRestoredObjectInfo));
            }

            var changes = new List<ScreenNavigationChangeInfoCollection>();
            foreach (var (parentKey, objectsInfo) in parentWithRestoredObjectInfo)
            {
                // Guid.Empty stands for the root, so those objects are added with no parent.
                var parentId = parentKey == Guid.Empty ? (Guid?)null : parentKey;
                foreach (var objectInfo in objectsInfo)
                {
                    try
                    {
                        // Changes are appended while the object is restored, so a failure part way
                        // through leaves the entries it had already added in the list.
                        await RestoreObjectAsync(objectInfo, parentId, rootFolderType, backupFolderPath, modifyParent, null, changes, cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception) when (!throwOnError)
                    {
                        // The object is left out; the others are still restored.
                    }
                }
            }

            return changes;
        }

        /// <summary>
        /// Inserts the backed-up objects under parentId from startOrderForInsert on. An existing
        /// item with the same number (or, for content folders, the same name) is removed first
        /// through the service, so it is overwritten.
        /// </summary>
        public async Task<ICollection<ScreenNavigationChangeInfoCollection>> AddWithOverwriteAsync(ICollection<UniqueObjectInfoBase> objectsInfo, Guid? parentId, int startOrderForInsert, NavigationRootFolderType rootFolderType,
            string backupFolderPath, IScreenDesignService service, CancellationToken cancellationToken)
        {
            if (objectsInfo == null)
            {
                throw new ArgumentNullException(nameof(objectsInfo));
            }

            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            var changes = new List<ScreenNavigationChangeInfoCollection>();
            // Example: a start of 3 gives the objects 3, 4, 5 in turn. A negative start passes
            // null each time, so each object keeps its backed-up order.
            var order = startOrderForInsert;
            foreach (var objectInfo in objectsInfo)
            {
                var existing = FindExisting(objectInfo, rootFolderType);
                // An existing item that is itself the target parent is not removed, since the
                // objects are about to be put into it.
                if (existing != null && existing.UniqueId != parentId)
                {
                    // The clash is removed through the service rather than by this repository's
                    // own remove methods.
                    await service.RemoveNavigationItemsAsync(new[] { existing.UniqueId }, cancellationToken).ConfigureAwait(false);
                }

                // modifyParent is true, so each top-level object gets its switch on the parent
                // folder's master screen.
                await RestoreObjectAsync(objectInfo, parentId, rootFolderType, backupFolderPath, true, order < 0 ? (int?)null : order++, changes, cancellationToken).ConfigureAwait(false);
            }

            return changes;
        }

        private UniqueObjectInfoBase FindExisting(UniqueObjectInfoBase objectInfo, NavigationRootFolderType rootFolderType)
        {
            if (objectInfo is IIdSupportedObjectInfo idSupportedObjectInfo)
            {
                // The lookup gives at most one object per number. If that object has another type,
                // the result is null and nothing is overwritten.
                return Store.GetNavigationObjectByIds(new[] { idSupportedObjectInfo.Id }, rootFolderType).Values.FirstOrDefault(x => x.ObjectType == objectInfo.ObjectType);
            }

            // Items without a number, such as content folders, are matched by name within their
            // type.
            return Store.GetNavigationObject(new[] { objectInfo.Name }, objectInfo.ObjectType).Values.FirstOrDefault();
        }

        /// <summary>
        /// Restores one object (a folder with its master screen and children) from its backup
        /// directory and reports it as added, with the directory to restore its local variables
        /// and scripts from.
        /// </summary>
        private async Task<UniqueObjectInfoBase> RestoreObjectAsync(UniqueObjectInfoBase backupInfo, Guid? parentId, NavigationRootFolderType rootFolderType, string backupFolderPath,
            bool modifyParent, int? order, ICollection<ScreenNavigationChangeInfoCollection> changes, CancellationToken cancellationToken)
        {
            var store = Store;
            // The backup directory of the item is resolved like a project path, but under
            // backupFolderPath.
            var backupPath = NavigationHelper.GetPath(backupInfo, backupFolderPath);
            var isFolder = backupInfo is INavigationFolderObjectInfo;
            // A folder is read from its .dat file and any other item from its screen file.
            var propertyObject = await Serializer.DeserializeAsync<PropertyObject>(Path.Combine(backupPath, isFolder ? Constants.DefaultFolderDatFileName : Constants.DefaultScreenFileName)).ConfigureAwait(false);
            // Must run before any ids are renewed, because the resource map is keyed by the
            // backed-up unique ids.
            RestoreResources(propertyObject, backupPath);

            // The children are left out of the clone, because each child is restored on its own
            // below and added under the new folder.
            var objectInfo = CloneWithoutChildren(backupInfo);
            // An id still in the tree means the object is restored as a copy: every id inside it
            // is renewed, and AssignNewId tells the callers so.
            var assignNewId = store.GetNavigationObject(objectInfo.UniqueId) != null;
            if (assignNewId)
            {
                AssignNewUniqueIds(propertyObject);
            }
            else
            {
                // Otherwise the object is forced to the info's id, so the object and its tree
                // entry always agree.
                propertyObject.UniqueId = objectInfo.UniqueId;
            }

            // The info follows the object, which matters when its ids were just renewed.
            objectInfo.UniqueId = propertyObject.UniqueId;
            if (store.IsNavigationObjectExist(objectInfo.ObjectType, objectInfo.Name))
            {
                // Only a name that is in use is replaced, by the store's next free name derived
                // from it.
                objectInfo.Name = store.GetNextAvailableName(objectInfo.ObjectType, objectInfo.Name);
            }

            propertyObject.Name = objectInfo.Name;
            // Taken before renumbering. It serves below only as a test of whether the item has a
            // number at all.
            var oldId = (objectInfo as IIdSupportedObjectInfo)?.Id;
            if (objectInfo is IIdSupportedObjectInfo idSupportedObjectInfo)
            {
                // The backed-up number is preferred. Example: 12 free gives 12; 12 in use gives
                // the next free number. A negative result throws.
                var freeId = store.GetNextAvailableId(rootFolderType, idSupportedObjectInfo.Id);
                if (freeId < 0)
                {
                    throw Exceptions.InvalidOperation($"No free id is left to restore {objectInfo.Name}.");
                }

                idSupportedObjectInfo.Id = freeId;
                // The number is also written into the object, under a different property name for
                // contents and for screens or folders.
                propertyObject.SetValue(objectInfo.ObjectType == ObjectType.Content ? "ContentID" : Constants.ScreenID, freeId);
            }

            objectInfo.Order = order ?? objectInfo.Order;
            // The siblings are those of the given parent folder, or of the root; a parent id that
            // names no folder gives none.
            var siblings = parentId.HasValue
                ? (store.GetNavigationObject(parentId.Value) as INavigationFolderObjectInfo)?.GetChildrenObjects() ?? Enumerable.Empty<UniqueObjectInfoBase>()
                : store.GetRootChildren(rootFolderType);
            // The siblings are shifted only when the order is actually taken, so a free place
            // costs no reordering.
            if (siblings.Any(x => x.Order == objectInfo.Order))
            {
                store.UpdateOrderOnInsert(parentId, rootFolderType, objectInfo.Order);
            }

            MasterScreen masterScreen = null;
            if (objectInfo is ScreenFolderInfo folderInfo)
            {
                // Restored before the folder is added, because it sets folderInfo.MasterScreenId,
                // which the tree entry has to carry.
                masterScreen = await RestoreMasterScreenAsync(folderInfo, backupPath).ConfigureAwait(false);
            }

            store.Add(objectInfo, parentId);
            AddToCache(objectInfo, propertyObject);
            // Folders are reported with no screen id, and screens, contents and master screens
            // with their own id.
            var objectChanges = CreateChanges(IsScreenType(objectInfo.ObjectType) ? propertyObject.UniqueId : (Guid?)null);
            objectChanges.AssignNewId = assignNewId;
            objectChanges.BackUpPathForLocalVariableAndScriptRestore = IsScreenType(objectInfo.ObjectType) ? backupPath : null;
            changes.Add(objectChanges.Add(ChangeType.Add, ChangeInfo.FromPropertyObject(propertyObject), propertyObject));

            if (masterScreen != null)
            {
                var masterScreenInfo = CreateMasterScreenInfo(masterScreen);
                // Added only after the folder is in the tree, since it goes under the folder's
                // unique id.
                store.Add(masterScreenInfo, objectInfo.UniqueId);
                AddToCache(masterScreenInfo, masterScreen);
                var masterScreenChanges = CreateChanges(masterScreen.UniqueId);
                masterScreenChanges.AssignNewId = assignNewId;
                masterScreenChanges.BackUpPathForLocalVariableAndScriptRestore = backupPath;
                changes.Add(masterScreenChanges.Add(ChangeType.Add, ChangeInfo.FromPropertyObject(masterScreen), masterScreen));
            }

            if (backupInfo is INavigationFolderObjectInfo backupFolder)
            {
                // The children's switches came with the restored master screen, so only a
                // changed number has to be passed on to it.
                foreach (var child in backupFolder.GetChildrenObjects().Where(x => x.ObjectType != ObjectType.MasterScreen).OrderBy(x => x.Order).ToList())
                {
                    var childOldId = (child as IIdSupportedObjectInfo)?.Id;
                    var restoredChild = await RestoreObjectAsync(child, objectInfo.UniqueId, rootFolderType, backupFolderPath, false, null, changes, cancellationToken).ConfigureAwait(false);
                    // When a child had to be renumbered, the switch it brought with the master
                    // screen is updated directly. Example: child 4 restored as 9 calls
                    // ModifyOnChangeId(9, 4).
                    if (masterScreen != null && restoredChild is IIdSupportedObjectInfo restoredIdInfo && childOldId.HasValue && childOldId != restoredIdInfo.Id)
                    {
                        ModifierFactory.GetMasterScreenModifier(masterScreen.MasterScreenType, StoreInfo, masterScreen).ModifyOnChangeId(restoredIdInfo.Id, childOldId.Value);
                    }
                }
            }

            // Only a numbered item that now sits in a screen folder, and only when the caller
            // asks, gets a switch on that folder's master screen.
            if (modifyParent && oldId.HasValue && objectInfo.GetParentFolder() is ScreenFolderInfo parent)
            {
                await AddToParentMasterScreenAsync(parent, objectInfo, propertyObject, changes, cancellationToken).ConfigureAwait(false);
            }

            // The clone in the tree is returned, with its final id and number, so the caller can
            // compare numbers.
            return objectInfo;
        }

        /// <summary>
        /// A folder's master screen is backed up into the folder's own backup directory. Without
        /// one, a new master screen is made from the template.
        /// </summary>
        private async Task<MasterScreen> RestoreMasterScreenAsync(ScreenFolderInfo folderInfo, string backupPath)
        {
            var masterScreenPath = Path.Combine(backupPath, Constants.DefaultScreenFileName);
            // Without a backed-up file, a template master screen with new ids is made for the
            // folder's type.
            if (!File.Exists(masterScreenPath))
            {
                var newMasterScreen = await CreateMasterScreenAsync(folderInfo.NavigationType).ConfigureAwait(false);
                folderInfo.MasterScreenId = newMasterScreen.UniqueId;
                return newMasterScreen;
            }

            var masterScreen = await Serializer.DeserializeAsync<MasterScreen>(masterScreenPath).ConfigureAwait(false);
            RestoreResources(masterScreen, backupPath);
            // The ids are renewed only on a clash, so a restore into a project that lacks the
            // master screen keeps its ids.
            if (Store.GetNavigationObject(masterScreen.UniqueId) != null)
            {
                AssignNewUniqueIds(masterScreen);
            }

            // The type is forced to the folder's, even if the backup holds another.
            masterScreen.MasterScreenType = folderInfo.NavigationType;
            masterScreen.RootScreensFolder = await GetScreensFolderAsync().ConfigureAwait(false);
            folderInfo.MasterScreenId = masterScreen.UniqueId;
            return masterScreen;
        }

        /// <summary>
        /// A backup keeps each file resource as a copy in the object's "Resources" directory and
        /// a map from object and property to the copy's file name (a separate map for screen
        /// folders). Every mapped property that holds a resource gets a file map to its copy,
        /// which adding the object turns into a resource of the project again.
        /// </summary>
        internal static void RestoreResources(PropertyObject propertyObject, string backupObjectFolderPath)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            if (backupObjectFolderPath == null)
            {
                throw new ArgumentNullException(nameof(backupObjectFolderPath));
            }

            // Only ObjectType.Folder uses the folder map file; every other type, master screens
            // included, uses the general one.
            var mapFilePath = Path.Combine(backupObjectFolderPath, propertyObject.Type != ObjectType.Folder ? Constants.ResourceValueFilePath : Constants.FolderResourceValueFilePath);
            if (!File.Exists(mapFilePath))
            {
                return;
            }

            // The map is keyed by object unique id, and each entry lists property full names with
            // the file names of their copies.
            var resourceMap = Bellero.Shared.Serialization.Serializer.DeserializeFromFile<Dictionary<Guid, List<PropertyFileNameMap>>>(mapFilePath);
            if (resourceMap == null)
            {
                return;
            }

            // GroupBy keeps the first object for each id, so duplicate ids inside the object do
            // not make ToDictionary throw.
            var objects = propertyObject.EnumerateSelfAndAllChildren().GroupBy(x => x.UniqueId).ToDictionary(x => x.Key, x => x.First());
            foreach (var (objectId, fileNameMaps) in resourceMap)
            {
                // Entries for ids not found inside this object are skipped.
                if (!objects.TryGetValue(objectId, out var graphicObject))
                {
                    continue;
                }

                foreach (var fileNameMap in fileNameMaps)
                {
                    // Only a property that currently holds a ResourceValue is rewritten, and its
                    // display value is kept.
                    if (graphicObject.GetValue(fileNameMap.PropertyFullName) is ResourceValue resourceValue)
                    {
                        // Example: the file name "a.png" maps to backupObjectFolderPath, then the
                        // resource folder constant, then "a.png".
                        var backupFilePath = Path.Combine(backupObjectFolderPath, Constants.ResourceValueFolder, fileNameMap.FileName);
                        graphicObject.SetValue(fileNameMap.PropertyFullName, new ResourceFileNameMap(backupFilePath, resourceValue.DisplayValue));
                    }
                }
            }
        }

        private static UniqueObjectInfoBase CloneWithoutChildren(UniqueObjectInfoBase objectInfo)
        {
            // Each case copies only the fields a restore needs. A null info or any other type
            // reaches the default case and throws NotSupported.
            switch (objectInfo)
            {
                case INavigationFolderObjectInfo folderInfo:
                    return NavigationHelper.CloneFolderWithoutChildren(folderInfo);
                case ScreenInfo screenInfo:
                    // ObjectType is copied, because ScreenInfo stands for master screens as well
                    // as screens.
                    return new ScreenInfo { ObjectType = screenInfo.ObjectType, Name = screenInfo.Name, Order = screenInfo.Order, UniqueId = screenInfo.UniqueId, Id = screenInfo.Id, LayoutType = screenInfo.LayoutType };
                case ContentInfo contentInfo:
                    return new ContentInfo { Name = contentInfo.Name, Order = contentInfo.Order, UniqueId = contentInfo.UniqueId, Id = contentInfo.Id, LayoutType = contentInfo.LayoutType };
                default:
                    throw Exceptions.NotSupported($"{objectInfo?.ObjectType} objects can not be restored");
            }
        }

        #endregion

        #region Queries

        public Task<ScreenDesignHierarchyInfo> GetScreenDesignHierarchyInfoAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Store.GetScreenDesignHierarchyInfo());
        }

        public ICollection<UniqueObjectInfoBase> GetRootChildren(NavigationRootFolderType navigationRootFolderType)
        {
            return Store.GetRootChildren(navigationRootFolderType);
        }

        public UniqueObjectInfoBase GetNavigationObject(Guid navigationObjectId)
        {
            return Store.GetNavigationObject(navigationObjectId);
        }

        public ICollection<UniqueObjectInfoBase> GetAllObjectInfo()
        {
            return Store.GetAllObjectInfo();
        }

        public IDictionary<Guid, UniqueObjectInfoBase> GetNavigationObjects(ICollection<Guid> navigationObjectIds)
        {
            return Store.GetNavigationObject(navigationObjectIds);
        }

        public HashSet<long> GetExistingNavigationObjectIds(NavigationRootFolderType navigationObjectType)
        {
            return Store.GetExistingNavigationObjectIds(navigationObjectType);
        }

        public IDictionary<int, UniqueObjectInfoBase> GetNavigationObjectByIds(ICollection<int> ids, NavigationRootFolderType navigationObjectType)
        {
            return Store.GetNavigationObjectByIds(ids, navigationObjectType);
        }

        public ICollection<ScreenInfo> GetAllScreenInfo()
        {
            return Store.GetAllScreenInfo();
        }

        public ICollection<ContentInfo> GetAllContentInfo()
        {
            return Store.GetAllContentInfo();
        }

        public Task<int> GetTotalCountAsync(NavigationRootFolderType navigationObjectType)
        {
            return Task.FromResult(Store.GetTotalCount(navigationObjectType));
        }

        /// <summary>
        /// Returns -1 for an unknown id.
        /// </summary>
        public int GetNavigationObjectIndexByUniqueId(Guid objectUniqueId)
        {
            var store = Store;
            var objectInfo = store.GetNavigationObject(objectUniqueId);
            // Delegates the position to the store, and checks the id first so an unknown one gives
            // -1 rather than being passed on.
            return objectInfo == null ? -1 : store.GetNavigationObjectIndex(objectInfo);
        }

        public bool IsNavigationObjectExist(ObjectType objectType, string name)
        {
            return Store.IsNavigationObjectExist(objectType, name);
        }

        /// <summary>
        /// The screens folder and the keypads are found by their type alone; every other object
        /// by its unique id. Returns null for an id that is not in the tree.
        /// </summary>
        public async Task<PropertyObject> GetPropertyObjectAsync(Guid objectId, ObjectType objectType, CancellationToken cancellationToken = default)
        {
            // For these three types objectId is ignored, because each exists once and is cached by
            // type.
            switch (objectType)
            {
                case ObjectType.ScreensFolder:
                case ObjectType.SystemNumericKeypad:
                case ObjectType.SystemStringKeypad:
                    return await GetSystemObjectAsync(objectType, cancellationToken).ConfigureAwait(false);
            }

            var objectInfo = Store.GetNavigationObject(objectId);
            return objectInfo == null ? null : await GetOrLoadAsync(objectInfo, cancellationToken).ConfigureAwait(false);
        }

        public async Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync(ICollection<Guid> objectIds, ObjectType objectType)
        {
            if (objectIds == null)
            {
                throw new ArgumentNullException(nameof(objectIds));
            }

            // Distinct makes each object load once. The capacity counts duplicates too, and ids
            // not found are left out, so the result may hold fewer entries than the input.
            var metadata = new Dictionary<Guid, ObjectMetadata>(objectIds.Count);
            foreach (var objectId in objectIds.Distinct())
            {
                // No cancellation token is passed, so the loads run to the end.
                var propertyObject = await GetPropertyObjectAsync(objectId, objectType).ConfigureAwait(false);
                if (propertyObject != null)
                {
                    metadata[objectId] = ObjectMetadata.FromPropertyObject(propertyObject);
                }
            }

            return metadata;
        }

        /// <summary>
        /// In an async iterator the null check runs only when enumeration starts.
        /// EnumeratorCancellation lets a token given through WithCancellation reach the loop.
        /// </summary>
        public async IAsyncEnumerable<PropertyObject> GetPropertyObjectsAsync(ICollection<Guid> objectUniqueIds, ObjectType objectType, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            if (objectUniqueIds == null)
            {
                throw new ArgumentNullException(nameof(objectUniqueIds));
            }

            foreach (var objectId in objectUniqueIds)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var propertyObject = await GetPropertyObjectAsync(objectId, objectType, cancellationToken).ConfigureAwait(false);
                if (propertyObject != null)
                {
                    // Objects that are not found are skipped, so the sequence can be shorter than
                    // the id list.
                    yield return propertyObject;
                }
            }
        }

        public Task<PropertyObject> GetScreensFolderAsync(CancellationToken cancellationToken = default)
        {
            return GetSystemObjectAsync(ObjectType.ScreensFolder, cancellationToken);
        }

        public Task<PropertyObject> GetSystemKeypadAsync(ObjectType objectType, CancellationToken cancellationToken = default)
        {
            // Any other type throws before the cache is looked at.
            if (objectType != ObjectType.SystemNumericKeypad && objectType != ObjectType.SystemStringKeypad)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(objectType), objectType, "Only the system numeric and string keypads are supported.");
            }

            return GetSystemObjectAsync(objectType, cancellationToken);
        }

        #endregion

        #region ICachedDataStore

        /// <summary>
        /// Writes the changed objects and then the navigation tree (metadata and hierarchy) of
        /// the project.
        /// </summary>
        public async Task SaveAsync(StoreInfo storeInfo, CancellationToken cancellationToken = default)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            // The field is read without Store, so a save loads nothing. A missing tree, or a tree
            // of another project, means there is nothing to write.
            var store = _store;
            if (store == null || storeInfo.StoreId != _storeProjectId)
            {
                return;
            }

            // ToList takes a snapshot, so entries added or removed during the awaits do not
            // disturb the loop.
            foreach (var (objectId, cacheEntry) in _objects.Where(x => x.Value.IsDirty).ToList())
            {
                cancellationToken.ThrowIfCancellationRequested();
                var objectInfo = store.GetNavigationObject(objectId);
                // A cached object that is no longer in the tree is skipped and stays dirty.
                if (objectInfo == null)
                {
                    continue;
                }

                // The path is worked out from the tree at save time, so a moved item is written to
                // its current directory. Bindings are left out.
                await SaveObjectAsync(cacheEntry.Object, GetObjectFilePath(objectInfo), false).ConfigureAwait(false);
                cacheEntry.IsDirty = false;
            }

            foreach (var cacheEntry in _systemObjects.Values.Where(x => x.IsDirty).ToList())
            {
                // System objects are written to the path recorded when they were loaded or
                // created, under the project temp path.
                await SaveObjectAsync(cacheEntry.Object, cacheEntry.FilePath, false).ConfigureAwait(false);
                cacheEntry.IsDirty = false;
            }

            var appEnvService = AppEnvService;
            // Both roots and each item's directory are created even when empty. Master screens are
            // skipped because they share their folder's directory.
            Directory.CreateDirectory(NavigationHelper.GetRootFolderPath(appEnvService, Constants.ScreenDefaultFolderName));
            Directory.CreateDirectory(NavigationHelper.GetRootFolderPath(appEnvService, Constants.ContentDefaultFolderName));
            foreach (var objectInfo in store.GetAllObjectInfo().Where(x => x.ObjectType != ObjectType.MasterScreen))
            {
                Directory.CreateDirectory(NavigationHelper.GetPath(objectInfo, appEnvService));
            }

            // The tree is written last, after the files it refers to.
            await store.SaveAsync(cancellationToken).ConfigureAwait(false);
        }

        public Task CloseAsync(StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            lock (_syncRoot)
            {
                // Only the matching project is closed. Its dirty entries are dropped unsaved, and
                // the next Store access loads the tree again.
                if (_store != null && storeInfo.StoreId == _storeProjectId)
                {
                    _store.Clear();
                    _store = null;
                    _storeProjectId = null;
                    ClearCache();
                }
            }

            return Task.CompletedTask;
        }

        #endregion

        #region IBindingListener

        Task IBindingListener.NotifyBindingChangesAsync(BindingChanges bindingChanges)
        {
            if (bindingChanges == null)
            {
                throw new ArgumentNullException(nameof(bindingChanges));
            }

            // Create changes carry no values for the loaded objects.
            if (bindingChanges.ChangeType == BindingChangeType.Create || _store == null)
            {
                return Task.CompletedTask;
            }

            // Remove restores fallbacks; any other type that gets past the check above sets
            // bindings.
            var unset = bindingChanges.ChangeType == BindingChangeType.Remove;
            // Bindings inside a screen name that screen; bindings of folders and other
            // navigation objects name none.
            var targets = bindingChanges.ScreenId is Guid screenId
                ? _objects.TryGetValue(screenId, out var screenEntry) ? screenEntry.Object.EnumerateSelfAndAllChildren() : Enumerable.Empty<PropertyObject>()
                : _objects.Values.Concat(_systemObjects.Values).Select(x => x.Object);

            // Lookups are built once per object type, so many targets of one type share a single
            // pass over the bindings.
            var bindingsByType = new Dictionary<ObjectType, ILookup<Guid, Binding>>();
            foreach (var target in targets)
            {
                if (!bindingsByType.TryGetValue(target.Type, out var bindings))
                {
                    bindings = bindingChanges.GetBindings(target.Type).ToLookup(x => x.BindingTarget.ObjectId);
                    bindingsByType.Add(target.Type, bindings);
                }

                // A lookup gives an empty sequence for an id with no bindings. Cache entries are
                // not marked dirty here.
                foreach (var binding in bindings[target.UniqueId])
                {
                    UpdateBinding(target, binding, unset);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// A removed binding gives the property its fallback value back; a new binding keeps the
        /// fallback of the binding it replaces, so bindings never nest.
        /// </summary>
        private static void UpdateBinding(PropertyObject propertyObject, Binding binding, bool unset)
        {
            var propertyFullName = binding.BindingTarget.PropertyFullName;
            // A binding to a property the object does not have is ignored.
            if (propertyObject.GetProperty(propertyFullName) == null)
            {
                return;
            }

            var existingValue = propertyObject.GetValue(propertyFullName);
            // Example: a property bound with fallback 10 gets 10 back on remove, and on a new
            // binding 10 is wrapped again instead of the old binding.
            var currentValue = existingValue is BindingValue bindingValue ? bindingValue.FallbackValue : existingValue;
            propertyObject.SetValue(propertyFullName, unset ? currentValue : binding.ToBindingValue(currentValue));
        }

        #endregion

        #region Helpers

        private ScreenNavigationChangeInfoCollection CreateChanges(Guid? screenUniqueId)
        {
            // Reads StoreInfo, so building a change collection throws when no project is open.
            return new ScreenNavigationChangeInfoCollection(StoreInfo, screenUniqueId);
        }

        private static bool IsScreenType(ObjectType objectType)
        {
            return objectType is ObjectType.Screen or ObjectType.Content or ObjectType.MasterScreen;
        }

        private static ScreenInfo CreateMasterScreenInfo(MasterScreen masterScreen)
        {
            // Master screens carry no number; in the tree they always have the fixed name and
            // order 0.
            return new ScreenInfo { UniqueId = masterScreen.UniqueId, Name = Constants.MasterScreen, ObjectType = ObjectType.MasterScreen, Order = 0 };
        }

        /// <summary>
        /// Gives the object and everything inside it new unique ids.
        /// </summary>
        private static void AssignNewUniqueIds(PropertyObject propertyObject)
        {
            // ToList takes the objects first, so none of them is missed while ids are being
            // changed.
            foreach (var item in propertyObject.EnumerateSelfAndAllChildren().ToList())
            {
                item.UniqueId = Guid.NewGuid();
            }
        }

        /// <summary>
        /// A negative order means "after the last sibling"; any other order is made free by
        /// moving the siblings from there on one place back.
        /// </summary>
        private static int PrepareOrder(IScreenDesignStore store, ObjectType objectType, NavigationRootFolderType rootFolderType, Guid? parentId, int order)
        {
            // The negative branch asks for the next order for the type under the parent, and
            // rootFolderType is not used there.
            if (order < 0)
            {
                return store.GetNextAvailableOrder(objectType, parentId);
            }

            // Example: with siblings at 0, 1, 2 and order 1, the old 1 and 2 move to 2 and 3, and
            // 1 is returned.
            store.UpdateOrderOnInsert(parentId, rootFolderType, order);
            return order;
        }

        private ScreenFolderInfo GetScreenFolder(Guid? folderId)
        {
            if (!folderId.HasValue)
            {
                return null;
            }

            return Store.GetNavigationObject(folderId.Value) as ScreenFolderInfo ?? throw Exceptions.InvalidOperation($"Folder with id {folderId.Value} not found");
        }

        /// <summary>
        /// The screens and folders of a folder in their order, without its master screen; the
        /// position in this list is the position of the item's switch.
        /// </summary>
        private static List<UniqueObjectInfoBase> GetOrderedChildren(INavigationFolderObjectInfo folderInfo)
        {
            // The master screen is left out, so index 0 is the first screen or folder.
            return folderInfo.GetChildrenObjects().Where(x => x.ObjectType != ObjectType.MasterScreen).OrderBy(x => x.Order).ToList();
        }

        private async Task<MasterScreen> GetMasterScreenAsync(Guid masterScreenId, CancellationToken cancellationToken)
        {
            var masterScreenInfo = Store.GetNavigationObject(masterScreenId) ?? throw Exceptions.InvalidOperation($"Master screen with id {masterScreenId} not found");
            // Throws when the file is missing or does not read as a MasterScreen.
            return await GetOrLoadAsync(masterScreenInfo, cancellationToken).ConfigureAwait(false) as MasterScreen
                   ?? throw Exceptions.InvalidOperation($"Master screen with id {masterScreenId} could not be read");
        }

        /// <summary>
        /// The modifier of the folder's master screen, which is marked as changed, since every
        /// caller changes it.
        /// </summary>
        private async Task<(IMasterScreenModifier modifier, MasterScreen masterScreen)> GetMasterScreenModifierAsync(ScreenFolderInfo folderInfo, CancellationToken cancellationToken)
        {
            var masterScreen = await GetMasterScreenAsync(folderInfo.MasterScreenId, cancellationToken).ConfigureAwait(false);
            // Marked before the caller changes it, through the cache entry loaded above.
            MarkDirty(masterScreen.UniqueId);
            // The modifier follows the folder's current navigation type.
            return (ModifierFactory.GetMasterScreenModifier(folderInfo.NavigationType, StoreInfo, masterScreen), masterScreen);
        }

        private async Task AddToParentMasterScreenAsync(ScreenFolderInfo parent, UniqueObjectInfoBase objectInfo, PropertyObject propertyObject, ICollection<ScreenNavigationChangeInfoCollection> changes, CancellationToken cancellationToken)
        {
            // At the root, or for an item without a file, no switch is added.
            if (parent == null || propertyObject == null)
            {
                return;
            }

            var (modifier, _) = await GetMasterScreenModifierAsync(parent, cancellationToken).ConfigureAwait(false);
            // The index is the item's place among the folder's ordered children, and it is -1 when
            // the item is not among them.
            changes.Add(modifier.AddChildItem(propertyObject, GetOrderedChildren(parent).IndexOf(objectInfo)));
        }

        private async Task RemoveFromParentMasterScreenAsync(UniqueObjectInfoBase objectInfo, ICollection<ScreenNavigationChangeInfoCollection> changes, CancellationToken cancellationToken)
        {
            // Only numbered items in a screen folder have a switch; anything else leaves the
            // changes unchanged.
            if (objectInfo.GetParentFolder() is ScreenFolderInfo parent && objectInfo is IIdSupportedObjectInfo idSupportedObjectInfo)
            {
                var (modifier, _) = await GetMasterScreenModifierAsync(parent, cancellationToken).ConfigureAwait(false);
                changes.Add(modifier.RemoveChildItem(idSupportedObjectInfo.Id));
            }
        }

        /// <summary>
        /// Each removed object is reported in a collection of its own; a screen's collection names
        /// the screen itself.
        /// </summary>
        private async Task AddRemoveChangesAsync(IEnumerable<UniqueObjectInfoBase> removedInfos, ICollection<ScreenNavigationChangeInfoCollection> changes, CancellationToken cancellationToken)
        {
            foreach (var removedInfo in removedInfos)
            {
                // Items that are not cached are read from their files. An item without a file
                // gives no entry.
                var propertyObject = await GetOrLoadAsync(removedInfo, cancellationToken).ConfigureAwait(false);
                if (propertyObject != null)
                {
                    var removeChanges = CreateChanges(IsScreenType(removedInfo.ObjectType) ? propertyObject.UniqueId : (Guid?)null);
                    changes.Add(removeChanges.Add(ChangeType.Delete, ChangeInfo.FromPropertyObject(propertyObject), propertyObject));
                }
            }
        }

        private string GetObjectFilePath(UniqueObjectInfoBase objectInfo)
        {
            // Folders and content folders use the .dat file name; screens, contents and master
            // screens use the screen file name.
            var fileName = objectInfo.ObjectType == ObjectType.Folder || objectInfo.ObjectType == ObjectType.ContentFolder
                ? Constants.DefaultFolderDatFileName
                : Constants.DefaultScreenFileName;
            return Path.Combine(NavigationHelper.GetPath(objectInfo, AppEnvService), fileName);
        }

        private string GetSystemObjectFilePath(ObjectType objectType)
        {
            var fileName = objectType switch
            {
                ObjectType.ScreensFolder => Constants.DefaultScreensFolderFileName,
                ObjectType.SystemNumericKeypad => Constants.DefaultNumericKeypadFileName,
                ObjectType.SystemStringKeypad => Constants.DefaultStringKeypadFileName,
                _ => throw Exceptions.ArgumentOutOfRange(nameof(objectType), objectType, "Not a system object of the screen design.")
            };
            // System objects sit directly in the project temp path, not under the Screens or
            // Contents root.
            return Path.Combine(AppEnvService.ProjectTempPath, fileName);
        }

        /// <summary>
        /// Reads the object from its file the first time, with its bindings filled in. A master
        /// screen also gets the screens folder its navigation reads. Returns null when the object
        /// has no file.
        /// </summary>
        private async Task<PropertyObject> GetOrLoadAsync(UniqueObjectInfoBase objectInfo, CancellationToken cancellationToken)
        {
            // Fast path without the lock for objects that are already cached.
            if (_objects.TryGetValue(objectInfo.UniqueId, out var cacheEntry))
            {
                return cacheEntry.Object;
            }

            // The screens folder is fetched before the screen lock is taken, because it needs the
            // system lock, and so no lock is held inside the other.
            var screensFolder = objectInfo.ObjectType == ObjectType.MasterScreen ? await GetScreensFolderAsync(cancellationToken).ConfigureAwait(false) : null;
            await _objectLoadLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Checked again under the lock, because another caller may have loaded the object
                // while this one waited.
                if (_objects.TryGetValue(objectInfo.UniqueId, out cacheEntry))
                {
                    return cacheEntry.Object;
                }

                var filePath = GetObjectFilePath(objectInfo);
                if (!File.Exists(filePath))
                {
                    // A missing file is not cached, so a later call looks for it again.
                    return null;
                }

                PropertyObject propertyObject;
                if (objectInfo.ObjectType == ObjectType.MasterScreen)
                {
                    var masterScreen = await Serializer.DeserializeAsync<MasterScreen>(filePath).ConfigureAwait(false);
                    masterScreen.RootScreensFolder = screensFolder;
                    propertyObject = masterScreen;
                }
                else
                {
                    propertyObject = await Serializer.DeserializeAsync<PropertyObject>(filePath).ConfigureAwait(false);
                }

                // Bindings are filled in before the entry is published, so no caller sees the
                // object without them.
                await FillBindingValuesAsync(propertyObject, cancellationToken).ConfigureAwait(false);
                // Entries read from a file start clean.
                _objects[objectInfo.UniqueId] = new CacheEntry(propertyObject, filePath);
                return propertyObject;
            }
            finally
            {
                _objectLoadLock.Release();
            }
        }

        /// <summary>
        /// The screens folder and the keypads live in the project directory itself. A missing one
        /// is created with its defaults and saved with the project.
        /// </summary>
        private async Task<PropertyObject> GetSystemObjectAsync(ObjectType objectType, CancellationToken cancellationToken)
        {
            // Reading Store makes sure a project is open and clears the caches after a project
            // switch, so a screens folder of the previous project is never returned.
            _ = Store;
            if (_systemObjects.TryGetValue(objectType, out var cacheEntry))
            {
                return cacheEntry.Object;
            }

            await _systemObjectLoadLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                if (_systemObjects.TryGetValue(objectType, out cacheEntry))
                {
                    return cacheEntry.Object;
                }

                var filePath = GetSystemObjectFilePath(objectType);
                PropertyObject propertyObject;
                var isDirty = false;
                // An existing file is read and its bindings are filled in; a new object gets no
                // bindings.
                if (File.Exists(filePath))
                {
                    propertyObject = await Serializer.DeserializeAsync<PropertyObject>(filePath).ConfigureAwait(false);
                    await FillBindingValuesAsync(propertyObject, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    propertyObject = Factory.Create(objectType);
                    propertyObject.UniqueId = Guid.NewGuid();
                    if (objectType == ObjectType.ScreensFolder)
                    {
                        propertyObject.Name = Constants.ScreenDefaultFolderName;
                    }

                    // A new object is dirty, so the next project save creates its file.
                    isDirty = true;
                }

                _systemObjects[objectType] = new CacheEntry(propertyObject, filePath) { IsDirty = isDirty };
                return propertyObject;
            }
            finally
            {
                _systemObjectLoadLock.Release();
            }
        }

        private async Task FillBindingValuesAsync(PropertyObject propertyObject, CancellationToken cancellationToken)
        {
            // GroupBy keeps the first object for each id, so duplicate ids do not make
            // ToDictionary throw.
            var objects = propertyObject.EnumerateSelfAndAllChildren().GroupBy(x => x.UniqueId).ToDictionary(x => x.Key, x => x.First());
            // The binding service is the one for the current project's store, found through
            // StoreInfo.
            var bindingService = _serviceProvider.GetService<IServiceFactory>().GetService<IBindingServiceInternal>(StoreInfo);
            await ServiceHelper.FillBindingValuesAsync(bindingService, objects.Keys, id => objects.TryGetValue(id, out var found) ? found : null, cancellationToken).ConfigureAwait(false);
        }

        private async Task SaveObjectAsync(PropertyObject propertyObject, string filePath, bool includeBindings)
        {
            // The directory is created first, so the first save of a new item does not fail for a
            // missing folder.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
            await Serializer.SerializeAsync(filePath, propertyObject, new PropertyObjectSerializationOptions { IncludeBinding = includeBindings }).ConfigureAwait(false);
        }

        /// <summary>
        /// New objects are written by the screen design service right after they are added; they
        /// are kept marked as changed so that the next project save writes them as well.
        /// </summary>
        private void AddToCache(UniqueObjectInfoBase objectInfo, PropertyObject propertyObject)
        {
            // An entry with the same id is replaced. The path is worked out from the tree entry,
            // which therefore has to be added before this call.
            _objects[objectInfo.UniqueId] = new CacheEntry(propertyObject, GetObjectFilePath(objectInfo)) { IsDirty = true };
        }

        private void RemoveFromCache(IEnumerable<UniqueObjectInfoBase> objectsInfo)
        {
            foreach (var objectInfo in objectsInfo)
            {
                // Ids that are not cached are ignored.
                _objects.TryRemove(objectInfo.UniqueId, out _);
            }
        }

        private void MarkDirty(Guid objectId)
        {
            // Objects that are not cached are ignored, since nothing of them changed in memory.
            if (_objects.TryGetValue(objectId, out var cacheEntry))
            {
                cacheEntry.IsDirty = true;
            }
        }

        private void ClearCache()
        {
            _objects.Clear();
            _systemObjects.Clear();
        }

        private static void DeleteDirectory(string path)
        {
            // Recursive delete; a missing directory is ignored.
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// A loaded object, the file it was read from, and whether it changed since.
        /// </summary>
        private sealed class CacheEntry
        {
            /// <summary>
            /// SaveAsync uses FilePath only for system objects; screen objects get their path from
            /// the tree when they are written.
            /// </summary>
            public CacheEntry(PropertyObject propertyObject, string filePath)
            {
                Object = propertyObject;
                FilePath = filePath;
            }

            public PropertyObject Object { get; }

            public string FilePath { get; }

            public bool IsDirty { get; set; }
        }

        #endregion
    }
}
