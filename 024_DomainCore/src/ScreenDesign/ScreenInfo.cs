namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a ScreenInfo.
    /// </summary>
    public class ScreenInfo : ScreenObjectInfoBase
    {
        /// <summary>
        ///     Gets or sets the layout type of the screen.
        /// <remarks>The setter set is needed for conversion in case of optionally converting Content to Screen.</remarks>
        /// </summary>
        public LayoutType LayoutType { get; set; }
    }
}
