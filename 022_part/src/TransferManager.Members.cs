using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using TransferManagerInterface;

/// <summary>
/// The constructor and the ITransferManager members, over the native transfer core: each connected target is a
/// TargetInfo in _targetTable under the name given to Connect, and the core's events reach the handlers when
/// CheckEvents runs (or the timer, in online mode).
/// </summary>
public unsafe partial class TransferManager
{
    public TransferManager()
    {
        _targetTable = new Dictionary<string, TargetInfo>();
        _tempFilesPath = Path.Combine(Path.GetTempPath(), "TransferManager");
        InitRuntimeDataDictionary();
        InitKeepSupportList();
        // The core application serves the whole process; this manager's dispatcher hands its events to OnCoreEvent.
        _app = QCoreApplication.Instance();
        _dispatcher = QtEventDispatcher.Create(_app, OnCoreEvent);
        _manager = ConnectionManager.Create(_dispatcher);
    }

    private string NetworkSettingsFile
    {
        get { return Path.Combine(_tempFilesPath, "NetworkSettings.xml"); }
    }

    private void OnCoreEvent(CoreEvent coreEvent)
    {
        switch (coreEvent.Kind)
        {
            case CoreEventKind.TransferStarted:
                raise_TransferStartedEvent(this, new TargetEventArgs(coreEvent.TargetName));
                break;
            case CoreEventKind.DownloadProgress:
                raise_DownloadProgressEvent(this, new DownloadProgressEventArgs(coreEvent.TargetName, coreEvent.Value, string.Empty));
                break;
            case CoreEventKind.TransferEnded:
                raise_TransferEndedEvent(this, new TargetEventArgs(coreEvent.TargetName));
                break;
            case CoreEventKind.TransferError:
                raise_TransferErrorEvent(this, new TransferErrorEventArgs(coreEvent.TargetName, coreEvent.Text, string.Empty));
                break;
            case CoreEventKind.ClientDisconnected:
                raise_ClientDisconnectedEvent(this, new TargetEventArgs(coreEvent.TargetName));
                break;
        }
    }

    /// <summary>
    /// args: [0] the shared build-tools folder (the TML files per target OS), [1] the generation folder (the local
    /// Security.db), [2] the folder for temporary files (default: TransferManager in the system temp folder).
    /// </summary>
    public virtual void Initialize(List<string> args)
    {
        if (args != null && args.Count > 0)
        {
            _sharedBTPath = args[0];
            Helper.BuildToolsPath = _sharedBTPath;
        }
        if (args != null && args.Count > 1)
            _generationPath = args[1];
        if (args != null && args.Count > 2)
            _tempFilesPath = args[2];
        Packager.Init();
    }

    /// <summary>
    /// An install also needs the project's model (information.ModelId) to fit the target's; an export reads from
    /// any model.
    /// </summary>
    public virtual CommunicationStatus Connect(ConnectionInformation information, bool isInstall)
    {
        if (_targetTable.ContainsKey(information.TargetName))
            return CommunicationStatus.AlreadyConnected;
        TargetInfo target = _manager->Connect(information.TargetName, information.Ip);
        if (target == null)
            return CommunicationStatus.ConnectionFailed;
        if (isInstall && !CheckTargetModel(information.ModelId, target.ModelId))
        {
            _manager->Disconnect(information.TargetName);
            return CommunicationStatus.DifferentTargetModel;
        }
        _targetTable.Add(information.TargetName, target);
        return CommunicationStatus.Connected;
    }

    public virtual bool Disconnect(string targetName)
    {
        return _targetTable.Remove(targetName) && _manager->Disconnect(targetName);
    }

    /// <summary>
    /// LowerVersion when the build tools' TML is newer than the target's (or they cannot be compared), HigherVersion
    /// when older, EqualVersion when the same; Informations holds the target's TML version.
    /// </summary>
    public virtual CommunicationInformation CheckSystemVersion(string targetName)
    {
        TargetInfo target;
        if (!_targetTable.TryGetValue(targetName, out target))
            return new CommunicationInformation(CommunicationStatus.ConnectionFailed, null);
        int compared = CompareTMLVersions(target.OS, target.TmlVersion);
        CommunicationStatus status = compared > 0 ? CommunicationStatus.LowerVersion : compared < 0 ? CommunicationStatus.HigherVersion : CommunicationStatus.EqualVersion;
        return new CommunicationInformation(status, new List<string> { target.TmlVersion });
    }

    public virtual CommunicationStatus CheckProjectProtection(string targetName)
    {
        TargetInfo target;
        if (!_targetTable.TryGetValue(targetName, out target))
            return CommunicationStatus.ConnectionFailed;
        return target.IsProtected ? CommunicationStatus.TargetProtected : CommunicationStatus.Successful;
    }

    /// <summary>
    /// One KeepRuntimeData entry per backup unit whose files the target holds, with the unit's name and its keep
    /// choice (null when it has none); NoRuntimeDataOnPlc when there is no such unit.
    /// </summary>
    public virtual List<CommunicationInformation> ExportRuntimeData(string targetName)
    {
        var result = new List<CommunicationInformation>();
        TargetInfo target;
        if (!_targetTable.TryGetValue(targetName, out target))
        {
            result.Add(new CommunicationInformation(CommunicationStatus.ConnectionFailed, null));
            return result;
        }
        foreach (KeyValuePair<RuntimeData, List<string>> unit in _runtimeData)
        {
            string keepChoice;
            if (unit.Value.Exists(target.RuntimeFiles.Contains))
            {
                _keepSupportList.TryGetValue(unit.Key, out keepChoice);
                result.Add(new CommunicationInformation(CommunicationStatus.KeepRuntimeData, new List<string> { unit.Key.ToString(), keepChoice }));
            }
        }
        if (result.Count == 0)
            result.Add(new CommunicationInformation(CommunicationStatus.NoRuntimeDataOnPlc, null));
        return result;
    }

    /// <summary>
    /// First entry: VersionIncompatible (with the target's run-time version) when the data on the target cannot be
    /// kept, else Successful. With updateSystem, the CheckSystemVersion entry follows.
    /// </summary>
    public virtual List<CommunicationInformation> PrepareUpdate(string targetName, bool updateSystem)
    {
        var result = new List<CommunicationInformation>();
        TargetInfo target;
        if (!_targetTable.TryGetValue(targetName, out target))
        {
            result.Add(new CommunicationInformation(CommunicationStatus.PrepareUpdateFailed, null));
            return result;
        }
        if (!CheckCompatibility(target.RuntimeVersion, target.TmlVersion, target.ModelId))
            result.Add(new CommunicationInformation(CommunicationStatus.VersionIncompatible, new List<string> { target.RuntimeVersion }));
        else
            result.Add(new CommunicationInformation(CommunicationStatus.Successful, null));
        if (updateSystem)
            result.Add(CheckSystemVersion(targetName));
        return result;
    }

    public virtual CommunicationStatus UnprotectTarget(string loginName, string password, bool logOnRequired, string brandName, string targetName)
    {
        if (!_targetTable.ContainsKey(targetName))
            return CommunicationStatus.ConnectionFailed;
        if (logOnRequired && string.IsNullOrEmpty(loginName))
            return CommunicationStatus.MissingLogin;
        if (string.IsNullOrEmpty(password))
            return CommunicationStatus.MissingPassword;
        return _manager->Unprotect(targetName, loginName, password) ? CommunicationStatus.Successful : CommunicationStatus.AuthenticationFailed;
    }

    /// <summary>
    /// Packs the project in appPath for the target's OS and hands the list to the core; the files of the backup
    /// units to overwrite are cleared from the target. A project the packager refuses raises TransferErrorEvent with
    /// the status as its error and returns false.
    /// </summary>
    public virtual bool Update(string targetName, string owner, string appPath, List<KeyValuePair<RuntimeData, TransferAction>> actions)
    {
        TargetInfo target;
        if (!_targetTable.TryGetValue(targetName, out target))
            return false;
        string outputPath = Path.Combine(_tempFilesPath, targetName);
        string listFile;
        CommunicationStatus status = Packager.CreateTransferList(target.OS, appPath, null, outputPath, outputPath, out listFile);
        if (status != CommunicationStatus.Successful)
        {
            raise_TransferErrorEvent(this, new TransferErrorEventArgs(targetName, status.ToString(), string.Empty));
            return false;
        }
        var clearedFiles = new List<string>();
        foreach (KeyValuePair<RuntimeData, TransferAction> action in actions)
        {
            if (action.Value == TransferAction.Overwrite && _runtimeData.ContainsKey(action.Key))
                clearedFiles.AddRange(_runtimeData[action.Key]);
        }
        return _manager->Transfer(targetName, listFile, clearedFiles);
    }

    public virtual string GetIdentification(string targetName)
    {
        TargetInfo target;
        return _targetTable.TryGetValue(targetName, out target) ? target.MachineId : null;
    }

    public virtual string GetState(string targetName)
    {
        TargetInfo target;
        return _targetTable.TryGetValue(targetName, out target) ? target.State : null;
    }

    public virtual bool CancelDownload(string targetName)
    {
        return _targetTable.ContainsKey(targetName) && _manager->Cancel(targetName);
    }

    /// <summary>
    /// While online, a timer runs Checks every 100 ms, so the events come without CheckEvents.
    /// </summary>
    public virtual bool StartOnlineMode(string targetName)
    {
        if (!_targetTable.ContainsKey(targetName))
            return false;
        if (!_isOnline)
        {
            _autoEvent = new AutoResetEvent(false);
            _timerCallback = Checks;
            _timer = new Timer(_timerCallback, _autoEvent, 0, 100);
            _isOnline = true;
        }
        return true;
    }

    public virtual bool StopOnlineMode(string targetName)
    {
        if (!_targetTable.ContainsKey(targetName))
            return false;
        StopTimer();
        return true;
    }

    private void StopTimer()
    {
        if (_timer != null)
        {
            _timer.Dispose();
            _timer = null;
            _autoEvent.Dispose();
        }
        _isOnline = false;
    }

    public virtual void Release()
    {
        foreach (string targetName in new List<string>(_targetTable.Keys))
            Disconnect(targetName);
        Dispose();
    }

    /// <summary>
    /// Frees the core's objects of this manager; the process's core application stays. Safe to call twice.
    /// </summary>
    private void TransferManagerDefaultDtor()
    {
        StopTimer();
        if (_manager != null)
        {
            ConnectionManager.Destroy(_manager);
            _manager = null;
        }
        if (_dispatcher != null)
        {
            QtEventDispatcher.Destroy(_dispatcher);
            _dispatcher = null;
        }
    }

    /// <summary>
    /// The user management data is the CommunicationSetting unit's file (Security.db), compared on the target and
    /// in the generation folder.
    /// </summary>
    public virtual SecurityVersions CheckSecurityVersion(string targetName)
    {
        TargetInfo target;
        if (!_targetTable.TryGetValue(targetName, out target))
            return SecurityVersions.NotSupported;
        List<string> securityFiles = _runtimeData[RuntimeData.CommunicationSetting];
        bool onTarget = securityFiles.Exists(target.RuntimeFiles.Contains);
        bool local = _generationPath != null && securityFiles.Exists(f => File.Exists(Path.Combine(_generationPath, f)));
        if (!onTarget)
            return local ? SecurityVersions.TargetEmpty_LocalNotEmpty : SecurityVersions.BothEmpty;
        if (!local)
            return SecurityVersions.TargetNotEmpty_LocalEmpty;
        return _keepSupportList.ContainsKey(RuntimeData.CommunicationSetting) ? SecurityVersions.KeepUserManagementSupport : SecurityVersions.KeepUserManagementNotSupport;
    }

    /// <summary>
    /// Writes NetworkSettings.xml in the temporary folder: one "setting" element per entry, holding one "value"
    /// element per key.
    /// </summary>
    public virtual bool CreateNetworkSettingsFile(List<Dictionary<string, object>> settingsList)
    {
        XmlDocument document = new XmlDocument();
        XmlElement root = document.CreateElement("network");
        foreach (Dictionary<string, object> settings in settingsList)
        {
            XmlElement setting = document.CreateElement("setting");
            foreach (KeyValuePair<string, object> pair in settings)
            {
                XmlElement value = document.CreateElement("value");
                value.SetAttribute("key", pair.Key);
                value.InnerText = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                setting.AppendChild(value);
            }
            root.AppendChild(setting);
        }
        document.AppendChild(root);
        Directory.CreateDirectory(_tempFilesPath);
        document.Save(NetworkSettingsFile);
        return true;
    }

    /// <summary>
    /// Indexes of the entries of NetworkSettings.xml that the target lacks or holds with other keys or values.
    /// </summary>
    public virtual IList<int> CompareNetworkSettingsFile(string targetName)
    {
        var differing = new List<int>();
        TargetInfo target;
        if (!_targetTable.TryGetValue(targetName, out target) || !File.Exists(NetworkSettingsFile))
            return differing;
        XmlDocument document = new XmlDocument();
        document.Load(NetworkSettingsFile);
        int index = 0;
        foreach (XmlElement setting in document.DocumentElement.ChildNodes)
        {
            Dictionary<string, object> onTarget = index < target.NetworkSettings.Count ? target.NetworkSettings[index] : null;
            bool same = onTarget != null && onTarget.Count == setting.ChildNodes.Count;
            foreach (XmlElement value in setting.ChildNodes)
            {
                object targetValue;
                if (same && (!onTarget.TryGetValue(value.GetAttribute("key"), out targetValue) || Convert.ToString(targetValue, CultureInfo.InvariantCulture) != value.InnerText))
                    same = false;
            }
            if (!same)
                differing.Add(index);
            index++;
        }
        return differing;
    }
}
