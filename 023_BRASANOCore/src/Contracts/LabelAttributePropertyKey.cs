/*
 * String keys for a label attribute map: number formatting (integer and float digits, digit
 * grouping, zero suppression, format), min and max limits, font, text color, alignment and
 * position.
 */
namespace BRASANO.Core.Contracts
{
    public static class LabelAttributePropertyKey
    {
        public const string DigitGrouping = "DigitGrouping";
        public const string FloatDigits = "FloatDigits";
        public const string Font = "Font";
        public const string Format = "Format";
        public const string HorizontalAlignment = "HorizontalAlignment";
        public const string IntegerDigits = "IntegerDigits";
        public const string LabelAttribute = "LabelAttribute";
        public const string LabelPosition = "LabelPosition";
        /// <summary>
        /// The horizontal and vertical position type keys are stored in short form, as
        /// LabelPositionHtype and LabelPositionVtype.
        /// </summary>
        public const string LabelPositionHorizontalType = "LabelPositionHtype";
        public const string LabelPositionVerticalType = "LabelPositionVtype";
        public const string Max = "Max";
        public const string Min = "Min";
        public const string TextColor = "TextColor";
        public const string ZeroSuppress = "ZeroSuppress";
    }
}
