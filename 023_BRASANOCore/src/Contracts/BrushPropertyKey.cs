/*
 * String keys that name brush properties in property maps. They cover solid colors, fore and back
 * colors, patterns, gradient geometry, color stops, blink speed and transparency. Several constant
 * names differ from the string they hold, so lookups must use the constants rather than the names.
 */
namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Provides properties for brush.
    /// </summary>
    public static class BrushPropertyKey
    {
        public const string Angle = "Angle";
        public const string BackColor = "BackColor";
        /// <summary>
        /// The constant is called BrushType, but the stored key is just Type.
        /// </summary>
        public const string BrushType = "Type";
        public const string Color = "Color";
        public const string Color1 = "Color1";
        public const string Color2 = "Color2";
        public const string ColorIndexEnabled = "ColorIndexEnabled";
        public const string ColorStops = "ColorStops";
        /// <summary>
        /// The coordinate keys add Point to the stored string: EndX is stored as EndPointX, and
        /// StartX below as StartPointX.
        /// </summary>
        public const string EndX = "EndPointX";
        public const string EndY = "EndPointY";
        public const string ForeColor = "ForeColor";
        public const string Height = "Height";
        public const string HorizontalCenter = "HorizontalCenter";
        public const string IsLogicalMode = "IsLogicalMode";
        public const string Left = "Left";
        public const string Offset = "Offset";
        public const string Pattern = "Pattern";
        public const string Position = "Position";
        public const string Speed = "Speed";
        public const string StartX = "StartPointX";
        public const string StartY = "StartPointY";
        public const string Top = "Top";
        public const string Transparency = "Transparency";
        public const string Value = "Value";
        public const string VerticalCenter = "VerticalCenter";
        public const string Width = "Width";
        public const string CenterPosition = "CenterPosition";
    }
}
