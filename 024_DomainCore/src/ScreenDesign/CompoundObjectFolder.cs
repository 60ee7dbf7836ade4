using System.Collections.Generic;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a folder which has other CompoundObject(s)/folder(s)
    /// </summary>
    public class CompoundObjectFolder : CompoundObjectInfoBase
    {
        /// <summary>
        ///     Initializes a new instance of CompoundObjectFolder class.
        /// </summary>
        public CompoundObjectFolder()
        {
            // The default constructor starts with an empty list, so Children is never null.
            Children = new List<CompoundObjectInfo>();
        }

        /// <summary>
        ///     Initializes a new instance of CompoundObjectFolder class with children.
        /// </summary>
        /// <param name="children">The children of the folder.</param>
        public CompoundObjectFolder(IList<CompoundObjectInfo> children)
        {
            // The given list is kept by reference and may be null.
            Children = children;
        }

        /// <summary>
        ///     Children in this CompoundObject folder.
        /// </summary>
        public IList<CompoundObjectInfo> Children { get; internal set; }
    }
}
