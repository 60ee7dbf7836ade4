/*
 * String keys for a shadow map. Enabled and Color are the same strings Font reads as ShadowEnabled
 * and ShadowColor; the rest set alignment and thickness on each axis.
 */
namespace BRASANO.Core.Contracts
{
    public static class ShadowPropertyKey
    {
        public const string Color = "Color";
        public const string Enabled = "Enabled";
        public const string HorizontalAlignment = "HorizontalAlignment";
        public const string HorizontalThickness = "HorizontalThickness";
        public const string Shadow = "Shadow";
        public const string VerticalAlignment = "VerticalAlignment";
        public const string VerticalThickness = "VerticalThickness";
    }
}
