/*
 * Internal contract for the screen-design tree of navigation folders, content folders, screens,
 * content items and master screens, extending IScreenProvider with create, delete, move, rename,
 * restore and lookup operations. Objects are addressed both by a Guid unique id and by an int id,
 * and new items are placed under an optional parent Guid at an int order. Many mutating members
 * are async, accept a CancellationToken and return ScreenNavigationChangeInfoCollection
 * collections, while lookups by Guid, int id or root folder type are synchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign.Internals
{
	/// <summary>
	/// Also carries the screen open, save, dirty-marking and layout-type members declared by
	/// IScreenProvider.
	/// </summary>
	internal interface IScreenDesignRepository : IScreenProvider
	{
		Task<ICollection<ScreenNavigationChangeInfoCollection>> CreateNavigationFolderAsync(
			NavigationType navigationType,
			int order,
			Guid? parentId = null, 
			CancellationToken cancellationToken = default);

		/// <summary>
		/// Unlike CreateNavigationFolderAsync, this takes no NavigationType and no parentId, only
		/// an order.
		/// </summary>
		Task<ICollection<ScreenNavigationChangeInfoCollection>> CreateContentFolderAsync(
			int order, 
			CancellationToken cancellationToken = default);

		/// <summary>
		/// AddScreenAsync and AddContentAsync share one signature: layout type, int id, order and
		/// an optional parent Guid.
		/// </summary>
		Task<ICollection<ScreenNavigationChangeInfoCollection>> AddScreenAsync(
			LayoutType layoutType, 
			int id,
			int order,
			Guid? parentId = null, 
			CancellationToken cancellationToken = default);

		Task<ICollection<ScreenNavigationChangeInfoCollection>> AddContentAsync(
			LayoutType layoutType, 
			int id,
			int order,
			Guid? parentId = null, 
			CancellationToken cancellationToken = default);

		Task<ICollection<ScreenNavigationChangeInfoCollection>> DeleteNavigationFolderAsync(
			ScreenFolderInfo objectInfo, 
			CancellationToken cancellationToken = default);

		Task<ICollection<ScreenNavigationChangeInfoCollection>> DeleteContentFolderAsync(
			ContentFolderInfo objectInfo, 
			CancellationToken cancellationToken = default);

		Task<ScreenDesignHierarchyInfo> GetScreenDesignHierarchyInfoAsync(CancellationToken cancellationToken = default);

		ICollection<UniqueObjectInfoBase> GetRootChildren(NavigationRootFolderType navigationRootFolderType);

		/// <summary>
		/// Finds the object by Guid and assigns the new int id; the result is a bool rather than
		/// change collections.
		/// </summary>
		Task<bool> ChangeIdAsync(Guid objectUniqueId, int id, CancellationToken cancellationToken = default);

		//update current screen resolution in case it changed on the project root level
		Task UpdateCurrentResolutionAsync();

		Task<IList<ScreenNavigationChangeInfoCollection>> ChangeNavigationTypeAsync(
			Guid folderUniqueId,
			NavigationType newType,
			CancellationToken cancellationToken = default);

		/// <summary>
		/// targetId is nullable and provideSpecificOrder defaults to -1; unlike
		/// MoveContentItemAsync, this returns change collections and has no isMoveAfterTarget flag.
		/// </summary>
		Task<IList<ScreenNavigationChangeInfoCollection>> MoveScreenNavigationItemAsync(
			Guid sourceId,
			Guid? targetId, 
			int provideSpecificOrder = -1, 
			CancellationToken cancellationToken = default);

		Task MoveContentItemAsync(
			Guid sourceId,
			Guid? targetId,
			bool isMoveAfterTarget = true, 
			int provideSpecificOrder = -1,
			CancellationToken cancellationToken = default);

		/// <summary>
		/// Takes the object info and a modifyParent flag, whereas RemoveContentAsync below takes
		/// only a Guid.
		/// </summary>
		Task<ICollection<ScreenNavigationChangeInfoCollection>> RemoveScreenAsync(
			UniqueObjectInfoBase objectInfo,
			bool modifyParent,
			CancellationToken cancellationToken = default);

		Task<bool> RenameNavigationObjectAsync(
			Guid objectId,
			string newName, 
			CancellationToken cancellationToken = default);

		Task<ICollection<ScreenNavigationChangeInfoCollection>> RemoveContentAsync(
			Guid objectUniqueId, 
			CancellationToken cancellationToken = default);

		UniqueObjectInfoBase GetNavigationObject(Guid navigationObjectId);
		
		ICollection<UniqueObjectInfoBase> GetAllObjectInfo();

		IDictionary<Guid, UniqueObjectInfoBase> GetNavigationObjects(ICollection<Guid> navigationObjectIds);

		/// <summary>
		/// Ids come back as long values in a HashSet, while GetNavigationObjectByIds keys its
		/// result by int.
		/// </summary>
		HashSet<long> GetExistingNavigationObjectIds(NavigationRootFolderType navigationObjectType);
		IDictionary<int, UniqueObjectInfoBase> GetNavigationObjectByIds(ICollection<int> ids, NavigationRootFolderType navigationObjectType);

		Task<PropertyObject> GetScreensFolderAsync(CancellationToken cancellationToken = default);

		ICollection<ScreenInfo> GetAllScreenInfo();
		ICollection<ContentInfo> GetAllContentInfo();

		/// <summary>
		/// Each parent Guid may map to several restored infos through the MultiValueDictionary; the
		/// CancellationToken has no default here.
		/// </summary>
		Task<ICollection<ScreenNavigationChangeInfoCollection>> RestoreDataFromBackUpAsync(MultiValueDictionary<Guid,UniqueObjectInfoBase> parentWithRestoredObjectInfo, NavigationRootFolderType rootFolderType,
			string backupFolderPath, bool modifyParent, bool throwOnError, CancellationToken cancellationToken);
		Task<int> GetTotalCountAsync(NavigationRootFolderType navigationObjectType);
		int GetNavigationObjectIndexByUniqueId(Guid objectUniqueId);

		Task<PropertyObject> GetPropertyObjectAsync(
			Guid objectId,
			ObjectType objectType, 
			CancellationToken cancellationToken = default);

		/// <summary>
		/// One of the async members here with no CancellationToken, along with GetTotalCountAsync,
		/// UpdateCurrentResolutionAsync and CreateMasterScreenAsync.
		/// </summary>
		Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync(
			ICollection<Guid> objectIds,
			ObjectType objectType);

		/// <summary>
		/// Yields property objects one at a time as an IAsyncEnumerable instead of returning a
		/// whole collection.
		/// </summary>
		IAsyncEnumerable<PropertyObject> GetPropertyObjectsAsync(
			ICollection<Guid> objectUniqueIds,
			ObjectType objectType, 
			CancellationToken cancellationToken = default);

		Task<PropertyObject> GetSystemKeypadAsync(
			ObjectType objectType,
			CancellationToken cancellationToken = default);

		bool IsNavigationObjectExist(ObjectType objectType, string name);

		Task<MasterScreen> CreateMasterScreenAsync(NavigationType navigationType);

		Task ChangeInitialScreenIdAsync(
			Guid folderId, 
			int initialScreenId,
			CancellationToken cancellationToken);

		Task ModifyOnScreensFolderPropertyChangeAsync(
			string propertyName,
			CancellationToken cancellationToken);

		Task ModifyOnEnableHeaderFooterChangeAsync(
			Guid masterScreenId, 
			string propertyName, 
			CancellationToken cancellationToken);

		/// <summary>
		/// Inserts from startOrderForInsert under an optional parent and receives the
		/// IScreenDesignService instance as an argument.
		/// </summary>
		Task<ICollection<ScreenNavigationChangeInfoCollection>> AddWithOverwriteAsync(
			ICollection<UniqueObjectInfoBase> objectsInfo, 
			Guid? parentId,
			int startOrderForInsert,
			NavigationRootFolderType rootFolderType,
			string backupFolderPath,
			IScreenDesignService service,
			CancellationToken cancellationToken);

		Task<ICollection<ScreenNavigationChangeInfoCollection>> RemoveAndRestoreMasterScreenAsync(
			Guid objectId,
			string replaceByPath,
			CancellationToken cancellationToken = default);
	}
}
