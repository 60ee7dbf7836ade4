/*
 * Implements ITransferManager with ten events plus a set of checks used before a transfer. Each
 * event has its own private delegate field, adds and removes handlers under a lock on the
 * instance, and fires through a matching protected virtual raise_ method. CompareTMLVersions reads
 * a stored version file, CheckTargetModel and CheckCompatibility compare model IDs and run-time
 * versions, and GetFileSystemTmlPath picks a boot directory. Two tables map each RuntimeData kind
 * to its file names and to its keep policy. Dispose(true) and Dispose(false) both end in
 * TransferManagerDefaultDtor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TransferManagerInterface;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

public unsafe partial class TransferManager : ITransferManager, IDisposable
{
    /// <summary>
    /// Backing delegate fields for the ten events below. Each is null until a handler is added.
    /// Each field is replaced rather than changed in place, because Delegate.Combine and
    /// Delegate.Remove return new delegates.
    /// </summary>
    private EventHandler<TargetEventArgs> _transferStartedEvent;
    private EventHandler<DownloadProgressEventArgs> _downloadProgressEvent;
    private EventHandler<TargetEventArgs> _connectionLostEvent;
    private EventHandler<TargetEventArgs> _clientDisconnectedEvent;
    private EventHandler<TargetEventArgs> _transferEndedEvent;
    private EventHandler<SocketErrorEventArgs> _socketErrorEvent;
    private EventHandler<TransferErrorEventArgs> _transferErrorEvent;
    private EventHandler<DeploymentStartedEventArgs> _deploymentStartedEvent;
    private EventHandler<DeploymentEndedEventArgs> _deploymentEndedEvent;
    private EventHandler<TargetEventArgs> _requestUpdateSystemEvent;

    public virtual event EventHandler<TransferManagerInterface.TargetEventArgs> TransferStartedEvent
    {
        // Synchronized on an instance accessor locks this object, so concurrent add and remove
        // calls cannot overwrite each other's update of the field. Every event below repeats this
        // pattern.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _transferStartedEvent = (EventHandler<TargetEventArgs>)Delegate.Combine(_transferStartedEvent, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _transferStartedEvent = (EventHandler<TargetEventArgs>)Delegate.Remove(_transferStartedEvent, value);
        }
    }
    protected virtual void raise_TransferStartedEvent(object sender, TargetEventArgs e)
    {
        // Copying the field into a local first means a handler removed on another thread after the
        // null check cannot leave a null delegate to invoke. Every raise_ method has this shape
        // and runs its handlers synchronously on the caller's thread.
        var handler = this._transferStartedEvent;
        if (handler != null)
            handler(sender, e);
    }
    public virtual event EventHandler<DownloadProgressEventArgs> DownloadProgressEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _downloadProgressEvent = (EventHandler<DownloadProgressEventArgs>)Delegate.Combine(_downloadProgressEvent, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _downloadProgressEvent = (EventHandler<DownloadProgressEventArgs>)Delegate.Remove(_downloadProgressEvent, value);
        }
    }
    protected virtual void raise_DownloadProgressEvent(object sender, DownloadProgressEventArgs e)
    {
        var handler = this._downloadProgressEvent;
        if (handler != null)
            handler(sender, e);
    }
    public virtual event EventHandler<TargetEventArgs> ConnectionLostEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _connectionLostEvent = (EventHandler<TargetEventArgs>)Delegate.Combine(_connectionLostEvent, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _connectionLostEvent = (EventHandler<TargetEventArgs>)Delegate.Remove(_connectionLostEvent, value);
        }
    }
    protected virtual void raise_ConnectionLostEvent(object sender, TargetEventArgs e)
    {
        var handler = this._connectionLostEvent;
        if (handler != null)
            handler(sender, e);
    }
    public virtual event EventHandler<TargetEventArgs> ClientDisconnectedEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _clientDisconnectedEvent = (EventHandler<TargetEventArgs>)Delegate.Combine(_clientDisconnectedEvent, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _clientDisconnectedEvent = (EventHandler<TargetEventArgs>)Delegate.Remove(_clientDisconnectedEvent, value);
        }
    }
    protected virtual void raise_ClientDisconnectedEvent(object sender, TargetEventArgs e)
    {
        var handler = this._clientDisconnectedEvent;
        if (handler != null)
            handler(sender, e);
    }
    public virtual event EventHandler<TargetEventArgs> TransferEndedEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _transferEndedEvent = (EventHandler<TargetEventArgs>)Delegate.Combine(_transferEndedEvent, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _transferEndedEvent = (EventHandler<TargetEventArgs>)Delegate.Remove(_transferEndedEvent, value);
        }
    }
    protected virtual void raise_TransferEndedEvent(object sender, TargetEventArgs e)
    {
        var handler = this._transferEndedEvent;
        if (handler != null)
            handler(sender, e);
    }
    public virtual event EventHandler<SocketErrorEventArgs> SocketErrorEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _socketErrorEvent = (EventHandler<SocketErrorEventArgs>)Delegate.Combine(_socketErrorEvent, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _socketErrorEvent = (EventHandler<SocketErrorEventArgs>)Delegate.Remove(_socketErrorEvent, value);
        }
    }
    protected virtual void raise_SocketErrorEvent(object sender, SocketErrorEventArgs e)
    {
        var handler = this._socketErrorEvent;
        if (handler != null)
            handler(sender, e);
    }
    public virtual event EventHandler<TransferErrorEventArgs> TransferErrorEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _transferErrorEvent = (EventHandler<TransferErrorEventArgs>)Delegate.Combine(_transferErrorEvent, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _transferErrorEvent = (EventHandler<TransferErrorEventArgs>)Delegate.Remove(_transferErrorEvent, value);
        }
    }
    protected virtual void raise_TransferErrorEvent(object sender, TransferErrorEventArgs e)
    {
        var handler = this._transferErrorEvent;
        if (handler != null)
            handler(sender, e);
    }
    public virtual event EventHandler<DeploymentStartedEventArgs> DeploymentStartedEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _deploymentStartedEvent = (EventHandler<DeploymentStartedEventArgs>)Delegate.Combine(_deploymentStartedEvent, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _deploymentStartedEvent = (EventHandler<DeploymentStartedEventArgs>)Delegate.Remove(_deploymentStartedEvent, value);
        }
    }
    protected virtual void raise_DeploymentStartedEvent(object sender, DeploymentStartedEventArgs e)
    {
        var handler = this._deploymentStartedEvent;
        if (handler != null)
            handler(sender, e);
    }
    public virtual event EventHandler<DeploymentEndedEventArgs> DeploymentEndedEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _deploymentEndedEvent = (EventHandler<DeploymentEndedEventArgs>)Delegate.Combine(_deploymentEndedEvent, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _deploymentEndedEvent = (EventHandler<DeploymentEndedEventArgs>)Delegate.Remove(_deploymentEndedEvent, value);
        }
    }
    protected virtual void raise_DeploymentEndedEvent(object sender, DeploymentEndedEventArgs e)
    {
        var handler = this._deploymentEndedEvent;
        if (handler != null)
            handler(sender, e);
    }
    /// <summary>
    /// This event shares TargetEventArgs with four other events, so a handler tells them apart only
    /// by which event it subscribed to.
    /// </summary>
    public virtual event EventHandler<TargetEventArgs> RequestUpdateSystemEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _requestUpdateSystemEvent = (EventHandler<TargetEventArgs>)Delegate.Combine(_requestUpdateSystemEvent, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _requestUpdateSystemEvent = (EventHandler<TargetEventArgs>)Delegate.Remove(_requestUpdateSystemEvent, value);
        }
    }
    protected virtual void raise_RequestUpdateSystemEvent(object sender, TargetEventArgs e)
    {
        var handler = this._requestUpdateSystemEvent;
        if (handler != null)
            handler(sender, e);
    }

    /// <summary>
    /// Exposed both as a public field and through GetConnectionManager, which returns the pointer
    /// unchanged with no null check.
    /// </summary>
    public unsafe ConnectionManager* _manager;
    private string _id;
    /// <summary>
    /// Keyed by target name; IsConnected counts a target as connected when its key is present.
    /// </summary>
    private Dictionary<string, TargetInfo> _targetTable;
    private unsafe QtEventDispatcher* _dispatcher;
    private unsafe QCoreApplication* _app;
    private Timer _timer;
    private AutoResetEvent _autoEvent;
    /// <summary>
    /// Checks has the TimerCallback signature, so it can serve as the method behind this field.
    /// </summary>
    private TimerCallback _timerCallback;
    private bool _isOnline;
    private bool _isDisconnectionPending;
    private string _tempFilesPath;
    private string _generationPath;
    private string _sharedBTPath;
    private bool _refactored;
    private static MD5 _md5hasher;
    /// <summary>
    /// Filled by InitRuntimeDataDictionary, which maps each RuntimeData kind to the file names
    /// listed for that kind.
    /// </summary>
    private Dictionary<RuntimeData, List<string>> _runtimeData;
    /// <summary>
    /// Filled by InitKeepSupportList; only the kinds present here carry a keep policy string.
    /// </summary>
    private Dictionary<RuntimeData, string> _keepSupportList;

    /// <summary>
    /// Runs TransferManagerDefaultDtor and then suppresses finalization, so the runtime will not
    /// call a finalizer for this object afterwards.
    /// </summary>
    private void DisposeManaged()
    {
        TransferManagerDefaultDtor();
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Returns 1 whenever the comparison cannot be made; otherwise it returns whatever
    /// CompareVersions yields for the stored version against the target's. For example, a target
    /// version of "-1" or an empty string returns 1 without touching the file system. A missing
    /// tmlver file, or any exception while reading it, also returns 1.
    /// </summary>
    public int CompareTMLVersions(TargetOS targetType, string targetTMLVersion)
    {
        // Compare TML version, get response

        int retVal = 0;

        // The tmlver file sits under the TML directory for the target type, whose enum name is
        // passed in as a string. Only the file's first line is read as the version.
        string tmlInBT = Path.Combine(Helper.GetTMLFilesPath(Convert.ToString(targetType)), "tmlver");

        if (!String.IsNullOrEmpty(targetTMLVersion) && targetTMLVersion != "-1")
        {
            if (File.Exists(tmlInBT))
            {
                try
                {
                    StreamReader sr = new StreamReader(tmlInBT);
                    string fromBT = sr.ReadLine();
                    // CompareVersions gets the stored version first and the target's second. An
                    // empty file gives a null first line, which is passed through as is.
                    retVal = CompareVersions(fromBT, targetTMLVersion);
                    sr.Close();
                }
                catch (Exception)
                {
                    retVal = 1;
                }
            }
            else
            {
                retVal = 1;
            }
        }
        else
        {
            retVal = 1;
        }


        return retVal;
    }
    /// <summary>
    /// A null targetName throws ArgumentNullException from the dictionary.
    /// </summary>
    public virtual bool IsConnected(string targetName)
    {
        return _targetTable.ContainsKey(targetName);
    }
    public unsafe ConnectionManager* GetConnectionManager()
    {
        return _manager;
    }
    /// <summary>
    /// Takes a state argument it ignores, so its signature matches TimerCallback; otherwise it does
    /// the same as CheckEvents.
    /// </summary>
    public void Checks(object stateInfo)
    {
        Module1.ProcessEvents();


    }
    public virtual void CheckEvents()
    {
        Module1.ProcessEvents();
    }
    /// <summary>
    /// Rebuilds the table from scratch. It creates the table on first use and clears it otherwise.
    /// Without the Clear, a second call would throw on CommunicationSetting, because Dictionary.Add
    /// throws on a key that already exists.
    /// </summary>
    void InitRuntimeDataDictionary()
    {
        if (_runtimeData == null)
        {
            _runtimeData = new Dictionary<RuntimeData, List<string>>();
        }
        else
        {
            _runtimeData.Clear();
        }

        //
        // Add new RuntimeData enum if you support new backup unit
        //
        var securityDbFileList = new List<string>();
        securityDbFileList.Add("Security.db");
        _runtimeData.Add(TransferManagerInterface.RuntimeData.CommunicationSetting, securityDbFileList);

        var systemLogFileList = new List<string>();
        // SystemLog, FullBackup, TPPKGRunTime and NodeTPPKGRunTime each get their own one-element
        // list holding the same fixed name. Because the List instances are separate, changing one
        // kind's list leaves the others alone.
        systemLogFileList.Add("dummyFileName");
        _runtimeData.Add(TransferManagerInterface.RuntimeData.SystemLog, systemLogFileList);

        var fullBackupFileList = new List<string>();
        fullBackupFileList.Add("dummyFileName");
        _runtimeData.Add(TransferManagerInterface.RuntimeData.FullBackup, fullBackupFileList);

        var tppkgRunTimeFileList = new List<string>();
        tppkgRunTimeFileList.Add("dummyFileName");
        _runtimeData.Add(TransferManagerInterface.RuntimeData.TPPKGRunTime, tppkgRunTimeFileList);

        var nodeTppkgRunTimeFileList = new List<string>();
        nodeTppkgRunTimeFileList.Add("dummyFileName");
        _runtimeData.Add(TransferManagerInterface.RuntimeData.NodeTPPKGRunTime, nodeTppkgRunTimeFileList);

        var alarmFileList = new List<string>();
        // example : notAlarmDb = {"Alarm.luac", "AlarmExport.luac"};
        // example : isAlarmDb  = {"Alarm.luac", "AlarmExport.luac", Alarm.db", "Project1.DataLocation.dat"}
        alarmFileList.Add("Alarm.luac");
        alarmFileList.Add("AlarmExport.luac");
        alarmFileList.Add("Alarm.db");
        // Project1.DataLocation.dat also appears in the DataLogging and OperationLog lists. A
        // union of the lists for those three kinds would therefore contain it three times.
        alarmFileList.Add("Project1.DataLocation.dat");

        _runtimeData.Add(TransferManagerInterface.RuntimeData.AlarmHistory, alarmFileList);

        var dataLoggingFileList = new List<string>();
        dataLoggingFileList.Add("DataLogging.luac");
        dataLoggingFileList.Add("DataLoggingDB.luac");
        dataLoggingFileList.Add("DataLoggingExport.luac");
        dataLoggingFileList.Add("Project1.DataLocation.dat");

        _runtimeData.Add(TransferManagerInterface.RuntimeData.DataLogging, dataLoggingFileList);

        var operationLogFileList = new List<string>();
        // example : notLogDb = { "OperationLog.luac" };
        // example : isLogDb = { "OperationLog.luac",  "Project1.DataLocation.dat" };
        operationLogFileList.Add("OperationLog.luac");
        operationLogFileList.Add("Project1.DataLocation.dat");

        _runtimeData.Add(TransferManagerInterface.RuntimeData.OperationLog, operationLogFileList);
    }
    /// <summary>
    /// Uses the same create-or-clear step as InitRuntimeDataDictionary, so repeated calls do not
    /// throw on duplicate keys. Four of the eight kinds get a policy: CommunicationSetting alone
    /// gets KeepOrOverwrite, while AlarmHistory, DataLogging and OperationLog get KeepOrClear.
    /// </summary>
    private void InitKeepSupportList()
    {
        if (_keepSupportList == null)
        {
            _keepSupportList = new Dictionary<RuntimeData, string>();
        }
        else
        {
            _keepSupportList.Clear();
        }

        _keepSupportList.Add(TransferManagerInterface.RuntimeData.CommunicationSetting, "KeepOrOverwrite");
        _keepSupportList.Add(TransferManagerInterface.RuntimeData.AlarmHistory, "KeepOrClear");
        _keepSupportList.Add(TransferManagerInterface.RuntimeData.DataLogging, "KeepOrClear");
        _keepSupportList.Add(TransferManagerInterface.RuntimeData.OperationLog, "KeepOrClear");
    }
    private bool DoUpgradeTML(string tmlVersion, string targetTmlVersion)
    {
        var result = false;
        return result;
    }
    private bool Update2(string targetName, string owner, string appPath, bool updateSystem)
    {
        var result = true;
        return result;
    }
    /// <summary>
    /// Picks a rule by the stored model ID. For the first pair of IDs, the target's ID is
    /// normalized and must equal the stored one. For the second pair, the result is
    /// Module1.IsFlagSet on the normalized target ID, and the stored ID is not compared at all. Any
    /// other stored ID needs raw equality with no normalization; for example, stored 7 and target 7
    /// gives true.
    /// </summary>
    private bool CheckTargetModel(uint modelFromBT, uint modelFromTarget)
    {
        switch (modelFromBT)
        {
            case (uint)TargetList.TargetID.GP4000:
            case (uint)TargetList.TargetID.GP3000:
                return modelFromBT == (uint)Module1.NormalizeTargetId((TargetList.TargetID)modelFromTarget) ? true : false;
            case (uint)TargetList.TargetID.ST6000:
            case (uint)TargetList.TargetID.ST5000:
                return Module1.IsFlagSet((uint)Module1.NormalizeTargetId((TargetList.TargetID)modelFromTarget));
            default:
                break;
        }

        return modelFromBT == modelFromTarget ? true : false;
    }
    /// <summary>
    /// Returns true for any model whose normalized ID is not one of the four listed, without
    /// parsing either version string.
    /// </summary>
    private bool CheckCompatibility(string rtVersion, string tmlVersion, uint usedModelID)
    {
        // Only these target types need the run-time version check
        var type = Module1.NormalizeTargetId((TargetList.TargetID)usedModelID);
        if (type == TargetList.TargetID.GP3000 || type == TargetList.TargetID.GP4000 || type == TargetList.TargetID.ST6000 || type == TargetList.TargetID.ST5000)
        {
            // new Version throws on a malformed or null string. Nothing here catches it, so the
            // exception reaches the caller.
            Version checkVersion = new Version(rtVersion);
            Version noSpecifiedVersion = new Version("00.00.0000.0001");
            Version compatibleVersion = new Version("3.1.100.228");

            if (checkVersion.CompareTo(noSpecifiedVersion) == 0)
            {
                // Without a run-time version the TML version must be 00.00.0000.0026 or later
                Version fromTargetTmlversion = new Version(tmlVersion);
                Version minimumTmlVersion = new Version("00.00.0000.0026");
                if (fromTargetTmlversion.CompareTo(minimumTmlVersion) < 0)
                {
                    return false;
                }
            }
            else if (checkVersion.CompareTo(compatibleVersion) < 0)
            {
                // A backup whose run-time version is older than 3.1.100.228 cannot be used
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Returns an empty string for any target OS other than FileSystem. Otherwise IsTargetSupported
    /// is tried before IsTargetEnabled, so a model for which both hold gets the first absolute
    /// directory. A model meeting neither gets a relative path, which resolves against the
    /// process's current directory when used.
    /// </summary>
    private string GetFileSystemTmlPath(ConnectionInformation information)
    {
        string ret = String.Empty;

        if (information.TargetOSId == TargetOS.FileSystem)
        {
            TargetList.TargetID typeId = Module1.NormalizeTargetId((TargetList.TargetID)information.ModelId);

            if (Module1.IsTargetSupported(typeId))
            {
                ret = "C:/Peltetro/RTPrimaryBoot/";
            }
            else if (Module1.IsTargetEnabled(typeId))
            {
                ret = "C:/Utility/exe/RTPrimaryBoot/";
            }
            else
            {
                ret = "../RTPrimaryBoot/";
            }
        }

        return ret;
    }

    /// <summary>
    /// Both branches reach TransferManagerDefaultDtor; only the disposing branch also suppresses
    /// finalization, through DisposeManaged.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.DisposeManaged();
        }
        else {
            this.TransferManagerDefaultDtor();
        }
    }
    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }
}
