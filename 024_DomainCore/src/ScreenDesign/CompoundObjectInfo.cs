using System;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a CompoundObject.
    /// </summary>
    public class CompoundObjectInfo : CompoundObjectInfoBase
    {
        /// <summary>
        ///     Id of the CompoundObject.
        /// </summary>
        public Guid CompoundObjectId { get; internal set; }

        /// <summary>
        ///     Layout type associated with the CompoundObject.
        /// </summary>
        public LayoutType LayoutType { get; internal set; }

        /// <summary>
        ///     DateTime when the screen was created.
        /// </summary>
        public DateTime CreatedOn { get; internal set; }

        /// <summary>
        ///     DateTime when the screen was last modified.
        /// </summary>
        public DateTime ModifiedOn { get; internal set; }

        /// <summary>
        ///     Store's application version on when the screen was created.
        /// </summary>
        public string? CreatedVersion { get; internal set; }

        /// <summary>
        ///     Store's application version on when the screen was last modified.
        /// </summary>
        public string? ModifiedVersion { get; internal set; }

        /// <summary>
        ///     Folder(s) associated with the CompoundObject.
        /// </summary>
        public CompoundObjectFolder Folder { get; internal set; }

        /// <summary>
        ///     Indicates if the CompoundObject is newly created. When Saving store will write number of datafiles for the CompoundObject
        /// </summary>
        internal bool IsNew { get; set; }
    }
}
