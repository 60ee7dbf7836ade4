/*
 * Wraps a file connection around a single password parameter and keeps that parameter's mandatory
 * and error flags in step with the authentication events raised by the base class. The constructor
 * creates the password with a label taken from the module and adds it to Parameters, and every
 * handler below reads it back as Parameters[0]. A failed authentication marks the password in
 * error and then re-evaluates the connection state.
 */
using System.IO;

namespace JaldeMex.SymbolSharing.SMBPFormat
{
    public class SMBPFileConnection : SimpleFileConnection
    {
        public SMBPFileConnection(SymbolsFormatAccess WhishedAccess,ModuleCommonBase TheModule) :
               base(WhishedAccess)
        { 
            string PasswordLabel = TheModule.GetLabel("Password");

            // The connection starts with authentication not requested, which matches the password
            // being created as optional.
            _ManageAuthentication = ConnectionAuthenticationKind.ConnectionAuthenticationNotRequested;
            // -- add parameters --------------------
            SMBPPasswordParameter pass_param = new SMBPPasswordParameter("Password", PasswordLabel);
            this.Parameters.Add(pass_param);

        }

        public string ConnectionLinkName
        {
            get
            {
                if (string.IsNullOrEmpty(IdentifierName))
                {                    
                    // -- default --
                    return "Unknown";
                }
                // Strips the directory and the extension, so "C:\data\lib.smbp" gives "lib".
                return System.IO.Path.GetFileNameWithoutExtension(IdentifierName);
            }
        }

        // Authentication management
        protected override void WhenAuthenticationRequested()
        {
            // -- switch to authentication connection process --
            this._ManageAuthentication = ConnectionAuthenticationKind.ConnectionAuthenticationIsManaged;
            // -- mandatory password --
            (Parameters[0] as SMBPPasswordParameter).Mandatory = true;
        }

        protected override void WhenAuthenticationNotRequested()
        {
            // Clears any earlier error mark as well as the mandatory flag.
            this._ManageAuthentication = ConnectionAuthenticationKind.ConnectionAuthenticationNotRequested;
            // -- non-mandatory password --
            (Parameters[0] as SMBPPasswordParameter).Mandatory = false;
            (Parameters[0] as SMBPPasswordParameter).ParameterValueInError = false;
        }

        protected override void WhenAuthenticationSuccess()
        {
            // -- success --
            (Parameters[0] as SMBPPasswordParameter).ParameterValueInError = false;
        }

        /// <summary>
        /// The password is flagged in error before EvaluateState runs, so the state evaluation sees
        /// it already marked.
        /// </summary>
        protected override void WhenAuthenticationFailed()
        {
            // -- improper password during authentication, password to fix --
            (Parameters[0] as SMBPPasswordParameter).ParameterValueInError = true;
            // -- status EVALUATION --
            EvaluateState(ConnectionManagementTransition.Transition13);

        }
    }
}
