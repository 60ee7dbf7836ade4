using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a ScreenFolderInfo which can hold other ScreenFolderInfo and/or ScreenInfo.
    /// </summary>
    public class ScreenFolderInfo : ScreenObjectInfoBase, INavigationFolderObjectInfo
    {
        private readonly IList<ScreenObjectInfoBase> _children = new List<ScreenObjectInfoBase>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="ScreenFolderInfo" /> class.
        /// </summary>
        public ScreenFolderInfo()
        {
            ObjectType = ObjectType.Folder;
        }

        /// <summary>
        ///     Gets or sets the initial screen ID in the folder.
        /// </summary>
        public int InitialScreenId { get; set; } = -1;

        /// <summary>
        ///     Gets the navigation type used between two screens in the folder.
        /// </summary>
        public NavigationType NavigationType { get; set; }

        /// <summary>
        /// Gets or sets the master screen id if any attached to this folder.
        /// </summary>
        public Guid MasterScreenId { get; set; }

        /// <summary>
        ///     Gets the children inside this folder. Children can be either an instance of <see cref="ScreenFolderInfo" />
        ///     or a <see cref="ScreenInfo" />.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<ScreenObjectInfoBase> Children => _children;

        /// <summary>
        ///     Adds an instance of <see cref="ScreenObjectInfoBase" /> to the folder.
        /// </summary>
        /// <param name="objectInfo">An instance of <see cref="ScreenObjectInfoBase" />.</param>
        public void Add(UniqueObjectInfoBase objectInfo)
        {
            // Accepts the shared base type for the folder interface, but only screen infos or
            // screen folders may be stored.
            if (!(objectInfo is ScreenObjectInfoBase screenObjectInfo))
            {
                throw new ArgumentException("Type must be ScreenObjectInfoBase", nameof(objectInfo));
            }

            // Does not set the child's Parent; callers link it with SetParentFolder. Duplicates
            // are not checked.
            _children.Add(screenObjectInfo);
        }

        /// <summary>
        ///     Inserts an element into Children list of folder at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="objectInfo">The <see cref="UniqueObjectInfoBase" /> to insert.</param>
        public void Insert(int index, UniqueObjectInfoBase objectInfo)
        {
            if (!(objectInfo is ScreenObjectInfoBase screenObjectInfo))
            {
                throw new ArgumentException("Type must be ScreenObjectInfoBase", nameof(objectInfo));
            }

            // An index outside 0 to Count makes the list throw ArgumentOutOfRangeException.
            _children.Insert(index, screenObjectInfo);
        }

        /// <summary>
        ///     Gets the direct children inside the folder.
        /// </summary>
        /// <returns>The children inside the folder.</returns>
        public IEnumerable<UniqueObjectInfoBase> GetChildrenObjects()
        {
            return Children;
        }

        /// <summary>
        ///     Removes an instance of <see cref="ScreenObjectInfoBase" /> from the folder.
        /// </summary>
        /// <param name="objectInfo">An instance of <see cref="ScreenObjectInfoBase" />.</param>
        public void Remove(UniqueObjectInfoBase objectInfo)
        {
            if (!(objectInfo is ScreenObjectInfoBase screenObjectInfo))
            {
                throw new ArgumentException("Type must be ScreenObjectInfoBase", nameof(objectInfo));
            }

            // Removing an item that is not present does nothing.
            _children.Remove(screenObjectInfo);
        }

        /// <summary>
        ///     Gets the parent folder of the folder.
        /// </summary>
        /// <returns>Instance of <see cref="ScreenFolderInfo"/> is returned or a null if root ScreenFolderInfo.</returns>
        public INavigationFolderObjectInfo GetParent()
        {
            // Returns null for a root folder that has no parent.
            return Parent;
        }
    }
}
