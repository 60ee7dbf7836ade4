namespace Domain.Core.ValidationSystem
{
    using Domain.Core.Common;

    /// <summary>
    /// Known format strings in property input validation.
    /// </summary>
    public static class NumberFormats
    {
        /// <summary>
        /// Hexadecimal number format.
        /// </summary>
        /// <remarks>
        /// Distinguishes the input string as a hexadecimal string.
        /// The 'Hex' is used instead of the '$Hex' in the UI platforms and the strings need to be converted.
        /// </remarks>
        public const string Hex = "Hex";

        /// <summary>
        /// Octal number format.
        /// </summary>
        /// <remarks>
        /// Distinguishes the input string as an octal string.
        /// The 'Oct' is used instead of the '@Oct' in the UI platforms and the strings need to be converted.
        /// </remarks>
        public const string Oct = "Oct";

        /// <summary>
        /// Decimal number format.
        /// </summary>
        /// <remarks>
        /// Distinguishes the input string as a decimal string.
        /// </remarks>
        public const string Integer = "Integer";

        /// <summary>
        /// Determines whether the specified number format is a valid one.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>
        ///   <c>true</c> if the specified format is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidFormat(string format)
        {
            // Comparison is exact and case-sensitive, so "hex" or "$Hex" are not valid formats.
            return format == Integer || format == Hex || format == Oct;
        }
    }
}
