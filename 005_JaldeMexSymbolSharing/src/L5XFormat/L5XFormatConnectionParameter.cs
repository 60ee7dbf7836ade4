
namespace JaldeMex.SymbolSharing.L5XFormat
{
    /// <summary>
    /// Class for handling connection options
    /// </summary>
    class L5XFormatConnectionParameter : ConnectionParameter
    {
        /// <summary>
        /// L5XFormatConnectionParameter Constructor
        /// </summary>
        /// <param name="WithName">The name of the connection option</param>
        /// <param name="WithType">The type of connection settings</param>
        internal L5XFormatConnectionParameter(string WithName, string WithType) : base()
        {
            Name = WithName;
            // The default is the maximum supported version as text, whatever the parameter name,
            // so every option built here starts with that version string.
            DefaultValue = ModuleCommonBase.MaximumSupportedVersion.ToString();
            // Not mandatory, so callers may leave the value unset and fall back to this default.
            Mandatory = false;
            Type = WithType;
            Direction = ParameterDirection.In;
        }
        /// <summary>
        /// The value of the connection option
        /// </summary>
        /// <param name="TheValue">the value</param>
        internal void SetValue(string TheValue)
        {
            // No validation or conversion; the string is stored as given.
            Value = TheValue;
        }

    }
}
