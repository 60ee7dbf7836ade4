/*
 * Keeps every screen, content, folder and master screen object of the design in one flat in-memory
 * map keyed by unique id, while each object holds its own parent folder link and folders hold
 * their children. Load fills the map from the Screens and Contents metadata folders. Add, Delete,
 * rename, id, type and order changes edit the objects in place, and SaveAsync writes each object's
 * metadata plus one hierarchy file per root. Top-level lists are not stored; each call rebuilds
 * them by filtering the map for parentless objects of a root's types and sorting them by Order.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ScreenDesign.Internals
{
    internal class ScreenDesignStore: IScreenDesignStore
    {
        private readonly IAppEnvService _appEnvService;
        /// <summary>
        /// Flat map of all objects from both roots at every depth, folders and their children
        /// alike; the tree itself is held only by the parent and child links on the objects.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, UniqueObjectInfoBase> _screenObjectInfoDictionary;

        public ScreenDesignStore(IAppEnvService appEnvService)
        {
            _appEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
            _screenObjectInfoDictionary = new ConcurrentDictionary<Guid, UniqueObjectInfoBase>();
        }

        public void Add(UniqueObjectInfoBase objectInfo, Guid? parentId)
        {
            if (objectInfo == null)
            {
                throw new ArgumentNullException(nameof(objectInfo));
            }

            if (objectInfo.UniqueId == Guid.Empty)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(objectInfo), nameof(objectInfo.UniqueId));
            }

            if (string.IsNullOrEmpty(objectInfo.Name))
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(objectInfo), nameof(objectInfo.Name));
            }

            // Duplicate ids are refused here, before any parent folder is touched.
            if (_screenObjectInfoDictionary.ContainsKey(objectInfo.UniqueId))
            {
                throw Exceptions.InvalidOperation($"Navigation object with id {objectInfo.UniqueId} already present");
            }

            if (parentId.HasValue)
            {
                // The parent must already be in the map and must be a folder; a missing id and a
                // non-folder id both give null and the same exception.
                var parentObject = GetNavigationFolder(parentId.Value);
                if (parentObject == null)
                {
                    throw Exceptions.InvalidOperation($"Folder with id {parentId.Value} not found");
                }

                // The link is set both ways, child to parent and parent to child, because
                // top-level lists, ordering and saving all read GetParentFolder while sibling
                // lists read the folder's children.
                objectInfo.SetParentFolder(parentObject);
                parentObject.Add(objectInfo);
            }

            // TryAdd can still fail if another thread adds the same id between the ContainsKey
            // check and this call.
            if (!_screenObjectInfoDictionary.TryAdd(objectInfo.UniqueId, objectInfo))
            {
                throw new InvalidOperationException("Add operation failed ");
            }
        }

        public void Delete(Guid objectId)
        {

            // An id that is not in the map throws before anything else is changed.
            if (!_screenObjectInfoDictionary.TryRemove(objectId, out var objectInfo))
            {
                throw new InvalidOperationException("Remove operation failed ");
            }

            if (objectInfo is INavigationFolderObjectInfo navigationFolder)
            {
                // Every descendant of a deleted folder is also taken out of the map; Any stops at
                // the first child whose removal fails, and the method then throws.
                var childrenRemoveSuccessful = ScreenObjectInfoLoader.EnumerateAllChildren(navigationFolder)
                    .Any(child => !_screenObjectInfoDictionary.TryRemove(child.UniqueId, out _));

                if (childrenRemoveSuccessful)
                {
                    throw new InvalidOperationException("Remove operation failed ");
                }
            }

            // A top-level object has no parent, so the null-conditional call skips the folder
            // unlink.
            var parentFolderObject = objectInfo.GetParentFolder();
            parentFolderObject?.Remove(objectInfo);

            string objectPath = NavigationHelper.GetPath(objectInfo, _appEnvService);

            if (!Directory.Exists(objectPath))
            {
                throw Exceptions.InvalidOperation(objectPath + " path not found for Delete");
            }

            // A master screen is removed from the map and its parent but keeps its folder on disk;
            // its path must still exist, or the check above throws.
            if (objectInfo.ObjectType != ObjectType.MasterScreen)
            {
                Directory.Delete(objectPath, true);
            }
        }

        public void Rename(Guid objectId, string newName)
        {
            if (objectId == Guid.Empty)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(objectId));
            }

            if (string.IsNullOrEmpty(newName))
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(newName));
            }

            if (!_screenObjectInfoDictionary.TryGetValue(objectId, out var objectInfo))
            {
                throw Exceptions.InvalidOperation($"object not found with {objectId} id for rename");
            }

            // Only the in-memory name changes; nothing reaches disk until SaveAsync, and the new
            // name is not checked against existing names.
            objectInfo.Name = newName;
        }

        public void ChangeId(Guid objectUniqueId, int newId)
        {
            if (objectUniqueId == Guid.Empty)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(objectUniqueId));
            }

            // Both a missing id and an object without a numeric id fall through to the same
            // exception below.
            if (_screenObjectInfoDictionary.TryGetValue(objectUniqueId, out var objectInfo) && objectInfo is IIdSupportedObjectInfo idSupportedObjectInfo)
            {
                idSupportedObjectInfo.Id = newId;
                return;
            }

            throw Exceptions.InvalidOperation($"object not found/Not supported with {objectUniqueId} id for Id Change");
        }

        public void ChangeFolderType(Guid objectId, NavigationType newType)
        {
            if (objectId == Guid.Empty)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(objectId));
            };

            if (!_screenObjectInfoDictionary.TryGetValue(objectId, out var objectInfo))
            {
                throw Exceptions.InvalidOperation($"object not found with {objectId} id for Navigation Type Change");
            }

            // Only screen folders take a navigation type; content folders and other objects throw.
            if (objectInfo is ScreenFolderInfo folderInfo)
            {
                folderInfo.NavigationType = newType;

                return;
            }

            throw Exceptions.InvalidOperation("Folder operation on invalid type");
        }

        public void ChangeScreenOrContentType(Guid objectId, LayoutType newType)
        {
            if (objectId == Guid.Empty)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(objectId));
            }

            if (!_screenObjectInfoDictionary.TryGetValue(objectId, out var objectInfo))
            {
                throw Exceptions.InvalidOperation($"object not found with {objectId} id for Screen Type Change");
            }



            // Screens and contents both take a layout type; folders and master screens reach the
            // exception.
            if (objectInfo is ScreenInfo screenInfo)
            {
                screenInfo.LayoutType = newType;

                return;
            }

            if (objectInfo is ContentInfo contentInfo)
            {
                contentInfo.LayoutType = newType;

                return;
            }
            throw Exceptions.InvalidOperation("Screen operation on invalid type");
        }

        /// <inheritdoc />
        public ICollection<UniqueObjectInfoBase> GetAllObjectInfo()
        {
            return _screenObjectInfoDictionary.Values;
        }

        /// <inheritdoc />
        public ScreenDesignHierarchyInfo GetScreenDesignHierarchyInfo()
        {
            // Each root's children are its parentless objects sorted by Order, rebuilt from the
            // map on each call.
            return new ScreenDesignHierarchyInfo
            {
                ScreensFolderInfo= new ScreensFolderInfo { Children = GetScreenFolderInfo() },
                ContentsFolderInfo = new ContentsFolderInfo { Children = GetContentFolderInfo() }
            };
        }

        public IDictionary<string, UniqueObjectInfoBase> GetNavigationObject(ICollection<string> objectNames, ObjectType objectType)
        {
            if (objectNames == null)
            {
                throw Exceptions.ArgumentNull(nameof(objectNames));
            }

            // Master screens cannot be looked up by name; callers must use the unique id instead.
            if (objectType == ObjectType.MasterScreen)
            {
                throw Exceptions.ArgumentInvalid(nameof(objectType), "Master Screen Object can not find by Name,use the uniqueId");
            }

            // A non-set collection with more than 100 names is turned into a hashed set so that
            // the Contains call made for each stored object stays cheap; sets and small
            // collections are used as they are.
            if (!(objectNames is global::System.Collections.Generic.ISet<string> hashSet) && objectNames.Count > 100)
            {
                objectNames = objectNames.ToHashedSet();
            }

            var dictionary = new global::System.Collections.Generic.Dictionary<string, UniqueObjectInfoBase>(objectNames.Count);
            // The result is keyed by name and holds only objects of the requested type whose names
            // are in the input; names with no match are simply absent.
            foreach (var _ in _screenObjectInfoDictionary.Values.Where(x => x.ObjectType == objectType && objectNames.Contains(x.Name)))
            {
                dictionary.Add(_.Name, _);
            }

            return dictionary;
        }

        /// <inheritdoc />
        public UniqueObjectInfoBase? GetNavigationObject(Guid objectId)
        {
            if (_screenObjectInfoDictionary.TryGetValue(objectId, out var screenObjectInfo))
            {
                return screenObjectInfo;
            }

            return null;
        }

        public IDictionary<Guid, UniqueObjectInfoBase> GetNavigationObject(ICollection<Guid> objectIds)
        {
            if (objectIds == null)
            {
                throw new ArgumentNullException(nameof(objectIds));
            }

            var dictionary = new Dictionary<Guid, UniqueObjectInfoBase>(objectIds.Count);
            foreach (var id in objectIds)
            {
                // Repeated ids in the input are skipped by the ContainsKey check, and ids not in
                // the store are left out of the result.
                if (!dictionary.ContainsKey(id) && _screenObjectInfoDictionary.TryGetValue(id, out var val))
                {
                    dictionary.Add(val.UniqueId, val);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Gaps are never filled: sibling orders 0 and 3 give 4, and an empty level gives 0. Content
        /// and ContentFolder go to the content root and every other type to the screen root. A
        /// parentId that does not resolve to a folder falls back to the root list.
        /// </summary>
        public int GetNextAvailableOrder(ObjectType objectType, Guid? parentId)
        {
            // Master screens take no sibling order, so 0 is returned without looking at any level.
            if(objectType == ObjectType.MasterScreen)
            {
                return 0;
            }

            INavigationFolderObjectInfo? parentFolder = null;
            if (parentId != null)
            {
                parentFolder = GetNavigationFolder(parentId.Value);
            }

            var orders = parentFolder?.GetChildrenObjects().Select(x => x.Order).ToList()
                ?? (objectType == ObjectType.Content || objectType == ObjectType.ContentFolder
                    ? GetContentFolderInfo().Select(x => x.Order).ToList()
                    : GetScreenFolderInfo().Select(x => x.Order).ToList());

            if (orders.Count == 0)
            {
                return 0;
            }
            return orders.Max() + 1;
        }

        public void UpdateOrderOnInsert(Guid? parentId, NavigationRootFolderType navigationRootFolderType, int startingOrderForInsert)
        {
            IEnumerable<UniqueObjectInfoBase> objects;
            if (parentId == null)
            {
                objects = navigationRootFolderType == NavigationRootFolderType.Content ? GetContentFolderInfo() : GetScreenFolderInfo();
            }
            else
            {
                var containerObject = GetNavigationFolder(parentId.Value);
                // With a parent id the shift is applied to that folder's children; the root type
                // argument is used only when the parent is null.
                objects = containerObject.GetChildrenObjects();
            }

            // Opens a slot by shifting every sibling at or after the insert point: orders 0, 1 and
            // 2 with a start of 1 become 0, 2 and 3, leaving 1 free.
            foreach (var obj in objects.Where(x => x.Order >= startingOrderForInsert))
            {
                obj.Order++;
            }
        }

        public int GetTotalCount(NavigationRootFolderType navigationObjectType)
        {
            switch (navigationObjectType)
            {
                case NavigationRootFolderType.Content:
                    // The content count takes only Content objects, and the screen count takes
                    // screens and master screens; folders are counted in neither, and any other
                    // root value gives 0.
                    return _screenObjectInfoDictionary.Count(x => x.Value.ObjectType == ObjectType.Content);

                case NavigationRootFolderType.Screen:
                    return _screenObjectInfoDictionary.Count(x => x.Value.ObjectType == ObjectType.MasterScreen || x.Value.ObjectType == ObjectType.Screen);
            }

            return 0;
        }



        /// <summary>
        /// Only content folders (ObjectType.ContentFolder) are counted here; screen folders are not.
        /// </summary>
        public int GetContentFolderCount()
        {
            return _screenObjectInfoDictionary.Count(x => x.Value.ObjectType == ObjectType.ContentFolder);
        }

        public ICollection<UniqueObjectInfoBase> GetRootChildren(NavigationRootFolderType navigationRootFolderType)
        {
            if (navigationRootFolderType == NavigationRootFolderType.Content)
            {
                return GetContentFolderInfo();
            }

            return GetScreenFolderInfo();
        }
        public HashSet<long> GetExistingNavigationObjectIds(NavigationRootFolderType navigationObjectType)
        {
            var result = new HashSet<long>();
            switch (navigationObjectType)
            {
                case NavigationRootFolderType.Content:
                    // Ids are widened to long to fill the set used by the id generator; for
                    // screens, master screens are left out, so their ids are not treated as taken.
                    result.AddRange(_screenObjectInfoDictionary.Values.OfType<ContentInfo>().Select(x => (long)x.Id));
                    break;
                case NavigationRootFolderType.Screen:
                    result.AddRange(_screenObjectInfoDictionary.Values.OfType<ScreenObjectInfoBase>().Where(x => x.ObjectType != ObjectType.MasterScreen).Select(x => (long)x.Id));
                    break;

                default:
                    // Only the Content and Screen roots are handled; any other value throws.
                    throw new ArgumentOutOfRangeException(nameof(navigationObjectType), navigationObjectType, null);
            }
            return result;
        }

        public ICollection<ScreenInfo> GetAllScreenInfo()
        {
            // ToList returns a new list, so callers can change it without touching the map.
            return _screenObjectInfoDictionary.Values.OfType<ScreenInfo>().ToList();
        }

        public ICollection<ContentInfo> GetAllContentInfo()
        {
            return _screenObjectInfoDictionary.Values.OfType<ContentInfo>().ToList();
        }

        public IDictionary<int, UniqueObjectInfoBase> GetNavigationObjectByIds(ICollection<int> ids, NavigationRootFolderType navigationObjectType)
        {
            if (ids == null)
            {
                throw new ArgumentNullException(nameof(ids));
            }

            // The id collection is converted once so that the Contains check made for each stored
            // object can be fast.
            ids = ids.ToSearchableCollection();

            Func<UniqueObjectInfoBase, bool> objectTypePredicate;
            switch (navigationObjectType)
            {
                case NavigationRootFolderType.Content:
                    objectTypePredicate = x => x.ObjectType == ObjectType.Content;
                    break;
                case NavigationRootFolderType.Screen:
                    // Screen lookups include screen folders but leave out master screens.
                    objectTypePredicate = x => x.ObjectType == ObjectType.Screen || x.ObjectType == ObjectType.Folder;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(navigationObjectType), navigationObjectType, null);
            }

            var dictionary = new Dictionary<int, UniqueObjectInfoBase>(ids.Count);

            foreach (var _ in _screenObjectInfoDictionary.Values)
            {
                // An object is kept only if it has a numeric id, matches the root's type filter
                // and its id was asked for.
                if (!(_ is IIdSupportedObjectInfo idSupportedObjectInfo) || !objectTypePredicate(_) || !ids.Contains(idSupportedObjectInfo.Id))
                {
                    continue;
                }

                dictionary.Add(idSupportedObjectInfo.Id, _);
                // The scan stops once every requested id has a match; for ids 3 and 7, it ends as
                // soon as both have been found, without visiting the rest of the map.
                if (dictionary.Count == ids.Count)
                {
                    break;
                }
            }

            return dictionary;
        }

        private HashSet<string> GetExistingObjectNames(ObjectType objectType)
        {
            // Names are gathered per object type, so a screen and a content may share a name
            // without clashing.
            return _screenObjectInfoDictionary.Where(x => x.Value.ObjectType == objectType).Select(x => x.Value.Name).ToHashedSet();
        }

        public bool IsNavigationObjectExist(ObjectType objectType, string name)
        {
            // Names are compared with string ==, which is ordinal and case-sensitive.
            return _screenObjectInfoDictionary.Any(x => x.Value.ObjectType == objectType && x.Value.Name == name);
        }

        public void Load()
        {
            // Each root is loaded only if its folder exists; loaded entries are added to whatever
            // the map already holds, and Clear is what empties it.
            var screenHierarchyPath = NavigationHelper.GetRootFolderPath(_appEnvService, "Screens");
            if (Directory.Exists(screenHierarchyPath))
            {
                _screenObjectInfoDictionary.AddRange(ScreenObjectInfoLoader.LoadItemsFromMetaData(screenHierarchyPath, NavigationRootFolderType.Screen));
            }


            var contentHierarchyPath = NavigationHelper.GetRootFolderPath(_appEnvService, "Contents");
            if (Directory.Exists(contentHierarchyPath))
            {
                _screenObjectInfoDictionary.AddRange(ScreenObjectInfoLoader.LoadItemsFromMetaData(contentHierarchyPath, NavigationRootFolderType.Content));
            }
        }

        public async Task SaveAsync(CancellationToken cancellationToken)
        {
            var screenHierarchies = new List<Hierarchy>();
            var contentHierarchies = new List<Hierarchy>();

            // Every object, at any depth, gets its own metadata file written at its path before
            // the root hierarchies are collected.
            foreach (var objectInfo in _screenObjectInfoDictionary.Values)
            {
                await NavigationHelper.SaveObjectInfoToMetadata(NavigationHelper.GetPath(objectInfo, _appEnvService), objectInfo, cancellationToken).ConfigureAwait(false);

                // Only parentless objects start a hierarchy entry, one per top-level item of each
                // root.
                if (objectInfo.GetParentFolder() == null)
                {
                    if (objectInfo.ObjectType == ObjectType.Content || objectInfo.ObjectType == ObjectType.ContentFolder)
                    {
                        var contentHierarchy = NavigationHelper.GetHierarchy(objectInfo);
                        // A content root item that yields no hierarchy throws, while a screen root
                        // item that yields none is just skipped.
                        if (contentHierarchy == null)
                        {
                            throw Exceptions.InvalidOperation("not able to generate for hierarchy data for content/contentFolder ");
                        }
                        contentHierarchies.Add(contentHierarchy);

                    }
                    else
                    {
                        var screenHierarchy = NavigationHelper.GetHierarchy(objectInfo);
                        if (screenHierarchy != null)
                        {
                            screenHierarchies.Add(screenHierarchy);
                        }
                    }
                }
            }

            // The screen hierarchy is written first and the content hierarchy second, both under
            // the project temp path.
            await NavigationHelper.SaveHierarchyAsync(_appEnvService.ProjectTempPath, NavigationRootFolderType.Screen, screenHierarchies, cancellationToken).ConfigureAwait(false);
            await NavigationHelper.SaveHierarchyAsync(_appEnvService.ProjectTempPath, NavigationRootFolderType.Content, contentHierarchies, cancellationToken).ConfigureAwait(false);
        }

        public int GetNavigationObjectIndex(UniqueObjectInfoBase objectInfo)
        {
            if (objectInfo == null)
            {
                throw new ArgumentNullException(nameof(objectInfo));
            }
            IEnumerable<UniqueObjectInfoBase> objects;
            var parentFolder = objectInfo.GetParentFolder();
            if (parentFolder != null)
            {
                objects = parentFolder.GetChildrenObjects();
            }
            else
            {
                // A top-level object is placed in the content or screen root list, built the same
                // way as in GetNextAvailableOrder.
                objects = objectInfo.ObjectType == ObjectType.Content || objectInfo.ObjectType == ObjectType.ContentFolder ? GetContentFolderInfo() : GetScreenFolderInfo();
            }
            var index = -1;
            // The index is the object's position among its siblings sorted by Order, matched by
            // Order value: sibling orders 2, 5 and 9 with an object at 5 give 1. If no order
            // matches, the last index is returned, and an empty list gives -1.
            foreach (var _ in objects.OrderBy(x => x.Order))
            {
                index++;
                if (_.Order == objectInfo.Order)
                {
                    return index;
                }
            }

            return index;
        }

        public void Clear()
        {
            _screenObjectInfoDictionary.Clear();
        }

        private List<UniqueObjectInfoBase> GetScreenFolderInfo()
        {

            var list = new List<UniqueObjectInfoBase>();
            // Top-level screen list: only parentless screens and screen folders sorted by Order,
            // so master screens never appear in it.
            list.AddRange(_screenObjectInfoDictionary.Where(x => x.Value.GetParentFolder() == null && (x.Value.ObjectType == ObjectType.Screen || x.Value.ObjectType == ObjectType.Folder)).Select(x => x.Value).OrderBy(x => x.Order));
            return list;
        }

        private List<UniqueObjectInfoBase> GetContentFolderInfo()
        {
           
            var list = new List<UniqueObjectInfoBase>();
            // Top-level content list: parentless contents and content folders sorted by Order.
            list.AddRange(_screenObjectInfoDictionary.Where(x => x.Value.GetParentFolder() == null && (x.Value.ObjectType == ObjectType.Content || x.Value.ObjectType == ObjectType.ContentFolder)).Select(x => x.Value).OrderBy(x => x.Order));
            return list;
        }

        private INavigationFolderObjectInfo? GetNavigationFolder(Guid folderId)
        {
            _screenObjectInfoDictionary.TryGetValue(folderId, out var folderObject);
            // Returns null both when the id is missing and when the object is not a folder, which
            // callers treat as not found.
            return folderObject as INavigationFolderObjectInfo;
        }

        public int GetNextAvailableId(NavigationRootFolderType screenObjectType, int id = 0)
        {
            // The generator starts at 1 and is given every numeric id already used in that root,
            // so a new id does not repeat one of them.
            var gen = new UniqueLongGenerator(1L);
            gen.SetUsedNumbers(GetExistingNavigationObjectIds(screenObjectType));

            // An id below 1 asks for a generated id; a requested id that is taken is swapped for a
            // generated one and returned at once.
            if (id < 1)
            {
                id = (int)gen.GetNextNumber();
            }
            else if (gen.IsNumberUsed(id))
            {
                return (int)gen.GetNextNumber();
            }

            // An id above Constants.MaxScreenId gives -1; for example, a free id of 5 within the
            // limit comes back unchanged as 5.
            if (id > Constants.MaxScreenId)
            {
                return -1;
            }
            return id;
        }

        public string GetNextAvailableName(ObjectType objectType, string name = "")
        {
            var gen = new UniqueNameGenerator();
            // Used names come only from objects of the same type, matching GetExistingObjectNames.
            gen.SetUsedNames(GetExistingObjectNames(objectType));
            if (!string.IsNullOrEmpty(name))
            {
                // A given name is used as its own base; with no name, the object type's enum name
                // is the base.
                return gen.GetNextName(name, name, AddOperationOption.DoNothing);
            }

            return gen.GetNextName(objectType.ToString());
        }
    }
}
