using System;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Contains information related to new Screen creation.
    /// </summary>
    public class ScreenAddOptions
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ScreenAddOptions"/> class.
        /// </summary>
        /// <param name="isContent">Indicates whether the screen is regular screen or content screen.</param>
        /// <param name="layoutType">Indicates whether the newly added screen is landscape or portrait</param>
        /// <param name="id">The id of the screen.</param>
        public ScreenAddOptions(bool isContent, LayoutType layoutType, int id)
        {
            // Id, layout and content flag are fixed at construction; placement and activation are
            // optional settable values.
            IsContent = isContent;
            LayoutType = layoutType;
            Id = id;
        }

        /// <summary>
        ///     Indicates whether the screen is regular screen or content screen.
        /// </summary>
        public bool IsContent { get; }

        /// <summary>
        ///     Indicates whether the newly added screen is landscape or portrait.
        /// </summary>
        public LayoutType LayoutType { get; }

        /// <summary>
        ///     The id of the screen.
        /// </summary>
        public int Id { get; }

        /// <summary>
        ///     The id of the parent folder in which the new screen will be added.
        /// </summary>
        public Guid? ParentId { get; set; }

        /// <summary>
        ///     The numeric position of the new screen in the parent folder.
        /// </summary>
        public int Order { get; set; } = -1;

        /// <summary>
        ///     Activates the new screen once it is added.
        /// </summary>
        public bool OpenForEdit { get; set; }
    }

    /// <summary>
    ///     Contains information related to screen save options.
    /// </summary>
    public class ScreenSaveOptions
    {
        /// <summary>
        ///     The path to where the screen will be saved.
        /// </summary>
        public string? FilePath { get; set; }

        /// <summary>
        ///     Indicates whether bindings should be included in save.
        /// </summary>
        public bool IncludeBindings { get; set; }

        /// <summary>
        ///     Indicates whether editing of the screen ends after saving.
        /// </summary>
        public bool EndEdit { get; set; }
    }

    /// <summary>
    ///     Contains information related to opening a screen.
    /// </summary>
    public class ScreenOpenOptions
    {
        /// <summary>
        ///     Open the screen components for editing.
        /// </summary>
        public bool ForEdit { get; set; }
    }

    /// <summary>
    ///     Contains information used while updating multiple PropertyObject Add notifications.
    /// </summary>
    public class NotifyAddRangeOptions
    {
        /// <summary>
        ///     Creates a new <see cref="NotifyAddRangeOptions"/> instance.
        /// </summary>
        /// <returns>A new <see cref="NotifyAddRangeOptions"/> with default values.</returns>
        public static NotifyAddRangeOptions CreateDefault()
        {
            // Each call returns a new instance, so callers can change the flags without affecting
            // anyone else.
            return new NotifyAddRangeOptions();
        }

        /// <summary>
        ///     Indicates whether the children of the objects added should be ignored while raising filters.
        /// </summary>
        public bool IgnoreChildren { get; set; }
    }
}
