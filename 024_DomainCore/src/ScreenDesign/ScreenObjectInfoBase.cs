using System;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a simplified object that represents a ScreenObject.
    /// </summary>
    public class ScreenObjectInfoBase : UniqueObjectInfoBase, IIdSupportedObjectInfo
    {
        /// <summary>
        ///     Gets or sets the parent <see cref="ScreenFolderInfo"/> of the object.
        /// </summary>
        [IgnoreDataMember]
        public ScreenFolderInfo Parent { get; set; }

        /// <inheritdoc/>
        public int Id { get; set; }

        /// <inheritdoc/>
        public override void SetParentFolder(INavigationFolderObjectInfo parent)
        {
            // Only ScreenFolderInfo can be a parent; null clears it and any other type throws.
            Parent = parent switch
            {
                null => null,
                var _ when parent is ScreenFolderInfo screenFolderInfo => screenFolderInfo,
                _ => throw new ArgumentException("Type must be ScreenFolderInfo", nameof(parent))
            };
        }

        /// <inheritdoc/>
        public override INavigationFolderObjectInfo GetParentFolder()
        {
            return Parent;
        }
    }
}
