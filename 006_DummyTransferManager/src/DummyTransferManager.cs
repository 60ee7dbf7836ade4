/*
 * Implements ITransferManager without talking to any device: it answers each call with a fixed
 * status, picked by simple checks on the string arguments. An in-memory set of target names is the
 * only shared state. Connect adds names to it, Disconnect removes them and IsConnected reads it,
 * so only a prior Connect makes IsConnected return true. Every interface event is forwarded to a
 * private event, and CheckEvents raises all subscribed ones at once with placeholder arguments.
 * Most other methods return false, null or a failure status for a null or empty target name, and a
 * success value otherwise.
 */
using System;
using System.Collections.Generic;
using TransferManagerInterface;

namespace DummyTransferManager
{
    public class DummyTransferManager : ITransferManager
    {
        /// <summary>
        /// Used as a set of target names. Connect adds every key with a null value, so only the
        /// keys carry meaning.
        /// </summary>
        private Dictionary<string, object> _dictConnectedTargets;

        /// <summary>
        /// Each event is implemented explicitly and stores handlers on a private backing event.
        /// Subscribers can only reach it through an ITransferManager reference, while the class
        /// raises the private event directly.
        /// </summary>
        event EventHandler<DownloadProgressEventArgs> TransferManagerInterface.ITransferManager.DownloadProgressEvent
        {
            add { DPE += value; }
            remove { DPE -= value; }
        }

        private event EventHandler<DownloadProgressEventArgs> DPE;

        event EventHandler<TargetEventArgs> TransferManagerInterface.ITransferManager.ConnectionLostEvent
        {
            add { CLE += value; }
            remove { CLE -= value; }
        }

        private event EventHandler<TargetEventArgs> CLE;

        event EventHandler<TargetEventArgs> TransferManagerInterface.ITransferManager.ClientDisconnectedEvent
        {
            add { CDE += value; }
            remove { CDE -= value; }
        }

        private event EventHandler<TargetEventArgs> CDE;

        event EventHandler<TargetEventArgs> TransferManagerInterface.ITransferManager.TransferStartedEvent
        {
            add { TSE += value; }
            remove { TSE -= value; }
        }

        private event EventHandler<TargetEventArgs> TSE;

        event EventHandler<TargetEventArgs> TransferManagerInterface.ITransferManager.TransferEndedEvent
        {
            add { TEE += value; }
            remove { TEE -= value; }
        }

        private event EventHandler<TargetEventArgs> TEE;

        event EventHandler<SocketErrorEventArgs> TransferManagerInterface.ITransferManager.SocketErrorEvent
        {
            add { SEE += value; }
            remove { SEE -= value; }
        }

        private event EventHandler<SocketErrorEventArgs> SEE;

        event EventHandler<TransferErrorEventArgs> TransferManagerInterface.ITransferManager.TransferErrorEvent
        {
            add { TErE += value; }
            remove { TErE -= value; }
        }

        private event EventHandler<TransferErrorEventArgs> TErE;

        event EventHandler<DeploymentStartedEventArgs> TransferManagerInterface.ITransferManager.DeploymentStartedEvent
        {
            add { DSE += value; }
            remove { DSE -= value; }
        }

        private event EventHandler<DeploymentStartedEventArgs> DSE;

        event EventHandler<DeploymentEndedEventArgs> TransferManagerInterface.ITransferManager.DeploymentEndedEvent
        {
            add { DEE += value; }
            remove { DEE -= value; }
        }

        private event EventHandler<DeploymentEndedEventArgs> DEE;

        event EventHandler<TargetEventArgs> TransferManagerInterface.ITransferManager.RequestUpdateSystemEvent
        {
            add { RUSE += value; }
            remove { RUSE -= value; }
        }

        private event EventHandler<TargetEventArgs> RUSE;

        public DummyTransferManager()
        {
            _dictConnectedTargets = new Dictionary<string, object>();
        }

        /// <summary>
        /// Each delegate is copied to a local before its null check. A handler removed between the
        /// check and the call then cannot turn the invocation into a null call. Events fire in this
        /// fixed order, one pass per call, each with constant arguments such as progress 100 and
        /// empty target names.
        /// </summary>
        private void OnEvent()
        {
            var progressEvent = DPE;
            var connectionLostEvent = CLE;
            var clientDisconnectedEvent = CDE;
            var transferEndedEvent = TEE;
            var transferStartedEvent = TSE;
            var socketErrorEvent = SEE;
            var transferErrorEvent = TErE;
            var deploymentStartedEvent = DSE;
            var deploymentEndedEvent = DEE;
            var requestUpdateSystemEvent = RUSE;

            if (progressEvent != null)
                progressEvent(this, new DownloadProgressEventArgs(100));

            if (connectionLostEvent != null)
                connectionLostEvent(this, new TargetEventArgs(""));

            if (clientDisconnectedEvent != null)
                clientDisconnectedEvent(this, new TargetEventArgs(""));

            if (transferEndedEvent != null)
                transferEndedEvent(this, new TargetEventArgs(""));

            if (transferStartedEvent != null)
                transferStartedEvent(this, new TargetEventArgs(""));

            if (socketErrorEvent != null)
                socketErrorEvent(this, new SocketErrorEventArgs(""));

            if (transferErrorEvent != null)
                transferErrorEvent(this, new TransferErrorEventArgs("", "", ""));

            if (deploymentStartedEvent != null)
                deploymentStartedEvent(this, new DeploymentStartedEventArgs("", 60));

            if (deploymentEndedEvent != null)
                deploymentEndedEvent(this, new DeploymentEndedEventArgs(""));

            if (requestUpdateSystemEvent != null)
                requestUpdateSystemEvent(this, new TargetEventArgs(""));
        }

        public void Initialize(List<string> args)
        {
        }

        public CommunicationStatus Connect(ConnectionInformation information, bool isInstall)
        {
            if (string.IsNullOrEmpty(information.TargetName))
                return CommunicationStatus.TargetFound;
            if (string.IsNullOrEmpty(information.Ip))
                return CommunicationStatus.TargetFound;
            if (string.Compare(information.Ip, "0.0.0.0") == 0)
                return CommunicationStatus.TargetFound;

            // The name is registered here, before the project checks below. So a later failure
            // status still leaves the target connected. For example, ProjectID "bad" returns
            // WrongProject, yet IsConnected then returns true and a second Connect returns
            // AlreadyConnected.
            if (_dictConnectedTargets.ContainsKey(information.TargetName))
                return CommunicationStatus.AlreadyConnected;
            else
                _dictConnectedTargets.Add(information.TargetName, null);

            if (string.IsNullOrEmpty(information.ProjectID))
                return CommunicationStatus.FileNotFound;
            if (string.Compare(information.ProjectID, "bad") == 0)
                return CommunicationStatus.WrongProject;
            // A ModelId of zero is the only value treated as undetected. Any non-zero id passes.
            if (information.ModelId == 0)
                return CommunicationStatus.MachineIDNotDetected;
            if (string.IsNullOrEmpty(information.GetDateStringFormat()))
                return CommunicationStatus.BadConfiguration;
            if (string.IsNullOrEmpty(information.Brand))
                return CommunicationStatus.CouldNotCreateTarget;
            if (string.IsNullOrEmpty(information.ProjectVersion))
                return CommunicationStatus.Connected;
            return CommunicationStatus.Connected;

        }

        /// <summary>
        /// Returns true only when the name was in the set and has been removed. An empty, null or
        /// unknown name returns false, so a second Disconnect after one Connect also fails.
        /// </summary>
        public bool Disconnect(string targetName)
        {
            if (string.IsNullOrEmpty(targetName))
                return false;
           
                if (_dictConnectedTargets.ContainsKey(targetName))
                    _dictConnectedTargets.Remove(targetName);
                else
                    return false;

            return true;
        }

        /// <summary>
        /// Does not consult the connected set; only emptiness of the name chooses the status, and
        /// the second constructor argument is always null.
        /// </summary>
        public CommunicationInformation CheckSystemVersion(string targetName)
        {
            if (string.IsNullOrEmpty(targetName))
                return new CommunicationInformation(CommunicationStatus.AlreadyConnected, null);

            return new CommunicationInformation(CommunicationStatus.Connected, null);
        }

        /// <summary>
        /// Always returns a list with exactly one entry; updateSystem is not read.
        /// </summary>
        public List<CommunicationInformation> PrepareUpdate(string targetName, bool updateSystem)
        {
            List<CommunicationInformation> infoList = new List<CommunicationInformation>();
            if (string.IsNullOrEmpty(targetName))
                infoList.Add(new CommunicationInformation(CommunicationStatus.AlreadyConnected, null));
            else
                infoList.Add(new CommunicationInformation(CommunicationStatus.Connected, null));

            return infoList;
        }

        /// <summary>
        /// Like PrepareUpdate, yields a single-entry list, but an empty name maps to
        /// NoRuntimeDataOnPlc instead.
        /// </summary>
        public List<CommunicationInformation> ExportRuntimeData(string targetName)
        {
            List<CommunicationInformation> infoList = new List<CommunicationInformation>();
            if (string.IsNullOrEmpty(targetName))
                infoList.Add(new CommunicationInformation(CommunicationStatus.NoRuntimeDataOnPlc, null));
            else
                infoList.Add(new CommunicationInformation(CommunicationStatus.Connected, null));

            return infoList;
        }

        /// <summary>
        /// Only the exact, case-sensitive name "big" reports NotEnoughMemoryOnPlc;
        /// applicationFolder is not used.
        /// </summary>
        public CommunicationStatus CheckProjectSize(string targetName, string applicationFolder)
        {
            if (string.IsNullOrEmpty(targetName))
                return CommunicationStatus.AlreadyConnected;
            else if (string.Compare(targetName, "big") == 0)
                return CommunicationStatus.NotEnoughMemoryOnPlc;
            else
                return CommunicationStatus.Connected;
        }

        /// <summary>
        /// string.Compare orders null before the empty string, so a null name does not match here.
        /// It also fails the next check and ends up as Connected. The "protected" match ignores
        /// case, so "PROTECTED" also returns TargetProtected.
        /// </summary>
        public CommunicationStatus CheckProjectProtection(string targetName)
        {
            if (string.Compare(targetName, string.Empty) == 0)
                return CommunicationStatus.AlreadyConnected;
            else if (string.Compare(targetName, "protected", true) == 0)
                return CommunicationStatus.TargetProtected;
            else
                return CommunicationStatus.Connected;
        }

        /// <summary>
        /// Checks run in order: login, then password, then target name, and the first failure wins.
        /// The login is checked only when logOnRequired is true. For example, logOnRequired false,
        /// login "", password "x" and target "t" give Connected. brandName is not read, and null
        /// strings do not compare equal to empty here.
        /// </summary>
        public CommunicationStatus UnprotectTarget(string loginName, string password, bool logOnRequired, string brandName, string targetName)
        {
            if (logOnRequired && string.Compare(loginName, string.Empty) == 0)
                return CommunicationStatus.MissingLogin;
            else if (string.Compare(password, string.Empty) == 0)
                return CommunicationStatus.MissingPassword;
            else if (string.Compare(targetName, string.Empty) == 0)
                return CommunicationStatus.AlreadyConnected;
            else
                return CommunicationStatus.Connected;
        }

        /// <summary>
        /// Only the target name and owner are validated; appPath and actions are not inspected, so
        /// any non-empty pair returns true.
        /// </summary>
        public bool Update(string targetName, string owner, string appPath, List<KeyValuePair<RuntimeData, TransferAction>> actions)
        {
            if (string.IsNullOrEmpty(targetName))
                return false;
            if (string.IsNullOrEmpty(owner))
                return false;

            return true;
        }

        /// <summary>
        /// The only method besides Connect and Disconnect that reads the connected set.
        /// </summary>
        public bool IsConnected(string targetName)
        {
            if (string.IsNullOrEmpty(targetName))
                return false;

            return _dictConnectedTargets.ContainsKey(targetName);
        }

        /// <summary>
        /// Returns null for an invalid name and an empty string for any other. Callers can tell the
        /// two cases apart only by the null.
        /// </summary>
        public string GetIdentification(string targetName)
        {
            if (string.IsNullOrEmpty(targetName))
                return null;

            return "";
        }

        /// <summary>
        /// Same contract as GetIdentification: null for a null or empty name, otherwise an empty
        /// string.
        /// </summary>
        public string GetState(string targetName)
        {
            if (string.IsNullOrEmpty(targetName))
                return null;

            return "";
        }

        /// <summary>
        /// Succeeds for any non-empty name, whether or not the target was connected.
        /// </summary>
        public bool CancelDownload(string targetName)
        {
            if (string.IsNullOrEmpty(targetName))
                return false;

            return true;
        }

        /// <summary>
        /// Like CancelDownload, validates only that the name is non-empty.
        /// </summary>
        public bool StartOnlineMode(string targetName)
        {
            if (string.IsNullOrEmpty(targetName))
                return false;

            return true;
        }

        /// <summary>
        /// Mirrors StartOnlineMode; no online state is tracked between the two.
        /// </summary>
        public bool StopOnlineMode(string targetName)
        {
            if (string.IsNullOrEmpty(targetName))
                return false;

            return true;
        }

        /// <summary>
        /// Raises every subscribed event synchronously on the caller's thread, on each call.
        /// </summary>
        public void CheckEvents()
        {
            OnEvent();
        }

        public void Release()
        { }

        /// <summary>
        /// Returns NotSupported regardless of the target name, including null.
        /// </summary>
        public SecurityVersions CheckSecurityVersion(string targetName)
        {
            return SecurityVersions.NotSupported;
        }

        /// <summary>
        /// The settings list is not read; the result is always true.
        /// </summary>
        public bool CreateNetworkSettingsFile(List<Dictionary<string, object>> settingsList)
        {
            return true;
        }

        /// <summary>
        /// A new empty list is returned on each call, so callers may change it without affecting
        /// later results.
        /// </summary>
        public IList<int> CompareNetworkSettingsFile(string targetName)
        {
            return new List<int>();
        }
    }
}
