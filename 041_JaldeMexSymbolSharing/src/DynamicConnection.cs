using System;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A connection between a source and the SymbolSharing engine for a non file-based source
    /// </summary>
    /// <seealso cref="T:JaldeMex.SymbolSharing.ConnectionBase" />
    public class DynamicConnection : ConnectionBase
    {


        /// <summary>
        /// Non file based, so no file watcher is involved and existence cannot be checked on disk.
        /// </summary>
        public DynamicConnection(SymbolsFormatAccess WhishedAccess)
            : base(WhishedAccess)
        {
            _IsFileBased = false;
        }



        /// <summary>
        /// Validate if sources exists, (does not validate IO Error)
        /// </summary>
        /// <returns>True id TRUE if source exists, FALSE if source does not exist
        /// EXIST ALWAYS RETURN FALSE FOR THIS KIND OF SOURCE
        /// </returns>
        public override bool Exist()
        {
            // Returns false whatever the source state, so callers cannot use this to detect a
            // dynamic source.
            return false;
        }

        public void ConnectionMightBeLost()
        {
            base.ConnectionMightBeLost();

            // Lets a subclass try to restore the source after the base has marked the connection
            // as possibly lost.
            OnQueryRestoreConnection();
        }


        public void NotifySourceHasBeenRecovered()
        {
            TryRecoverConnection();
        }


        #region IO processes

        protected override void WhenAuthenticationRequested()
        {
        }

        protected override void WhenAuthenticationNotRequested()
        {
        }

        protected override void WhenAuthenticationSuccess()
        {
        }

        protected override void WhenAuthenticationFailed()
        {
        }


        protected virtual void OnQueryRestoreConnection()
        {
            // nothing by default
        }

        protected void InvalidateIdentifierName()
        {
            ResetIdentifierName();
        }

        #endregion

        protected override void WhenValidating(SourceValidateConnectionStatus Result)
        {
            switch (Result)
            {
                // -------------------------
                // Cannot connect to source
                // -------------------------
                case SourceValidateConnectionStatus.SourceNotFound:
                    // Update transition / status
                    // source lost connection for some factors
                    // starts supervision /recovery
                    if (Status.Equals(ConnectionStatus.Connected) || Status.Equals(ConnectionStatus.Disconnected))
                    {
                        Status = ConnectionStatus.Disconnected;
                    }
                    else
                    {
                        Status = ConnectionStatus.ConnectionError;
                    }
                    break;
                case SourceValidateConnectionStatus.SourceAccessDenied:
                    Status = ConnectionStatus.ConnectionError;
                    break;
                // -------------------------
                // Cannot connect to source container
                // -------------------------      
                case SourceValidateConnectionStatus.ContainerNotFound:
                    // The source is OK, but the plugin didn't find the container
                    Status = ConnectionStatus.ConnectionError;
                    break;
                case SourceValidateConnectionStatus.SourceBadFormat:
                    Status = ConnectionStatus.BadFormat;
                    break;
                case SourceValidateConnectionStatus.SourceNotValidated:
                    Status = ConnectionStatus.ConnectionError;
                    break;
                case SourceValidateConnectionStatus.SourceReadError:
                    // Test read error, but source exists
                    Status = ConnectionStatus.Connected;
                    break;
                case SourceValidateConnectionStatus.Valid:
                    Status = ConnectionStatus.Connected;
                    break;
                case SourceValidateConnectionStatus.SystemError:
                    Status = ConnectionStatus.ConnectionSystemError;
                    break;
                case SourceValidateConnectionStatus.AuthenticationRequiredAndPending:
                    Status = ConnectionStatus.AuthenticationRequested;
                    break;
            }
        }

        protected override void WhenIdentifierSet()
        {
            // A null or empty identifier resets the connection instead of marking it identified.
            if (string.IsNullOrEmpty(IdentifierName))
            {
                EvaluateState(ConnectionManagementTransition.Reset);
            }
            else
            {
                EvaluateState(ConnectionManagementTransition.IdentifierSet);
            }
        }

        protected override void WhenConnectionParametersListChanged(ConnectionParameter Sender)
        {
            base.WhenConnectionParametersListChanged(Sender);

        }

        protected override void WhenConnectionParameterValueChanged(ConnectionParameter Sender)
        {
            base.WhenConnectionParameterValueChanged(Sender);

            // since the connection id is chosen by user, it becomes the identifier name
            if(Sender.IsConnectionIdentifier)
            {
                IdentifierName = Sender.Value;
            }

        }




        #region Destructor

        ~DynamicConnection()
        {
            // Guards against disposing twice when Dispose has already run before finalization.
            if (_Disposed == false)
            {
                Dispose();
            }
        }

        #endregion


    }
}
