namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Expression has the same text as BindingKey.Expression, so both name the same key.
    /// </summary>
    public static class ConverterProperties
    {
        #region ConverterProperties
        /// <summary>
        /// The <c>'ConverterType'</c> property is the ConverterType.
        /// </summary>
        public const string ConverterType = "ConverterType";

        /// <summary>
        /// The <c>'FromType'</c> property is description of ComboBox which will be displayed 'From'.
        /// </summary>
        public const string FromType = "FromType";

        /// <summary>
        /// The <c>'ToType'</c> property is description of ComboBox which will be displayed 'To'.
        /// </summary>
        public const string ToType = "ToType";

        /// <summary>
        /// The <c>'UnitDisplay'</c> property is UnitDisplay.
        /// </summary>
        public const string UnitDisplay = "UnitDisplay";


        /// <summary>
        /// The <c>'Expression'</c> property is an Expression of Literal Variable . Ex "Expression='Str1'"
        /// </summary>
        public const string Expression = "Expression";


        #endregion // ConverterProperties
    }
}
