using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a ContentFolderInfo which can hold other ScreenInfo.
    /// </summary>
    public class ContentFolderInfo : UniqueObjectInfoBase, INavigationFolderObjectInfo
    {
        /// <summary>
        /// Holds ContentInfo only; content folders do not nest.
        /// </summary>
        private readonly IList<ContentInfo> _children = new List<ContentInfo>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="ContentFolderInfo" /> class.
        /// </summary>
        public ContentFolderInfo()
        {
            ObjectType = ObjectType.ContentFolder;
        }
        /// <summary>
        ///     Gets the children inside this folder. Children can be only an instance of <see cref="ContentInfo" />.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<ContentInfo> Children => _children;

        /// <summary>
        ///     Adds an instance of <see cref="ContentInfo" /> to the folder.
        /// </summary>
        /// <param name="objectInfo">An instance of <see cref="ContentInfo" />.</param>
        public void Add(UniqueObjectInfoBase objectInfo)
        {
            // Any other info type is rejected, including other folders.
            if (!(objectInfo is ContentInfo contentObjectInfo))
            {
                throw new ArgumentException("Type must be ContentInfo", nameof(objectInfo));
            }

            // Does not set the child's Parent, and duplicates are not checked.
            _children.Add(contentObjectInfo);
        }

        /// <summary>
        ///     Inserts an element into Children list of folder at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="objectInfo">The <see cref="UniqueObjectInfoBase" /> to insert.</param>
        public void Insert(int index, UniqueObjectInfoBase objectInfo)
        {
            if (!(objectInfo is ContentInfo contentInfo))
            {
                throw new ArgumentException("Type must be contentObjectInfo", nameof(objectInfo));
            }

            // An index outside 0 to Count makes the list throw ArgumentOutOfRangeException.
            _children.Insert(index, contentInfo);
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
        ///     Removes an instance of <see cref="ContentInfo" /> from the folder.
        /// </summary>
        /// <param name="objectInfo">An instance of <see cref="ContentInfo" />.</param>
        public void Remove(UniqueObjectInfoBase objectInfo)
        {
            if (!(objectInfo is ContentInfo contentInfo))
            {
                throw new ArgumentException("Type must be ContentInfo", nameof(objectInfo));
            }

            // Removing an item that is not present does nothing.
            _children.Remove(contentInfo);
        }

        /// <summary>
        ///     Gets the parent folder of the folder which returns null.
        /// </summary>
        /// <returns>Instance of <see cref="INavigationFolderObjectInfo"/> is returned or a null.</returns>
        public INavigationFolderObjectInfo GetParent()
        {
            // Content folders are always top level.
            return null;
        }

        /// <summary>
        ///     A content folder has no parent folder; setting one is not supported.
        /// </summary>
        /// <param name="parent">The parent folder.</param>
        /// <exception cref="NotSupportedException">Always thrown.</exception>
        public override void SetParentFolder(
            INavigationFolderObjectInfo parent)
        {
            // Always throws, even for null, so generic code must not call this on content folders.
            throw new NotSupportedException("A content folder cannot have a parent folder.");
        }

        /// <inheritdoc/>
        public override INavigationFolderObjectInfo GetParentFolder()
        {
            return null;
        }
    }
}
