/*
 * Wraps a file-based symbol connection around a TIA Portal project opened through the AGLink AGL4
 * symbolic API. The constructor takes its API availability from the attached module. Without it,
 * the connection is put into a system error state and its HMI filter parameter is marked private.
 * TryOpenProject loads the project named by IdentifierName into a native handle, and CloseProject
 * frees it. Disconnect, disposal and ResetProject all work through these two methods, so at most
 * one handle is held at a time.
 */
using System;
using Accon.AGLink.AGL4;
using JaldeMex.SymbolSharing.Logging;
using JaldeMex.SymbolSharing;
using System.IO;

namespace JaldeMex.SymbolSharing.TIAPortal
{
    public sealed class TIAPortalFileConnection : SimpleFileConnection
    {
        public TIAPortalFileConnection(SymbolsFormatAccess WhishedAccess,Module TheModule):base(WhishedAccess)
        {
            _ProjectHandle = IntPtr.Zero;
            _UserProjectName = string.Empty;
            _AttachedToModule = TheModule;
            // When the module has no API connection, the status is forced to SystemError and the
            // state machine is notified, which later makes WhenIdentifierSet skip its base
            // handling.
            if(_AttachedToModule.ConnectionToAPIEstablished == true)
            {
                _ConnectionToAPIEstablished = true;
            }
            else
            {
                LogHelper.Error("Siemens TIAPortal Connection creation exception ");
                this.Status = ConnectionStatus.SystemError;
                this.DeclareConnectionSystemError(true);
                EvaluateState(ConnectionManagementTransition.SystemErrorDetected);
            }
            string Label = TheModule.GetLabel("OnlyHMIVariables");
            // The filter defaults to false and is private exactly when the API connection is
            // missing.
            YesNoParameter HMIOnlyFilter = new YesNoParameter("OnlyHMIVariables", Label, "false", !_ConnectionToAPIEstablished);
            this.Parameters.Add(HMIOnlyFilter);
        }
        private Boolean _ConnectionToAPIEstablished;
        private IntPtr _ProjectHandle;
        private Module _AttachedToModule;
        private String _UserProjectName;
        public string ConnectionLinkName
        {
            get 
            {
                if (String.IsNullOrEmpty(this.IdentifierName))
                {
                    // Case of a partial configuration of the connection
                    return "Unknown";
                }
                else if (!String.IsNullOrWhiteSpace(_UserProjectName))
                {
                    // This is a Project
                    // Provide the name of the project
                    return _UserProjectName;
                }
                else
                {
                    // For an IdentifierName of C:\Data\Line1.zap this yields Line1.
                    return System.IO.Path.GetFileNameWithoutExtension( this.IdentifierName );
                }
            }
        }
        public bool ConnectionToAPIEstablished
        {
            get { return _ConnectionToAPIEstablished; }
        }
        public IntPtr ProjectHandle
        {
            get { return _ProjectHandle; }
        }
        public bool TryOpenProject()
        {
            // try to close previously opened project
            if (_ProjectHandle != IntPtr.Zero)
            {
                // Freeing the previous handle first means that overwriting _ProjectHandle through
                // the out argument never leaves an earlier project open.
                CloseProject();
            }
            int err = AGL4.Symbolic_LoadTIAProjectSymbols(IdentifierName, out _ProjectHandle, true);
            // A nonzero return code means failure; its text from GetErrorMsg is logged together
            // with the project path.
            if (err != 0)
            {
                String LoadErrorText = "";
                AGL4.GetErrorMsg(err, out LoadErrorText);
                LoadErrorText = "Error while opening " + IdentifierName + " :" + LoadErrorText;
                LogHelper.Error(LoadErrorText);
                return false;
            }
            return true;
        }
        public bool CloseProject()
        {
            if (_ProjectHandle == IntPtr.Zero)
            {
                return false;
            }
            int err = AGL4.Symbolic_FreeHandle(_ProjectHandle);
            // The handle is cleared even if freeing failed, so it is never freed twice; the result
            // only reports whether the free call returned zero.
            _ProjectHandle = IntPtr.Zero;
            return err == 0;
        }
        protected override void WhenIdentifierSet()
        {
            // Base identifier handling is skipped while the connection is in SystemError, as
            // happens when the module lacked an API connection.
            if (this.Status != ConnectionStatus.SystemError)
            {
                base.WhenIdentifierSet();
            }
        }
        public override void Connect()
        {
            base.Connect();
        }
        /// <summary>
        /// Close the active project if any
        /// </summary>
        public override void Disconnect()
        {
            // The project is closed only when the state machine is idle and waiting for a new
            // request; in other states the handle stays open.
            if (this._InternalState == ConnectionManagementState.WaitingForNewRequest &&
                _ProjectHandle != IntPtr.Zero)
            {
                this.CloseProject();
            }
            base.Disconnect();
        }
        protected override void WhenDisposing()
        {
            if (_ProjectHandle != IntPtr.Zero)
            {
                // Any native handle is freed before base disposal runs.
                this.CloseProject();
            }
            base.WhenDisposing();
        }
        internal Boolean ResetProject()
        {
            // Reopening goes through TryOpenProject, which closes the current handle before
            // loading the project again.
            return this.TryOpenProject();
        }
    }
}
