namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Notes:  All Keys values are in alphabetical order.If you need to add a new key, please insert into the right location.
    /// </summary>
    public static class IngredientProperties
    {
        #region IngredientProperties

        /// <summary>
        /// The property name of Value. This value is constant value.
        /// </summary>
        public const string Value = "Value";

        /// <summary>
        /// The property name of VariableType. This value is VariableType.
        /// </summary>
        public const string VariableType = "VariableType";

        #endregion // IngredientProperties

    }
}
