namespace Domain.Core.ConverterManagement
{
    /// <summary>
    /// Properties of a range converter that other parts read by name.
    /// </summary>
    internal static class RangeConverter
    {
        /// <summary>
        /// Data type of the From side of the ranges.
        /// </summary>
        public const string FromType = nameof(FromType);

        /// <summary>
        /// Data type of the To side (the output) of the ranges.
        /// </summary>
        public const string ToType = nameof(ToType);
    }

    /// <summary>
    /// Properties of a unit converter that other parts read by name.
    /// </summary>
    internal static class UnitConverter
    {
        /// <summary>
        /// True when the converted value is shown as text with its unit.
        /// </summary>
        public const string UnitDisplay = nameof(UnitDisplay);
    }

    /// <summary>
    /// Properties of an expression converter that other parts read by name.
    /// </summary>
    internal static class ExpressionConverter
    {
        /// <summary>
        /// The expression that computes the output.
        /// </summary>
        public const string Expression = nameof(Expression);
    }
}
