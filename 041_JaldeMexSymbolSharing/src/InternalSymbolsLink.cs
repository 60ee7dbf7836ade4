/*
 * Wraps the base link state for engine-internal use. It records the creating thread and that
 * thread's dispatcher, rejects an empty manufacturer, and resolves groups, data types, symbols and
 * array dimensions by ID through `_IdGenerator`. `TransfertFromFactoryTmpLink` takes over a
 * factory link's module, container, format and connection, and points the module's lists at this
 * link's data types and symbols. `InvalidateModule` later tears that module down. The restore
 * callbacks toggle `_UpdateFromExtensionModuleInProgress` around
 * `RestoreStarted`/`RestoreCompleted` state events. `GetContent` reads through the module only for
 * formats that allow subscribing.
 */
using JaldeMex.SymbolSharing.Logging;
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace JaldeMex.SymbolSharing
{
    internal class InternalSymbolsLink : BaseSymbolsLink, IInternalSymbolsLink
    {
        #region Fields and Properties

        /// <summary>
        /// Managed ID of the thread that ran the constructor; `AreEventsThreadSafe` compares the
        /// calling thread against it.
        /// </summary>
        private int _CreatorThreadManagedID;

        /// <summary>
        /// Kept as a plain object and only handed back to `CreatorThreadDispatcher.Invoke` in
        /// `InvokeCodeInLinkCreatorThread`.
        /// </summary>
        private object _TheCreatorThreadDispatcher;

        public string Manufacturer
        {
            get { return base.Manufacturer; }

            set
            {
                // An empty string is rejected as well as null, and both cases throw
                // `ArgumentNullException`.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("Manufacturer", "Manufacturer cannot be null!");
                }
                else
                {
                    base.Manufacturer = value;
                }
            }
        }

        public DateTime SourceFileDate
        {
            get { return base.SourceFileDate; }

            set { base.SourceFileDate = value; }
        }

        public DateTime LastUpdateDate
        {
            get { return base.LastUpdateDate; }
            set { base.LastUpdateDate = value; }
        }

        public SymbolFileWatcher FileWatcher => _FileWatcher;

        public bool IsPublisher => base.IsPublisher;

        /// <summary>
        /// True only on the constructing thread. For example, with creator thread 1 and a caller on
        /// thread 7 this is false, and `InvokeCodeInLinkCreatorThread` can carry the work back to
        /// thread 1.
        /// </summary>
        public bool AreEventsThreadSafe => _CreatorThreadManagedID == Thread.CurrentThread.ManagedThreadId;

        public IntensiveLogLevel ModuleLogLevel => _ModuleLogLevel;

        #endregion Fields and Properties

        #region IInternalSymbolsLink methods

        /// <summary>
        /// Resets both lists at once, the same pair `GetContent` resets after a read that has
        /// finished.
        /// </summary>
        public void ResetAllModifiedFlag()
        {
            _DataTypes.ResetModifiedFlag();
            _Symbols.ResetModifiedFlag();
        }

        /// <summary>
        /// Precondition: TheItem must be a `SymbolsListItem`, since the `as` cast yields null for
        /// any other type.
        /// </summary>
        public void ResetSymbolsListItemModifiedFlag(IItemCommonProperties TheItem)
        {
            (TheItem as SymbolsListItem).ModifiedFlag = false;
        }

        /// <summary>
        /// Precondition: TheItem must be a `DataTypeListItem`, for the same `as` cast reason.
        /// </summary>
        public void ResetDataTypeListItemModifiedFlag(IItemCommonProperties TheItem)
        {
            (TheItem as DataTypeListItem).ModifiedFlag = false;
        }

        /// <summary>
        /// This and the following ID lookups all delegate to `_IdGenerator`; this class keeps no
        /// index of its own.
        /// </summary>
        public DataTypesGroup GetDataTypesGroupByID(string WithTheID)
        {
            return _IdGenerator.GetDataTypesGroupAssociatedToID(WithTheID);
        }

        public DataTypeBase GetDataTypeByID(string WithTheID)
        {
            return _IdGenerator.GetDataTypeAssociatedToID(WithTheID);
        }

        public FieldListItem GetDataTypeSubItemByID(string WithTheID)
        {
            return _IdGenerator.GetDataTypeSubItemAssociatedToID(WithTheID);
        }

        public ArrayDimension GetArrayDimensionByID(string WithTheID)
        {
            return _IdGenerator.GetArrayDimensionAssociatedToID(WithTheID);
        }

        public SymbolsGroup GetSymbolsGroupByID(string WithTheID)
        {
            return _IdGenerator.GetSymbolsGroupAssociatedToID(WithTheID);
        }

        public Symbol GetSymbolByID(string WithTheID)
        {
            return _IdGenerator.GetSymbolAssociatedToID(WithTheID);
        }

        /// <summary>
        /// The only lookup here that goes by name rather than by ID.
        /// </summary>
        public SymbolsGroup GetSymbolsGroupByName(string WithGroupName)
        {
            return _IdGenerator.FindSymbolsGroup(WithGroupName);
        }

        /// <summary>
        /// Does nothing without a module. The teardown order is: close the module, then disconnect,
        /// dispose and drop its connection, clear the back-reference and both lists, and dispose.
        /// Because the field is nulled at the end, a second call is a no-op.
        /// </summary>
        public void InvalidateModule()
        {
            if (_AssociatedModule != null)
            {
                _AssociatedModule.Close();
                if (_AssociatedModule.ConnectionInfo != null)
                {
                    _AssociatedModule.ConnectionInfo.Disconnect();
                    _AssociatedModule.ConnectionInfo.Dispose();
                    _AssociatedModule.ConnectionInfo = null;
                }
                _AssociatedModule.AssociatedLink = null;
                _AssociatedModule.ListOfDataTypes = null;
                _AssociatedModule.ListOfSymbols = null;
                _AssociatedModule.Dispose();
                _AssociatedModule = null;
                // Bit test on the log-level flags; this logs only when the `Status` bit is set in
                // `_ModuleLogLevel`.
                if ((_ModuleLogLevel & IntensiveLogLevel.Status) > 0)
                {
                    LogHelper.Info($"Link {_ID}: Associated module Invalidated");
                }
            }
        }

        /// <summary>
        /// This method is automatically called by the module if supported
        /// </summary>
        public virtual void LinkRestoreStart()
        {
            if ((_ModuleLogLevel & IntensiveLogLevel.Status) > 0)
            {
                LogHelper.Info($"Link {_ID}: Restore Started");
            }
            // The state is evaluated before the in-progress flag is raised.
            // `LinkRestoreBeforeAddingLink` does the reverse: it clears the flag, then evaluates.
            EvaluateState(InternalLinkEvent.RestoreStarted);
            _UpdateFromExtensionModuleInProgress = true;            
        }

        /// <summary>
        /// This method is automatically called by the module if supported to indicate the end of the restore sequence
        /// </summary>
        public void LinkRestoreCompleted()
        {
            if ((_ModuleLogLevel & IntensiveLogLevel.Status) > 0)
            {
                LogHelper.Info($"Link {_ID}: Restore Completed");
            }
            // Finishing is delegated to `CompleteRestoreProcess`; this method itself touches no
            // flag or state.
            CompleteRestoreProcess();
        }

        /// <summary>
        /// This method is automatically called by the module if supported to indicate that the restore procedure is just about to
        ///          complete and that right after the Engine will emit the new add event.
        ///          Method supported only for modules that previously have Restore Mode
        /// </summary>
        public void LinkRestoreBeforeAddingLink()
        {
            if ((_ModuleLogLevel & IntensiveLogLevel.Status) > 0)
            {
                LogHelper.Info($"Link {_ID}: Restore Before Adding Link");
            }
            _UpdateFromExtensionModuleInProgress = false;
            EvaluateState(InternalLinkEvent.RestoreCompleted);
        }

        /// <summary>
        /// Picks the message prefix in order. A file-only connection gives the file name without
        /// extension (`plant.sym` becomes "plant: msg"). Any other connection gives its identifier
        /// as is. With no connection it uses `Name`, and otherwise "Link {ID}".
        /// </summary>
        public void AddDataErrorInfo(DataExchangeErrorCode WithErrorCode, string Message)
        {
            DataExchangeError NewDataError = new DataExchangeError();
            NewDataError.ErrorCode = WithErrorCode;
            string ConnectionName;
            if (_Connection != null)
            {
                if (_Connection.IsOnlyFile)
                {
                    ConnectionName = Path.GetFileNameWithoutExtension(_Connection.IdentifierName);
                }
                else
                {
                    ConnectionName = _Connection.IdentifierName;
                }
            }
            else if(!string.IsNullOrEmpty(Name))
            {
                ConnectionName = Name;
            }
            else
            {
                ConnectionName = $"Link {_ID}";
            }
            NewDataError.Message = $"{ConnectionName}: {Message}";
            _DataErrors.Add(NewDataError);
        }

        public void RetriveSymbolsContainersAndSelectFromSerial(string SerialInfo)
        {
            if (_AssociatedModule != null)
            {
                // Connects on demand before querying containers, so `ConnectionInfo` must already
                // be set on the module.
                if (_AssociatedModule.ConnectionInfo.Status != ConnectionStatus.Connected)
                {
                    _AssociatedModule.ConnectionInfo.Connect();
                }
                SymbolsContainerIdentifierList TmpList = _AssociatedModule.GetSymbolsContainerInformation();
                // With no serial info, a container is chosen only when the module reports exactly
                // one. With zero or several, the current selection stays unchanged.
                if (string.IsNullOrEmpty(SerialInfo))
                {
                    if (TmpList.Count == 1)
                    {
                        SourceSymbolContainer = TmpList[0];
                    }
                }
                else
                {
                    string Identifier;
                    // The identifier is the text before the first '|'. "A|x" yields "A", while a
                    // string with no '|' or a leading '|' (index -1 or 0) is used whole.
                    int SepIndex = SerialInfo.IndexOf('|');
                    if (SepIndex > 0)
                    {
                        Identifier = SerialInfo.Substring(0, SepIndex);
                    }
                    else
                    {
                        Identifier = SerialInfo;
                    }
                    SymbolsContainerIdentifier TheContainer = TmpList.FindByIdentifier(Identifier);
                    if (TheContainer != null)
                    {
                        SourceSymbolContainer = TheContainer;
                        // The full serial string, identifier included, is passed on for the
                        // container to parse. If no container matches, nothing is selected or
                        // parsed.
                        _SourceSymbolContainer.FromSerialString(SerialInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the delegate synchronously on the creator thread's dispatcher captured in the
        /// constructor and returns the delegate's result.
        /// </summary>
        public object InvokeCodeInLinkCreatorThread(Delegate MethodToCall, params object[] MethodArguments)
        {
            return CreatorThreadDispatcher.Invoke(_TheCreatorThreadDispatcher, MethodToCall, MethodArguments);
        }

        #endregion IInternalSymbolsLink methods

        public InternalSymbolsLink(string ID, SymbolsLinkGroup TheGroup, LinkFormat WithLinkFormat, bool UseAsInternalSource, bool RestoreMode = false) : base(ID, UseAsInternalSource, RestoreMode)
        {
            // Thread and dispatcher are captured first, so they belong to whichever thread calls
            // `new`.
            _CreatorThreadManagedID = Thread.CurrentThread.ManagedThreadId;
            // Dispatcher.CurrentDispatcher creates a dispatcher for the thread if it has none, so
            // the link's events can later be marshalled to this thread. Outside the WPF program
            // (no WindowsBase) there is none.
            _TheCreatorThreadDispatcher = CreatorThreadDispatcher.Current();
            _BelongToGroup = TheGroup;          
            _FormatInUse = WithLinkFormat;
            // Must follow the `_FormatInUse` assignment, because read-only status depends on the
            // format's access.
            SetReadOnlyDependingOnFormatAccess();
            // The file watcher is created only when `SymbolFileWatcher.IsNeeded` accepts this
            // link; otherwise `FileWatcher` stays null.
            if( SymbolFileWatcher.IsNeeded(this) )
            {
                _FileWatcher = new SymbolFileWatcher(this);
            }
        }

        /// <summary>
        /// Moves the factory link's module onto this link and rewires the module's back-reference
        /// and its data type and symbol lists to this link. It then marks the factory link with
        /// `TransferedToFinalLink` and copies the connection last.
        /// </summary>
        internal void TransfertFromFactoryTmpLink(SymbolsLinkCreator FactoryLink)
        {
            AssociatedModule = FactoryLink.AssociatedModule;
            SourceSymbolContainer = FactoryLink.SourceSymbolContainer;
            _AssociatedModule.SourceSymbolContainer = FactoryLink.SourceSymbolContainer;
            _AssociatedModule.AssociatedLink = this;
            _AssociatedModule.ListOfDataTypes = _DataTypes;
            _AssociatedModule.ListOfSymbols = _Symbols;
            Format = FactoryLink.Format;
            FactoryLink.TransferedToFinalLink = true;
            Connection = FactoryLink.Connection;
        }

        /// <summary>
        /// Called from `SymbolsLinkList` before a link is disposed or replaced.
        /// </summary>
        internal void PrepareRemoving()
        {                       
            InvokeClosing();
        }

        internal void GetContent()
        {
            // A missing module and a missing format both report `ModuleMissing` before throwing
            // `LinkAccessException`.
            if (AssociatedModule == null)
            {
                this.EvaluateState(InternalLinkEvent.ModuleMissing);
                throw new LinkAccessException("GetContent is not possible. Extension Module is not set!");
            }
            else if (_FormatInUse == null)
            {
                this.EvaluateState(InternalLinkEvent.ModuleMissing);
                throw new LinkAccessException("GetContent is not possible. LinkFormat is not set!");
            }
            if ((_ModuleLogLevel & IntensiveLogLevel.Status) > 0)
            {
                LogHelper.Info($"Link {_ID}: Content Read");
            }
            SymbolsFormatAccess LinkFormatAccess = _FormatInUse.FormatAccess;
            // Publisher-only formats skip the read entirely, so no start or finish notification is
            // raised for them.
            if (LinkFormatAccess == SymbolsFormatAccess.Subscriber || LinkFormatAccess == SymbolsFormatAccess.SubscriberPublisher)
            {
                // Stays true for every read result except `InProgress`, including failures.
                // Modified flags are therefore reset after any finished read, while
                // `GetContentFinished` runs in both branches.
                bool HandlerFinished = true;                                
                GetContentStarted();               
                SubscribeResult ReadResult = _AssociatedModule.Read();
                if(ReadResult == SubscribeResult.Success)
                {
                    // The source file date comes from the file's last write time only for
                    // file-only connections, and both dates are updated only on `Success`.
                    if (Connection.IsOnlyFile)
                    {
                        SourceFileDate = File.GetLastWriteTime(Connection.IdentifierName);
                    }
                    LastUpdateDate = DateTime.Now;
                }
                else if (ReadResult == SubscribeResult.InProgress)
                {
                    HandlerFinished = false;
                }
                if (HandlerFinished)
                {
                    DataTypes.ResetModifiedFlag();
                    Symbols.ResetModifiedFlag();                    
                    GetContentFinished(ReadResult);
                }
                else
                {
                    GetContentFinished(ReadResult);
                }
            }
        }       
    }
}
