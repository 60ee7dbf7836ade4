namespace Bellero.Core.Controls
{
    /// <summary>
    /// Defines the types of form color selection of control color selector
    /// </summary>
    public enum ColorSelectorType
    {
        /// <summary>
        /// Defines the Type - "Index Color"
        /// </summary>
        ID,

        /// <summary>
        /// Defines the Type "RGB picker"
        /// </summary>
        RGB,

        /// <summary>
        /// Defines the Type "Both (ID and RGB selection)"
        /// </summary>
        Both
    }
}
