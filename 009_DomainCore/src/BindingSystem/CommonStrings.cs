namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// This is a char, not a string, so split and IndexOf calls use the char overload.
    /// </summary>
    public static class CommonStrings
    {
        /// <summary>
        /// The <c>.</c> character in format '~~~~Path.Name'.
        /// </summary>
        public const char Period = '.';

        /// <summary>
        /// The <c>IsUnaryMinus</c> property name for <c>BinaryExpressionNode</c>.
        /// </summary>
        public const string IsUnaryMinus = "IsUnaryMinus"; 
    }
}
