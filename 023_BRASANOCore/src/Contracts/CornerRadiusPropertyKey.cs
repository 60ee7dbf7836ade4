/*
 * String keys for corner settings in a property map: one overall corner radius, a corner style,
 * and a separate key for each of the four corners.
 */
namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Provides keys for SegmentedRectangle properties.
    /// </summary>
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
