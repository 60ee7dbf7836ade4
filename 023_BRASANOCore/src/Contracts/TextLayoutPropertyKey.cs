/*
 * Keys that TextLayout's private constructor reads from a source map; each string equals the name
 * of the matching TextLayout property.
 */
namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Provides keys for TextLayout properties.
    /// </summary>
    public static class TextLayoutPropertyKey
    {
        /// <summary>
        /// Holds a TextDirection code. Font.GetTextSize uses vertical sizing when it is 1, unless
        /// RichText is set.
        /// </summary>
        public const string Direction = "Direction";
        public const string HorizontalAlignment = "HorizontalAlignment";
        public const string LineSpacing = "LineSpacing";
        public const string PaddingBottom = "PaddingBottom";
        public const string PaddingLeft = "PaddingLeft";
        public const string PaddingRight = "PaddingRight";
        public const string PaddingTop = "PaddingTop";
        public const string RichText = "RichText";
        public const string TextLayout = "TextLayout";
        public const string VerticalAlignment = "VerticalAlignment";
        public const string Wrap = "Wrap";
    }
}
