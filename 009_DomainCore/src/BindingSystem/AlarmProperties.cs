namespace Domain.Core.BindingSystem
{
    public static class AlarmProperties
    {
        #region AlarmProperties
        /// <summary>
        /// The <c>'VariableName'</c> property. It is binding key and infomation.
        /// </summary>
        public const string VariableName = "VariableName";
        /// <summary>
        /// The <c>'AlarmType'</c> property. It is binding key and infomation.
        /// </summary>
        public const string AlarmType = "AlarmType";
        /// <summary>
        /// The <c>'Value'</c> property. It is value of binding.
        /// </summary>
        public const string Value = "Value";
        #endregion // AlarmProperties
    }
}
