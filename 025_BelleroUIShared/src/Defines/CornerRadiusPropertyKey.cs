/*
 * String keys for corner radius properties: the style, the overall radius, and one key per corner,
 * each spelled like its constant.
 */
namespace Bellero.UI.Shared.Defines
{
    public static class CornerRadiusPropertyKey
    {
        public const string BottomLeft = "BottomLeft";
        public const string BottomRight = "BottomRight";
        public const string CornerRadius = "CornerRadius";
        public const string Style = "Style";
        public const string TopLeft = "TopLeft";
        public const string TopRight = "TopRight";
    }
}
