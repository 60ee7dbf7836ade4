/*
 * String keys for a fill-level property map: whether it is enabled, the fill level, a back color,
 * and a fill flag for each axis with its own start point.
 */
namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Provides properties for FillLevel property <see cref="BRASANOMimic.FillLevelPropertyName"/>.
    /// </summary>
    public static class FillLevelPropertyKey
    {
        public const string BackColor = "BackColor";
        public const string Enable = "Enable";
        public const string FillLevel = "FillLevel";
        public const string HorizontalFill = "HorizontalFill";
        public const string HorizontalStartPoint = "HorizontalStartPoint";
        public const string VerticalFill = "VerticalFill";
        public const string VerticalStartPoint = "VerticalStartPoint";
    }
}
