/*
 * Builds a file-based symbol connection around a STEP 7 project opened through AGL4Sym. It keeps a
 * project handle in which -1 means no project is open. The constructor needs the attached module
 * to already hold an API connection. If it does not, the constructor logs an error and declares a
 * system error. If it does and the module allows it, the constructor adds a notation parameter.
 * Disconnect and disposal close any open handle.
 */
namespace JaldeMex.SymbolSharing.STEP7Format
{
    using System.IO;


    using Accon.Symbolik;
    
    public class STEP7FormatFileConnection : SimpleFileConnection
	{
        private bool _ConnectionToAPIEstablished;
        public string ConnectionLinkName 
        { 
            get
            {
                // Precedence: an empty identifier gives "Unknown", then a non-blank user project
                // name, otherwise the file name without extension, e.g. "C:\P\Plant.s7p" gives
                // "Plant".
                if (string.IsNullOrEmpty(IdentifierName)) return "Unknown";
                if (!string.IsNullOrWhiteSpace(_UserProjectName)) return _UserProjectName;
                return Path.GetFileNameWithoutExtension(IdentifierName);
            } 
        }

        private Module _AttachedToModule;
        public bool ConnectionToAPIEstablished { get { return _ConnectionToAPIEstablished; } }

        public STEP7FormatFileConnection(SymbolsFormatAccess WhishedAccess, Module TheModule) : base(WhishedAccess)
        {
            _ProjectHandle = -1;
            _UserProjectName = string.Empty;

            _AttachedToModule = TheModule;

            if (_AttachedToModule.ConnectionToAPIEstablished)
            {
                _ConnectionToAPIEstablished = true;
                if (TheModule.AddressInIECAsParameter)
                {
                    STEP7ConnectionParameter PID = new STEP7ConnectionParameter("Notation", "Selection", TheModule);
                    Parameters.Add(PID);
                }
            }
            else
            {
				JaldeMex.SymbolSharing.Logging.LogHelper.Error("Siemens Step7 Connection creation exception ");
                DeclareConnectionSystemError(true);
            }
        }

        private int _ProjectHandle;
        public int ProjectHandle { get { return _ProjectHandle; } }

        public bool TryOpenProject()
        {
            // Reopening first releases any handle already held, so only one project is open per
            // connection.
            if (_ProjectHandle != -1) CloseProject();
            // OpenProject writes the new handle through ref, and a return code of 0 counts as
            // success.
            return AGL4Sym.OpenProject(IdentifierName, ref _ProjectHandle) == 0;
        }

        public bool CloseProject()
        {
            if (_ProjectHandle == -1) return false;
            int Error = AGL4Sym.CloseProject(_ProjectHandle);
            // The handle is reset to -1 even when closing reports an error, so later calls won't
            // try to close it again.
            _ProjectHandle = -1;
            return Error == 0;
        }

        protected override void WhenIdentifierSet()
        {
            // While connected to the source, identifier changes skip the base handling, which
            // leaves the open project untouched.
            if(Status != ConnectionStatus.ConnectedToSource) base.WhenIdentifierSet();
        }


        private string _UserProjectName;

        public override void Connect()
        {
            base.Connect();
        }

        public override void Disconnect()
        {
            // The project is closed only in the SourceConnected state; base.Disconnect runs in
            // every case.
            if (_InternalState == ConnectionManagementState.SourceConnected && _ProjectHandle != -1) 
            {
                CloseProject();
            }
            base.Disconnect();
        }
        protected override void WhenDisposing()
        {
            if(_ProjectHandle != -1)
            {
                CloseProject();
            }
            base.WhenDisposing();
        }
    }
}
