/*
 * Defines the connection's password parameter: it has an empty default, starts optional, has the
 * type "PasswordString" and is flagged as affecting connection status. Its two properties pass
 * straight through to the base flags, so the connection can toggle them.
 */
using System;

namespace JaldeMex.SymbolSharing.SMBPFormat
{
    class SMBPPasswordParameter : ConnectionParameter
   
    {
        internal SMBPPasswordParameter(string WithName,string WithLabel)
        {
            Name = WithName;
            Label = WithLabel;
            DefaultValue = "";
            Mandatory = false;
            Type = "PasswordString";
            _ImpactConnectionStatus = true;   // -- status relevant for connection --            
            
        }

        internal bool Mandatory
        {
            get
            {
                return base.Mandatory;
            }
            set
            {
                base.Mandatory = value;
            }
        }

        internal bool ParameterValueInError
        {
            get
            {
                return base.ParameterValueInError;
            }
            set
            {
                base.ParameterValueInError = value;
            }
        }

        /// <summary>
        /// Null or empty values pass, and a 32-character password is accepted, while one of 33
        /// characters throws NotSupportedException.
        /// </summary>
        protected override void WhenValueSet()
        {
            // -- check password length --
            if ((string.IsNullOrEmpty(Value) == false) &&
                (Value.Length > 32))
                // -- error : password too long --
                throw new NotSupportedException("Password maximum length is 32 characters");

        }

    }
}
