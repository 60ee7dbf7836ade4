/*
 * Provides the shared machinery for a file-based symbol exchange module: it validates, opens,
 * reads, updates from and publishes to a file on disk, and leaves format-specific parsing and
 * writing to abstract hooks that a subclass implements. Read opens one document and runs
 * fill-link, collect types, load types, collect symbols and load symbols over it in that order.
 * Update and UpdateWithCachedFile go through UpdateContent, which indexes the existing data types
 * and symbols, merges the source into them, then disposes whatever the merge did not mark.
 * Settings are reparsed from the link format's module parameters XML before every read, update and
 * publish. Exceptions are sorted by originating module into reported data errors or a rethrown
 * UserCodeException.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JaldeMex.SymbolSharing
{
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Security;

    using JaldeMex.SymbolSharing.L5XFormat;
    using JaldeMex.SymbolSharing.Logging;

    /// <summary>
    /// Implements IModuleExtension for the engine. The scratch dictionaries that Read and
    /// UpdateContent create are set back to null in their finally blocks, so they exist only while
    /// one of those calls is running and subclass hooks can rely on them only from inside the
    /// pipeline steps.
    /// </summary>
    public abstract class ModuleCommonBase : IModuleExtension, IDisposable
    {
        /// <summary>
        /// Maps group ID to every SymbolsGroup found at any nesting depth during the last
        /// CollectExistingSymbols pass. Unlike the other lookup dictionaries, it is not nulled when
        /// an update ends, so it keeps the groups from the most recent update.
        /// </summary>
        [CLSCompliant(false)]
        protected Dictionary<string, SymbolsGroup> _ExistingSymbolGroups;
        /// <summary>
        /// Set from the link format's ModuleDescription in Initialize and used as a prefix in
        /// logged error messages; null when no link format is associated.
        /// </summary>
        protected string _ModuleName;
        /// <summary>
        /// These two flags are copied onto the link each time AssociatedLink is assigned, so
        /// changing them later does not reach a link that is already assigned.
        /// </summary>
        protected bool _EnsureUniqueSymbolNames;
        protected bool _EnsureUniqueDataTypeNames;
        /// <summary>
        /// Captured from the current UI culture at construction and cleared in Dispose; GetLabel
        /// reads CurrentUICulture again instead of this field.
        /// </summary>
        protected string _Language;
        /// <summary>
        /// Cleared by Close. While it is false, every GetSymbolsContainerInformation call reruns
        /// OnCollectSymbolsContainer.
        /// </summary>
        protected bool _FileOpenned;
        /// <summary>
        /// Supplies the module parameters XML that is parsed before each operation, so Initialize
        /// must have set it before Read, Update, Publish or GetLabel is called.
        /// </summary>
        protected LinkFormat _AssociatedLinkFormat;
        /// <summary>
        /// Only a SimpleFileConnection is accepted by the ConnectionInfo setter, which also hooks
        /// this module's validation handlers onto it.
        /// </summary>
        protected SimpleFileConnection _ConnectionInfo;
        /// <summary>
        /// Receives data errors from every failure path and is dereferenced without checks by Read,
        /// Update and Publish, so it must be assigned before any of them runs.
        /// </summary>
        protected IInternalSymbolsLink _AssociatedLink;
        /// <summary>
        /// Created in the constructor, returned by reference from GetSymbolsContainerInformation,
        /// and cleared and nulled in Dispose.
        /// </summary>
        protected SymbolsContainerIdentifierList _ContainerInformation;
        protected SymbolList _ListOfSymbols;
        protected DataTypeList _ListOfDataTypes;
        /// <summary>
        /// Created fresh at the start of Read and UpdateContent and cleared and nulled in their
        /// finally blocks, so it never carries source types from one run into the next.
        /// </summary>
        protected Dictionary<string, SourceDataTypeElement> _DataTypesToProcess;
        /// <summary>
        /// Set by GetModuleSettings from the CreatesGroups element; only the exact lowercase Value
        /// "true" turns it on.
        /// </summary>
        protected bool _CreatesGroups;
        /// <summary>
        /// Defaults to true and is exposed as NeedAllIntermediateSourceFiles; nothing in this class
        /// changes it.
        /// </summary>
        protected bool _NeedAllIntermediateVersions = true;
        /// <summary>
        /// Reset to false at the start of each Read and each UpdateContent.
        /// </summary>
        protected bool _StopReadOnError;
        /// <summary>
        /// Chosen by GetModuleSettings from the ChangeResolution element's Mode attribute before
        /// every operation.
        /// </summary>
        protected ResolutionDrivenType _ResolutionDrivenType;
        /// <summary>
        /// True only while UpdateContent is running; its finally block sets it back to false.
        /// </summary>
        protected bool _IsInUpdate;

        /// <summary>
        /// The three update lookups are created at the start of UpdateContent and nulled in its
        /// finally block. Existing data types are keyed by ID and existing symbols by Name.
        /// </summary>
        protected Dictionary<string, ExistingDataType> _ExistingDataTypes;
        protected Dictionary<string, ExistingSymbolListItem> _ExistingSymbols;
        protected Dictionary<string, FutureSymbol> _FutureSymbols;
        /// <summary>
        /// Localized parameter labels read from the module parameters XML. They are cleared
        /// whenever Initialize receives a different link format and are disposed in Dispose.
        /// </summary>
        protected ParameterLabels _ParameterLabels = new ParameterLabels();
        /// <summary>
        /// Set once the localization section has been parsed, even when that section is absent, so
        /// GetLabel does not trigger a reparse.
        /// </summary>
        private bool _ParametersLabelsLoaded;
        /// <summary>
        /// Guards the whole specific-settings parse in GetSpecificConnectionParameterSettings;
        /// ResetSpecificModuleParameters clears it along with the labels flag.
        /// </summary>
        private bool _ModuleParametersLoadedForCurrentInstance;

        /// <summary>
        /// Upper bound for the whole-number part of the file's SoftwareRevision attribute in
        /// OnValidateConnection.
        /// </summary>
        internal static int MaximumSupportedVersion = 36;

        /// <summary>
        /// How source changes are matched against existing items. The value comes from the
        /// ChangeResolution Mode setting, and NotSupported applies when that element is missing.
        /// </summary>
        protected enum ResolutionDrivenType
        {
            NotSupported = 0, 
            IdDriven, 
            NameDriven, 
            AddressDriven
        }

        /// <summary>
        /// Sets up only the container list and the language. The link format, connection and link
        /// arrive later through Initialize, ConnectionInfo and AssociatedLink.
        /// </summary>
        public ModuleCommonBase()
        {
            _ContainerInformation = new SymbolsContainerIdentifierList();
            _Language = CultureInfo.CurrentUICulture.Name;
        }

        /// <summary>
        /// Parses the opened file stream into a document object. OpenDocument closes the stream as
        /// soon as this returns, and OnCloseDocument later converts the object to L5XFile, so
        /// everything must be read before returning.
        /// </summary>
        protected abstract SubscribeResult OnOpenDocument(Stream FromStream, out object TheSourceDocument);
        /// <summary>
        /// Runs first in Close, before the connection is disconnected, so the connection is still
        /// usable inside it.
        /// </summary>
        protected abstract void OnClose();

        /// <summary>
        /// Runs first in Dispose, while the connection, link and format are still assigned.
        /// </summary>
        protected abstract void OnDispose();

        /// <summary>
        /// First step of Read. Its result is ANDed into the overall outcome.
        /// </summary>
        protected abstract bool OnFillLinkInformationInfoFromSource(object SourceContent);

        /// <summary>
        /// First step inside UpdateContent's try block; UpdateContent ignores its return value.
        /// </summary>
        protected abstract bool UpdateLinkInformation(object TheSourceDocumant);

        /// <summary>
        /// Used by both Read and UpdateContent. During an update, a false result skips every later
        /// step, including cleanup.
        /// </summary>
        protected abstract bool CollectSourceDataTypes(object SourceContent);

        /// <summary>
        /// Runs only in Read, after CollectSourceDataTypes and before symbols are collected.
        /// </summary>
        protected abstract bool LoadSourceDataTypes(object SourceContent);

        /// <summary>
        /// Final step of Read.
        /// </summary>
        protected abstract bool LoadSourceSymbols(object SourceContent);

        /// <summary>
        /// Runs in an update after UpdateDataTypes succeeds; a false result skips UpdateSymbols and
        /// both cleaning passes.
        /// </summary>
        protected abstract bool CollectFutureSymbols(object TheSourceDocumant);

        /// <summary>
        /// Any entry in _ExistingDataTypes whose HasBeenUpdated is still false after the symbol
        /// steps is disposed by CleanRemainingDataTypes.
        /// </summary>
        protected abstract bool UpdateDataTypes(object SourceContent);

        /// <summary>
        /// Any entry in _ExistingSymbols whose HasBeenUpdated is still false afterward is disposed
        /// by CleanRemainingSymbols, even when this returns false.
        /// </summary>
        protected abstract bool UpdateSymbols(object SourceContent);

        /// <summary>
        /// Receives a write stream that is opened exclusively and starts empty. A true result makes
        /// Publish reset the link's modified flags.
        /// </summary>
        protected abstract bool OnPublish(Stream DestinationContent);

        /// <summary>
        /// Inspects only the root element. It must have the expected name, a SchemaRevision equal
        /// to Module.TargetedSchemaVersion, and a SoftwareRevision that parses as a decimal under
        /// invariant culture. Any mismatch leaves MissingConnectionObject, and only a revision that
        /// is too new yields FormatError. Because CloseInput is set, closing the reader also closes
        /// the stream that was passed in.
        /// </summary>
        private static SourceValidateConnectionStatus OnValidateConnection(Stream FromStream, IConnectionTo TheConnection)
        {
            var Status = SourceValidateConnectionStatus.MissingConnectionObject;

            Status = SourceValidateConnectionStatus.MissingConnectionObject;

            XmlReaderSettings Settings = new XmlReaderSettings();
            Settings.CloseInput = true;
            Settings.IgnoreComments = true;
            var XmlValidater = XmlReader.Create(FromStream, Settings);

            decimal f;
            // IsStartElement skips the declaration and whitespace and stops at the first element,
            // so the rest of the file is never parsed during validation.
            if (XmlValidater.IsStartElement() && (XmlValidater.Name == "RSLogix5000Content") &&
                (XmlValidater["SchemaRevision"] == JaldeMex.SymbolSharing.L5XFormat.Module.TargetedSchemaVersion)
                && decimal.TryParse(
                    XmlValidater["SoftwareRevision"],
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture,
                    out f))
            {
                // Only the whole part is compared, so with a limit of 36 a SoftwareRevision of
                // 36.99 passes and 37.0 yields FormatError.
                if (Math.Floor(f) <= ModuleCommonBase.MaximumSupportedVersion)
                {
                    Status = SourceValidateConnectionStatus.Success;
                }
                else
                {
                    Status = SourceValidateConnectionStatus.FormatError;
                }
            }

            if (XmlValidater != null)
            {
                XmlValidater.Close();
                XmlValidater = null;
            }

            return Status;
        }

        /// <summary>
        /// Assigning a non-null link pushes the current uniqueness flags onto it through
        /// ISymbolsLink. The link must therefore also implement that interface, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public IInternalSymbolsLink AssociatedLink
        {
            get
            {
                return this._AssociatedLink;
            }
            set
            {
                this._AssociatedLink = value;
                if (this._AssociatedLink != null)
                {
                    ((ISymbolsLink)this._AssociatedLink).EnsureUniqueSymbolNames = this._EnsureUniqueSymbolNames;
                    ((ISymbolsLink)this._AssociatedLink).EnsureUniqueDataTypeNames = this._EnsureUniqueDataTypeNames;
                }
            }
        }

        /// <summary>
        /// Returns an L5XFormatFileConnection for every module built on this base.
        /// </summary>
        public IConnectionTo CreatesNewConnection(SymbolsFormatAccess WhishedAccess)
        {
            return new L5XFormatFileConnection(WhishedAccess);
        }

        /// <summary>
        /// Builds a new connection with the same direction and copies parameter values by name.
        /// Each source parameter name must already exist in the new connection's Parameters,
        /// because the indexer result is used directly.
        /// </summary>
        public IConnectionTo CreatesNewConnection(IConnectionTo BasedOnThisConnection)
        {
            if (!(BasedOnThisConnection is L5XFormatFileConnection))
            {
                throw new InvalidOperationException("Connection is not an L5XFormatFileConnection ");
            }

            L5XFormatFileConnection destinationInfo = new L5XFormatFileConnection(BasedOnThisConnection.Direction);

            foreach (var item in BasedOnThisConnection.Parameters)
            {
                destinationInfo.Parameters[item.Name].Value = item.Value;
            }

            return destinationInfo;
        }

        /// <summary>
        /// The dynamic argument is converted to L5XFile at runtime, so a document of any other type
        /// throws RuntimeBinderException here; a null document is skipped. The process result is
        /// not consulted.
        /// </summary>
        protected void OnCloseDocument(dynamic SourceContent, SubscribeResult ProcessResult)
        {
            L5XFile TheFile = SourceContent;
            if (TheFile != null)
            {
                TheFile.Dispose();
                TheFile = null;
            }
        }

        /// <summary>
        /// Before switching, the setter unhooks the previous connection's validation handlers so a
        /// replaced connection no longer calls into this module. A null value detaches and clears
        /// the connection. Any value that is not a SimpleFileConnection raises OnError and leaves
        /// the current connection in place.
        /// </summary>
        public IConnectionTo ConnectionInfo
        {
            get
            {
                return _ConnectionInfo;
            }
            set
            {
                if (value == null)
                {
                    if (this._ConnectionInfo != null)
                    {
                        this._ConnectionInfo.OnSubscribingValidateQuery -= this.ValidateSubscriberConnection;
                        this._ConnectionInfo.OnPublishingValidateQuery -= this.ValidatePublisherConnection;
                    }

                    this._ConnectionInfo = null;
                    return;
                }

                if (value is SimpleFileConnection)
                {
                    if (_ConnectionInfo != null)
                    {
                        _ConnectionInfo.OnSubscribingValidateQuery -= ValidateSubscriberConnection;
                        _ConnectionInfo.OnPublishingValidateQuery -= ValidatePublisherConnection;
                    }

                    _ConnectionInfo = (SimpleFileConnection)value;
                    _ConnectionInfo.OnSubscribingValidateQuery += ValidateSubscriberConnection;
                    _ConnectionInfo.OnPublishingValidateQuery += ValidatePublisherConnection;
                }
                else
                {
                    // should never happen
                    OnError(this, ErrorCodes.InvalidConnectionObject, "Invalid connection object");
                }
            }
        }

        public LinkFormat AssociatedLinkFormat
        {
            get
            {
                return _AssociatedLinkFormat;
            }
        }

        public SymbolsContainerIdentifier SourceSymbolContainer { get; set; }

        public SymbolList ListOfSymbols
        {
            get
            {
                return _ListOfSymbols;
            }
            set
            {
                _ListOfSymbols = value;
            }
        }

        public DataTypeList ListOfDataTypes
        {
            get
            {
                return _ListOfDataTypes;
            }
            set
            {
                _ListOfDataTypes = value;
            }
        }

        public bool NeedAllIntermediateSourceFiles
        {
            get
            {
                return _NeedAllIntermediateVersions;
            }
        }

        /// <summary>
        /// Fixed at false for every module derived from this base.
        /// </summary>
        public bool IsOnlyDynamicUpdate
        {
            get 
            {
                return false;
            }
        }

        /// <summary>
        /// Calls OnDispose first so the subclass still sees its state. It then clears the container
        /// list, drops the OnError, OnSourceModified and OnRequestVirtualLinkCreation subscribers,
        /// and disposes the connection and the label store. Read, Update and Publish cannot run
        /// afterward, because they dereference the nulled link format, connection or link.
        /// </summary>
        public void Dispose()
        {
            // dispose
            OnDispose();

            if (_ContainerInformation != null)
            {
                _ContainerInformation.Clear();
            }
            _ContainerInformation = null;
            _Language = null;

            OnError = null;
            OnSourceModified = null;
            OnRequestVirtualLinkCreation = null;

            if (_ConnectionInfo != null)
            {
                // The connection assigned through ConnectionInfo is disposed here, so this module
                // takes ownership of it.
                _ConnectionInfo.Dispose();
            }

            _ConnectionInfo = null;
            _AssociatedLinkFormat = null;
            _AssociatedLink = null;

            _ParameterLabels.Dispose();
        }

        /// <summary>
        /// Passing the same link format again does nothing, so cached settings and labels survive
        /// repeated calls. A different format renames the module and resets the parameter and label
        /// caches, so they are reparsed from the new format's ModuleParameters.
        /// </summary>
        public void Initialize(LinkFormat WithAssociatedLinkFormat)
        {
            if (_AssociatedLinkFormat != WithAssociatedLinkFormat)
            {
                _AssociatedLinkFormat = WithAssociatedLinkFormat;

                if (_AssociatedLinkFormat != null)
                {
                    _ModuleName = _AssociatedLinkFormat.ModuleDescription.ToString();

                    ResetSpecificModuleParameters();
                }
                else
                {
                    _ModuleName = null;
                }
            }
        }
        
        /// <summary>
        /// Returns the shared list itself rather than a copy. While _FileOpenned is false, each
        /// call reruns OnCollectSymbolsContainer, which does nothing by default.
        /// </summary>
        public SymbolsContainerIdentifierList GetSymbolsContainerInformation()
        {
            if (!_FileOpenned)
            {
                OnCollectSymbolsContainer();
            }
            return _ContainerInformation;
        }

        /// <summary>
        /// OnClose runs before Disconnect so the subclass can still use the connection. The
        /// connection object stays assigned and can be used again.
        /// </summary>
        public void Close()
        {
            OnClose();
            if (_ConnectionInfo != null)
            {
                _ConnectionInfo.Disconnect();
            }
            _FileOpenned = false;
        }

        public event ModuleStateEventHandler OnSourceModified;

        public event ModuleWriteModeOnLinkHandler OnRequestWriteAccess;

        public event LinkSateFromModuleHandler OnRequestStateSetFromModule;

        /// <summary>
        /// Raised through RaiseError and directly from several catch blocks. Because it is invoked
        /// directly, a handler must be attached before any error path can run.
        /// </summary>
        public event ModuleErrorHandler OnError;

        public event QueryLinkCreationEventHander OnRequestVirtualLinkCreation;

        public void SuspendEvents()
        {
            
        }

        public void ResumeEvents()
        {
            
        }

        /// <summary>
        /// Reports a read failure through three channels: the log (prefixed with the connection's
        /// identifier), the link's data error list, and OnError. It neither throws nor sets
        /// _StopReadOnError, so the caller decides whether reading continues.
        /// </summary>
        protected void ManageReadInteruptedOnReadError(string ErrorMessage, ErrorCodes TheErrorCode, DataExchangeErrorCode TheErrorInformation)
        {
            JaldeMex.SymbolSharing.Logging.LogHelper.Error(this._ConnectionInfo.IdentifierName + "->" + ErrorMessage);
            _AssociatedLink.AddDataErrorInfo(TheErrorInformation, ErrorMessage);
            RaiseError(TheErrorCode, ErrorMessage);
        }

        /// <summary>
        /// Reparses settings, then opens the file. If opening fails, the method returns that result
        /// before any scratch state is created. The document is closed in the finally block
        /// whatever the outcome.
        /// </summary>
        public SubscribeResult Read()
        {
            SubscribeResult Result = SubscribeResult.MissingLinkObject;

            this.GetModuleSettings();
            object Doc;
            Result = this.OpenDocument(out Doc,this._ConnectionInfo.IdentifierName);
            if (Result != SubscribeResult.Success)
            {
                return Result;
            }

            bool Ok = true;
            try
            {
                _StopReadOnError = false;

                _DataTypesToProcess = new Dictionary<string, SourceDataTypeElement>();
                // The steps are combined with &= rather than &&, so all five always run even after
                // one has failed. Any false result turns the overall outcome into
                // MissingLinkObject.
                Ok &= this.OnFillLinkInformationInfoFromSource(Doc);
                Ok &= this.CollectSourceDataTypes(Doc);
                Ok &= this.LoadSourceDataTypes(Doc);
                Ok &= this.CollectSourceSymbolsToBeLoaded(Doc);
                Ok &= this.LoadSourceSymbols(Doc);
                Result = Ok ? SubscribeResult.Success : SubscribeResult.MissingLinkObject;
            }
            catch (UserCodeException Error)
            {
                // A UserCodeException is logged, recorded and raised, then rethrown unchanged so
                // the caller still receives the application's failure.
                string MessageToLog = this._ModuleName + "Exception in Application : Read not completed -" + Error.Message;
                JaldeMex.SymbolSharing.Logging.LogHelper.Error(MessageToLog, Error);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ApplicationException, MessageToLog);
                this.RaiseError(ErrorCodes.InternalFormatModuleError, MessageToLog);
                throw;
            }
            catch (DllNotFoundException Error)
            {
                // A DllNotFoundException is reported and converted to InvalidSourceData instead of
                // propagating.
                string MessageToLog = this._ModuleName + " Dll load error / not found : " + Error.Message;
                JaldeMex.SymbolSharing.Logging.LogHelper.Error(MessageToLog, Error);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConnectionError, MessageToLog);
                this.RaiseError(ErrorCodes.InternalFormatModuleError, MessageToLog);
                Result = SubscribeResult.InvalidSourceData;
            }
            catch (Exception Error)
            {
                // Exceptions thrown from the core library, this assembly, in-memory code, a format
                // assembly or the engine's module are treated as invalid data. Any other exception
                // is wrapped in UserCodeException and rethrown; that throw leaves the method,
                // because a sibling catch of the same try never sees it.
                if (this.IsInternalException(Error) || this.IsEngineException(Error))
                {
                    string Message = this._ModuleName + " Format : invalid data";
                    JaldeMex.SymbolSharing.Logging.LogHelper.Error(Message, Error);
                    this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConnectionError, Message);
                    this.OnError(this, ErrorCodes.InvalidSourceData, Message);
                    Result = SubscribeResult.InvalidSourceData;
                }
                else
                {
                    throw new UserCodeException(Error);
                }
            }
            finally
            {
                // The scratch map is dropped before the document is closed, so it never outlives a
                // single Read call.
                this._DataTypesToProcess.Clear();
                this._DataTypesToProcess = null;

                this.OnCloseDocument(Doc, Result);
                Doc = null;
            }

            return Result;
        }

        /// <summary>
        /// Classifies an exception by the module that contains the method that threw it. It matches
        /// the core library module, the literal in-memory module name, this assembly's manifest
        /// module, or any module the link format recognises as its own.
        /// </summary>
        protected bool IsInternalException(Exception TheException)
        {
            bool isFormatException = false;
            string mod = TheException.TargetSite.Module.Name;

            string thisMod = Assembly.GetExecutingAssembly().ManifestModule.Name;

            if (_AssociatedLinkFormat!=null)
            {
                isFormatException = _AssociatedLinkFormat.IsAssemblyIsThisFormat(mod);
            }

            return ((mod == typeof(object).Module.Name) || (mod == "<In Memory Module>") || (mod == thisMod) || isFormatException);
        }

        /// <summary>
        /// True when the throwing method lives in the module that declares IModuleExtension.
        /// </summary>
        protected bool IsEngineException(Exception TheException)
        {
            return (TheException.TargetSite.Module.Name == typeof(IModuleExtension).Module.Name);
        }

        protected void RaiseError(ErrorCodes TheError, string Info)
        {
            OnError(this, TheError, Info);
        }

        /// <summary>
        /// Publishes to the link's own connection rather than to _ConnectionInfo.
        /// </summary>
        public PublishResult Publish()
        {
            return Publish(_AssociatedLinkFormat, _AssociatedLink.Connection);
        }
        
        public PublishResult Publish(IConnectionTo WithConnection)
        {
            return Publish(_AssociatedLinkFormat, WithConnection);
        }
        
        /// <summary>
        /// Only SimpleFileConnection destinations are accepted; any other destination is reported
        /// and returns InvalidDestinationData before a file is touched. The destination is opened
        /// with FileShare.None for writing, settings are reparsed, and OnPublish writes the
        /// content. Only a true result clears the link's modified flags. Every handled failure
        /// leaves Result false and therefore returns InvalidDestinationData.
        /// </summary>
        public PublishResult Publish(LinkFormat WithLinkFormat, IConnectionTo WithConnection)
        {
            bool Result = false;
            Stream file = null;

            SimpleFileConnection destinationInfo = WithConnection as SimpleFileConnection;
            if (destinationInfo == null)
            {
                string ErrorString = "Bad Connection for " + WithConnection.IdentifierName;
                JaldeMex.SymbolSharing.Logging.LogHelper.Error(ErrorString);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorString);

                this.OnError(this, ErrorCodes.InvalidConnectionObject, ErrorString);

                return PublishResult.InvalidDestinationData;
            }

            try
            {
                // Create is used for a new file and Truncate for an existing one, so either way
                // the file starts empty. If the file disappears between the check and the open,
                // Truncate throws FileNotFoundException, and the IOException handler reports it.
                var FileWriteMode = FileMode.Create;
                if (File.Exists(destinationInfo.IdentifierName))
                {
                    FileWriteMode = FileMode.Truncate;
                }

                file = new FileStream(destinationInfo.IdentifierName, FileWriteMode, FileAccess.Write, FileShare.None);

                this.GetModuleSettings();
                Result = this.OnPublish(file);

                if (Result)
                {
                    this._AssociatedLink.ResetAllModifiedFlag();
                }
            }
            catch (IOException Error)
            {
                string ErrorString = "IO Error in the Publish process";
                JaldeMex.SymbolSharing.Logging.LogHelper.Error(ErrorString, Error);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorString);

                this.OnError(this, ErrorCodes.ConnectionErrorOnPublishing, ErrorString);

                destinationInfo.ConnectionError();
            }
            catch (UnauthorizedAccessException Error)
            {
                // Access-denied and unsupported-path failures mark the destination with
                // SourceAccessDenied, while IO failures and classified internal failures mark it
                // with ConnectionError.
                destinationInfo.SourceAccessDenied();
                string ErrorString = "Access denied while Publishing for " + destinationInfo.IdentifierName;
                JaldeMex.SymbolSharing.Logging.LogHelper.Error(ErrorString, Error);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorString);

                this.OnError(this, ErrorCodes.ConnectionErrorOnPublishing, ErrorString);
            }
            catch (NotSupportedException Error)
            {
                destinationInfo.SourceAccessDenied();
                string ErrorString = "Bad Connection / Invalid path for Publishing " + destinationInfo.IdentifierName;
                JaldeMex.SymbolSharing.Logging.LogHelper.Error(ErrorString, Error);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorString);

                this.OnError(this, ErrorCodes.ConnectionErrorOnPublishing, ErrorString);
            }
            catch (UserCodeException)
            {
                // Rethrown after raising OnError; no data error is added to the link on this path.
                RaiseError(ErrorCodes.InternalFormatModuleError, "Exception in Application : Publish not completed");
                throw;
            }
            catch (Exception Error)
            {
                if (this.IsInternalException(Error) || this.IsEngineException(Error))
                {
                    string ErrorString = "Error in the Publish process for " + destinationInfo.IdentifierName;
                    JaldeMex.SymbolSharing.Logging.LogHelper.Error(ErrorString, Error);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorString);

                    this.OnError(this, ErrorCodes.ConnectionErrorOnPublishing, ErrorString);

                    destinationInfo.ConnectionError();
                }
                else
                {
                    throw new UserCodeException(Error);
                }
            }
            finally
            {
                // The stream is closed on every path, which also flushes whatever OnPublish wrote
                // before a failure.
                if (file != null)
                {
                    file.Close();
                }
            }

            return Result ? PublishResult.Success : PublishResult.InvalidDestinationData;
        }

        /// <summary>
        /// Loads the labels lazily on first use, then looks up the label for the current UI culture
        /// on every call, so a culture change between calls takes effect.
        /// </summary>
        internal string GetLabel(string ParameterName)
        {
            if (!this._ParametersLabelsLoaded)
            {
                this.GetSpecificConnectionParameterSettings();
            }

            return this._ParameterLabels.GetLabel(ParameterName, CultureInfo.CurrentUICulture.Name);
        }

        /// <summary>
        /// ModuleParameters is reparsed on every call, but labels and specific settings are applied
        /// only once per link format until Initialize resets the flags. Each Parameter element
        /// supplies a Name, and each of its Language children supplies a Code attribute, with the
        /// label text as the child's inner XML. OnGetSpecificModulesettings is called here in
        /// addition to every GetModuleSettings call.
        /// </summary>
        internal virtual void GetSpecificConnectionParameterSettings()
        {
            XmlDocument TheSettings = new XmlDocument();
            TheSettings.InnerXml = this._AssociatedLinkFormat.ModuleParameters;

            if (!this._ModuleParametersLoadedForCurrentInstance)
            {
                // The path is relative to the root element, so Parameters must be a direct child
                // of the root.
                var parameterLabels = TheSettings.DocumentElement.SelectSingleNode("Parameters/ParameterLocalization");

                if (parameterLabels != null)
                {
                    foreach (XmlNode parameter in parameterLabels.SelectNodes("Parameter"))
                    {
                        // Every Parameter must carry Name and every Language must carry Code. A
                        // missing attribute makes the indexer return null, and the .Value access
                        // then throws.
                        var name = parameter.Attributes["Name"].Value;
                        foreach (XmlNode language in parameter.SelectNodes("Language"))
                        {
                            _ParameterLabels.SetLabel(name, language.Attributes["Code"].Value, language.InnerXml);
                        }
                    }
                }

                this._ParametersLabelsLoaded = true;

                this.OnGetSpecificModulesettings(TheSettings);
                this._ModuleParametersLoadedForCurrentInstance = true;
            }
        }

        /// <summary>
        /// Called only when Initialize receives a different, non-null link format.
        /// </summary>
        private void ResetSpecificModuleParameters()
        {
            _ParametersLabelsLoaded = false;
            _ModuleParametersLoadedForCurrentInstance = false;
            _ParameterLabels.Clear();
        }

        /// <summary>
        /// Follows the same open-then-process shape as Read but delegates to UpdateContent. Result
        /// stays MissingLinkObject when UpdateContent returns false. A classified exception here
        /// also yields MissingLinkObject, whereas Read reports InvalidSourceData in that case.
        /// </summary>
        public SubscribeResult Update()
        {
            SubscribeResult Result = SubscribeResult.MissingLinkObject;
            object Doc = null;

            this.GetModuleSettings();

            SubscribeResult OpenResult = SubscribeResult.MissingLinkObject;
            OpenResult = this.OpenDocument(out Doc, this._ConnectionInfo.IdentifierName);
            if (OpenResult != SubscribeResult.Success)
            {
                return OpenResult;
            }

            try
            {
                if (this.UpdateContent(Doc))
                {
                    Result = SubscribeResult.Success;
                }
            }
            catch (UserCodeException)
            {
                this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ApplicationException, "Exception in Application : Update not completed");
                this.RaiseError(ErrorCodes.InternalFormatModuleError, "Exception in Application : Update not completed");
                throw;
            }
            catch (Exception Error)
            {
                if (this.IsInternalException(Error) || this.IsEngineException(Error))
                {
                    string Message = this._ModuleName + " Format : invalid data";
                    JaldeMex.SymbolSharing.Logging.LogHelper.Error(Message, Error);
                    this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConnectionError, Message);
                    this.OnError(this, ErrorCodes.InvalidSourceData, Message);
                    Result = SubscribeResult.MissingLinkObject;
                }
                else
                {
                    throw new UserCodeException(Error);
                }
            }
            finally
            {
                this.OnCloseDocument(Doc, Result);
                Doc = null;
            }

            return Result;
        }

        #region Virtual Methods

        /// <summary>
        /// Gets the symbols container information.
        /// </summary>
        protected virtual void OnCollectSymbolsContainer()
        {
        }

        /// <summary>
        /// Gets the specific module settings.
        /// </summary>
        /// <param name="TheSettings">The settings.</param>
        protected virtual void OnGetSpecificModulesettings(XmlDocument TheSettings)
        {
        }


        /// <summary>
        /// Allows to to process post-update formalisims (call backs ...)
        /// </summary>
        /// <param name="UpdateCompletedSuccessfully">if set to <c>true</c> [update completed successfully].</param>
        protected virtual void WhenUpdateCompleted(bool UpdateCompletedSuccessfully)
        {
        }

        /// <summary>
        /// The default returns true so Read continues to LoadSourceSymbols. It runs only in Read;
        /// UpdateContent uses CollectFutureSymbols instead.
        /// </summary>
        protected virtual bool CollectSourceSymbolsToBeLoaded(object SourceContent)
        {
            return true;
        }

        /// <summary>
        /// Called after unmatched symbols are disposed and before unmatched data types are. Its
        /// result is ANDed into the update outcome.
        /// </summary>
        protected virtual bool AfterCleaningSymbols()
        {
            return true;
        }

        /// <summary>
        /// Handles the connection's subscribe validation query. A connection that is not a
        /// SimpleFileConnection is logged, reported and thrown, and a publish-direction connection
        /// also throws. A missing file returns SourceFileNotFound; otherwise the file's root
        /// element is checked by OnValidateConnection.
        /// </summary>
        private SourceValidateConnectionStatus ValidateSubscriberConnection(IModuleConnectionTo TheConnection)
        {
            SourceValidateConnectionStatus Status = SourceValidateConnectionStatus.SourceFileNotFound;
            SimpleFileConnection Info = TheConnection as SimpleFileConnection;

            if (Info == null)
            {
                string info = "The IConnectionTo is not Valid for this operation Expected SimpleFileConnection implementation but request is for ";
                if (TheConnection == null)
                {
                    info += "null IConnectionTo";
                }
                else
                {
                    info += TheConnection.GetType().ToString();
                }
                JaldeMex.SymbolSharing.Logging.LogHelper.Error(info);
                RaiseError(ErrorCodes.InvalidConnectionObject, info);
                throw new InvalidOperationException(info);
            }

            if (Info.Direction != SymbolsFormatAccess.Subscribe)
            {
                throw new InvalidOperationException("Trying to Subscribe on a Publisher Connection");
            }

            if (Info != null && ((ConnectionBase)Info).Exist())
            {
                Stream Source = null;
                try
                {
                    // ReadWrite sharing lets validation succeed while another process still has
                    // the file open for writing.
                    Source = new FileStream(((ConnectionBase)Info).IdentifierName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    Status = OnValidateConnection(Source, TheConnection);
                }
                catch (SecurityException)
                {
                    Status = SourceValidateConnectionStatus.AccessDenied;
                }
                catch (IOException)
                {
                    Status = SourceValidateConnectionStatus.SourceFileAccessLocked;
                }
                catch (NullReferenceException e)
                {
                    // NullReferenceException and ConnectionException are reported as an invalid
                    // connection object; any other exception is reported as an internal module
                    // error. All three cases return MissingConnectionObject.
                    Status = SourceValidateConnectionStatus.MissingConnectionObject;
                    RaiseError(ErrorCodes.InvalidConnectionObject,e.Message);
                }
                catch (ConnectionException e)
                {
                    Status = SourceValidateConnectionStatus.MissingConnectionObject;
                    RaiseError(ErrorCodes.InvalidConnectionObject,e.Message);
                }
                catch (Exception e)
                {
                    Status = SourceValidateConnectionStatus.MissingConnectionObject;
                    RaiseError(ErrorCodes.InternalFormatModuleError, e.Message);
                }
                finally
                {
                    // Closing again after the reader has already closed the stream is harmless,
                    // and it covers failures that happen before the reader takes the stream.
                    if (Source != null)
                    {
                        Source.Close();
                    }
                }
            }

            return Status;
        }

        /// <summary>
        /// Passes when the target folder exists and the file either does not exist yet or exists as
        /// neither a directory nor read-only. A missing folder or a read-only target leaves
        /// FormatError. Unlike the subscriber check, the file's contents are not inspected.
        /// </summary>
        private SourceValidateConnectionStatus ValidatePublisherConnection(IModuleConnectionTo TheConnection)
        {
            SimpleFileConnection Info = TheConnection as SimpleFileConnection;

            SourceValidateConnectionStatus Status = SourceValidateConnectionStatus.FormatError;

            // Source Folder must be here and exist for the connection to be validated
            if (Info.Direction != SymbolsFormatAccess.Publish)
            {
                throw new InvalidOperationException("Trying to Publish on a Subscriber Connection");
            }

            if (Info != null)
            {
                try
                {
                    string r = Path.GetFileName(((ConnectionBase)Info).IdentifierName);

                    // Do the folder exists?
                    if (System.IO.Directory.Exists(Path.GetDirectoryName(((ConnectionBase)Info).IdentifierName)))
                    {
                        if (System.IO.File.Exists(((ConnectionBase)Info).IdentifierName))
                        {
                            System.IO.FileAttributes attributes = System.IO.File.GetAttributes(((ConnectionBase)Info).IdentifierName);

                            // Attributes are tested as flags, so a file that is read-only and also
                            // archived fails this check.
                            if ((attributes & (System.IO.FileAttributes.Directory | System.IO.FileAttributes.ReadOnly)) == 0)
                            {
                                Status = SourceValidateConnectionStatus.Success;
                            }
                        }
                        else
                        {
                            // A file that does not exist yet is accepted, since Publish creates it
                            // with FileMode.Create.
                            Status = SourceValidateConnectionStatus.Success;
                        }
                    }
                }
                catch (SecurityException)
                {
                    Status = SourceValidateConnectionStatus.AccessDenied;
                }
                catch (IOException)
                {
                    Status = SourceValidateConnectionStatus.SourceFileAccessLocked;
                }
                catch (Exception)
                {
                    // Any other exception, including one from the path helpers, maps to
                    // MissingConnectionObject and is not raised through OnError.
                    Status = SourceValidateConnectionStatus.MissingConnectionObject;
                }
            }

            return Status;
        }

        #endregion


        #region Read related methods

        /// <summary>
        /// Every handled failure logs the error, records a data error, raises OnError and returns
        /// MissingLinkObject. The connection is marked with ConnectionError or SourceAccessDenied
        /// depending on the cause.
        /// </summary>
        private SubscribeResult OpenDocument(out object TheDoc, string FileName)
        {
            SubscribeResult Result = SubscribeResult.MissingLinkObject;
            TheDoc = null;
            
            // Existence is checked on the connection, not on FileName, so UpdateWithCachedFile
            // also requires the connection's own file to exist.
            if (! _ConnectionInfo.Exist())
            {            
                this._ConnectionInfo.SourceAccessDenied();
                return SubscribeResult.MissingLinkObject;
            }

            // The last write time is stored on the link before the file is opened, so it is
            // recorded even when parsing later fails.
            this._AssociatedLink.SourceFileDate = System.IO.File.GetLastWriteTime(FileName);

            Stream File = null;

            try
            {
                // Opened read-only with ReadWrite sharing, so a source another process is writing
                // can still be read.
                File = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                Result = this.OnOpenDocument(File, out TheDoc);
            }
            catch (IOException Error)
            {
                string ErrorString = "IO error wile reading the file" ;
                JaldeMex.SymbolSharing.Logging.LogHelper.Error(ErrorString + " " + FileName, Error);
                this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorString);
                
                this.OnError(this, ErrorCodes.InvalidSourceData, ErrorString);
                _ConnectionInfo.ConnectionError();
            }
            catch (UnauthorizedAccessException Error)
            {
                _ConnectionInfo.SourceAccessDenied();
                string ErrorString = "Access denied while reading the file";
                JaldeMex.SymbolSharing.Logging.LogHelper.Error(ErrorString + " " + FileName, Error);                
                this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorString);
                
                this.OnError(this, ErrorCodes.InvalidSourceData, ErrorString + " " +FileName);
            }
            catch (NotSupportedException Error)
            {
                string ErrorString = "Bad Connection / Invalid path";
                JaldeMex.SymbolSharing.Logging.LogHelper.Error(ErrorString + " for " + FileName, Error);
                this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorString);
                
                this.OnError(this, ErrorCodes.InvalidSourceData, ErrorString + " for " + FileName);
                _ConnectionInfo.ConnectionError();
            }
            catch (Exception)
            {
                string ErrorString = "Could not correctly load the file";
                this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConnectionError, ErrorString);
                this.OnError(this, ErrorCodes.InvalidSourceData, ErrorString);
                _ConnectionInfo.ConnectionError();
            }
            finally
            {
                if (File != null)
                {
                    File.Close();
                    File.Dispose();
                }
            }

            return Result;        
        }
        

        /// <summary>
        /// Parses ModuleParameters on every call. A CreatesGroups element without a Value attribute
        /// leaves the flag unchanged. For ChangeResolution, Mode "SymbolNameDriven" selects
        /// NameDriven, an unrecognised Mode keeps the previous strategy, and a missing element
        /// resets the strategy to NotSupported.
        /// </summary>
        private void GetModuleSettings()
        {
            XmlDocument TheSettings = new XmlDocument();
            // Assigning InnerXml parses the string and throws XmlException if it is malformed.
            // Read and Update call this before their try blocks, so that exception reaches their
            // caller directly.
            TheSettings.InnerXml = this._AssociatedLinkFormat.ModuleParameters;

            XmlNode Node;
            XmlAttribute Item;

            // Check group test
            Node = TheSettings.DocumentElement["CreatesGroups"];
            if (Node != null)
            {
                Item = Node.Attributes["Value"];
                if (Item != null)
                {
                    _CreatesGroups = (Item.Value == "true");
                }
            }

            // change resolution
            Node = TheSettings.DocumentElement["ChangeResolution"];
            if (Node != null)
            {
                Item = Node.Attributes["Mode"];
                if (Item.Value == "SymbolNameDriven")
                {
                    _ResolutionDrivenType = ResolutionDrivenType.NameDriven;
                }
                if (Item.Value == "SymbolAddressDriven")
                {
                    _ResolutionDrivenType = ResolutionDrivenType.AddressDriven;
                }
                if (Item.Value == "SymbolIDDriven")
                {
                    _ResolutionDrivenType = ResolutionDrivenType.IdDriven;
                }
            }
            else
            {
                _ResolutionDrivenType = ResolutionDrivenType.NotSupported;
            }

            // Specific Settings
            this.OnGetSpecificModulesettings(TheSettings);
        }

        #endregion READ Section

        #region Update Section

        /// <summary>
        /// Walks the data type tree depth-first and indexes each DataTypeBase by ID. Any other item
        /// is cast to DataTypesGroup and recursed into, so an item of a third type throws
        /// InvalidCastException. Keys share one dictionary across all levels, so a repeated ID
        /// makes Add throw ArgumentException.
        /// </summary>
        private void CollectExistingDataTypes(DataTypeList TheList, DataTypesGroup TheOwner)
        {
            foreach (DataTypeListItem item in TheList)
            {
                if (item is DataTypeBase)
                {
                    DataTypeBase i = (DataTypeBase)item;
                    string key = item.ID;
                    ExistingDataType ex = new ExistingDataType();
                    ex.TheDataType = i;
                    _ExistingDataTypes.Add(key, ex);
                }
                else
                {
                    DataTypesGroup iGrp = (DataTypesGroup)item;
                    CollectExistingDataTypes(iGrp.DataTypes, iGrp);
                }
            }
        }

        /// <summary>
        /// Indexes symbols by Name, not by ID, across every nested group, so a name that appears
        /// twice anywhere makes Add throw ArgumentException. A group is added to the group map only
        /// after its contents, so inner groups are added before the group that holds them.
        /// </summary>
        private void CollectExistingSymbols(SymbolList TheList, SymbolsGroup TheOwner)
        {
            // This runs again for every nested group, so the group map is cleared only on the
            // outer call. After the outer call returns, it holds the groups of every level.
            if (_ExistingSymbolGroups == null)
            {
                _ExistingSymbolGroups = new Dictionary<string, SymbolsGroup>();
            }
            else if (TheOwner == null)
            {
                _ExistingSymbolGroups.Clear();
            }

            foreach (var item in TheList)
            {
                Symbol i = item as Symbol;
                if (i != null)
                {
                    string key = item.Name;
                    ExistingSymbolListItem ex = new ExistingSymbolListItem();
                    ex.TheSymbol = i;
                    this._ExistingSymbols.Add(key, ex);
                }
                else
                {
                    SymbolsGroup iGrp = (SymbolsGroup)item;
                    CollectExistingSymbols(iGrp.Symbols, iGrp);
                    _ExistingSymbolGroups.Add(iGrp.ID, iGrp);
                }
            }
        }

        /// <summary>
        /// Merges the opened document into the current lists. Unlike Read, each update step runs
        /// only if the previous one returned true. A false result from CollectSourceDataTypes,
        /// UpdateDataTypes or CollectFutureSymbols leaves Ok false and skips both cleaning passes.
        /// WhenUpdateCompleted receives the final Ok once the try block has been entered.
        /// </summary>
        private bool UpdateContent(object TheSourceDocument)
        {
            bool Ok = false;

            this._IsInUpdate = true;
            _StopReadOnError = false;
            // All four lookups are rebuilt for each update, so nothing from an earlier update
            // affects the matching.
            _ExistingDataTypes = new Dictionary<string, ExistingDataType>();
            _DataTypesToProcess = new Dictionary<string, SourceDataTypeElement>();
            _ExistingSymbols = new Dictionary<string, ExistingSymbolListItem>();
            this._FutureSymbols = new Dictionary<string, FutureSymbol>();
            
            this.ApplyConnectionParameters();

            // Collect existing elements
            this.CollectExistingDataTypes(this._ListOfDataTypes, null);
            // These walks run before the try block, so an exception here skips the finally cleanup
            // and WhenUpdateCompleted and goes straight to the caller's handlers. _ListOfDataTypes
            // and _ListOfSymbols must be set before an update.
            this.CollectExistingSymbols(this._ListOfSymbols, null);

            try
            {
                this.UpdateLinkInformation(TheSourceDocument);

                // Update order matters. Existing items are collected first, then source types are
                // merged, then symbols. Anything not marked HasBeenUpdated during the merge is
                // disposed afterward. Data types are cleaned only when the symbol steps ran.
                if (this.CollectSourceDataTypes(TheSourceDocument))
                {
                    if (this.UpdateDataTypes(TheSourceDocument))
                    {
                        if (this.CollectFutureSymbols(TheSourceDocument))
                        {
                            Ok = this.UpdateSymbols(TheSourceDocument);
                            // Cleaning runs even when UpdateSymbols returned false, so unmarked
                            // symbols are disposed either way.
                            this.CleanRemainingSymbols();

                            Ok &= this.AfterCleaningSymbols();
                            // Runs whatever AfterCleaningSymbols returned, and only after symbols
                            // are cleaned.
                            this.CleanRemainingDataTypes();
                        }
                    }
                }
            }
            catch (UserCodeException)
            {
                this.RaiseError(ErrorCodes.InternalFormatModuleError, "Exception in Application : Update not completed");
                throw;
            }
            catch (DllNotFoundException Error)
            {
                // Reported without rethrowing; Ok stays false, and the finally block still reports
                // that to WhenUpdateCompleted.
                string MessageToLog = this._ModuleName + " Dll load error / not found : " + Error.Message;
                JaldeMex.SymbolSharing.Logging.LogHelper.Error(MessageToLog, Error);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConnectionError, MessageToLog);
                this.RaiseError(ErrorCodes.InternalFormatModuleError, MessageToLog);
            }
            catch (Exception Error)
            {
                if (this.IsInternalException(Error) || this.IsEngineException(Error))
                {
                    // Only the first error is recorded. If the link already holds data errors, for
                    // example ones a subclass added before throwing, this exception is swallowed
                    // without logging or raising.
                    if (this._AssociatedLink.DataErrors.Count == 0)
                    {
                        string Message = "Update Exception :" + Error.Message;
                        JaldeMex.SymbolSharing.Logging.LogHelper.Error(Message + " at " + Error.StackTrace, Error);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConnectionError, Message + " " + Error.Source);
                        this.RaiseError(ErrorCodes.FormatSpecificError, Message);
                    }
                }
                else
                {
                    throw new UserCodeException(Error);
                }
            }
            finally
            {
                // The maps are cleared and nulled before WhenUpdateCompleted runs, so that
                // callback cannot see them.
                this._IsInUpdate = false;

                this._FutureSymbols.Clear();
                this._FutureSymbols = null;

                this._ExistingSymbols.Clear();
                this._ExistingSymbols = null;

                this._DataTypesToProcess.Clear();
                this._DataTypesToProcess = null;

                this._ExistingDataTypes.Clear();
                this._ExistingDataTypes = null;

                this.WhenUpdateCompleted(Ok);
            }

            return Ok;
        }

        /// <summary>
        /// Disposes every existing data type the update left unmarked. The entries stay in the
        /// dictionary until the finally block in UpdateContent clears it.
        /// </summary>
        private void CleanRemainingDataTypes()
        {
            foreach (ExistingDataType item in this._ExistingDataTypes.Values)
            {
                if (!item.HasBeenUpdated)
                {
                    item.TheDataType.Dispose();
                }
            }
        }

        /// <summary>
        /// Disposes every existing symbol the update left unmarked, looked up by the name it was
        /// indexed under.
        /// </summary>
        private void CleanRemainingSymbols()
        {
            foreach (ExistingSymbolListItem item in this._ExistingSymbols.Values)
            {
                if (!item.HasBeenUpdated)
                {
                    item.TheSymbol.Dispose();
                }
            }
        }

        /// <summary>
        /// Works like Update but parses the named file instead of the connection's path, and
        /// returns a plain boolean that is false on open failure. OpenResult only records whether
        /// UpdateContent returned without throwing, and it is what gets passed to OnCloseDocument.
        /// </summary>
        public bool UpdateWithCachedFile(string FileName)
        {
            bool Result = false;
            SubscribeResult OpenResult = SubscribeResult.MissingLinkObject;

            this.GetModuleSettings();

            object Doc;
            if (this.OpenDocument(out Doc, FileName) != SubscribeResult.Success)
            {
                return Result;
            }
            try
            {
                // The connection is reported as established before the merge, so it stays marked
                // established even if the update then fails.
                this._ConnectionInfo.ConnectionEstablished();
                Result = this.UpdateContent(Doc);
                OpenResult = SubscribeResult.Success;
            }
            catch (UserCodeException)
            {
                this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ApplicationException, "Exception in Application : Update not completed");
                this.RaiseError(ErrorCodes.InternalFormatModuleError, "Exception in Application : Update not completed");
                throw;
            }
            catch (Exception Error)
            {
                if (this.IsInternalException(Error) || this.IsEngineException(Error))
                {
                    string Message = this._ModuleName + " Format : invalid data";
                    JaldeMex.SymbolSharing.Logging.LogHelper.Error(Message, Error);
                    this._AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConnectionError, Message);
                    this.OnError(this, ErrorCodes.InvalidSourceData, Message);
                    Result = false;
                }
                else
                {
                    throw new UserCodeException(Error);
                }
            }
            finally
            {
                this.OnCloseDocument(Doc, OpenResult);
                Doc = null;
            }

            return Result;
        }

        private void ApplyConnectionParameters()
        {
        }
        #endregion
    }
}
