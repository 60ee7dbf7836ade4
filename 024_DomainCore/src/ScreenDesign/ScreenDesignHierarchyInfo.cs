namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents hierarchy in Screen design of a single HMI project.
    /// </summary>
    public class ScreenDesignHierarchyInfo
    {
        /// <summary>
        ///     Represents <see cref="ScreensFolderInfo"/> in Screen design of an HMI project.
        /// </summary>
        public ScreensFolderInfo ScreensFolderInfo { get; internal set; }

        /// <summary>
        ///     Represents <see cref="ContentsFolderInfo"/> in Screen design of an HMI project.
        /// </summary>
        public ContentsFolderInfo ContentsFolderInfo { get; internal set; }
    }
}
