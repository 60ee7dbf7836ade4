/*
 * Implements the state and behaviour shared by every symbols link: it owns the symbol and data
 * type lists, the link's connection, its extension module and file watcher, and a private state
 * machine that turns connection, read, update and publish events into the public State and Source
 * values. The constructor chooses one of two event handlers for EvaluateState, depending on
 * whether the link publishes its own content (internal source) or reads an external one. Most
 * setters, connection callbacks and module callbacks report through that delegate. Updates go
 * through DoUpdate, which brackets the module call with UpdateStarted and UpdateFinished. Publish
 * and PublishAs move the internal machine into Publishing and back. Dispose runs only while
 * SymbolsSharingManager.AllowLinkDispose is set.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using JaldeMex.SymbolSharing.Logging;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Class dealing with all generic contents common to all ISymbolsLink implementation
    /// </summary>
    internal class BaseSymbolsLink : SymbolsLinkInformation, ISymbolsLink
    {
        #region STATE MACHINE related
        /// <summary>
        /// Private machine state, kept apart from the public SymbolsLinkState. The EvaluateState
        /// handlers derive the public State and Source from it. The internal-source handler only
        /// moves between Initial, Restoring, UpToDate, Publishing and Closed, plus
        /// NewVersionPending through EnterInState_NewVersionOfSource.
        /// </summary>
        protected enum InternalLinkState
        {
            /// <summary>
            /// Default value of the _InternalLinkState field, so the machine sits here until the
            /// constructor raises Initialise or RestoreMode. Those are the only two events either
            /// handler accepts in this state.
            /// </summary>
            Initial = 0,
            /// <summary>
            /// A connection informations has been assigned to symbols link and a thre's is a pending request that ask for Internal data from the source in order to update.
            /// </summary>
            Pending,
            /// <summary>
            /// Request has been sent to source and notification of completion are still waited
            /// </summary>
            ReadingContent,
            /// <summary>
            /// Link is Updated, no update failure occured so far, source has not send any new version
            /// </summary>
            UpToDate,
            /// <summary>
            /// Previous connection informations has not been reached, or we are in OnDemand mode and new version is available, previous information (see BackUp state) is still in use.
            /// </summary>
            NewVersionPending,
            /// <summary>
            /// A new update is ongoing, content are not up to date
            /// </summary>
            Updating,
            /// <summary>
            /// Last request can not be completed due to connection or source issue, previous content is still in use but we are wating for new completion.
            /// </summary>
            BackUp,
            /// <summary>
            /// Link is restoring given content, in "SymbolsSharingManager.RestoringSymbolsLink(link)" path
            /// </summary>
            Restoring,
            /// <summary>
            /// Link is Internal Type (IsSource == true) and a a dedicated to publish a source thrue the Module
            /// </summary>
            Publishing,
            /// <summary>
            /// Link is close
            /// </summary>
            Closed,
        }
        /// <summary>
        /// Inputs to the state machine. The constructor, the connection callbacks, DoUpdate, the
        /// read and publish methods, and the module callbacks raise them. When a state's switch
        /// does not list an event, that event is ignored without error.
        /// </summary>
        protected enum InternalLinkEvent
        {
            /// <summary>
            /// Raised by the constructor outside restore mode. It moves an external link to Pending
            /// and an internal link straight to UpToDate.
            /// </summary>
            Initialise,
            /// <summary>
            /// Raised by the constructor when RestoreMode is true. Both handlers then enter
            /// Restoring and write the fields directly, so no change events fire during
            /// construction.
            /// </summary>
            RestoreMode,
            RestoreStarted,
            /// <summary>
            /// Raised by GetContentStarted. The external handler only reacts to it from Pending,
            /// where it switches to ReadingContent.
            /// </summary>
            ReadStart,
            /// <summary>
            /// ReadCompleted, ReadInProgress and ReadFailed come from GetContentFinished, which
            /// collapses BadAuthentication, BadSource and Failed into ReadFailed.
            /// </summary>
            ReadCompleted,
            ReadInProgress,
            ReadFailed,
            /// <summary>
            /// Raised for a NotConfigured connection status, for a SourceNotFound validation
            /// result, and by parameter or name changes while the connection is erroring or
            /// connecting.
            /// </summary>
            SourceNotFound,
            /// <summary>
            /// Raised by the publish paths when SymbolsSharingManager.CreateModuleInstance throws.
            /// </summary>
            ModuleMissing,
            ConnectionError,
            /// <summary>
            /// Raised for SourceReadError, SourceAccessDenied and SourceBadFormat validation
            /// results, which mean the source was reached but its content could not be used.
            /// </summary>
            ConnectionContentError,
            ConnectionEstablished,
            /// <summary>
            /// Raised when a connection parameter or the identifier name changes while the
            /// connection waits for authentication. In NewVersionPending it sets _EnableUpdateLoop
            /// so a running DoUpdate makes another pass.
            /// </summary>
            ConnectionParameterChanged,
            NotConnected,
            Connecting,
            /// <summary>
            /// Raised when a source change is detected in OnDemand mode, or when a connect finds a
            /// newer file without Dynamic mode.
            /// </summary>
            NewVersionOfSource,
            UpdateStarting,
            UpdateFailed,
            UpdateFinished,
            /// <summary>
            /// Raised by the UpdateMode setter after the mode changes, except while Restoring. It
            /// recomputes Source from the mode and the connection status.
            /// </summary>
            UpdateModeChanged,
            AuthenticationRequested,
            /// <summary>
            /// The publish events are sent directly to EvaluateStateForInternalSource by the
            /// publish methods, whichever handler EvaluateState points to.
            /// </summary>
            PublishRequested,
            PublishCompleted,
            PublishPending,
            PublishFailed,
            /// <summary>
            /// Raised once by InvokeClosing. It moves the internal-source machine, and the external
            /// machine from UpToDate or BackUp, to Closed.
            /// </summary>
            CloseLink,
            RestoreCompleted
        }

        /// <summary>
        /// Signature shared by EvaluateStateForExternalSource and EvaluateStateForInternalSource,
        /// so either can be stored in EvaluateState.
        /// </summary>
        protected delegate void StateMachineHandler(InternalLinkEvent TheEvent);
        /// <summary>
        /// Assigned once in the constructor and readonly afterwards, so a link cannot switch
        /// handlers. UpdateStarted, UpdateFinished and the publish methods bypass it and call a
        /// specific handler directly.
        /// </summary>
        protected readonly StateMachineHandler EvaluateState;
        #endregion
        #region private classes
        /// <summary>
        /// Set in the constructor, either from UniqueIDGenerator or from the caller after a
        /// duplicate check. It is released back to the generator in Dispose.
        /// </summary>
        protected string _ID; // From ID Cache object
        protected SymbolsLinkGroup _BelongToGroup = null; // `null` if no group where this object belongs to is existing
        protected object _ReferenceTag = null; // App specific reference to cache SymbolsLink object
        protected bool _EnsureUniqueSymbolNames; //  All symbols will be evaluated in order to guaranty unique symbol names. This can be disable for rerformance optimisation purpose.

        protected bool _EnsureUniqueDataTypeNames; // All symbols will be evaluated in order to guaranty unique symbol names. This can be disable for rerformance optimisation purpose.
        /// <summary>
        /// Raw stored mode. The UpdateMode getter reports None instead whenever the format is a
        /// pure Publisher.
        /// </summary>
        protected SymbolsLinkUpdateMode _UpdateMode;
        /// <summary>
        /// The link owns this object. FreeUsedConnection disconnects and disposes it, and the
        /// Connection setter marks it IsUsedInALink.
        /// </summary>
        protected ConnectionBase _Connection;
        protected SymbolsContainerIdentifier _SourceSymbolContainer;

        /// <summary>
        /// CheckForNewVersion compares this value with the file's current last write time. A
        /// file-only connection sees a new version whenever the two differ.
        /// </summary>
        protected DateTime _SourceFileDate; // Represent last modification date of scource containing symbol according file modification date or database update.
        protected DateTime _LastUpdateDate; // Represent last date where symbols has been fetch from source i.e. the date when last symbol update was done
        protected DataTypeList _DataTypes;

        protected SymbolList _Symbols;
        protected LinkFormat _FormatInUse; // Cached here
        /// <summary>
        /// Its OnRequestWriteAccess and OnRequestStateSetFromModule handlers are hooked through the
        /// AssociatedModule setter or by PublishAs. They are unhooked before the module is replaced
        /// or disposed.
        /// </summary>
        protected IModuleExtension _AssociatedModule; // Cached here

        /// <summary>
        /// True between UpdateStarted or GetContentStarted and the matching finish. While it is
        /// true, ReadOnly reports false so the module can fill the lists, and
        /// ManageConnectionStatusConnected skips its version check.
        /// </summary>
        protected bool _UpdateFromExtensionModuleInProgress;

        /// <summary>
        /// Rebuilt after connection, name or update mode changes whenever
        /// SymbolFileWatcher.IsNeeded approves it for this link.
        /// </summary>
        protected SymbolFileWatcher _FileWatcher = null;

        /// <summary>
        /// Cleared before every update pass and publish attempt, and again in Dispose, so it only
        /// holds errors from the latest session.
        /// </summary>
        protected readonly DataErrorList _DataErrors;
        /// <summary>
        /// Bit flags tested with &amp; against IntensiveLogLevel members to decide what gets
        /// logged. The Format setter takes it from the format, or uses Standard when the format is
        /// null.
        /// </summary>
        protected IntensiveLogLevel _ModuleLogLevel;
        //--------------------
        private bool _LockToDynamicUpdateMode;
        /// <summary>
        /// Written either through the State setter, which logs and raises OnStateChanged, or
        /// directly by construction, restore and close paths that must not raise events.
        /// </summary>
        private SymbolsLinkState _State = SymbolsLinkState.Unknown;
        private SymbolsLinkSource _Source;
        /// <summary>
        /// Makes DoUpdate repeat its loop. It is reset at the start of each pass and set again by a
        /// BadAuthentication result while connected, or by ConnectionParameterChanged in
        /// NewVersionPending.
        /// </summary>
        private bool _EnableUpdateLoop;

        /// <summary>
        /// Backs ReadOnly. SetReadOnlyDependingOnFormatAccess sets it true for external links and
        /// false for internal sources, and module write-access requests toggle it.
        /// </summary>
        private bool _ReadOnly;
        /// <summary>
        /// Holds the single value saved by AssociatedModule_OnRequestWriteAccess(true) and restored
        /// by the matching false request.
        /// </summary>
        private bool _PushRequestWriteAccessReadOnly;
        /// <summary>
        /// DoUpdate returns at once while this is false. It becomes true after
        /// CompleteRestoreProcess, a read result or a finished update. It becomes false on
        /// ModuleMissing during a read or in UpToDate, and on any event once Closed.
        /// </summary>
        private bool _UpdateAllowed;


        /// <summary>
        /// Set at the very start of Dispose. The finalizer and IsInvalid read it.
        /// </summary>
        private bool _Invalid;
    
        /// <summary>
        /// Makes InvokeClosing run its body only once, even though both Dispose and other callers
        /// may reach it.
        /// </summary>
        private bool _ClosingInvoked;

        /// <summary>
        /// Current state of the private machine. Only the EvaluateState handlers and the
        /// EnterInState_ helpers change it, apart from CompleteRestoreProcess.
        /// </summary>
        private InternalLinkState _InternalLinkState;


        #endregion

        #region Properties

        /// <summary>
        /// Driven by the format Property
        /// </summary>
        public bool EnsureUniqueSymbolNames
        {
            get { return _EnsureUniqueSymbolNames; }
            set { _EnsureUniqueSymbolNames = value; }
        }
        public bool EnsureUniqueDataTypeNames
        {
            get { return _EnsureUniqueDataTypeNames; }
            set { _EnsureUniqueDataTypeNames = value; }
        }

        /// <summary>
        /// Read-only after construction; the value stays readable in _ID even after Dispose
        /// releases it.
        /// </summary>
        public string ID => _ID;

        /// <summary>
        /// Internal link Website where current SymbolsLink belongs to. (used by SymbolsSharingManager object only)
        /// </summary>
        public SymbolsLinkGroup BelongToGroup
        {
            get { return _BelongToGroup; }
            // Null is accepted to detach the link from its group. A group that is already disposed
            // is rejected before the field changes.
            internal set {
                if ((value != null) && value.Disposed)
                {
                    throw new SymbolsSharingException("Try to add " + _ID + " ISymbolsLink to a Disposed Symbols Link Group with ID" + value.ID);
                }
                _BelongToGroup = value;
            }
        }
        public LinkFormat Format
        {
            get { return _FormatInUse; }
            // Acts only when a different instance is assigned. It then copies the format's GUID
            // mode into the ID generator, takes the format's log level, and logs the change at
            // Main level. Assigning the same instance again changes nothing, including the log
            // level.
            set
            {
                if (_FormatInUse != value)
                {
                    _FormatInUse = value;
                    if (_FormatInUse != null)
                    {
                        // When the format becomes null, the generator keeps whatever GUID mode it
                        // had before.
                        _IdGenerator.ManageWithGUID = _FormatInUse.UseGuid;
                    }
                    // even if Format has not changed ModuleLog level may have,
                    if (_FormatInUse != null)
                    {
                        _ModuleLogLevel = _FormatInUse.FormatLogLevel;
                    }
                    else
                    {
                        _ModuleLogLevel = IntensiveLogLevel.Standard;
                    }
                    if ((_ModuleLogLevel & IntensiveLogLevel.Main) > 0)
                    {
                        // Any modification of configuration (name, connection, update mode,format) must me logged
                        if (_FormatInUse != null)
                        {
                            LogHelper.Info("Link " + _ID + ": Format set to " + _FormatInUse.ID);
                        }
                        else
                        {
                            LogHelper.Info("Link " + _ID + ": Format set to null");
                        }
                    }
                }
            }
        }
        public object ReferenceTag {
            get
            {
                return _ReferenceTag;
            }
            set
            {
                _ReferenceTag = value;
                // Fires on every assignment, even when the same tag is assigned again. The new tag
                // is passed as the first argument.
                if (OnReferenceTagChanged != null)
                {
                    OnReferenceTagChanged(_ReferenceTag, this);
                }
            }
        }

        /// <summary>
        /// Internal
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                // Reports writable while the extension module is filling the lists, so the
                // ReadOnly checks in the property setters let module updates through.
                if (_UpdateFromExtensionModuleInProgress)
                {
                   return false;
                }
                else
                {
                    return _ReadOnly;        
                }
            }
            protected set
            {
                _ReadOnly = value;
            }
        }

        public SymbolsLinkUpdateMode UpdateMode
        {
            get
            {
                // Pure Publisher formats always report None. SubscriberPublisher formats report
                // the stored mode.
                if ((_FormatInUse != null) && (_FormatInUse.FormatAccess == SymbolsFormatAccess.Publisher))
                {
                    return SymbolsLinkUpdateMode.None;
                }
                else
                {
                    return _UpdateMode;
                }
            }
            set
            {
                // Ignored when the value is unchanged or when the module locks the link to
                // Dynamic. Otherwise the file watcher is revalidated or created for the new mode.
                if ((_UpdateMode != value) && !_LockToDynamicUpdateMode)
                {
                    _UpdateMode = value;
                    // create a new FileWatcher if necessary, free it if no more required.
                    if (_FileWatcher != null) { _FileWatcher.Validate(); }
                    else if (SymbolFileWatcher.IsNeeded(this)) { _FileWatcher = new SymbolFileWatcher(this); }


                    // During restore, only the value is stored. The change event, the state
                    // machine and the version check are left to CompleteRestoreProcess.
                    if (_InternalLinkState != InternalLinkState.Restoring)
                    {
                        // Restoring pass settings informations again
                        if (OnUpdateModeChanged != null) { OnUpdateModeChanged(ReferenceTag, this); }

                        EvaluateState(InternalLinkEvent.UpdateModeChanged);
                        // if OnDemand is activated, and if we are in UpToDate state  and a new version is already available , we expose a NewVersionExist state (even if we were in OnDemand mode)
                        // Special case source might be in Ondemand and dynamic is activated
                        if (_UpdateAllowed && (_UpdateMode != SymbolsLinkUpdateMode.None))
                        {
                            if (CheckForNewVersion())
                            {
                                if (_UpdateMode == SymbolsLinkUpdateMode.Dynamic)
                                {
                                    DoUpdate(); // Will reset current state due to update
                                }
                                else
                                {
                                    State = SymbolsLinkState.NewVersionExist;
                                    SourceFileDate = File.GetLastWriteTime(_Connection.IdentifierName);
                                }
                            }
                        }
                    }
                }
            }
        }

        public SymbolsLinkState State
        {
            get
            {
                return _State;
            }
            protected set
            {
                // Only a real change logs at Standard level and raises OnStateChanged with the
                // reference tag.
                if (value != _State)
                {
                    _State = value;
                    if ((_ModuleLogLevel & IntensiveLogLevel.Standard) > 0)
                    {
                        LogHelper.Info("Link " + _ID + ": State changed  to " + _State.ToString());
                    }
                    if (OnStateChanged != null) { OnStateChanged(ReferenceTag, this); }
                }
            }
        }

        public SymbolsLinkSource Source
        {
            get
            {
                return _Source;
            }
            protected set
            {
                // Only a real change raises OnSourceChanged; logging here needs the Dump level.
                if (value != _Source)
                {
                    _Source = value;
                    if ((_ModuleLogLevel & IntensiveLogLevel.Dump) > 0)
                    {
                        LogHelper.Info("Link " + _ID + ": Source changed  to " + _Source.ToString());
                    }
                    if (OnSourceChanged != null) { OnSourceChanged(ReferenceTag, this); }
                }
            }
        }
        /// <summary>
        /// Indicate if ISymbolsLink instance has been invalidated Dispose() by representing iSymbolsLink instance
        /// </summary>
        public bool IsInvalid => _Invalid;
        public IConnectionTo Connection
        {
            get
            {
                return _Connection;
            }
            set
            {
                // Assigning null frees the current connection: it is unmarked, detached,
                // disconnected and disposed.
                if (value == null)
                {
                    FreeUsedConnection();
                }
                else
                {
                    // Assigning an equal connection does nothing. A different one replaces the
                    // current connection, which is freed first so its events stop reaching this
                    // link.
                    if (!value.Equals(_Connection))
                    {
                        FreeUsedConnection();
                        _Connection = value as ConnectionBase; // We use our own instance to make sure we have control over its lifecycle
                        // as long a restoring operation takeplace (i.e. symboleslink is initialised) we don't manage event and dyanmics
                        if (_InternalLinkState != InternalLinkState.Restoring) { AttachToConnection(_Connection); }
                        // The stored connection is flagged as used and handed to the module, if
                        // there is one. The file watcher is then rebuilt for the new identifier.
                        _Connection.IsUsedInALink = true;
                        if (_AssociatedModule !=null)  // module is null when SLC is decode and Format is still unknown
                        {
                            _AssociatedModule.ConnectionInfo = value;
                        }
                        if (_FileWatcher != null) { _FileWatcher.Dispose(); }
                        if (SymbolFileWatcher.IsNeeded(this)) { _FileWatcher = new SymbolFileWatcher(this); }

                        // Configuration-level logging of the new connection.
                        if ((_ModuleLogLevel & IntensiveLogLevel.Configuration) > 0)
                        {
                            // Any modification of configuration (name, connection, update mode,format) must me logged
                            if (_Connection != null)
                            {
                                LogHelper.Info("Link " + _ID + ": Connection changed to " + _Connection.ToString());
                            }
                            else
                            {
                                LogHelper.Info("Link " + _ID + ": Connection set to null");
                            }
                        }
                    }
                }
            }
        }
        public SymbolsContainerIdentifier SourceSymbolContainer
        {
            get
            {
                return _SourceSymbolContainer;
            }
            set
            {
                // An equal container keeps the current reference; otherwise the new value is
                // stored. No event is raised in either case.
                if (_SourceSymbolContainer == null)
                {
                    _SourceSymbolContainer = value;
            }
                else
                {
                    if (!_SourceSymbolContainer.Equals(value))
                {
                        _SourceSymbolContainer = value;
                    }
                }
            }
        }

        public DateTime SourceFileDate
        {
            get
            {
                return _SourceFileDate;
            }
            internal set
            {
                // Only a real change logs at Dump level and raises OnSourceFileDateChanged.
                // DoUpdate, the publish paths and the version checks all write through this
                // setter.
                if ((_SourceFileDate != value))
                {
                    _SourceFileDate = value;
                    if ((_ModuleLogLevel & IntensiveLogLevel.Dump) > 0)
                    {
                        LogHelper.Info("Link " + _ID + ": SourceFileDate changed to " + _SourceFileDate.ToString());
                    }
                    if (OnSourceFileDateChanged != null) { OnSourceFileDateChanged(_ReferenceTag, this); }
                }
            }
        }
        public DateTime LastUpdateDate
        {
            get
            {
                return _LastUpdateDate;
            }
            internal set
            {
                // Raised only on change. DoUpdate stamps it with DateTime.Now after a Completed or
                // InProgress result, and CheckIfNewVersion compares it with the file time.
                if ((_LastUpdateDate != value))
                {
                    _LastUpdateDate = value;
                    if ((_ModuleLogLevel & IntensiveLogLevel.Dump) > 0)
                    {
                        LogHelper.Info("Link " + _ID + ": LastUpdateDate changed  to " + _LastUpdateDate.ToString());
                    }
                    if (OnLastUpdateDateChanged != null) { OnLastUpdateDateChanged(_ReferenceTag, this); }
                }
            }
        }
        public override string ApplicativeID
        {
            set
            {
                // ApplicativeID, Manufacturer, EngineeringTool, Name, ApplicativeVersion and
                // SymbolsLinkSourceApplicativeStatus share one pattern. Each throws
                // LinkAccessException while ReadOnly is true, stores only real changes, and then
                // raises its event.
                if (ReadOnly)
                {
                    throw new LinkAccessException(this);
                }
                if (_ApplicativeID != value)
                {
                    _ApplicativeID = value;
                    if (OnLinkInformationChanged != null)
                    {
                        OnLinkInformationChanged(_ReferenceTag, this);
                    }
                }
            }
        }
        public DataTypeList DataTypes
        {
            // Both list properties return null after Dispose, which clears the fields.
            get { return _DataTypes; }
        }
        public SymbolList Symbols
        {
            get { return _Symbols; }
        }
        public override string Manufacturer
        {
            set
            {
                if (ReadOnly)
                {
                    throw new LinkAccessException(this);
                }
                if (_Manufacturer != value)
                {
                    _Manufacturer = value;
                    if (OnLinkInformationChanged != null)
                    {
                        OnLinkInformationChanged(_ReferenceTag, this);
                    }
                }
            }
        }
        public override string EngineeringTool
        {
            set
            {
                if (ReadOnly)
                {
                    throw new LinkAccessException(this);
                }
                if (_EngineeringTool != value)
                {
                    _EngineeringTool = value;
                    if (OnLinkInformationChanged != null)
                    {
                        OnLinkInformationChanged(_ReferenceTag, this);
                    }
                }
            }
        }
        public override string Name
        {
            // Unlike the other descriptive fields, a name change raises OnNameChanged instead of
            // OnLinkInformationChanged.
            set
            {
                if (ReadOnly)
                {
                    throw new LinkAccessException(this);
                }
                if (_Name != value)
                {
                    _Name = value;
                    if (OnNameChanged != null)
                    {
                        OnNameChanged(_ReferenceTag, this);
                    }
                }
            }
        }
        public override string ApplicativeVersion
        {
            set
            {
                if (ReadOnly)
                {
                    throw new LinkAccessException(this);
                }
                if (_ApplicativeVersion != value)
                {
                    _ApplicativeVersion = value;
                    if (OnLinkInformationChanged != null)
                    {
                        OnLinkInformationChanged(_ReferenceTag, this);
                    }
                }
            }
        }
        public override SymbolsLinkSourceApplicativeStatus SymbolsLinkSourceApplicativeStatus
        {
            // Besides raising its own event, this change is logged at Dump level.
            set
            {
                if (ReadOnly)
                {
                    throw new LinkAccessException(this);
                }
                if (_SymbolsLinkSourceApplicativeStatus != value)
                {
                    _SymbolsLinkSourceApplicativeStatus = value;
                    if ((_ModuleLogLevel & IntensiveLogLevel.Dump) > 0)
                    {
                        LogHelper.Info("Link " + _ID + ": SymbolsLinkSourceApplicativeStatus changed to " + _SymbolsLinkSourceApplicativeStatus.ToString());
                    }
                    if (OnSymbolsLinkSourceApplicativeStatusChanged != null) { OnSymbolsLinkSourceApplicativeStatusChanged(_ReferenceTag, this); }
                }
            }
        }
        public DataErrorList DataErrors { get { return _DataErrors; } }
        #endregion

        #region Events
        /// <summary>
        /// Handlers receive the reference tag and the link itself, except OnLinkPublished, which
        /// receives the link as both arguments.
        /// </summary>
        public event LinkEventHandler OnLinkInformationChanged;
        public event LinkEventHandler OnSymbolsLinkSourceApplicativeStatusChanged;
        public event LinkEventHandler OnSpecificLinkPropertiesChanged;
        public event LinkEventHandler OnSourceFileDateChanged;
        public event LinkEventHandler OnLastUpdateDateChanged;
        public event LinkEventHandler OnUpdateModeChanged;
        public event LinkEventHandler OnStateChanged;
        public event LinkEventHandler OnLinkUpdated;
        public event LinkEventHandler OnLinkPublished;
        public event LinkEventHandler OnNameChanged;
        public event LinkEventHandler OnSourceChanged;
        public event LinkEventHandler OnReferenceTagChanged;
        public event LinkEventHandler OnLinkClosing;
        public event LinkEventHandler OnLinkClosed;
        #endregion

        #region Methods

        /// <summary>
        /// TheID null asks UniqueIDGenerator for the next ID. An ID already in the cache throws
        /// ItemIDException before any list is created. _UseAsInternalSource is set before the
        /// handler is chosen because the choice depends on it.
        /// </summary>
        protected BaseSymbolsLink(string TheID, bool UseAsInternalSource, bool RestoreMode = false)
        {
            _UseAsInternalSource = UseAsInternalSource;
            if (_UseAsInternalSource)
            {
                EvaluateState = EvaluateStateForInternalSource;
            }
            else
            {
                EvaluateState = EvaluateStateForExternalSource;
            }
            // Create UniqueIDGenerator for Symbols and DataType
          _IdGenerator.ManageWithGUID = true;
            // Managed SymbolsLink ID cache settings
            if (TheID == null)
            {
                // Existing comment covers reuse of freed numbers; the generator also records this
                // link against the ID.
                _ID = UniqueIDGenerator.UseNextSymbolsLinkID(this); // get a ID from the cache by preferring to restore a "free" ID number, or create a new one
            }
            else
            {
                if (UniqueIDGenerator.SymbolsLinkIDExist(TheID))
                {
                    throw new ItemIDException("SymbolsLinkIDCache already contains symbols link ID: " + TheID);
                }
                _ID = TheID;
                // A caller-supplied ID is registered explicitly so later links cannot reuse it.
                UniqueIDGenerator.CacheSymbolsLinkID(_ID, this); // add item into ID cache: 
            }
            // create all link properties that are mandatory.
            // All containers are created anyway.  Nevertheless, User can chose the SymbolsLinkUpdateMode.None to disable the link container updates.
            _DataErrors = new DataErrorList();
            // Both lists are built with this link as owner. Added, modified and removing elements
            // all route to one handler, which marks internal sources NewVersionExist outside
            // restore, publish and initial states.
            _DataTypes = new DataTypeList(this, null); // Get the link containers with required parameters.
            _DataTypes.OnElementModified += WhenDataTypeListElementModified;
            _DataTypes.OnElementAdded += WhenDataTypeListElementModified;
            _DataTypes.OnElementRemoving += WhenDataTypeListElementModified;
            _Symbols = new SymbolList(this, null); // Get the link containers with required parameters.
            _Symbols.OnElementModified += WhenSymbolListElementModified;
            _Symbols.OnElementAdded += WhenSymbolListElementModified;
            _Symbols.OnElementRemoving += WhenSymbolListElementModified;
            // Changes to the comment are re-raised as OnLinkInformationChanged.
            _Comment.OnModified += WhenLinkCommentModified;

            // create non mandatory items.
            _EnsureUniqueSymbolNames = false;
            _EnsureUniqueDataTypeNames = false;
            _Manufacturer = string.Empty;
            // Set internal fields/objects.
            _Connection = null;
            _UpdateFromExtensionModuleInProgress = false;

            // Specific property changes are forwarded as OnSpecificLinkPropertiesChanged.
            _SpecificLinkProperties.OnPropertiesChanged += WhenSpecificLinkPropertiesContentChanged;

            // The handler was already chosen above, so this first event reaches the right machine.
            // Initialise sends an external link to Pending with Unknown/NoSource, and an internal
            // link to UpToDate.
            if (RestoreMode)
            {
                EvaluateState(InternalLinkEvent.RestoreMode);
            }
            else
            {
                // SlsSymbolsLink constructor (handling of state machine after initialisation
                EvaluateState(InternalLinkEvent.Initialise);

            }
        }
        /// <summary>
        /// Destructor, not supposed to be called if link has been Disposed otherwise log an error
        /// </summary>
        ~BaseSymbolsLink()
        {
            // The finalizer logs an error when Dispose was never reached, so every link must go through
            // Dispose, which is itself only allowed while SymbolsSharingManager.AllowLinkDispose
            // is true.
            if (!_Invalid)
            {
                // Logs only; the finalizer releases nothing itself.
                LogHelper.Error("A ISymbolsLink is garbaged but it has not be Disposed before :" + _ID);
            }
        }

        public virtual void Dispose()
        {
            // Later calls return immediately because _Invalid is set before any other work.
            if (_Invalid) { return; }

            _Invalid = true; // Set first to avoid any recall
            // Only the manager may dispose a link. A direct call from user code throws here.
            if (!SymbolsSharingManager.AllowLinkDispose)
            {
                throw new SymbolsSharingException("Can't call directly Dispose() ISymbolsLink from user code. Uses SymbolsSharingManager.LinkList.Remove(ISymbolsLink) instead.");
            }

              _Comment.OnModified -= WhenLinkCommentModified; // to free down project file comment, purpose  of slc file comment might be kept
              // Base-class cleanup of the link information runs right after the comment handler is
              // unhooked.
              SymbolsLinkInformationFreeMemory();

            // The watcher is stopped before the connection it watches is freed in OnDispose.
            if (_FileWatcher != null)
            {
                _FileWatcher.Dispose();
                _FileWatcher = null;
            }
            _DataErrors.Clear();

            _SpecificLinkProperties.OnPropertiesChanged -= WhenSpecificLinkPropertiesContentChanged;
            // Allow derivatives classes to call their onDispose method
            OnDispose();
            // Allow the GC to free memory used by Symbols and DataTypes
            _Symbols = null;
            // The lists are nulled only after OnDispose, which still needs them to unhook its
            // handlers and dispose them.
            _DataTypes = null;
            _BelongToGroup = null;
            _FormatInUse = null;
            _SourceSymbolContainer = null;


            _ReferenceTag = null;

            // Free Symbols and DataTypes ID container
            UniqueIDGenerator.ReleaseSymbolsLinkID(_ID);

            // _ID still holds the released string, so this log line can name the link.
            if ((_ModuleLogLevel & IntensiveLogLevel.Dump) > 0)
            {
                LogHelper.Info("Link " + _ID + ": Disposed");
            }

            // The generator is cleared and dropped last, after the ID is released.
            _IdGenerator.ClearCache();
            _IdGenerator = null;

        }
        /// <summary>
        /// Only OnDemand mode does anything. It returns true when a new version was detected and
        /// DoUpdate was started, whatever that update's result. Dynamic and None modes always
        /// return false.
        /// </summary>
        public bool UpdateNow()
        {
            if ((_ModuleLogLevel & IntensiveLogLevel.Main) > 0)
            {
                LogHelper.Info("Link " + _ID + ": UpdateNow Called");
            }
            if (UpdateMode == SymbolsLinkUpdateMode.OnDemand)
            {
                if (CheckForNewVersion())
                {
                    if ((_ModuleLogLevel & IntensiveLogLevel.Main) > 0)
                    {
                        LogHelper.Info("Link " + _ID + ": UpdateNow Called");
                    }
                    DoUpdate();
                    return true;
                }
                else
                {
                    if ((_ModuleLogLevel & IntensiveLogLevel.Main) > 0)
                    {
                        LogHelper.Info("Link " + _ID + ": UpdateNow() No new version found");
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the settings of WithConnection into the existing connection object through
        /// SetConnectionInfoFrom rather than replacing it, so event subscriptions stay in place. A
        /// current connection is required, and the method returns true whenever it does not throw.
        /// </summary>
        public bool ChangeConnection(IConnectionTo WithConnection)
        {
            if (WithConnection == null)
            {
                throw new ArgumentNullException("WithConnection", "WithConnection parameter cannot be null!");
            }
            SetConnectionInfoFrom(WithConnection);
            return true;
        }
        /// <summary>
        /// Only for SymbolsLink initalised with SymbolsLinkFormat.Access.Publisher mode
        /// </summary>
        /// <returns></returns>
        public bool Publish()
        {
            // Locks on the link, as CheckForNewVersion and InvokeClosing do. A publish cannot then
            // interleave with a version check or a close.
            PublishResult Result;
            // Lock this operation
            lock (this)
            {
                // Process with default connection if defined
                if (_Connection == null)
                    throw new ArgumentException("Connection property cannot be null!");
                // Process with default format if defined
                if (_FormatInUse == null)
                    throw new ArgumentException("LinkFormat property cannot be null!");
                // Only Publisher and SubscriberPublisher formats may publish. A Subscriber format
                // throws LinkAccessException.
                if (_FormatInUse.FormatAccess != SymbolsFormatAccess.Publisher && _FormatInUse.FormatAccess != SymbolsFormatAccess.SubscriberPublisher)
                    throw new LinkAccessException("SymbolsLink " + _ID + " is not Publisher but " + _FormatInUse.FormatAccess.ToString() + ". Symbols cannot be published.");
                // Check connection
                if ((_Connection.Status != ConnectionStatus.Connected) && (_Connection.Status != ConnectionStatus.Disconnected))
                {
                    // Only a Connected or Disconnected connection is accepted. Connecting,
                    // erroring or authentication-requested statuses throw ConnectionException.
                    throw new ConnectionException("Current Connection can't be used for publisher due its current status :" + _Connection.Status.ToString());
                }

                // With a module, the internal machine enters Publishing first. Errors from the
                // previous session are cleared and the module's connection is connected before the
                // module publishes.
                if (_AssociatedModule != null)
                {
                    EvaluateStateForInternalSource(InternalLinkEvent.PublishRequested); // Enter into Publish dedicated sate
                    _DataErrors.Clear(); // Clear previous Connect/Publish session errors.
                    _AssociatedModule.ConnectionInfo.Connect();
                    Result = _AssociatedModule.Publish();
                    //  Backup Cached SymbolsLink state 
                    switch (Result)
                    {
                        // Each PublishResult is mapped to a publish event. Completed, Failed and
                        // Pending all raise OnLinkPublished from the internal handler.
                        case PublishResult.Success:
                            EvaluateStateForInternalSource(InternalLinkEvent.PublishCompleted);
                            break;
                        case PublishResult.Failed:
                            EvaluateStateForInternalSource(InternalLinkEvent.PublishFailed);
                            break;
                        case PublishResult.Pending:
                            EvaluateStateForInternalSource(InternalLinkEvent.PublishPending);
                            break;
                    }
                }
                else
                {
                    // we can't publish following association of format and extension module failed
                    EvaluateStateForInternalSource(InternalLinkEvent.PublishFailed);
                    // Without a module nothing is contacted, and the call reports failure.
                    Result = PublishResult.Failed;
                }
            }
            // Pending counts as success for the caller; only Failed returns false.
            return Result != PublishResult.Failed;
        }
        /// <summary>
        /// Publishes the current content to another connection. The link's own module is reused
        /// when present; otherwise a temporary module is created and disposed afterwards. The
        /// link's connection is replaced only when ReplaceConnection is true and the publish
        /// succeeds.
        /// </summary>
        public bool PublishAs(IConnectionTo WithConnection, bool ReplaceConnection)
        {
            PublishResult Result;
            bool Temporary = false;
            IModuleExtension TemptyModule=null;
            // Lock this operation
            lock (this)
            {
                if (WithConnection == null)
                {
                    throw new ArgumentNullException("WithConnection", "WithConnection parameter cannot be null!");
                }
                if (_FormatInUse == null)
                {
                    throw new ArgumentException("LinkFormat property cannot be null!");
                }
                if (_FormatInUse.FormatAccess != SymbolsFormatAccess.Publisher && _FormatInUse.FormatAccess != SymbolsFormatAccess.SubscriberPublisher)
                    throw new LinkAccessException("SymbolsLink " + _ID + " is not Publisher but " + _FormatInUse.FormatAccess.ToString() + ". Symbols cannot be published.");
                if (WithConnection.Status != ConnectionStatus.Connected && WithConnection.Status != ConnectionStatus.Disconnected)
                {
                    throw new ConnectionException("WithConnection can't be used for publisher due its current status :" + WithConnection.Status.ToString());
                }

                // Publishing is entered before the module is resolved, so list edits made by the
                // module during publication do not flag NewVersionExist.
                EvaluateStateForInternalSource(InternalLinkEvent.PublishRequested); // Enter into Publish dedicated sate

                if (_AssociatedModule == null)
                {
                    try
                    {
                        // The temporary module shares the link's lists and is given
                        // WithConnection. Any exception while building it reports ModuleMissing
                        // and returns false.
                        TemptyModule = SymbolsSharingManager.CreateModuleInstance(_FormatInUse, true);
                        Temporary = true;
                        TemptyModule.AssociatedLink = this as IInternalSymbolsLink;
                        TemptyModule.ListOfDataTypes = _DataTypes; // module Caches the dataTypes (no copy)
                        TemptyModule.ListOfSymbols = _Symbols; // module Caches the symbols (no copy)
                        TemptyModule.ConnectionInfo = WithConnection;
                    }
                    catch 
                    {
                        EvaluateStateForInternalSource(InternalLinkEvent.ModuleMissing);
                        return false;
                    }
                }
                else
                {
                    TemptyModule = _AssociatedModule;
                }     
                // The link listens to WithConnection only for the duration of the publish. Status
                // changes raised while connecting reach this link's state machine, and the
                // subscription is removed right after Publish.
                AttachToConnection(WithConnection); // Because we use the same WithConnection object for wrtiting data into source we need to dispatch Connection Event to the Formware Associated Module, we can use correct connection objet
                    _DataErrors.Clear();
                    // Connect is called on the module's ConnectionInfo: WithConnection for a
                    // temporary module, and the link's own connection when the existing module is
                    // reused.
                    TemptyModule.ConnectionInfo.Connect();
                    Result = TemptyModule.Publish(WithConnection);
                    DetachFromConnection(WithConnection);
                    switch (Result)
                    {
                        case PublishResult.Success:
                            // On success with ReplaceConnection, the link's existing connection is
                            // reconfigured from WithConnection rather than swapped.
                            if (ReplaceConnection)
                            {
                                SetConnectionInfoFrom(WithConnection);
                            }
                            // For file targets, both dates are stamped with the local time of the
                            // publish.
                            if (WithConnection.IsOnlyFile)
                            {
                                 SourceFileDate = DateTime.Now;
                                LastUpdateDate = DateTime.Now;
                            }
                            EvaluateStateForInternalSource(InternalLinkEvent.PublishCompleted);
                            break;
                        case PublishResult.Failed:
                            EvaluateStateForInternalSource(InternalLinkEvent.PublishFailed);
                            break;
                        case PublishResult.Pending:
                            EvaluateStateForInternalSource(InternalLinkEvent.PublishPending);
                            break;
                    }
                    // Only a module created here is detached and disposed; the link's own module
                    // is kept.
                    if (Temporary)
                    {
                        SymbolsSharingManager.DetachAndDisposeModuleInstance(TemptyModule);
                        TemptyModule = null;
                    }
            }
            return Result != PublishResult.Failed;
        }
   
        /// <summary>
        /// Temporaly publish a symbols link content with a given format and a given connection
        /// </summary>
        /// <param name="WithLinkFormat"></param>
        /// <param name="WithConnection"></param>
        /// <param name="ReplaceFormatAndConnection">if TRUE replace the Format &connection of current SymbolsLink from given format and Connection</param>
        /// <returns></returns>
        public bool PublishAs(LinkFormat WithLinkFormat, IConnectionTo WithConnection, bool ReplaceFormatAndConnection)
        {
            // Starts as Failed, so any path that does not publish reports failure.
            PublishResult Result = PublishResult.Failed;
            // Check parameters
            if (WithLinkFormat == null)
            {
                throw new ArgumentNullException("WithLinkFormat", "WithLinkFormat parameter cannot be null!");
            }
            if (WithConnection == null)
            {
                throw new ArgumentNullException("WithConnection", "WithConnection parameter cannot be null!");
            }
            if (WithLinkFormat.FormatAccess != SymbolsFormatAccess.Publisher && WithLinkFormat.FormatAccess != SymbolsFormatAccess.SubscriberPublisher)
            {
                throw new LinkAccessException("WithLinkFormat is not Publisher. Symbols cannot be published.");
            }
            // Unlike the other overloads, the connection itself must also be intended for
            // publishing.
            if (WithConnection.Direction != SymbolsFormatAccess.Publisher)
                throw new LinkAccessException("WithConnection for is not for Publishing!");
            if ((WithConnection.Status != ConnectionStatus.Connected) && (WithConnection.Status != ConnectionStatus.Disconnected))
            {
                throw new ConnectionException("WithConnection can't be used for publisher due its current status :" + WithConnection.Status.ToString());
            }
            // A dynamic format cannot publish over an existing connection unless the link adopts
            // the new format and connection.
            if (WithLinkFormat.SupportsDynamicConnection && _Connection != null && !ReplaceFormatAndConnection)
            {
                throw new LinkAccessException("Can't PublishAs a Dynamic format when Connection already established");
            }
            // Lock this operation
            lock (this)
            {
                // Without replacement, a temporary module publishes and the link is left
                // unchanged. With replacement, the format, connection and module become the link's
                // own.
                bool UseExistingModule = !ReplaceFormatAndConnection;
                // Change the module instance if necessary
                if (!UseExistingModule)
                {
                    bool NewModuleRequired = false;
                    bool SetNewConnection = true;

                    // With no current format, or a different format instance, a new module is
                    // built. The old module is unhooked and disposed only when the DLL name
                    // differs.
                    if (_FormatInUse == null)
                    {
                        _FormatInUse = WithLinkFormat;
                        NewModuleRequired = true;
                    }
                    else if (_FormatInUse != WithLinkFormat)
                    {
                        if ((_FormatInUse.DllName != WithLinkFormat.DllName) && (_AssociatedModule != null))
                        {
                            // is Dll changed, detach the module.
                            _AssociatedModule.OnRequestWriteAccess -= AssociatedModule_OnRequestWriteAccess;
                            _AssociatedModule.OnRequestStateSetFromModule -= AssociatedModule_OnRequestStateSetFromModule;
                            SymbolsSharingManager.DetachAndDisposeModuleInstance(_AssociatedModule);
                            _AssociatedModule = null;
                        }
                        NewModuleRequired = true;
                        _FormatInUse = WithLinkFormat;
                    }
                    // An equal connection is kept. A different one is released through the
                    // Connection setter, which disconnects and disposes it.
                    if (_Connection != null)
                    {
                     if (_Connection.Equals(WithConnection))
                    {
                            // keep current connection
                            SetNewConnection = false;
                        }
                    else
                    {
                        Connection = null; // This does the disconnection and freedom of current connection too
                    }
                    }
                    if (SetNewConnection)
                    {
                        // The Connection setter attaches the link's handlers (outside Restoring),
                        // marks the connection used, passes it to the module and rebuilds the file
                        // watcher.
                        Connection = WithConnection;
                    }
                    if (NewModuleRequired)
                    {
                        // Instanciate a new Module
                        try
                        {
                            // The new module is wired directly rather than through the
                            // AssociatedModule setter, so the dynamic-only update lock is not
                            // re-evaluated here. A construction failure reports ModuleMissing and
                            // returns false.
                            _AssociatedModule = SymbolsSharingManager.CreateModuleInstance(WithLinkFormat, true);
                            _AssociatedModule.AssociatedLink = this as IInternalSymbolsLink;
                            _AssociatedModule.ListOfDataTypes = _DataTypes; // module Caches the dataTypes (no copy)
                            _AssociatedModule.ListOfSymbols = _Symbols; // module Caches the symbols (no copy)
                            _AssociatedModule.ConnectionInfo = WithConnection;
                            _AssociatedModule.OnRequestWriteAccess += AssociatedModule_OnRequestWriteAccess;
                            _AssociatedModule.OnRequestStateSetFromModule += AssociatedModule_OnRequestStateSetFromModule;
                        }
                        catch
                        {
                            EvaluateStateForInternalSource(InternalLinkEvent.ModuleMissing);
                            return false;
                        }
                    }
                    else
                    {
                        // A retained module is pointed at the new connection before connecting.
                        _AssociatedModule.ConnectionInfo = WithConnection;  // Force SLC publisher SaveLinkFormat
                    }
                    // Publishing is entered after the module and connection are in place. Errors
                    // are cleared and the connection is connected; Publish runs only if the status
                    // is then Connected.
                    EvaluateStateForInternalSource(InternalLinkEvent.PublishRequested); // Enter into Publish dedicated sate
                    _DataErrors.Clear(); // Clear previous Connect/Publish session errors.
                    _AssociatedModule.ConnectionInfo.Connect();
                    if (_AssociatedModule.ConnectionInfo.Status == ConnectionStatus.Connected)
                    {
                    Result = _AssociatedModule.Publish();
                }
                    else
                    {
                        Result = PublishResult.Failed;
                    }
                }
                else
                {
                // using PublishWithTemporaryModule make freeMemory before uploading DataType -> impossible
                Result = PublishWithTemporaryModule(WithLinkFormat, WithConnection);
                }
                //  Backup Cached SymbolsLink state 
                switch (Result)
                {
                    // The same result mapping as Publish, plus the file-date stamping for file
                    // targets.
                    case PublishResult.Success:
                        if (WithConnection.IsOnlyFile)
                        {
                            SourceFileDate = DateTime.Now;
                            LastUpdateDate = DateTime.Now;
                        }
                        EvaluateStateForInternalSource(InternalLinkEvent.PublishCompleted);
                        break;
                    case PublishResult.Failed:
                        EvaluateStateForInternalSource(InternalLinkEvent.PublishFailed);
                        break;
                    case PublishResult.Pending:
                        EvaluateStateForInternalSource(InternalLinkEvent.PublishPending);
                        break;
                }
            }
            return Result != PublishResult.Failed;
        }
        /// <summary>
        /// Get a virgin connection object for interacting with source
        /// </summary>
        /// <returns>IConnectionTo instance if succeed or null if no Extension Module linked to SymbolsLink</returns>
        public IConnectionTo GetVirginConnection(SymbolsFormatAccess WhishedAccess = SymbolsFormatAccess.Subscriber)
        {
            // Returns a fresh connection created by the current module for the requested access.
            // The link's own connection is not touched, and the method returns null when no module
            // is attached.
            if (_AssociatedModule != null)
            {
                return _AssociatedModule.CreatesNewConnection(WhishedAccess);
            }
            return null;
        }
        public IConnectionTo GetVirginConnection(LinkFormat TheFormatToUse, SymbolsFormatAccess WhishedAccess = SymbolsFormatAccess.Subscriber)
        {
            IConnectionTo Connection = null;
            // The current module is reused only when it was created for the very same format
            // instance. Otherwise a short-lived module is created with false, asked for a
            // connection, then closed and disposed. The returned connection outlives that module,
            // and the result is null when creation returns null.
            if ((_AssociatedModule != null) && (_AssociatedModule.AssociatedLinkFormat == TheFormatToUse))
            {
                Connection = _AssociatedModule.CreatesNewConnection(WhishedAccess);
            }
            else
            {
                IModuleExtension SpecialModule = SymbolsSharingManager.CreateModuleInstance(TheFormatToUse, false);
                if (SpecialModule != null)
                {
                    Connection = SpecialModule.CreatesNewConnection(WhishedAccess);
                    SpecialModule.Close();
                    SpecialModule.Dispose();
                }
                SpecialModule = null;
            }
            return Connection;
        }
        public IConnectionTo GetVirginConnection(IConnectionTo BasedOnThisConnection)
        {
            // Derives a new connection from an existing one through the module; null without a
            // module.
            if (_AssociatedModule != null)
            {
                return _AssociatedModule.CreatesNewConnection(BasedOnThisConnection);
            }
            return null;
        }

        /// <summary>
        /// Compares data types and symbols through the lists' Equals overloads, passing
        /// OnlyUserDefined through. The non-short-circuit &amp; runs both comparisons even when the
        /// first fails.
        /// </summary>
        public bool HasSameContentThan(ISymbolsLink ComprareLink, bool OnlyUserDefined=false)
        {
            // reference SymbolsLink must be updated dyn.
            bool DataTypeValidityCheck = _DataTypes.Equals(ComprareLink.DataTypes, OnlyUserDefined);
            bool SymbolValidityCheck = _Symbols.Equals(ComprareLink.Symbols, OnlyUserDefined);
            return DataTypeValidityCheck & SymbolValidityCheck;
        }
        public IEnumerator<Symbol> GetFlatStructureEnumerator()
        {
            // Hands out the generator's flat symbol enumerator, so the order is the generator's
            // own.
            return _IdGenerator.FlatEnumerator;
        }
        public IItemCommonProperties GetItemByID(string WithID)
        {
            // The generator's tables are tried in a fixed order: data types, symbols, data type
            // groups, sub-items, then array dimensions. The first non-null hit is returned, so an
            // ID present in an earlier table hides any later match. The result is null when no
            // table knows the ID.
            IItemCommonProperties Result = _IdGenerator.GetDataTypeAssociatedToID(WithID);
            if (Result == null)
            {
                Result = _IdGenerator.GetSymbolAssociatedToID(WithID);
                if (Result == null)
                {
                    Result = _IdGenerator.GetDataTypesGroupAssociatedToID(WithID);
                    if (Result == null)
                    {
                        Result = _IdGenerator.GetSymbolSubItemAssociatedToID(WithID);
                        if (Result == null)
                        {
                            Result = _IdGenerator.GetDataTypeSubItemAssociatedToID(WithID);
                            if (Result == null)
                            {
                                Result = _IdGenerator.GetSymbolSubItemAssociatedToID(WithID);
                                if (Result == null)
                                {
                                    Result = _IdGenerator.GetArrayDimensionAssociatedToID(WithID);
                                }
                            }
                        }
                    }
                }
            }
            return Result;
        }
        public override string ToString()
        {
            // Reads the format's ID, so it needs a format to be set.
            return _ID + ":" + _Name + ", format: " + _FormatInUse.ID + ", " + _ApplicativeVersion;
        }

        #endregion

        /// <summary>
        /// Field initializers run before the constructor body, so the constructor can set
        /// ManageWithGUID on this instance. Dispose clears it and sets it to null.
        /// </summary>
        protected UniqueIDGenerator _IdGenerator = new UniqueIDGenerator();
        /// <summary>
        /// Called by ISL Dispose method,
        /// If required should be overriden to allow free resources in derivatives classes
        /// </summary>
        protected virtual void OnDispose()
        {
            // Free used connection if any
            FreeUsedConnection();
            // The connection is freed first. The module is then unhooked and disposed and the
            // field set to null, so InvokeClosing afterwards skips its own module-closing branch.
            if (_AssociatedModule != null)
            {
                _AssociatedModule.OnRequestWriteAccess -= AssociatedModule_OnRequestWriteAccess;
                _AssociatedModule.OnRequestStateSetFromModule -= AssociatedModule_OnRequestStateSetFromModule;
                SymbolsSharingManager.DetachAndDisposeModuleInstance(_AssociatedModule);
                _AssociatedModule = null;
            }
            // Raises CloseLink and the closing and closed events before the lists are torn down,
            // so handlers can still read link content.
            InvokeClosing();
            // Handlers are removed before each list is disposed, so disposal cannot call back into
            // the link.
            _Symbols.OnElementModified -= WhenSymbolListElementModified;
            _Symbols.OnElementAdded -= WhenSymbolListElementModified;
            _Symbols.OnElementRemoving -= WhenSymbolListElementModified;
            _Symbols.Dispose();
            _DataTypes.OnElementModified -= WhenDataTypeListElementModified;
            _DataTypes.OnElementAdded -= WhenDataTypeListElementModified;
            _DataTypes.OnElementRemoving -= WhenDataTypeListElementModified;
            _DataTypes.Dispose();
        }

        /// <summary>
        /// Overwritten in the constructor before it is read, so this default never takes effect on
        /// a constructed link.
        /// </summary>
        protected bool _UseAsInternalSource = true;
        /// <summary>
        /// Check using Format property if current SymbolLink has a new version
        /// if Connection  include a SourceFileDate check otherwise
        /// Module CheckVersion() is called to check if a new version is available
        /// </summary>
        /// <returns></returns>
        protected bool CheckForNewVersion()
        {
            // Internal sources never report a new version. A known NewVersionExist state
            // short-circuits to true. Otherwise only file-only connections are compared by last
            // write time, and the stored date is not updated here. Example: stored 10:00 and file
            // written 10:05 gives true. File.GetLastWriteTime returns a fixed 1601 date for a
            // missing file, so a missing file also differs.
            lock (this)
            {
                // Quick check for internal SymbolsLink
                if (_UseAsInternalSource)return false;
                // Or we already known that a new Version exist
                if (State == SymbolsLinkState.NewVersionExist)   return true;
                // Else or we check if a FileSourceDate check is emough or we ask the module
                DateTime TheLastWriteTime = File.GetLastWriteTime(_Connection.IdentifierName);
                if (_Connection.IsOnlyFile && _SourceFileDate != TheLastWriteTime)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        protected void InvokeClosing()
        {
            // The flag is tested before the lock and set inside it, and the body runs at most
            // once.
            if (_ClosingInvoked) { return; }

            lock (this)
            {
                _ClosingInvoked = true;
                // The order is CloseLink, then OnLinkClosing, then the module is closed and all
                // its handlers removed, including the manager's error and virtual-link handlers,
                // then OnLinkClosed.
                EvaluateState(InternalLinkEvent.CloseLink);
                if (OnLinkClosing != null) { OnLinkClosing(ReferenceTag, this); }

                if (_AssociatedModule != null)
                {
                    _AssociatedModule.Close();
                    _AssociatedModule.OnError -= SymbolsSharingManager.OnModuleError;
                    _AssociatedModule.OnRequestVirtualLinkCreation -= SymbolsSharingManager.OnModuleRequestVirtualLinkCreation;
                    _AssociatedModule.OnRequestWriteAccess -= AssociatedModule_OnRequestWriteAccess;
                    _AssociatedModule.OnRequestStateSetFromModule -= AssociatedModule_OnRequestStateSetFromModule;
                }
                if (OnLinkClosed != null) { OnLinkClosed(ReferenceTag, this); }
            }
        }

        protected void AttachToConnection(IConnectionTo TheConnection)
        {
            // Must be paired with DetachFromConnection. C# events call a handler once per
            // subscription, so attaching twice would double every state transition.
            if (TheConnection != null)
            {
                TheConnection.OnStatusChange += WhenConnectionStatusChange;
                TheConnection.OnIdentifierNameChanged += WhenConnectionNameChange;
                TheConnection.Parameters.OnConnectionParameterValueChanged += WhenConnectionParameterValueChanged;
                TheConnection.Parameters.OnConnectionParametersListChanged += WhenConnectionParametersListChanged;
            }
        }

        protected void DetachFromConnection(IConnectionTo TheConnection)
        {
            if (TheConnection != null)
            {
                // Null is ignored, which lets callers detach without checking.
                TheConnection.OnStatusChange -= WhenConnectionStatusChange;
                TheConnection.OnIdentifierNameChanged -= WhenConnectionNameChange;
                TheConnection.Parameters.OnConnectionParameterValueChanged -= WhenConnectionParameterValueChanged;
                TheConnection.Parameters.OnConnectionParametersListChanged -= WhenConnectionParametersListChanged;
            }
        }

        /// <summary>
        /// Finishes a restore. With a format, it attaches to and connects the restored connection.
        /// Without one, an external link is forced into BackUp/ModuleNotFound through the fields,
        /// without events. Updates are then allowed, and a successful connect decides the state
        /// from the update mode and the version check.
        /// </summary>
        protected void CompleteRestoreProcess()
        {

            bool ConnectionCompleted = false;
            if (Format != null)
            {
                AttachToConnection(_Connection);
                _Connection.Connect();
                ConnectionCompleted = _Connection.Status == ConnectionStatus.Connected;
            }
            else if (!_UseAsInternalSource)
            {
                // If subSource Link (verification , we reset both state and Source because nothing else exist to check.
                _Source = SymbolsLinkSource.BackUp;
                // Direct field writes, so no state or source events fire during restore.
                _InternalLinkState = InternalLinkState.BackUp;
                _State = SymbolsLinkState.ModuleNotFound;
            }
            _UpdateAllowed = true;
            if (ConnectionCompleted)
            {
                // With a mode other than None, Source becomes Connection. A new version triggers
                // an update in Dynamic mode and NewVersionPending otherwise. With no new version,
                // _State is set to UpToDate directly, without an event.
                if (_UpdateMode != SymbolsLinkUpdateMode.None)
                {
                    Source = SymbolsLinkSource.Connection;
                    if (CheckForNewVersion())
                    {
                        if (_UpdateMode == SymbolsLinkUpdateMode.Dynamic)
                        {
                            DoUpdate(); // we ignore onDemand settings due to cas where connection file exit. if file is not nofound causes a warning event which let use create a new source etc..
                        }
                        else
                        {
                            EnterInState_NewVersionOfSource(SymbolsLinkState.NewVersionExist, true);
                        }
                    }
                    else
                    {
                        _State = SymbolsLinkState.UpToDate;
                    }
                }
                else // Redundant version set Source to loaded -> Same as Module constructor
                {
                    // Update mode None uses the loaded content as-is and does not track the source
                    // version.
                    _InternalLinkState = InternalLinkState.UpToDate;
                    Source = SymbolsLinkSource.Loaded;
                    State = SymbolsLinkState.Unknown;

                }
            }
     
        }
        protected void FreeUsedConnection()
        {
            if (_Connection != null)
            {
                // Handlers are detached before Disconnect, so the link does not react to the
                // Disconnected status this connection raises while being freed. The module's
                // connection reference and the file watcher are cleared with it. Nothing happens
                // when no connection is set.
                _Connection.IsUsedInALink = false;
                DetachFromConnection(_Connection);
                _Connection.Disconnect();
                _Connection.Dispose();
                _Connection=null;
                if (_AssociatedModule !=null) { _AssociatedModule.ConnectionInfo = null; }
                if (_FileWatcher != null)
                {
                    _FileWatcher.Dispose();
                    _FileWatcher = null;
                }
            }
        }

        protected void SetReadOnlyDependingOnFormatAccess()
        {
           
            // External (subscriber) links become read-only and internal sources stay writable. The
            // format access itself is not consulted.
            _ReadOnly = !_UseAsInternalSource;
        }
        internal void DoUpdate(string CachedFilePath)
        {
            // Updates from a file already on disk instead of asking the module to fetch. A module
            // is required, and UpdateStarted runs before the read.
            if (_AssociatedModule == null)
            {
                throw new LinkAccessException("Update is not possible. Extension Module is not set!");
            }
            UpdateStarted();
            try
            {
                // On success with a file-only connection, SourceFileDate takes the cached file's
                // write time and OnLinkUpdated fires. A false result raises no event but still
                // ends with UpdateFinished(true).
                if (_AssociatedModule.UpdateWithCachedFile(CachedFilePath))
                {
                    // update LastDateUpdate according file update date
                    if (_Connection.IsOnlyFile)
                    {
                        SourceFileDate = File.GetLastWriteTime(CachedFilePath);
                    }
                    if (OnLinkUpdated != null) { OnLinkUpdated(ReferenceTag, this); }
                }
            }
            catch (UserCodeException Ex)
            {
                // A user code exception finishes the update, resets the state field to Unknown,
                // disconnects and rethrows. Other exceptions are only logged, and the update still
                // finishes as successful.
                LogHelper.Error("User code exception while updating SymbolsLink! SymbolsLink name: " + this.Name, Ex);
                UpdateFinished(true);
                _State = SymbolsLinkState.Unknown;
                // we handle exception by disconnect- should be stuff raising problem ?
                _Connection.Disconnect();
                throw;
            }
            catch (Exception Ex)
            {
                LogHelper.Error("Error while updating SymbolsLink! SymbolsLink name: " + this.Name, Ex);
            }
            UpdateFinished(true);
        }

        internal void DoUpdate()
        {
            // Starts as Failed so a pass interrupted before the module call has a defined result.
            SubscribeResult Result = SubscribeResult.Failed;
            if (_AssociatedModule == null)
            {
                throw new LinkAccessException("Update is not possible. Extension Module is not set!");
            }
            // Returns silently when updates are not allowed: before restore completes, after
            // ModuleMissing, or once Closed.
            if (!_UpdateAllowed) { return; }
            do
            {
                // Cleared at the start of each pass. Only a BadAuthentication result while
                // connected, or a ConnectionParameterChanged handled during the pass, requests
                // another pass.
                _EnableUpdateLoop = false;
                try
                {
                    UpdateStarted();
                    // Errors are cleared per pass, so after a retry only the last attempt's errors
                    // remain.
                    _DataErrors.Clear();
                    Result = _AssociatedModule.Update();
                    switch (Result)
                    {
                        // InProgress counts as success like Completed and stamps LastUpdateDate
                        // with the local time.
                        case SubscribeResult.Completed:
                        case SubscribeResult.InProgress:
                            // update LastDateUpdate according system date
                            LastUpdateDate = DateTime.Now;
                            UpdateFinished(true);
                            break;
                        case SubscribeResult.BadAuthentication:
                            UpdateFinished(false);
                            // If no new connection in progress while update initiate Link is waiting NewAuthentication and reinit an Update loop
                            if (_Connection.Status == ConnectionStatus.Connected) { _EnableUpdateLoop = true; }
                            break;
                        case SubscribeResult.BadSource:
                            // BadSource also flags an error on the connection object before the
                            // failure is reported.
                            _Connection.ConnectionError();
                            UpdateFinished(false);
                            break;
                        case SubscribeResult.Failed:
                            UpdateFinished(false);
                            break;
                    }
                    // update LastDateUpdate according file update date
                    if (_Connection.IsOnlyFile)
                    {
                        // The file date is refreshed after every pass that completes without an
                        // exception, whatever the result, so an unchanged file does not look new
                        // afterwards.
                        SourceFileDate = File.GetLastWriteTime(_Connection.IdentifierName);
                    }

                }
                catch (UserCodeException Ex)
                {
                    // Exceptions clear the in-progress flag and report UpdateFailed. User code
                    // exceptions are rethrown, which ends the loop; other exceptions are
                    // swallowed.
                    LogHelper.Error("User code exception while updating SymbolsLink! SymbolsLink name: " + this.Name, Ex);
                    _UpdateFromExtensionModuleInProgress = false;
                    EvaluateState(InternalLinkEvent.UpdateFailed);
                    throw;
                }
                catch (Exception Ex)
                {
                    LogHelper.Error("Error while updating SymbolsLink! SymbolsLink name: " + this.Name, Ex);

                    _UpdateFromExtensionModuleInProgress = false;
                    EvaluateState(InternalLinkEvent.UpdateFailed);
                }
            } while (_EnableUpdateLoop == true);  // this occurs if a new request for updated arrive meanwhile
        }


        internal void GetContentStarted()
        {
            // Marks the module as writing, so ReadOnly reports false until GetContentFinished.
            // ReadStart only has an effect from Pending or Restoring.
            _UpdateFromExtensionModuleInProgress = true;
            EvaluateState(InternalLinkEvent.ReadStart);
        }

        internal void GetContentFinished(SubscribeResult ReadResult)
        {
            _UpdateFromExtensionModuleInProgress = false;
            // BadAuthentication, BadSource and Failed all become ReadFailed. Any SubscribeResult
            // value not listed throws NotImplementedException.
            switch (ReadResult)
            {
                case SubscribeResult.Completed:
                    EvaluateState(InternalLinkEvent.ReadCompleted);
                    break;
                case SubscribeResult.InProgress:
                    EvaluateState(InternalLinkEvent.ReadInProgress);
                    break;
                case SubscribeResult.BadAuthentication:
                case SubscribeResult.BadSource:
                case SubscribeResult.Failed:
                    EvaluateState(InternalLinkEvent.ReadFailed);
                    break;
                default:
                    throw new NotImplementedException("Missing state Handling");
            }
        }

        internal void UpdateStarted()
        {
            if ((_ModuleLogLevel & IntensiveLogLevel.Main) > 0)
            {
                LogHelper.Info("Link " + _ID + ": Update started");
            }
            _UpdateFromExtensionModuleInProgress = true;
            // Modified flags are reset before the module writes, so afterwards they mark only the
            // changes made since this update began.
            DataTypes.ResetModifiedFlag(); // reset modified Flag when update is initiated. any new modification may override it, all object must be updated
            Symbols.ResetModifiedFlag();
            // Calls the external handler directly rather than through EvaluateState.
            EvaluateStateForExternalSource(InternalLinkEvent.UpdateStarting);
        }


        internal void UpdateFinished(bool Success)
        {
            if ((_ModuleLogLevel & IntensiveLogLevel.Main) > 0)
            {
                LogHelper.Info("Link " + _ID + ": Update Completed");
            }
            // Clears the in-progress flag before the state machine runs, so ReadOnly and the
            // connection callbacks see the update as finished.
            _UpdateFromExtensionModuleInProgress = false;
            if (Success)
            {
                EvaluateStateForExternalSource(InternalLinkEvent.UpdateFinished);
            }
            else
            {
                EvaluateStateForExternalSource(InternalLinkEvent.UpdateFailed);
            }
        }

        internal void SetConnectionInfoFrom(IConnectionTo Source)
        {
            // Needs an existing connection, which is reconfigured in place from the given one. The
            // file watcher is rebuilt because the identifier may have changed.
            _Connection.Reconfigure(Source as ConnectionBase);
            if (_FileWatcher != null) { _FileWatcher.Dispose(); }
            if (SymbolFileWatcher.IsNeeded(this)) { _FileWatcher = new SymbolFileWatcher(this); }
        }

        internal void ContentModificationDeclaration()
        {
            // Only internal sources react, and not while publishing, so content written during a
            // publish does not mark a new version.
            if (_UseAsInternalSource)
            { 
                if (_InternalLinkState != InternalLinkState.Publishing)
                {
                    State = SymbolsLinkState.NewVersionExist;
                }
            }

        }
        internal void NotifySourceNotReachable()
        {
            // Both notifications are forwarded to the link's connection, which drives the
            // resulting status events.
            _Connection.ConnectionMightBeLost();
        }

        internal void NotifySourceHasBeenRecovered()
        {
            (Connection as ConnectionBase).TryRecoverConnection();
        }

        internal void NotifySourceHasBeenModified()
        {
            // A disconnected source is only asked to recover. Its status change will run the
            // version check later through ManageConnectionStatusConnected.
            if (_Connection.Status != ConnectionStatus.Connected)
            {
                _Connection.TryRecoverConnection();
                return;
            }
            // OnDemand lets the state machine decide how to show the new version. Dynamic pulls it
            // at once when CheckForNewVersion agrees, and None ignores the change.
            if (UpdateMode == SymbolsLinkUpdateMode.OnDemand)
            {
                EvaluateState(InternalLinkEvent.NewVersionOfSource);
            }
            else if (CheckForNewVersion())
            {
                if (UpdateMode == SymbolsLinkUpdateMode.Dynamic)
                {
                    DoUpdate();
                }
            }
        }

        internal void NotifySourceNewSourceVersion()
        {
            // Sets the public state directly, without going through the state machine, and only in
            // OnDemand mode.
            if (UpdateMode == SymbolsLinkUpdateMode.OnDemand)
            {
                State = SymbolsLinkState.NewVersionExist;
            }
        }

        internal void NotifyFormatNotFound()
        {
            // Both setters raise their events; the internal machine state is left as it is.
            Source = SymbolsLinkSource.NoSource;
            State = SymbolsLinkState.ModuleNotFound;
        }

        internal void CheckIfNewVersion()
        {
            // Compares the file time with LastUpdateDate, unlike CheckForNewVersion, which uses
            // SourceFileDate. Example: last update at 09:00 and file written at 09:30 gives
            // NewVersionExist. The check applies only to OnDemand links with a file-only
            // connection.
            if (UpdateMode == SymbolsLinkUpdateMode.OnDemand)
            {
                if (Connection != null)
                {
                    if(Connection.IsOnlyFile)
                    {
                        if (LastUpdateDate < File.GetLastWriteTime(Connection.IdentifierName))
                        { 
                                State = SymbolsLinkState.NewVersionExist;
                        }
                    }
                }
            }
        }
        internal void InternalForceSource(SymbolsLinkSource WithSource)
        {
            // Goes through the Source setter, so OnSourceChanged fires when the value differs.
            Source = WithSource;
        }
        private PublishResult PublishWithTemporaryModule(LinkFormat WithLinkFormat, IConnectionTo WithConnection)
        {
            IModuleExtension TemporaryModule;
            PublishResult Result = PublishResult.Failed;

            // Enters Publishing before building the module. A module construction failure reports
            // ModuleMissing and returns Failed.
            EvaluateStateForInternalSource(InternalLinkEvent.PublishRequested); // Enter into Publish dedicated sate

            try
            {
                TemporaryModule = SymbolsSharingManager.CreateModuleInstance(WithLinkFormat, true);
                TemporaryModule.AssociatedLink = this as IInternalSymbolsLink;
                TemporaryModule.ListOfDataTypes = _DataTypes; // module Caches the dataTypes (no copy)
                TemporaryModule.ListOfSymbols = _Symbols; // module Caches the symbols (no copy)
                TemporaryModule.ConnectionInfo = WithConnection; // module Caches the SymbolsContainerIdentifier (no copy)
            }
            catch
            {
                EvaluateStateForInternalSource(InternalLinkEvent.ModuleMissing);
                return PublishResult.Failed;
            }

            // Connects WithConnection itself while the link listens to it. Publish is attempted
            // only if the status is then Connected.
            AttachToConnection(WithConnection);
            WithConnection.Connect();
            _DataErrors.Clear();
            if (WithConnection.Status == ConnectionStatus.Connected)
            {
                Result = TemporaryModule.Publish(WithConnection);
            }
            else
            {
                // When the connection fails, access denial and unvalidated destinations are logged
                // and forwarded as CantWriteSymbolFile. Other validation results leave only the
                // Failed result.
                switch (WithConnection.LastConnectionValidationStatus)
                {
                    case SourceValidateConnectionStatus.SourceAccessDenied:
                        LogHelper.Error("Access denied while Publishing for " + WithConnection.IdentifierName);
                        SymbolsSharingManager.ForewardError(ErrorCodes.CantWriteSymbolFile, "Access denied for " + WithConnection.IdentifierName);
                        break;
                    case SourceValidateConnectionStatus.SourceNotValidated:
                        LogHelper.Error("Can't reach destination while Publishing for " + WithConnection.IdentifierName);

                        // if e.g. File origin doesn't exist, file explorer shows a windows popup window to ask some clarification and main thread is blocked until user reply to its popup window for file creation
                        // this cause remote agent to show a connection time out error after for e.g. 20 seconds since RA initiate the connection
                        // for Publisher, connection should we handled in a separate thread, in order to not block main thread, 
                        // but no options not to lock all workbench since it comes from MPU.
                        SymbolsSharingManager.ForewardError(ErrorCodes.CantWriteSymbolFile, "Can't access to " + WithConnection.IdentifierName);

                        break;
                }
            }
            // The connection listeners are removed and the temporary module detached and disposed
            // on every path past module creation.
            DetachFromConnection(WithConnection);
            SymbolsSharingManager.DetachAndDisposeModuleInstance(TemporaryModule);
            TemporaryModule = null;
            return Result;
        }
        private void WhenConnectionStatusChange(IConnectionTo TheConnection)
        {
            // Maps each connection status to a state machine event. BadFormat and ConnectionError
            // are refined by the validation status, and ConnectionSystemError raises nothing.
            switch (TheConnection.Status)
            {
                case ConnectionStatus.NotConfigured:
                    EvaluateState(InternalLinkEvent.SourceNotFound);
                    break;
                case ConnectionStatus.Disconnected:
                    EvaluateState(InternalLinkEvent.NotConnected);
                    break;
                case ConnectionStatus.BadFormat:
                case ConnectionStatus.ConnectionError:
                    ManageConnectionErrorStatusChanged(TheConnection as IModuleConnectionTo);
                    break;
                   case ConnectionStatus.Connecting:
                    EvaluateState(InternalLinkEvent.Connecting);
                    break;
                case ConnectionStatus.Connected:
                    ManageConnectionStatusConnected(TheConnection as IModuleConnectionTo);
                    break;
                case ConnectionStatus.AuthenticationRequested:
                    EvaluateState(InternalLinkEvent.AuthenticationRequested);
                    break;
            }
            // Logged after dispatch, so the log shows the status once the state machine has
            // handled it.
            if ((_ModuleLogLevel & IntensiveLogLevel.Configuration) > 0)
            {
                LogHelper.Info("Link " + _ID + ": Connection Status changed to " + TheConnection.Status.ToString());
            }
        }

        private void ManageConnectionErrorStatusChanged(IModuleConnectionTo TheConnection)
        {
            // SourceNotFound keeps its own event. Missing or unvalidated containers count as not
            // connected, and read, access or format problems count as content errors. Other
            // validation values raise nothing.
            switch (TheConnection.LastConnectionValidationStatus)
            {
                case SourceValidateConnectionStatus.SourceNotFound:
                    EvaluateState(InternalLinkEvent.SourceNotFound);
                    break;
                case SourceValidateConnectionStatus.ContainerNotFound:
                case SourceValidateConnectionStatus.SourceNotValidated:
                case SourceValidateConnectionStatus.SourceNotValidable:
                    EvaluateState(InternalLinkEvent.NotConnected);
                    break;
                case SourceValidateConnectionStatus.SourceReadError:
                case SourceValidateConnectionStatus.SourceAccessDenied:
                case SourceValidateConnectionStatus.SourceBadFormat:
                    EvaluateState(InternalLinkEvent.ConnectionContentError);
                    break;
            }
        }

        private void ManageConnectionStatusConnected(IModuleConnectionTo TheConnection)
        {
            // ConnectionEstablished is raised before the version check, so the Source value is
            // already updated when the update or new-version events follow. The check is skipped
            // while the module is writing. Example: from Pending with an unchanged file,
            // ConnectionEstablished sets Source and UpdateFinished then moves the link to
            // UpToDate.
            EvaluateState(InternalLinkEvent.ConnectionEstablished);
            if (!_UpdateFromExtensionModuleInProgress)
            {
                if (CheckForNewVersion())
                {
                    if (_UpdateMode == SymbolsLinkUpdateMode.Dynamic)
                    {
                        DoUpdate(); // Will reset current state due to update
                    }
                    else
                    {
                        // The file date is recorded before the event, so this same write does not
                        // trigger again once the link leaves NewVersionExist.
                        SourceFileDate = File.GetLastWriteTime(TheConnection.IdentifierName);
                        EvaluateState(InternalLinkEvent.NewVersionOfSource);
                    }
                }
                else
                {
                    EvaluateState(InternalLinkEvent.UpdateFinished);
                }
            }
        }

        private void WhenConnectionParameterValueChanged(ConnectionParameter Sender)
        {
            // Only parameters flagged ImpactConnectionStatus are re-evaluated. Erroring,
            // bad-format and connecting statuses are all reported as SourceNotFound, and
            // authentication requests as ConnectionParameterChanged.
            if (Sender.ImpactConnectionStatus)
            {

                switch (_Connection.Status)
                {
                    case ConnectionStatus.NotConfigured:
                        EvaluateState(InternalLinkEvent.SourceNotFound);
                        break;
                    case ConnectionStatus.Disconnected:
                        EvaluateState(InternalLinkEvent.NotConnected);
                        break;
                    case ConnectionStatus.BadFormat:
                    case ConnectionStatus.ConnectionError:
                        EvaluateState(InternalLinkEvent.SourceNotFound);
                        break;
                    case ConnectionStatus.Connecting:
                        EvaluateState(InternalLinkEvent.SourceNotFound);
                        break;
                    case ConnectionStatus.Connected:
                        EvaluateState(InternalLinkEvent.ConnectionEstablished);
                        break;
                    case ConnectionStatus.AuthenticationRequested:
                        EvaluateState(InternalLinkEvent.ConnectionParameterChanged);
                        break;
                    case ConnectionStatus.ConnectionSystemError:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Subscribed and unsubscribed with the other connection handlers, but a change to the
        /// parameter list does not affect the link state.
        /// </summary>
        private void WhenConnectionParametersListChanged(ConnectionParameter Sender)
        {
        }

        private void WhenConnectionNameChange(IConnectionTo TheConnection)
        {
            // Uses the same mapping as a parameter change, except that BadFormat raises nothing.
            // The file watcher is then rebuilt because the watched path follows the identifier
            // name.
            switch (TheConnection.Status)
            {
                case ConnectionStatus.NotConfigured:
                    EvaluateState(InternalLinkEvent.SourceNotFound);
                    break;
                case ConnectionStatus.Disconnected:
                    EvaluateState(InternalLinkEvent.NotConnected);
                    break;
                case ConnectionStatus.ConnectionError:
                    EvaluateState(InternalLinkEvent.SourceNotFound);
                    break;
                case ConnectionStatus.Connecting:
                    EvaluateState(InternalLinkEvent.SourceNotFound);
                    break;
                case ConnectionStatus.Connected:
                    EvaluateState(InternalLinkEvent.ConnectionEstablished);
                    break;
                case ConnectionStatus.AuthenticationRequested:
                    EvaluateState(InternalLinkEvent.ConnectionParameterChanged);
                    break;
            }

            if (_FileWatcher != null) { _FileWatcher.Dispose(); _FileWatcher = null; }
            if (SymbolFileWatcher.IsNeeded(this)) { _FileWatcher = new SymbolFileWatcher(this); }
            if ((_ModuleLogLevel & IntensiveLogLevel.Configuration) > 0)
            {
                // Any modification of configuration (name, connection, update mode,format) must me logged
                LogHelper.Info("Link " + _ID + ": Connection IdentifierName changed to " + TheConnection.IdentifierName + " with status " + TheConnection.Status.ToString());
            }
        }

        private void WhenSymbolListElementModified(SymbolList TheList, IItemCommonProperties Element)
        {
            // Only internal sources react. Edits during Initial, Restoring, Publishing or Closed,
            // or while no module is attached, leave the state unchanged.
            if (_UseAsInternalSource) // module able to update this container
            {
                // ignore event if we are restoring, publishing or closed
                InternalLinkState state = _InternalLinkState;
                switch (state)
                {
                    case InternalLinkState.Initial:
                    case InternalLinkState.Restoring:
                    case InternalLinkState.Publishing:
                    case InternalLinkState.Closed:
                        break;
                    default:
                        if (_AssociatedModule != null)  // module is null when SLC is decode and Format is still unknown
                        {
                            State = SymbolsLinkState.NewVersionExist;
                        }
                        break;
                }
            }
        }


        private void WhenDataTypeListElementModified(DataTypeList TheList, IItemCommonProperties TheItem)
        {
            // ignore event while publishing
            if (_UseAsInternalSource
                && (_InternalLinkState != InternalLinkState.Publishing)
                && (_InternalLinkState != InternalLinkState.Initial)
                && (_InternalLinkState != InternalLinkState.Restoring))
            {


                State = SymbolsLinkState.NewVersionExist;
            }
        }

        private void WhenLinkCommentModified()
        {
            // Comment edits are reported to subscribers as a general information change.
            if (OnLinkInformationChanged != null)
            {
                OnLinkInformationChanged(_ReferenceTag, this);
            }
        }

        private void AssociatedModule_OnRequestWriteAccess(bool WriteMode)
        {

            // A true request saves the current read-only flag and opens the link for writing, and
            // a false request restores it. Example: read-only true, then request(true) makes it
            // false and request(false) brings back true.
            if (WriteMode)
            {
                _PushRequestWriteAccessReadOnly = _ReadOnly;
                _ReadOnly = false;
            }
            else
            {
                _ReadOnly = _PushRequestWriteAccessReadOnly;
            }
        }
        private void AssociatedModule_OnRequestStateSetFromModule(SymbolsLinkState WithState)
        {
            // Maps the three states a module may set to update events. Any other state throws
            // NotImplementedException.
            switch (WithState)
            {
                case SymbolsLinkState.UpdateInProgress:
                    EvaluateState(InternalLinkEvent.UpdateStarting);
                    break;
                case SymbolsLinkState.UpToDate:
                    EvaluateState(InternalLinkEvent.UpdateFinished);
                    break;
                case SymbolsLinkState.SourceNotFound:
                    EvaluateState(InternalLinkEvent.UpdateFailed);
                    break;
                default:
                    throw new NotImplementedException("State not handled");
            }
        }

        private void WhenSpecificLinkPropertiesContentChanged()
        {
            if (OnSpecificLinkPropertiesChanged != null)
            {
                OnSpecificLinkPropertiesChanged(_ReferenceTag, this);
            }
        }
        private void EvaluateStateForExternalSource(InternalLinkEvent TheEvent)
        {
            // External-link transitions, keyed on the current internal state and then the event.
            // Events not listed in a state leave it unchanged. Public changes mostly go through
            // the State and Source setters, so they raise events, while construction, restore and
            // close write the fields directly.
            switch (_InternalLinkState)
            {
                case InternalLinkState.Initial:
                    switch (TheEvent)
                    {
                        // EnterInState_Pending raises the state event. The source field is then
                        // set directly, so no source event fires during construction.
                        case InternalLinkEvent.Initialise:
                            EnterInState_Pending(SymbolsLinkState.Unknown);
                            _Source = SymbolsLinkSource.NoSource;
                            break;

                        case InternalLinkEvent.RestoreMode:
                            // Writable during restore so the restored content can be loaded.
                            // RestoreCompleted recalculates the flag later.
                            _ReadOnly = false; // However will be evaluated when Connection done, required to restore StateMachine
                            _InternalLinkState = InternalLinkState.Restoring;
                            _State = SymbolsLinkState.Unknown;
                            _Source = SymbolsLinkSource.NoSource;
                            break;
                    }
                    break;

                case InternalLinkState.Pending:
                    switch (TheEvent)
                    {
                        // Reads and updates from Pending both show UpdateInProgress. Source
                        // becomes Connection unless the mode is None.
                        case InternalLinkEvent.ReadStart:
                            State = SymbolsLinkState.UpdateInProgress;
                            if (_UpdateMode != SymbolsLinkUpdateMode.None) { Source = SymbolsLinkSource.Connection; }
                            _InternalLinkState = InternalLinkState.ReadingContent;
                            break;
                        case InternalLinkEvent.UpdateStarting:
                            State = SymbolsLinkState.UpdateInProgress;
                            if (_UpdateMode != SymbolsLinkUpdateMode.None) { Source = SymbolsLinkSource.Connection; }
                            _InternalLinkState = InternalLinkState.Updating;
                            break;
                        // An update that finishes from Pending makes the link UpToDate. A failed
                        // update only switches Source to BackUp and stays Pending.
                        case InternalLinkEvent.UpdateFinished:
                            State = SymbolsLinkState.UpToDate;
                            Source = SymbolsLinkSource.Connection;
                            _InternalLinkState = InternalLinkState.UpToDate;
                            break;
                        case InternalLinkEvent.UpdateFailed:
                            Source = SymbolsLinkSource.BackUp;
                            break;
                        case InternalLinkEvent.ReadCompleted:
                        case InternalLinkEvent.ReadInProgress:
                        case InternalLinkEvent.ReadFailed:
                        case InternalLinkEvent.ConnectionError:
                        case InternalLinkEvent.ConnectionParameterChanged:
                        case InternalLinkEvent.Connecting:
                            break;
                        case InternalLinkEvent.ModuleMissing:
                            State = SymbolsLinkState.ModuleNotFound;
                            Source = SymbolsLinkSource.NoSource;
                            break;
                        // Source reflects the update mode. If the module is already writing, the
                        // machine moves to Updating so the coming UpdateFinished is handled there.
                        case InternalLinkEvent.ConnectionEstablished:
                            if (_UpdateMode == SymbolsLinkUpdateMode.None)
                            {
                                Source = SymbolsLinkSource.Loaded;
                            }
                            else
                            {
                                Source = SymbolsLinkSource.Connection;
                            }
                            if (_UpdateFromExtensionModuleInProgress)
                            {
                                _InternalLinkState = InternalLinkState.Updating;
                            }
                            break;
                        // Content errors keep Connection as source. Missing sources and
                        // disconnects fall back to BackUp with SourceNotFound or Unknown.
                        case InternalLinkEvent.ConnectionContentError:
                            Source = SymbolsLinkSource.Connection;
                            State = SymbolsLinkState.SourceContentError;
                            break;
                        case InternalLinkEvent.SourceNotFound:
                            Source = SymbolsLinkSource.BackUp;
                            State = SymbolsLinkState.SourceNotFound;
                            break;
                        case InternalLinkEvent.NewVersionOfSource:
                            State = SymbolsLinkState.NewVersionExist;
                            break;
                        case InternalLinkEvent.NotConnected:
                            Source = SymbolsLinkSource.BackUp;
                            State = SymbolsLinkState.Unknown;
                            break;
                    }
                    break;

                case InternalLinkState.ReadingContent:
                    switch (TheEvent)
                    {
                        // A missing source during a read moves to BackUp with no source. A missing
                        // module also disables further updates and parks the machine in UpToDate.
                        case InternalLinkEvent.SourceNotFound:
                            State = SymbolsLinkState.SourceNotFound;
                            Source = SymbolsLinkSource.NoSource;
                            _InternalLinkState = InternalLinkState.BackUp;
                            break;
                        case InternalLinkEvent.ModuleMissing:
                            _UpdateAllowed = false;
                            State = SymbolsLinkState.ModuleNotFound;
                            Source = SymbolsLinkSource.NoSource;
                            _InternalLinkState = InternalLinkState.UpToDate;
                            break;
                        // The outcome of a completed read depends on the connection status. Only
                        // Connected shows UpToDate, while Disconnected and ConnectionError show
                        // Unknown with no source. Other statuses keep State and Source, but every
                        // branch moves to UpToDate and allows updates.
                        case InternalLinkEvent.ReadCompleted:
                            switch (_Connection.Status)
                            {
                                case ConnectionStatus.Disconnected:
                                    State = SymbolsLinkState.Unknown;
                                    Source = SymbolsLinkSource.NoSource;
                                    break;
                                case ConnectionStatus.ConnectionError:
                                    State = SymbolsLinkState.Unknown;
                                    Source = SymbolsLinkSource.NoSource;
                                    break;

                                case ConnectionStatus.Connected:
                                    State = SymbolsLinkState.UpToDate;
                                    if (_UpdateMode == SymbolsLinkUpdateMode.None)
                                    {
                                        Source = SymbolsLinkSource.Loaded;
                                    }
                                    else
                                    {
                                        Source = SymbolsLinkSource.Connection;
                                    }
                                    break;
                            }
                            _InternalLinkState = InternalLinkState.UpToDate;
                            _UpdateAllowed = true;
                            break;
                        // A read still in progress is handed to the update path, so its later
                        // UpdateFinished or UpdateFailed completes it.
                        case InternalLinkEvent.ReadInProgress:
                            State = SymbolsLinkState.UpdateInProgress;
                            Source = SymbolsLinkSource.Connection;
                            _InternalLinkState = InternalLinkState.Updating;
                            _UpdateAllowed = true;
                            break;
                        case InternalLinkEvent.ReadFailed:
                            // A failed read returns to Pending, showing SourceContentError when
                            // connected and Unknown otherwise, and re-enables updates so another
                            // attempt can start.
                            SymbolsLinkState WithState = SymbolsLinkState.Unknown;
                            switch (_Connection.Status)
                            {
                                case ConnectionStatus.Disconnected:
                                case ConnectionStatus.ConnectionError:
                                    Source = SymbolsLinkSource.NoSource;
                                    break;

                                case ConnectionStatus.Connected:
                                    WithState = SymbolsLinkState.SourceContentError;
                                    if (_UpdateMode == SymbolsLinkUpdateMode.None)
                                    {
                                        Source = SymbolsLinkSource.Loaded;
                                    }
                                    else
                                    {
                                        Source = SymbolsLinkSource.Connection;
                                    }
                                    break;
                            }
                            EnterInState_Pending(WithState);
                            _UpdateAllowed = true;
                            break;
                    }
                    break;

                case InternalLinkState.UpToDate:
                    switch (TheEvent)
                    {
                        // Connection noise and update results are ignored while up to date.
                        case InternalLinkEvent.ConnectionError:
                        case InternalLinkEvent.ConnectionContentError:
                        case InternalLinkEvent.ConnectionParameterChanged:
                        case InternalLinkEvent.Connecting:
                        case InternalLinkEvent.UpdateFailed:
                        case InternalLinkEvent.UpdateFinished:
                            break;
                        // Closing writes the fields directly, so subscribers get no final state or
                        // source event.
                        case InternalLinkEvent.CloseLink:
                            _InternalLinkState = InternalLinkState.Closed;
                            _State = SymbolsLinkState.Unknown;
                            _Source = SymbolsLinkSource.NoSource;
                            break;
                        case InternalLinkEvent.SourceNotFound:
                            EnterInState_BackUp(SymbolsLinkState.SourceNotFound);
                            break;
                        // A reconnect recomputes Source from the update mode. The version check
                        // here does not change the state.
                        case InternalLinkEvent.ConnectionEstablished:
                            CheckForNewVersion();
                            if (_UpdateMode == SymbolsLinkUpdateMode.None)
                            {
                                Source = SymbolsLinkSource.Loaded;
                            }
                            else
                            {
                                Source = SymbolsLinkSource.Connection;
                            }
                            break;
                        // A missing module disables further updates but keeps the loaded content,
                        // shown as BackUp.
                        case InternalLinkEvent.ModuleMissing:
                            _UpdateAllowed = false;
                            State = SymbolsLinkState.ModuleNotFound;
                            Source = SymbolsLinkSource.BackUp;
                            break;
                        // A new version is only flagged in OnDemand mode, because
                        // EnterInState_NewVersionOfSource is called with its filter on.
                        case InternalLinkEvent.NewVersionOfSource:
                            EnterInState_NewVersionOfSource(SymbolsLinkState.NewVersionExist, false);
                            break;

                        // None shows Loaded. OnDemand and Dynamic derive Source from the
                        // connection status, and the statuses not listed keep the current source.
                        case InternalLinkEvent.UpdateModeChanged:
                            switch (_UpdateMode)
                            {
                                case SymbolsLinkUpdateMode.None:
                                    Source = SymbolsLinkSource.Loaded;
                                    break;
                                case SymbolsLinkUpdateMode.OnDemand:
                                case SymbolsLinkUpdateMode.Dynamic:
                                    switch (_Connection.Status)
                                    {
                                        case ConnectionStatus.NotConfigured:
                                        case ConnectionStatus.Disconnected:
                                            Source = SymbolsLinkSource.NoSource;
                                            break;
                                        case ConnectionStatus.ConnectionError:
                                            Source = SymbolsLinkSource.BackUp;
                                            break;
                                        case ConnectionStatus.Connecting:
                                        case ConnectionStatus.Connected:
                                            Source = SymbolsLinkSource.Connection;
                                            break;
                                        case ConnectionStatus.ConnectionSystemError:
                                        case ConnectionStatus.BadFormat:
                                        case ConnectionStatus.AuthenticationRequested:
                                        default:
                                            break;
                                    }
                                    break;
                            }
                            break;
                        // Updates can start from UpToDate without passing through Pending.
                        case InternalLinkEvent.UpdateStarting:
                            _InternalLinkState = InternalLinkState.Updating;
                            State = SymbolsLinkState.UpdateInProgress;
                            break;
                        // A disconnect keeps the loaded content and moves to BackUp with state
                        // Unknown.
                        case InternalLinkEvent.NotConnected:
                            EnterInState_BackUp(SymbolsLinkState.Unknown);
                            break;
                    }
                    break;

                case InternalLinkState.NewVersionPending:
                    switch (TheEvent)
                    {
                        // Waiting for a new version: a successful update finish without a start is
                        // ignored, and mode changes recompute Source as in UpToDate.
                        case InternalLinkEvent.UpdateFinished:
                            break;
                        case InternalLinkEvent.UpdateModeChanged:
                            switch (_UpdateMode)
                            {
                                case SymbolsLinkUpdateMode.None:
                                    Source = SymbolsLinkSource.Loaded;
                                    break;
                                case SymbolsLinkUpdateMode.OnDemand:
                                case SymbolsLinkUpdateMode.Dynamic:
                                    switch (_Connection.Status)
                                    {
                                        case ConnectionStatus.NotConfigured:
                                        case ConnectionStatus.Disconnected:
                                            Source = SymbolsLinkSource.NoSource;
                                            break;
                                        case ConnectionStatus.ConnectionError:
                                            Source = SymbolsLinkSource.BackUp;
                                            break;
                                        case ConnectionStatus.Connecting:
                                        case ConnectionStatus.Connected:
                                            Source = SymbolsLinkSource.Connection;
                                            break;
                                        case ConnectionStatus.ConnectionSystemError:
                                        case ConnectionStatus.BadFormat:
                                        case ConnectionStatus.AuthenticationRequested:
                                        default:
                                            break;
                                    }
                                    break;
                            }
                            break;
                        case InternalLinkEvent.ConnectionParameterChanged:
                            // A parameter change asks DoUpdate to run another pass if one is in
                            // progress.
                            _EnableUpdateLoop = true;
                            break;
                        // A failed update stays in NewVersionPending. Only the shown state or
                        // source changes with the connection status, and a connected source shows
                        // SourceContentError.
                        case InternalLinkEvent.UpdateFailed:
                            switch (_Connection.Status)
                            {
                                case ConnectionStatus.NotConfigured:
                                case ConnectionStatus.Disconnected:
                                    Source = SymbolsLinkSource.NoSource;
                                    break;
                                case ConnectionStatus.ConnectionError:
                                case ConnectionStatus.Connecting:
                                    Source = SymbolsLinkSource.BackUp;
                                    break;
                                case ConnectionStatus.Connected:
                                    State = SymbolsLinkState.SourceContentError;
                                    break;
                                case ConnectionStatus.AuthenticationRequested:
                                    Source = SymbolsLinkSource.BackUp;
                                    State = SymbolsLinkState.Unknown;
                                    break;
                                case ConnectionStatus.ConnectionSystemError:
                                case ConnectionStatus.BadFormat:
                                default:
                                    break;
                            }
                            break;
                        case InternalLinkEvent.UpdateStarting:
                            _InternalLinkState = InternalLinkState.Updating;
                            State = SymbolsLinkState.UpdateInProgress;
                            break;
                    }
                    break;

                case InternalLinkState.Updating:
                    switch (TheEvent)
                    {
                        // While updating, mode changes are deferred; the next UpToDate or
                        // NewVersionPending state applies them.
                        case InternalLinkEvent.UpdateModeChanged:
                            break;
                        // Only a connected finish reaches UpToDate and raises OnLinkUpdated. Other
                        // statuses adjust State and Source but leave the machine in Updating.
                        // Updates are re-allowed in every case.
                        case InternalLinkEvent.UpdateFinished:
                            switch (_Connection.Status)
                            {
                                case ConnectionStatus.Connected:
                                    State = SymbolsLinkState.UpToDate;
                            if (_UpdateMode != SymbolsLinkUpdateMode.None) { Source = SymbolsLinkSource.Connection; }
                                    else Source = SymbolsLinkSource.Loaded;
                                    _InternalLinkState = InternalLinkState.UpToDate;
                                    if (OnLinkUpdated != null) { OnLinkUpdated(ReferenceTag, this); }
                                    break;
                                case ConnectionStatus.Disconnected:
                                    State = SymbolsLinkState.Unknown;
                                    Source = SymbolsLinkSource.NoSource;
                                    break;
                                case ConnectionStatus.ConnectionError:
                                    State = SymbolsLinkState.Unknown;
                                    Source = SymbolsLinkSource.NoSource;
                                    break;
                                case ConnectionStatus.AuthenticationRequested:
                                    State = SymbolsLinkState.Unknown;
                                    Source = SymbolsLinkSource.Connection;
                                    break;
                            }
                            _UpdateAllowed = true;
                            break;
                        // A failed update keeps the current public state unless the status says
                        // otherwise (Unknown when disconnected, SourceContentError when
                        // connected). It then shows BackUp and waits in NewVersionPending.
                        case InternalLinkEvent.UpdateFailed:
                            SymbolsLinkState TemptyState = _State;
                            switch (_Connection.Status)
                            {
                                case ConnectionStatus.Disconnected:
                                case ConnectionStatus.ConnectionError:
                                case ConnectionStatus.AuthenticationRequested:
                                    TemptyState = SymbolsLinkState.Unknown;
                                    break;
                                case ConnectionStatus.Connected:
                                    TemptyState = SymbolsLinkState.SourceContentError;
                                    break;
                            }
                            Source = SymbolsLinkSource.BackUp;
                            EnterInState_NewVersionOfSource(TemptyState, true);
                            break;
                        case InternalLinkEvent.SourceNotFound:
                            Source = SymbolsLinkSource.BackUp;
                            EnterInState_NewVersionOfSource(SymbolsLinkState.SourceNotFound, true);
                            break;
                        case InternalLinkEvent.ConnectionError:
                            EnterInState_NewVersionOfSource(SymbolsLinkState.Unknown, true);
                            break;
                        // An authentication request drops back to Pending, so the update restarts
                        // from there once the connection is established.
                        case InternalLinkEvent.AuthenticationRequested:
                            EnterInState_Pending(SymbolsLinkState.Unknown);
                            break;
                    }
                    break;

                case InternalLinkState.BackUp:
                    switch (TheEvent)
                    {
                        // In BackUp the previous content stays in use, and these events change
                        // nothing until the connection starts again.
                        case InternalLinkEvent.ModuleMissing:
                        case InternalLinkEvent.ConnectionError:
                        case InternalLinkEvent.ConnectionEstablished:
                        case InternalLinkEvent.ConnectionParameterChanged:
                        case InternalLinkEvent.UpdateModeChanged:
                            break;
                        case InternalLinkEvent.NotConnected:
                            State = SymbolsLinkState.Unknown;
                            break;
                        // Connecting returns to Pending, so the following ConnectionEstablished
                        // and UpdateFinished events can bring the link up to date.
                        case InternalLinkEvent.Connecting:
                            EnterInState_Pending(SymbolsLinkState.Unknown);
                            break;
                        // The current public state is kept while the machine records that a new
                        // version is waiting.
                        case InternalLinkEvent.NewVersionOfSource:
                            EnterInState_NewVersionOfSource(_State, true);
                            break;
                        case InternalLinkEvent.SourceNotFound:
                            State = SymbolsLinkState.SourceNotFound;
                            break;
                        case InternalLinkEvent.ConnectionContentError:
                            State = SymbolsLinkState.SourceContentError;
                            break;
                        // Closing from BackUp changes only the internal state. Any later event
                        // then resets the fields in the Closed branch.
                        case InternalLinkEvent.CloseLink:
                            _InternalLinkState = InternalLinkState.Closed;
                            break;
                    }
                    break;

                case InternalLinkState.Restoring:
                    switch (TheEvent)
                    {
                        // During restore, read and restore-start events are ignored. Only
                        // RestoreCompleted leaves the state, recomputing ReadOnly and moving to
                        // Pending.
                        case InternalLinkEvent.RestoreStarted:
                        case InternalLinkEvent.ReadStart:
                        case InternalLinkEvent.ReadInProgress:
                        case InternalLinkEvent.ReadCompleted:
                        case InternalLinkEvent.ReadFailed:
                            break;
                        case InternalLinkEvent.RestoreCompleted:
                            SetReadOnlyDependingOnFormatAccess();
                            _InternalLinkState = InternalLinkState.Pending;
                            break;
                    }
                    break;

                // External links ignore every event while publishing.
                case InternalLinkState.Publishing:
                    break;

                // Once closed, any event disables updates and forces Unknown/NoSource through the
                // fields, without raising events.
                case InternalLinkState.Closed:
                    _UpdateAllowed = false;
                    _State = SymbolsLinkState.Unknown;
                    _Source = SymbolsLinkSource.NoSource;
                    break;

                default:
                    break;
            }
        }

        private void EvaluateStateForInternalSource(InternalLinkEvent TheEvent)
        {
            // Internal-source (publisher) transitions. Publish events arrive here directly from
            // the publish methods, while list edits and other events arrive through EvaluateState.
            switch (_InternalLinkState)
            {
                case InternalLinkState.Initial:
                    switch (TheEvent)
                    {
                        case InternalLinkEvent.Initialise:
                            _InternalLinkState = InternalLinkState.UpToDate;
                            _State = SymbolsLinkState.Unknown;
                            _Source = SymbolsLinkSource.NoSource;
                            break;

                        case InternalLinkEvent.RestoreMode:
                            _ReadOnly = false; // However will be evaluated when Connection done, required to restore StateMachine
                            _InternalLinkState = InternalLinkState.Restoring;
                            _State = SymbolsLinkState.Unknown;
                            _Source = SymbolsLinkSource.NoSource;
                            break;
                    }
                    break;

                case InternalLinkState.Pending:
                    // This handler never moves to Pending itself; reaching it here throws.
                    throw new NotImplementedException("Not supposed to be in that state");

                case InternalLinkState.UpToDate:
                    switch (TheEvent)
                    {
                        // Publishing shows UpdateInProgress. The list-modification handlers ignore
                        // edits while in this state.
                        case InternalLinkEvent.PublishRequested:
                            _InternalLinkState = InternalLinkState.Publishing;
                            State = SymbolsLinkState.UpdateInProgress;
                            break;
                        case InternalLinkEvent.CloseLink:
                            _State = SymbolsLinkState.Unknown;
                            _Source = SymbolsLinkSource.NoSource;
                            _InternalLinkState = InternalLinkState.Closed;
                            break;
                    }
                    break;

                case InternalLinkState.Restoring:
                    switch (TheEvent)
                    {
                        
                        case InternalLinkEvent.RestoreStarted:
                        case InternalLinkEvent.ReadStart:
                        case InternalLinkEvent.ReadInProgress:
                            break;
                
                        // A restored publisher becomes UpToDate once restoring or reading ends,
                        // whether the read succeeded or failed.
                        case InternalLinkEvent.RestoreCompleted:
                            _InternalLinkState = InternalLinkState.UpToDate;
                            break;
                        case InternalLinkEvent.ReadCompleted:
                            _InternalLinkState = InternalLinkState.UpToDate;
                            break;

                        case InternalLinkEvent.ReadFailed:
                            _InternalLinkState = InternalLinkState.UpToDate;
                            break;
                    }
                    break;

                case InternalLinkState.Publishing:
                    bool OverrideDispatch = false;
                    switch (TheEvent)
                    {
                        // After a successful publish, dynamic-connection formats stay in
                        // Publishing, so content edits stay ignored. Other formats return to
                        // UpToDate. The public state shows UpToDate in both cases.
                        case InternalLinkEvent.PublishCompleted:
                            if (_FormatInUse != null)
                            {
                                if (!_FormatInUse.SupportsDynamicConnection)
                                {
                                    _InternalLinkState = InternalLinkState.UpToDate;
                                }
                                State = SymbolsLinkState.UpToDate;
                            }
                            else
                            {
                                _InternalLinkState = InternalLinkState.UpToDate;
                                State = SymbolsLinkState.UpToDate;
                            }
                            OverrideDispatch = true;
                            break;
                        // Failure returns to UpToDate with Unknown. Pending keeps Publishing with
                        // Unknown.
                        case InternalLinkEvent.PublishFailed:
                            _InternalLinkState = InternalLinkState.UpToDate;
                            State = SymbolsLinkState.Unknown;
                            OverrideDispatch = true;
                            break;
                        case InternalLinkEvent.PublishPending:
                            State = SymbolsLinkState.Unknown;
                            OverrideDispatch = true;
                            break;
                        // A connection error during publishing moves to NewVersionPending with
                        // Unknown, ignoring the update-mode filter.
                        case InternalLinkEvent.ConnectionError:
                            EnterInState_NewVersionOfSource(SymbolsLinkState.Unknown, true);
                            OverrideDispatch = true;
                            break;
                        case InternalLinkEvent.CloseLink:
                            _State = SymbolsLinkState.Unknown;
                            _Source = SymbolsLinkSource.NoSource;
                            _InternalLinkState = InternalLinkState.Closed;
                            break;
                    }
                    // Completion, failure, pending and connection error notify subscribers, with
                    // the link itself as the first argument. A close during publishing does not.
                    if (OverrideDispatch && (OnLinkPublished != null))
                    {
                        OnLinkPublished(this, this);
                    }
                    break;

                // A closed publisher resets its fields on every event without raising change
                // events.
                case InternalLinkState.Closed:
                    _State = SymbolsLinkState.Unknown;
                    _Source = SymbolsLinkSource.NoSource;
                    break;
                    
                default:
                    break;
            }
        }

        private void EnterInState_BackUp(SymbolsLinkState WithStateValue)
        {
            // The internal state is set before the setters run, so OnStateChanged and
            // OnSourceChanged handlers already see BackUp.
            _InternalLinkState = InternalLinkState.BackUp;
            State = WithStateValue;
            Source = SymbolsLinkSource.BackUp;
        }

        private void EnterInState_NewVersionOfSource(SymbolsLinkState TargetedState, bool DontUseUpdateModeFilter)
        {
            // With the filter on, only OnDemand links move. Example: a Dynamic link called with
            // DontUseUpdateModeFilter false keeps both its internal and public state.
            if (DontUseUpdateModeFilter || (_UpdateMode == SymbolsLinkUpdateMode.OnDemand))
            {
                _InternalLinkState = InternalLinkState.NewVersionPending;
                State = TargetedState;
            }
        }

        private void EnterInState_Pending(SymbolsLinkState TargetedState)
        {
            // Sets the internal state first, then the public state through the setter so
            // OnStateChanged fires.
            _InternalLinkState = InternalLinkState.Pending;
            State = TargetedState;
        }


        #region specific properties for Internal Module Handling
        /// <summary>
        /// Get or Set the associated module (internal use, allow ISL contextual backup)
        /// </summary>
        internal IModuleExtension AssociatedModule
        {
            get
            {
                return _AssociatedModule;
            }
            set
            {
                // Handlers move from the old module to the new one, so a replaced module no longer
                // calls into this link.
                if (_AssociatedModule != null)
                {
                    _AssociatedModule.OnRequestWriteAccess -= AssociatedModule_OnRequestWriteAccess;
                    _AssociatedModule.OnRequestStateSetFromModule -= AssociatedModule_OnRequestStateSetFromModule;
                }
                _AssociatedModule = value;
                if (_AssociatedModule != null)
                {
                    _AssociatedModule.OnRequestWriteAccess += AssociatedModule_OnRequestWriteAccess;
                    _AssociatedModule.OnRequestStateSetFromModule += AssociatedModule_OnRequestStateSetFromModule;
                    // A dynamic-only module forces Dynamic before the lock is set, because the
                    // UpdateMode setter refuses changes once locked. A module without that
                    // restriction clears the lock, and assigning null leaves it unchanged.
                    bool LockUpdateMode = _AssociatedModule.IsOnlyDynamicUpdate;
                    if (LockUpdateMode) { UpdateMode = SymbolsLinkUpdateMode.Dynamic; } // no need to reload
                    _LockToDynamicUpdateMode = LockUpdateMode;                                      // no need to reload, no need to check
                }
            }
        }
        /// <summary>
        /// Tool used to generate unique Symbols and DataType ID's
        /// </summary>
        internal UniqueIDGenerator IdGenerator
        {
            get
            {
                // Exposes the same generator instance the link uses, which Dispose clears and sets
                // to null.
                return _IdGenerator;
            }
        }

        /// <summary>
        /// Publisher status comes from the internal-source flag chosen at construction, not from
        /// the format's access mode.
        /// </summary>
        internal bool IsPublisher => _UseAsInternalSource;

        #endregion
    }
}
