/*
 * Holds the string keys, limits and default values shared by the converter patch code, the model
 * factory and the range type-change patcher. Most keys are built with nameof from members of
 * Range, FromData, ToData and the colour value types, so renaming those members changes the keys.
 * The data keys join the Range member and the data member with an underscore, as in
 * FromData_Numeric.
 */
namespace Domain.Core.ConverterManagement
{
    public static class Constants
    {
        /// <summary>
        /// Within these files this value only goes into the limit-exceeded error text and its
        /// payload; the count actually compared comes from IApplicationLimits.
        /// </summary>
        public static readonly int MaxRangeLimit = 400;

        public static readonly string Converter = nameof(Converter);
        public static readonly string RangeProperty = "Range";
        /// <summary>
        /// Patch paths containing this prefix, such as Range.3, are treated as edits of the range
        /// list.
        /// </summary>
        public static readonly string RangePropertyWithDotSeparator = $"{RangeProperty}.";
        /// <summary>
        /// Addresses the IsElseCondition flag of the second range item, Range[1];
        /// UpdateRangeListProperties sets it right after adding that item.
        /// </summary>
        public static readonly string RangeElseConditionForElseRange = $"{RangeProperty}[1].{nameof(Range.IsElseCondition)}";
        public static readonly string ConverterTypeProperty = "ConverterType";
        public static readonly string FromTypeProperty = nameof(Range.FromType);
        public static readonly string ToTypeProperty = nameof(Range.ToType);
        public static readonly string NameProperty = "Name";
        public static readonly string DescriptionProperty = "Description";
        public static readonly string Order = "Order";
        public static readonly string FromDataDateTime = $"{nameof(Range.FromData)}_{nameof(FromData.DateTime)}";
        public static readonly string ToDataDateTime = $"{nameof(Range.ToData)}_{nameof(ToData.DateTime)}";
        public static readonly string FromDataNumeric = $"{nameof(Range.FromData)}_{nameof(FromData.Numeric)}";
        public static readonly string ToDataNumeric = $"{nameof(Range.ToData)}_{nameof(ToData.Numeric)}";
        public static readonly string FromDataString = $"{nameof(Range.FromData)}_{nameof(FromData.String)}";
        public static readonly string ToDataString = $"{nameof(Range.ToData)}_{nameof(ToData.String)}";
        public static readonly string ToDataLanguageText = $"{nameof(Range.ToData)}_{nameof(ToData.LanguageText)}";
        /// <summary>
        /// The numeric, boolean, colour and condition defaults here are what
        /// RangeConverterTypeChangePatcher writes into the affected range items when a from or to
        /// type changes.
        /// </summary>
        public static readonly int NumericDefaultValue = 1;

        public static readonly string FromDataBoolean = $"{nameof(Range.FromData)}_{nameof(FromData.Boolean)}";
        public static readonly string ToDataBoolean = $"{nameof(Range.ToData)}_{nameof(ToData.Boolean)}";
        public static readonly string BooleanEnum = nameof(BooleanEnum);
        public static readonly string RangeCondition = nameof(RangeCondition);
        public static readonly int BooleanDefaultValue = 0;

        public static readonly string ColorIdValue = $"{nameof(Range.Value_ColorID)}.{nameof(Value_ColorID.Value)}";
        public static readonly string ColorCodeValue = $"{nameof(Range.Value_ColorCode)}.{nameof(Value_ColorCode.Value)}";
        public static readonly int ColorIdDefaultValue = 3;
        public static readonly long ColorCodeDefaultValue = 16711680;

        /// <summary>
        /// Stored as the int of RangeConditionTypes.IsEqual; it is written into each item's
        /// RangeCondition when the from type becomes boolean or string.
        /// </summary>
        public static readonly int RangeConditionDefault = (int)RangeConditionTypes.IsEqual;

        public static readonly string FromMin = nameof(Range.FromMin);
        public static readonly string FromMax = nameof(Range.FromMax);
        public static readonly string ToMin = nameof(Range.ToMin);
        public static readonly string ToMax = nameof(Range.ToMax);
        public static readonly string Expression = "Expression";
        public static readonly string Value = nameof(Value);

        public static class CastType
        {
            public const string ByteType = "BYTE";
            public const string DintType = "DINT";
            public const string IntType = "INT";
            public const string SIntType = "SINT";
            public const string UnsignedIntType = "UINT";
            public const string UShortIntType = "USINT";
            public const string WordType = "WORD";
        }
    }
}
