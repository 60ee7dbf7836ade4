/*
 * String keys for fill-level properties: the switch, the level, the background color, and the
 * horizontal or vertical fill with its start point, each spelled like its constant.
 */
namespace Bellero.UI.Shared.Defines
{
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
