using System;

namespace JaldeMex.SymbolSharing.M800Format
{
    /// <summary>
    /// Class that stores our Connection parameters.
    /// </summary>
    class M800FormatConnectionParameter : ConnectionParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="M800FormatConnectionParameter"/> class.
        /// </summary>
        /// <param name="WithName">Name of the paramter.</param>
        /// <param name="WithType">The variable type (supported types are int, bool and string).</param>
        internal M800FormatConnectionParameter(string WithName, string WithType)
        {
            // The default is always the maximum supported version, whatever the parameter's name
            // or type.
            Name = WithName;
            DefaultValue = ModuleCommonBase.MaximumSupportedVersion.ToString();
            Mandatory = false;
            Type = WithType;
            Direction = ParameterDirection.Input;
        }

        internal void SetValue(string TheValue)
        {
            Value = TheValue;
        }
    }
}
