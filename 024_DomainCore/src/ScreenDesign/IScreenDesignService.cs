/*
 * Design-time operations over the navigation tree of screens, contents and folders. It adds, moves
 * and removes items, reads them by unique id or numeric id, loads property objects, applies
 * patches and sets bindings. It also backs up, overwrites and restores items through backup
 * folders. The add calls return the affected UniqueObjectInfoBase items, patching returns a
 * ChangeInfoCollection, and most asynchronous calls accept a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign
{
    public interface IScreenDesignService
    {
        Task<ICollection<UniqueObjectInfoBase>> AddNavigationFolderAsync(
            NavigationType navigationType,
            int order,
            Guid? parentId = null,
            CancellationToken cancellationToken = default);

        Task<ICollection<UniqueObjectInfoBase>> AddContentFolderAsync(int order,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Removes several items, given by unique id, in one call and reports the outcome as a
        /// bool.
        /// </summary>
        Task<bool> RemoveNavigationItemsAsync(ICollection<Guid> objectIds, CancellationToken cancellationToken = default);

        Task<bool> MoveScreenNavigationItemAsync(Guid sourceId, Guid? targetId, int provideSpecificOrder = -1,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike the navigation move, this one also takes isMoveAfterTarget (true by default) and
        /// returns no success flag.
        /// </summary>
        Task MoveContentItemAsync(Guid sourceId, Guid? targetId, bool isMoveAfterTarget = true,
            int provideSpecificOrder = -1, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes both a numeric id and an order, plus an optional parent. AddScreenOrContentAsync
        /// instead bundles its inputs in ScreenAddOptions.
        /// </summary>
        Task<ICollection<UniqueObjectInfoBase>> AddNavigationScreenItemAsync(ObjectType objectType,
            LayoutType layoutType, int id, int order, Guid? parentId = null,
            CancellationToken cancellationToken = default);

        Task<ICollection<UniqueObjectInfoBase>> AddScreenOrContentAsync(
            ScreenAddOptions options,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// To use get child object, RootFolderType should be coerced to RootFolderType.Object.
        /// </summary>
        Task<PropertyObject> GetScreensFolderAsync();

        Task<PropertyObject> GetSystemKeypadAsync(ObjectType objectType);

        Task<ScreenDesignHierarchyInfo> GetScreenDesignHierarchyInfoAsync(
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Synchronous, returning the children of one navigation root folder type without awaiting.
        /// </summary>
        ICollection<UniqueObjectInfoBase> GetRootChildren(NavigationRootFolderType navigationRootFolderType);

        Task<PropertyObject> GetScreenAsync(Guid screenUniqueId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns ids as long, while GetNavigationObjectByIds takes and returns int ids.
        /// </summary>
        HashSet<long> GetExistingNavigationObjectIds(NavigationRootFolderType navigationRootFolderType);

        ICollection<ScreenInfo> GetAllScreenInfo();

        ICollection<ContentInfo> GetAllContentInfo();

        IDictionary<int, UniqueObjectInfoBase> GetNavigationObjectByIds(ICollection<int> ids,
            NavigationRootFolderType navigationObjectType);

        UniqueObjectInfoBase GetNavigationObject(Guid objectId);

        IDictionary<Guid, UniqueObjectInfoBase> GetNavigationObjects(ICollection<Guid> objectIds);

        /// <summary>
        /// Counting is asynchronous and takes no cancellation token, unlike
        /// GetExistingNavigationObjectIds, which answers synchronously.
        /// </summary>
        Task<int> GetTotalCountAsync(NavigationRootFolderType navigationRootFolderType);

        /// <summary>
        /// Gets PropertyObject using objectId and ObjectType in design mode.
        ///
        /// - Need to provide objectType because same objectId can be created from two different sources
        /// ex) object id of a graphic object and property object matches if parent system object(like system adjustment screen) holds both.
        ///
        /// - This method must be called for all PropertyObjects.
        /// Do not call this method for graphic object which already has UniqueId.
        /// </summary>
        Task<PropertyObject> GetPropertyObjectAsync(Guid objectId, ObjectType objectType, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns an IAsyncEnumerable, consumed with await foreach one object at a time rather
        /// than as a finished collection.
        /// </summary>
        IAsyncEnumerable<PropertyObject> GetPropertyObjectsAsync(ICollection<Guid> objectIds,
            ObjectType objectType, CancellationToken cancellationToken = default);

        Task TakeBackUpAsync(ICollection<Guid> objectIds, string backupRootFolderPath,
            NavigationRootFolderType rootFolderType, bool includeChildren = true,
            CancellationToken cancellationToken = default);

        Task<ChangeInfoCollection> ApplyPatchesAsync(ICollection<IPatch<PropertyObject>> patches,
            ObjectType objectType, Guid? screenId = null, CancellationToken cancellationToken = default);

        bool IsNavigationObjectExist(ObjectType objectType, string name);

        /// <summary>
        /// AddWithOverwriteAsync, RemoveItemsWithReplaceAsync and RestoreDataFromBackUpAsync each
        /// take a backup folder path and a navigation root folder type, and each requires an
        /// explicit cancellation token with no default.
        /// </summary>
        Task<ICollection<UniqueObjectInfoBase>> AddWithOverwriteAsync(ICollection<UniqueObjectInfoBase> objectsInfo,
            Guid? parentId, int startOrderForInsert, NavigationRootFolderType rootFolderType, string backupFolderPath, bool removeScriptModeErrorBlocks,
            CancellationToken cancellationToken);

        Task RemoveItemsWithReplaceAsync(IDictionary<Guid, UniqueObjectInfoBase> replaceByInfo,
            NavigationRootFolderType navigationRootFolderType, string backupFolderPath,
            CancellationToken cancellationToken);

        /// <summary>
        /// The multi-value dictionary maps each parent id to several restored object infos.
        /// </summary>
        Task RestoreDataFromBackUpAsync(MultiValueDictionary<Guid, UniqueObjectInfoBase> parentWithRestoredObjectInfo,
            NavigationRootFolderType rootFolderType, string backupFolderPath,
            CancellationToken cancellationToken);

        Task SetOrRemoveBindingAsync(Guid objectId, string propertyFullName, object value,
            CancellationToken cancellationToken = default);

        Task ReplaceFolderPropertiesAsync(Guid existingFolderId, PropertyObject sourceFolder, bool updateParent,
            CancellationToken cancellationToken);

        int GetNavigationObjectIndexByUniqueId(Guid objectUniqueId);
    }
}
