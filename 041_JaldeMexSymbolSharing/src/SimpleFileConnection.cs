/*
 * Ties the engine to a source that is one file, whose path is held in IdentifierName. Both
 * constructors mark the connection as file-based and ask for a file watcher, and the path
 * constructor also sets the identifier. Connect completes in the same call. Validation results
 * become state-machine transitions through EvaluateState. Equality and hashing match connections
 * by path and direction.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A connection between a source and the SymbolSharing engine for a file-based source
    /// </summary>
    /// <seealso cref="T:JaldeMex.SymbolSharing.ConnectionBase" />
    public class SimpleFileConnection : ConnectionBase
    {
        #region Constructors




        public SimpleFileConnection(SymbolsFormatAccess WithDirection)
            : base(WithDirection)
        {
            _IsFileBased = true;
            _RequireFileWatcher = true;
        }

        public SimpleFileConnection(string TheFileName, SymbolsFormatAccess WithDirection)
            : base(WithDirection)
        {
            // Null and empty paths raise different exception types; a whitespace-only path passes
            // both checks.
            if (TheFileName == null)
            {
                throw new ArgumentNullException("TheFileName", "TheFileName cannot be null!");
            }

            if (TheFileName == string.Empty)
            {
                throw new ArgumentException("TheFileName cannot be empty String!", "TheFileName");
            }

            _IsFileBased = true;
            _RequireFileWatcher = true;
            IdentifierName = TheFileName;
        }

        #endregion

        /// <summary>
        /// Return TRUE if the file exists
        /// </summary>
        public override bool Exist()
        {
            // A system error returns false without touching the disk, so a prior failure is
            // reported as a missing file.
            if (Status == ConnectionStatus.ConnectionSystemError)
            {
                return false;
            }

            // File.Exists returns false rather than throwing for a null, invalid or inaccessible
            // path.
            return File.Exists(IdentifierName);
        }

        public override void Connect()
        {
            // In case of File Based Connection
            // Do not wait completion of operation Validation, since this operation is cheap
            // and can be done synchronously

            base.Connect();

            // This call follows base.Connect on the same thread, so Connect returns only after the
            // completion step has run.
            CompleteConnectionProcess();
        }

        public override bool Equals(object Obj)
        {
            if (Obj == null)
            {
                return false;
            }

            // The as-cast also accepts subclasses, so an UnmonitoredFileConnection can equal a
            // SimpleFileConnection with the same identifier, direction and parameters.
            SimpleFileConnection OtherConnection = Obj as SimpleFileConnection;

            if (OtherConnection != null)
            {
                return Equals(OtherConnection);
            }

            return false;
        }


        public bool Equals(SimpleFileConnection OtherSimpleFileConnection)
        {
            if (OtherSimpleFileConnection == null)
            {
                return false;
            }

            return IdentifierName.Equals(OtherSimpleFileConnection.IdentifierName) &&
                Direction == OtherSimpleFileConnection.Direction &&
                Parameters == OtherSimpleFileConnection.Parameters;
        }

        /// <summary>
        /// The hash is built from the identifier and direction, so equal connections hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // Parameters is left out of the hash, so connections differing only by parameters
            // share a hash but still compare unequal. A null identifier contributes 0, which
            // leaves just the direction's hash.
            return (IdentifierName == null ? 0 : IdentifierName.GetHashCode()) ^ Direction.GetHashCode();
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
            // A subclass that supports authentication must override this method and
            // WhenAuthenticationFailed without calling base, because the base versions always
            // throw.
            throw new InvalidOperationException("WhenAuthenticationSuccess must be overriden by inherited class");
        }

        protected override void WhenAuthenticationFailed()
        {
            throw  new InvalidOperationException("WhenAuthenticationFailed must be overriden by inherited class");
        }

        #endregion


        protected override void WhenValidating(SourceValidateConnectionStatus Result)
        {
            // There is no default branch, so a result not listed leaves the state machine
            // untouched. Only Valid leads to ConnectionEstablished. Read, format and container
            // failures all count as errors, unlike DynamicConnection, which treats a read error as
            // connected.
            switch (Result)
            {
                // -------------------------
                // Cannot connect to source
                // -------------------------
                case SourceValidateConnectionStatus.SourceNotFound:
                    // A missing file gets its own transition, separate from the generic error used
                    // for the other failures.
                    EvaluateState(ConnectionManagementTransition.SourceNotFound);
                    break;
                case SourceValidateConnectionStatus.SourceAccessDenied:
                    EvaluateState(ConnectionManagementTransition.ConnectionInError);
                    break;
                case SourceValidateConnectionStatus.SourceNotValidated:
                    EvaluateState(ConnectionManagementTransition.ConnectionInError);
                    break;
                case SourceValidateConnectionStatus.SourceBadFormat:
                case SourceValidateConnectionStatus.SourceReadError:
                case SourceValidateConnectionStatus.ContainerNotFound:
                    EvaluateState(ConnectionManagementTransition.ConnectionInError);
                    break;
                case SourceValidateConnectionStatus.SystemError:
                    EvaluateState(ConnectionManagementTransition.ConnectionInError);
                    break;
                case SourceValidateConnectionStatus.Valid:
                    EvaluateState(ConnectionManagementTransition.ConnectionEstablished);
                    break;
                case SourceValidateConnectionStatus.AuthenticationRequiredAndPending:
                    EvaluateState(ConnectionManagementTransition.AuthenticationPending);
                    break;
            }
        }

        protected override void WhenIdentifierSet()
        {
            // on construction the Identifier is set, so we know this connection is ready to be used
            if (string.IsNullOrEmpty(IdentifierName))
            {
                // A null or empty path resets the state machine; any other value moves it on with
                // IdentifierSet.
                EvaluateState(ConnectionManagementTransition.Reset);
            }
            else
            {
                EvaluateState(ConnectionManagementTransition.IdentifierSet);
            }

        }


        #region Destructor

        ~SimpleFileConnection()
        {
            // Runs on the finalizer thread when the object is collected and hands cleanup to
            // Dispose.
            Dispose();
        }

        #endregion

    }
}
