/*
 * Synchronous store of navigation object infos: it adds, deletes, renames, retypes and renumbers
 * entries, looks them up by Guid, name or int id, and computes the next free id, name and order.
 * SaveAsync is the only async member, and Load and Clear take no arguments.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign.Internals
{
	internal interface IScreenDesignStore
	{
		ICollection<UniqueObjectInfoBase> GetAllObjectInfo();

		void Add(UniqueObjectInfoBase objectInfo, Guid? parentId);

		void Delete(Guid objectId);

		ScreenDesignHierarchyInfo GetScreenDesignHierarchyInfo();

		void Rename(Guid objectId, string newName);

		void ChangeId(Guid objectUniqueId, int newId);

		void ChangeFolderType(Guid objectId, NavigationType newType);

		void ChangeScreenOrContentType(Guid objectId, LayoutType newType);
		
		UniqueObjectInfoBase GetNavigationObject(Guid objectId);

		/// <summary>
		/// The GetNavigationObject overloads return dictionaries keyed by Guid here and by name
		/// within one ObjectType below.
		/// </summary>
		IDictionary<Guid, UniqueObjectInfoBase> GetNavigationObject(ICollection<Guid> objectIds);

		IDictionary<string, UniqueObjectInfoBase> GetNavigationObject(ICollection<string> objectNames, ObjectType objectType);

		/// <summary>
		/// Takes an optional starting id, defaulting to 0, and is scoped by root folder type,
		/// whereas the name and order methods below are scoped by ObjectType.
		/// </summary>
		int GetNextAvailableId(NavigationRootFolderType screenObjectType,int id = 0);

		string GetNextAvailableName(ObjectType objectType, string name = "");

		int GetNextAvailableOrder(ObjectType objectType, Guid? parentId);

		bool IsNavigationObjectExist(ObjectType objectType, string name);

		HashSet<long> GetExistingNavigationObjectIds(NavigationRootFolderType navigationObjectType);

		ICollection<ScreenInfo> GetAllScreenInfo();

		ICollection<ContentInfo> GetAllContentInfo();

		IDictionary<int, UniqueObjectInfoBase> GetNavigationObjectByIds(ICollection<int> ids,
			NavigationRootFolderType navigationObjectType);

		void UpdateOrderOnInsert(Guid? parentId, NavigationRootFolderType navigationRootFolderType, int startingOrderForInsert);

		ICollection<UniqueObjectInfoBase> GetRootChildren(NavigationRootFolderType navigationRootFolderType);
		int GetTotalCount(NavigationRootFolderType navigationObjectType);
		int GetContentFolderCount();

		void Load();

		Task SaveAsync(CancellationToken cancellationToken);

		int GetNavigationObjectIndex(UniqueObjectInfoBase objectInfo);
		void Clear();
	}
}
