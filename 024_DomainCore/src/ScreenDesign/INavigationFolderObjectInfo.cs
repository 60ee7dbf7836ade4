/*
 * A navigation folder node with a unique id, name and object type. Children can be added at the
 * end or at an index, listed and removed, and GetParent walks up to the enclosing folder.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    public interface INavigationFolderObjectInfo
    {
        Guid UniqueId { get; set; }

        string Name { get; set; }

        ObjectType ObjectType { get; set; }

        void Add(UniqueObjectInfoBase objectInfo);

        void Insert(int index, UniqueObjectInfoBase objectInfo);

        IEnumerable<UniqueObjectInfoBase> GetChildrenObjects();

        void Remove(UniqueObjectInfoBase objectInfo);

        /// <summary> for internal use only </summary>
        INavigationFolderObjectInfo GetParent();
    }
}
