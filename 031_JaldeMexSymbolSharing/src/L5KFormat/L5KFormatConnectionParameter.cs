/*
 * Builds an optional, inbound connection parameter with a given name and type; its default is the
 * maximum supported version as text, and SetValue lets code in this assembly assign its value.
 */
using System;

namespace JaldeMex.SymbolSharing.L5KFormat
{
    internal class L5KFormatConnectionParameter : ConnectionParameter
    {
        internal L5KFormatConnectionParameter(string WithName, string WithType)
            : base()
        {
            Name = WithName;
            DefaultValue = ModuleCommonBase.MaximumSupportedVersion.ToString();
            Mandatory = false;
            Type = WithType;
            Direction = ParameterDirection.In;
        }

        internal void SetValue(string TheValue)
        {
            this.Value = TheValue;
        }

    }
}
