namespace Domain.Core.Modules.ScreenDesign
{
    /// <summary>
    /// Definition of Number Notations
    /// </summary>
    public enum NumberFormat
    {
        /// <summary>
        /// Values 5 and 6 differ by more than one: nothing is defined for 5, and FloatFixed is
        /// fixed at 6.
        /// </summary>
        Decimal,
        Hex,
        Octal,
        Binary,
        BCD,
        FloatFixed = 6,
        /// <summary>
        /// FloatAuto is 7 and FloatScientific is 8, following on from FloatFixed.
        /// </summary>
        FloatAuto,
        FloatScientific
    }
}
