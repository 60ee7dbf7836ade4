namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Same key text as AlarmProperties.VariableName.
    /// </summary>
    public static class LoggingRecordProperties
    {
        #region LoggingRecord

        /// <summary>
        /// The 'VariableName' property. This value is Variable Name.
        /// </summary>
        public const string VariableName = "VariableName";
        #endregion Logging Record
    }
}
