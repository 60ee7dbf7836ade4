/*
 * String keys for how an image is placed: alignment on both axes, the layout kind and the
 * proportional mode.
 */
namespace BRASANO.Core.Contracts
{
    public static class ImageLayoutPropertyKey
    {
        public const string HorizontalAlignment = "HorizontalAlignment";
        public const string ImageLayout = "ImageLayout";
        public const string ProportionalMode = "ProportionalMode";
        public const string VerticalAlignment = "VerticalAlignment";
    }
}
