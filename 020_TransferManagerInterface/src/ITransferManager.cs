using System;
using System.Collections.Generic;

namespace TransferManagerInterface {
    /// <summary>
    /// All per-target operations are keyed by the target name passed to Connect, so a name must
    /// identify one connection.
    /// </summary>
    public interface ITransferManager {
      
        /// <summary>
        /// Occurs when the downloaded files count change (supported on ftp and usb).
        /// </summary>
        event EventHandler<DownloadProgressEventArgs> DownloadProgressEvent;

        /// <summary>
        /// Occurs when the connection is lost.
        /// </summary>
        event EventHandler<TargetEventArgs> ConnectionLostEvent;

        /// <summary>
        /// Occurs when the client is disconnected from THE Server.
        /// </summary>
        event EventHandler<TargetEventArgs> ClientDisconnectedEvent;

        /// <summary>
        /// Occurs when a file transfer between the novipro and a target is started (Download or Upload).
        /// </summary>
        event EventHandler<TargetEventArgs> TransferStartedEvent;

        /// <summary>
        /// Occurs when an error has occurred during the transfer.
        /// </summary>
        event EventHandler<TransferErrorEventArgs> TransferErrorEvent;

        /// <summary>
        /// Occurs when the transfer is completed.
        /// </summary>
        event EventHandler<TargetEventArgs> TransferEndedEvent;

        /// <summary>
        /// Occurs when error related to the Usb or the ethernet connection occurs (supported on ftp and usb).
        /// </summary>
        event EventHandler<SocketErrorEventArgs> SocketErrorEvent;

        /// <summary>
        /// Occurs when the deployment is started.
        /// </summary>
        event EventHandler<DeploymentStartedEventArgs> DeploymentStartedEvent;

        /// <summary>
        /// Occurs when the deployment is ended and if any error occurs during this process (Target longest reboot).
        /// </summary>
        event EventHandler<DeploymentEndedEventArgs> DeploymentEndedEvent;

        /// <summary>
        /// Occurs when the Target requests an OS update
        /// </summary>
        event EventHandler<TargetEventArgs> RequestUpdateSystemEvent;

        /// <summary>
        /// Initializes the Transfer manager.
        /// </summary>
        void Initialize(List<string> args);

        /// <summary>
        /// Connects to the targeted terminal through ethernet or through USB connection.
        /// </summary>
        /// <param name="information">Informations about the target.</param>
        /// <param name="isInstall">Informs that the operation is an installation (true) or an export (false).</param>
        CommunicationStatus Connect(ConnectionInformation information, bool isInstall);

        /// <summary>
        /// Disconnects the Ethernet or Usb communication with a target.
        /// </summary>
        bool Disconnect(string targetName);

        /// <summary>
        /// Checks the Target OS version.
        /// </summary>
        CommunicationInformation CheckSystemVersion(string targetName);

        /// <summary>
        /// Checks if the project currently loaded in the Target is protected by passwords.
        /// </summary>
        CommunicationStatus CheckProjectProtection(string targetName);

        /// <summary>
        /// Sends an order to export the Target runtime datas (link to Routing or FolderRedirection) to the local machine (Novipro).
        /// Supported on ftp and usb.
        /// </summary>
        List<CommunicationInformation> ExportRuntimeData(string targetName);

        /// <summary>
        /// Returns one entry per checked item; updateSystem selects whether the target OS is also
        /// prepared for the update.
        /// </summary>
        List<CommunicationInformation> PrepareUpdate(string targetName, bool updateSystem);

        /// <summary>
        /// Sends an order to remove the passwords on the Target.
        /// </summary>
        /// <param name="loginName">Novipro login user name.</param>
        /// <param name="password">Novipro login password.</param>
        CommunicationStatus UnprotectTarget(string loginName, string password, bool logOnRequired, string brandName, string targetName);

        /// <summary>
        /// Deploys the new project on the target.
        /// </summary>
        bool Update(string targetName, string owner, string appPath, List<KeyValuePair<RuntimeData, TransferAction>> actions);

        /// <summary>
        /// Reports whether the named target currently has an open connection.
        /// </summary>
        bool IsConnected(string targetName);

        string GetIdentification(string targetName);

        string GetState(string targetName);

        /// <summary>
        /// Stops a transfer in progress on the named target.
        /// </summary>
        bool CancelDownload(string targetName);

        /// <summary>
        /// Online mode is paired with StopOnlineMode for the same target.
        /// </summary>
        bool StartOnlineMode(string targetName);

        bool StopOnlineMode(string targetName);

        /// <summary>
        /// Raises any pending transfer events; callers poll this to receive them.
        /// </summary>
        void CheckEvents();

        /// <summary>
        /// Frees all connections and resources held by the manager; call it last.
        /// </summary>
        void Release();

        /// <summary>
        /// Compares the user management data on the target with the local data.
        /// </summary>
        SecurityVersions CheckSecurityVersion(string targetName);

        /// <summary>
        /// Each dictionary holds the settings of one network entry.
        /// </summary>
        bool CreateNetworkSettingsFile(List<Dictionary<string, object>> settingsList);

        /// <summary>
        /// Returns indexes of settings that differ between the file and the target.
        /// </summary>
        IList<int> CompareNetworkSettingsFile(string targetName);
    }
}
