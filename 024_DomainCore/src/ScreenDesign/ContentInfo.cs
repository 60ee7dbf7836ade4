using System;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a ContentInfo.
    /// </summary>
    public class ContentInfo : UniqueObjectInfoBase, IIdSupportedObjectInfo
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ContentInfo" /> class.
        /// </summary>
        public ContentInfo()
        {
            // Fixes the object type so content infos are told apart from screen infos.
            ObjectType = ObjectType.Content;
        }

        /// <summary>
        ///     Gets or sets the parent <see cref="ContentFolderInfo"/> of the object.
        /// </summary>
        [IgnoreDataMember]
        public ContentFolderInfo Parent { get; set; }

        /// <inheritdoc/>
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the layout type of the screen.
        /// <remarks>The setter set is needed for conversion in case of optionally converting Content to Screen.</remarks>
        /// </summary>
        public LayoutType LayoutType { get; set; }

        /// <inheritdoc/>
        public override void SetParentFolder(
            INavigationFolderObjectInfo parent)
        {
            // Only ContentFolderInfo can be a parent; null clears it and any other type throws.
            Parent = parent switch
            {
                null => null,
                var _ when parent is ContentFolderInfo contentFolderInfo => contentFolderInfo,
                _ => throw new ArgumentException("Type must be ContentFolderInfo", nameof(parent))
            };
        }

        /// <inheritdoc/>
        public override INavigationFolderObjectInfo GetParentFolder()
        {
            return Parent;
        }
    }
}
