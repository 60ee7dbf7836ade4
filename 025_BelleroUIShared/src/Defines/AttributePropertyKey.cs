/*
 * String keys for text attribute properties; ShadowColor and ShadowEnabled use the plain values
 * "Color" and "Enabled".
 */
namespace Bellero.UI.Shared.Defines
{
    public static class AttributePropertyKey
    {
        public const string Bold = "Bold";
        public const string Italic = "Italic";
        public const string Shadow = "Shadow";
        public const string ShadowColor = "Color";
        public const string ShadowEnabled = "Enabled";
        public const string Underline = "Underline";
    }
}
