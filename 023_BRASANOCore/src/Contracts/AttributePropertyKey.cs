/*
 * String keys that Font reads from a font's attribute map to set bold, italic, underline and the
 * nested shadow settings.
 */
namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Provides keys for Font attribute properties.
    /// </summary>
    public static class AttributePropertyKey
    {
        public const string Bold = "Bold";
        public const string Italic = "Italic";
        public const string Shadow = "Shadow";
        /// <summary>
        /// Read from the nested Shadow map rather than the attribute map itself, next to
        /// ShadowEnabled.
        /// </summary>
        public const string ShadowColor = "Color";
        public const string ShadowEnabled = "Enabled";
        public const string Underline = "Underline";
    }
}
