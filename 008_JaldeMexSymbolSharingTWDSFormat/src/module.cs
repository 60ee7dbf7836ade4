/*
 * Turns the SymbolTable of a Twido or Kampai application XML file into symbols on the associated
 * link, either by building them from scratch (Read) or by reconciling them with the symbols
 * already on the link (Update, UpdateWithCachedFile). Both paths open the file through
 * OpenTWDSDocument, which reports failures through the connection state, the link's data error
 * list and the OnError event. Both then load options from the link format's parameter XML with
 * GetModuleSettings. Symbols are selected by ObjectType code in a fixed order of eight categories,
 * and the address prefix of each symbol decides its data type and, unless the file gives one, its
 * access. During an update, existing and incoming symbols are keyed by address or by name; matches
 * are updated in place, new keys are created and unmatched existing symbols are disposed. The
 * Publish methods return NotSupported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Security;
using System.Xml;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;

using JaldeMex.SymbolSharing;

using RegularExpressions = System.Text.RegularExpressions;
using JaldeMex.SymbolSharing.Logging;

namespace JaldeMex.SymbolSharing.TWDSFormat
{
    /// <summary>
    /// Holds per-link state: the link format given to Initialize, the link and connection supplied
    /// by the engine, options parsed from the module parameters, and two dictionaries that exist
    /// only while UpdateContent runs.
    /// </summary>
    public class Module : IModuleExtension, IDisposable
    {
        // Private member variables
        private LinkFormat _AssociatedLinkFormat;

        /// <summary>
        /// Receives the symbols, groups, name, source file date and data error entries; Read and
        /// Update dereference it without a check, so it must be set first.
        /// </summary>
        private IInternalSymbolsLink _AssociatedLink;

        /// <summary>
        /// Changed only through the ConnectionInfo setter, which keeps the two validation handlers
        /// subscribed to whichever connection is current.
        /// </summary>
        private TWDSFileConnection _ConnectionInfo;

        /// <summary>
        /// Created empty in the constructor and handed out as the same instance by
        /// GetSymbolsContainerInformation; nothing in this class adds entries to it.
        /// </summary>
        private SymbolsContainerIdentifierList _ContainerInformation;

        // Current SourceFile DOM
        private SymbolList _ListOfSymbols;

        /// <summary>
        /// Like the symbol list above it, this is plain storage behind a property: the reading code
        /// puts symbols on the link, not into these lists.
        /// </summary>
        private DataTypeList _ListOfDataTypes;

        // Module parameters
        private bool _CreatesSymbolsGroup;

        /// <summary>
        /// Set to true by GetModuleSettings from a SupportType entry or an include file, and never
        /// set back to false there, so once on it stays on for later reads on the same instance.
        /// </summary>
        private bool _SupportSystemBits;

        /// <summary>
        /// Follows the same rule as the system bits flag: only ever switched on by
        /// GetModuleSettings.
        /// </summary>
        private bool _SupportSystemWords;

        /// <summary>
        /// Full path of an extra definition file; when non-empty, system symbols are selected by
        /// ObjectType 115 and 119 instead of 15 and 19, and their Access element is read from the
        /// file.
        /// </summary>
        private string _IncludeDefinitionFile;

        //Language from locale
        private string _Language;

        // For Resolving of consistency based reading
        /// Collect the existing symbols
        private Dictionary<string, ExistingSymbol> _ExistingSymbols;

        /// Collect the new definitions
        private Dictionary<string, FutureSymbol> _FutureSymbols;

        /// <summary>
        /// Chooses the key used to match symbols during an update: the SymbolName text when true,
        /// the Address text otherwise; reassigned on every GetModuleSettings call.
        /// </summary>
        private bool _IsNameDriven;

        /// <summary>
        /// Constructor of the Module
        /// </summary>
        public Module()
        {
            // The container list is the only state prepared here; the link, link format and
            // connection arrive later through Initialize and the property setters.
            _ContainerInformation = new SymbolsContainerIdentifierList();
        }

        #region ISymbolsProvider Members

        // Events declaration
        // -------------------------------------------------------

        /// <summary>
        /// Event raised when the module has detected a change 
        /// </summary>
        public event ModuleStateEventHandler OnSourceModified;

        /// <summary>
        /// Inform the Plc-Link it can requests the module to set it to write mode
        /// </summary>
        public event ModuleWriteModeOnLinkHandler OnRequestWriteAccess;

        /// <summary>
        /// Event inform the ISymbolLink than the module has detected a state
        /// </summary>
        public event LinkSateFromModuleHandler OnRequestStateSetFromModule;

        /// <summary>
        /// Event raised when a symbol is not linked to a symbols. And module has to ask to create a new link
        /// </summary>
        public event QueryLinkCreationEventHander QueryLinkCreation;

        /// <summary>
        /// Event raised when a link has been indicated
        /// The module asks the ISymbols to make the symbol virtual
        /// </summary>
        public event QueryLinkCreationEventHander OnRequestVirtualLinkCreation;

        /// <summary>
        /// Event raised when the module reports an error
        /// </summary>
        public event ModuleErrorHandler OnError;

        // The module is generically associated with a LinkFormat to resolve ...
        // -------------------------------------------------------
        public LinkFormat AssociatedLinkFormat
        {
            // Assigned only by Initialize; GetModuleSettings reads its ModuleParameters, so
            // Initialize must run before any Read or Update.
            get { return _AssociatedLinkFormat; }
        }

        /// <summary>
        /// Set the Associated ISymbols 
        /// </summary>
        public IInternalSymbolsLink AssociatedLink
        {
            get { return _AssociatedLink; }
            // Stores the link with no check and no event wiring, unlike the ConnectionInfo setter.
            set
            {
                _AssociatedLink = value;
            }
        }

        /// <summary>
        /// Specific File dependent connection
        /// </summary>
        public IConnectionTo ConnectionInfo
        {
            // Returns the typed connection as IConnectionTo, or null when none is set.
            get { return _ConnectionInfo; }
            set
            {
                // Three cases: a TWDSFileConnection replaces the current one, null detaches it,
                // and any other type raises OnError while the current connection stays in place.
                if (value is TWDSFileConnection)
                {
                    // Unsubscribing first means assigning the same object twice still leaves
                    // exactly one subscription of each handler, and an old connection no longer
                    // calls back into this module.
                    if (_ConnectionInfo != null)
                    {
                        _ConnectionInfo.OnSubscribingValidateQuery -= ValidateSubscriberConnection;
                        _ConnectionInfo.OnPublishingValidateQuery -= ValidatePublisherConnection;
                    }
                    _ConnectionInfo = value as TWDSFileConnection;
                    _ConnectionInfo.OnSubscribingValidateQuery += ValidateSubscriberConnection;
                    _ConnectionInfo.OnPublishingValidateQuery += ValidatePublisherConnection;
                }
                else
                {
                    // Null clears the connection after detaching the handlers; later reads then
                    // stop at the missing-connection check.
                    if (value is null)
                    {
                        if (_ConnectionInfo != null)
                        {
                            _ConnectionInfo.OnSubscribingValidateQuery -= ValidateSubscriberConnection;
                            _ConnectionInfo.OnPublishingValidateQuery -= ValidatePublisherConnection;
                        }
                        _ConnectionInfo = null;
                    }
                    else
                    {
                        // Nothing is stored here, so the previous connection and its handlers
                        // remain active.
                        OnError(this, ErrorCodes.ConnectionInformationError, "Invalid connection object");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the name of the current device.
        /// </summary>
        public SymbolsContainerIdentifierList GetSymbolsContainerInformation()
        {
            // The same list instance is returned on every call.
            return _ContainerInformation;
        }


        /// <summary>
        /// The symbols container this symbol source is coming from
        /// </summary>
        public SymbolsContainerIdentifier SourceSymbolContainer { get; set; }

        /// <summary>
        /// Get the symbols currently in the source
        /// Should never be null!, if the Current state of the file is Invalid then get from cache.
        /// </summary>
        public SymbolList ListOfSymbols
        {
            get { return _ListOfSymbols; }
            set { _ListOfSymbols = value; }
        }

        /// <summary>
        /// Get the Data types currently in the source
        /// Should never be null!, if the Current state of the file is Invalid then get from cache.
        /// </summary>
        public DataTypeList ListOfDataTypes
        {
            get { return _ListOfDataTypes; }
            set { _ListOfDataTypes = value; }
        }

        /// <summary>
        /// Always false, whatever the file contains.
        /// </summary>
        public bool NeedAllIntermediateSourceFiles
        {
            get { return false; }
        }

        /// <summary>
        /// Get the links existing in the Link Engine
        /// NULL value means engine will unlink all links without solving
        /// </summary>
        public SymbolsLinkList ListOfLinkInTheEngine { get; set; }

        /// <summary>
        /// Always false.
        /// </summary>
        public bool IsOnlyDynamicUpdate
        {
            get
            {
                return false;
            }
        }

        #endregion // of ISymbolsProvider Members

        #region IMODULE Members


        /// <summary>
        /// Must be call by the synbols engine to initialize the module
        /// </summary>
        public void Initialize(LinkFormat WithAssociatedLinkFormat)
        {
            // Assigning only when the object differs makes a repeated call with the same link
            // format a no-op.
            if (_AssociatedLinkFormat != WithAssociatedLinkFormat)
            {
                _AssociatedLinkFormat = WithAssociatedLinkFormat;
            }
        }

        /// <summary>
        /// Must be call once to release ressources used by the module
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// Must be implemented to allow external users to create new suitable connection objets  for such a link
        /// </summary>
        public IConnectionTo CreatesNewConnection(SymbolsFormatAccess WhishedAccess)
        {
            // The new connection gets only the requested access; its parameters are whatever the
            // TWDSFileConnection constructor sets up.
            return new TWDSFileConnection(WhishedAccess);
        }

        /// <summary>
        /// Must be implemented to allow external users to create new suitable connection objets  for such a link
        /// The created connection will have default parameters from the BasedOnThis connection.
        /// </summary>
        /// <param name="BasedOnThisConnection">The connection object to inherit object from</param>
        /// <returns>A new connection object based on the specified connection or null if something goes wrong</returns>
        /// <exception cref="InvalidOperationException">Thown when the reference connection object type is not supported by the module</exception>
        public IConnectionTo CreatesNewConnection(IConnectionTo BasedOnThisConnection)
        {
            // Any connection type other than TWDSFileConnection throws InvalidOperationException
            // instead of returning a value.
            if (!(BasedOnThisConnection is TWDSFileConnection))
            {
                throw new InvalidOperationException("Connection is not an TWDSFileConnection ");
            }
            else
            {
                // The copy keeps the source's direction.
                TWDSFileConnection TheNewOne = new TWDSFileConnection(BasedOnThisConnection.Direction);
                foreach (ConnectionParameter TheParam in BasedOnThisConnection.Parameters)
                {
                    // Each parameter value is written by name into the new connection's own
                    // parameter collection, which comes from the same connection type.
                    TheNewOne.Parameters[TheParam.Name].Value = TheParam.Value;
                }
                return TheNewOne;
            }
        }

        // Publishing Facilities
        // -------------------------------------------------------

        /// <summary>
        /// Do the publish on the current connection
        /// </summary>
        public PublishResult Publish()
        {
            // Returns NotSupported without touching the connection.
            return PublishResult.NotSupported;
        }


        /// <summary>
        /// Publish using a specific connection (usually a Subscribataion)
        /// </summary>
        public PublishResult Publish(IConnectionTo WithConnection)
        {
            // Returns NotSupported whatever connection is passed.
            return PublishResult.NotSupported;
        }

        /// <summary>
        /// Publish using a specific connection (usually a Subscribataion)
        /// and with a specific link semntics (used when no IsometicSymbolsComparer result available)
        /// </summary>
        public PublishResult Publish(LinkFormat WithLinkFormat, IConnectionTo WithConnection)
        {
            // Returns NotSupported whatever link format and connection are passed.
            return PublishResult.NotSupported;
        }

        // Support to prevent Modules to request Modules to work ...
        // -------------------------------------------------------

        /// <summary>
        /// Allows the module to suspend any work.
        /// Used when trying to receive the modules work from a distant connection
        /// </summary>
        public void SuspendEvents()
        {

        }

        /// <summary>
        /// Allows the module to resume its work
        /// </summary>
        public void ResumeEvents()
        {

        }

        /// <summary>
        /// Close all watching beahviors on the connection
        /// </summary>
        public void Close()
        {
            if (_ConnectionInfo != null)
            {
                // Only Disconnect is called: the connection stays assigned and its validation
                // handlers stay subscribed.
                _ConnectionInfo.Disconnect();
            }
        }

        #endregion // of IModule Members

        #region Connection validation
        /// <summary>
        ///  This methods used to validate the subscriber path and determine whether the user made a proper connection and took no apropriate decision
        /// </summary>
        /// <returns></returns>
        private static SourceValidateConnectionStatus ValidateSubscriberConnection(IConnectionTo TheConnection)
        {
            // Static handler bound to the connection's subscribe validation query; the as-cast
            // gives null for other connection types, which then fall through to StatusInvalid.
            TWDSFileConnection TheTWDSConnection = TheConnection as TWDSFileConnection;
            // StatusInvalid is also what a missing file returns, and what a recognised root
            // without any SymbolTable element returns.
            SourceValidateConnectionStatus result = SourceValidateConnectionStatus.StatusInvalid;

            if (TheTWDSConnection != null && TheTWDSConnection.Exist())
            {
                Stream stream = null;
                try
                {
                    // FileShare.Read lets other processes keep reading the file while it is
                    // checked.
                    stream = new FileStream(TheTWDSConnection.IdentifierName, FileMode.Open, FileAccess.Read, FileShare.Read);

                    // CloseInput makes closing the reader close the stream too; the finally block
                    // still closes the stream for the early return and the exception paths.
                    XmlReaderSettings TheXSetting = new XmlReaderSettings
                    {
                        CloseInput = true,
                        IgnoreComments = true,
                        IgnoreProcessingInstructions = true
                    };
                    XmlReader TheReader = XmlReader.Create(stream, TheXSetting);

                    // IsStartElement moves past the declaration, whitespace and skipped nodes to
                    // the first element and tests that it is a start tag.
                    if (TheReader.IsStartElement())
                    {
                        // Only these two root element names are accepted; any other root reports
                        // StatusBadFormat.
                        if ((TheReader.Name == "KampaiApplication") || (TheReader.Name == "TwidoApplication"))
                        {

                            // ReadToFollowing searches forward through the whole document, so a
                            // SymbolTable at any depth passes here, while ReadFromSource later
                            // requires it as a direct child of the root.
                            if (TheReader.ReadToFollowing("SymbolTable"))
                            {
                                // Both flags are combined into one result; the return leaves the
                                // try block, and the finally block still closes the stream.
                                result = SourceValidateConnectionStatus.StatusSupportPublish | SourceValidateConnectionStatus.StatusSupportSubscribe;
                                return result;
                            }
                        }
                        else
                        {
                            // Wrong root name.
                            result = SourceValidateConnectionStatus.StatusBadFormat;
                        }
                    }
                    else
                    {
                        // No start element was found at all, for example an empty file.
                        result = SourceValidateConnectionStatus.StatusBadFormat;
                    }
                    // Reached when the root is recognised but no SymbolTable follows, or the
                    // format is bad; the result set above is kept.
                    TheReader.Close();
                    TheReader = null;
                }
                catch (SecurityException)
                {
                    // The catches go from specific to general, so a SecurityException or
                    // IOException never reaches the catch-all below.
                    result = SourceValidateConnectionStatus.StatusAccessDenied;
                }
                catch (IOException)
                {
                    // IOException covers a file locked or removed between the Exist check and the
                    // open.
                    result = SourceValidateConnectionStatus.StatusConnectionNotReady;
                }
                catch (Exception)
                {
                    // Anything else, including an XmlException from malformed content, is reported
                    // as a bad format.
                    result = SourceValidateConnectionStatus.StatusBadFormat;
                }
                finally
                {
                    // Runs on every path, including the successful early return.
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Bound to the connection's publish validation query, so any publish validation on a
        /// connection assigned through ConnectionInfo throws InvalidOperationException to its
        /// caller.
        /// </summary>
        private SourceValidateConnectionStatus ValidatePublisherConnection(IConnectionTo TheConnection)
        {
            // We don't support Publish
            throw new InvalidOperationException("TWido Connection do not supports Publish");
        }
        #endregion


        #region Specific Reading from a TWDS file

        /// <summary>
        /// Open and exists If returns true then TheDoc has been populated and must be disposed
        /// </summary>
        private bool OpenTWDSDocument(out XmlDocument TheDoc, string FileName)
        {
            // The out document is always assigned, even when false is returned; it is only loaded
            // when true is returned.
            TheDoc = new XmlDocument();

            Stream TwidoDocStream = null;
            // A missing file marks the source as access denied and returns false with no OnError
            // event and no data error entry.
            if (!System.IO.File.Exists(FileName))
            {
                _ConnectionInfo.SourceAccessDenied();

                return false;
            }

            // The link's file date is recorded before loading, so it changes even when the load
            // below fails.
            _AssociatedLink.SourceFileDate = System.IO.File.GetLastWriteTime(FileName);
            try
            {
                // The outer try covers opening the stream; the inner try covers parsing it.
                TwidoDocStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                try
                {
                    TheDoc.Load(TwidoDocStream);
                    // Marked as established as soon as the XML parses; ReadFromSource and
                    // UpdateWithCachedFile call this again after a successful open.
                    _ConnectionInfo.ConnectionEstablished();

                }
                catch (IOException io)
                {
                    string myErrorInfo = "IO error wile reading the file";
                    LogHelper.Error(myErrorInfo, io);

                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.IOError, myErrorInfo);
                    OnError(this, ErrorCodes.OperationFailed, myErrorInfo);
                    _ConnectionInfo.ConnectionError();
                    return false;
                }
                catch (XmlException xe)
                {
                    // A parse failure is logged and reported, but unlike the IO paths it does not
                    // call ConnectionError.
                    string myErrorInfo = "The file is not correctly formated";
                    LogHelper.Error(myErrorInfo, xe);

                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ReadingError, myErrorInfo);
                    OnError(this, ErrorCodes.OperationFailed, myErrorInfo);
                    return false;
                }
            }
            catch (IOException io) // IOException is parent of FileNotFoundExceptio
            {
                string myErrorInfo = "IO error wile reading the file";
                LogHelper.Error(myErrorInfo + " " + FileName, io);

                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.IOError, myErrorInfo);
                OnError(this, ErrorCodes.OperationFailed, myErrorInfo);

                _ConnectionInfo.ConnectionError();
                return false;
            }
            catch (UnauthorizedAccessException e)
            {
                // Access denial marks the source as access denied and also as a connection error.
                _ConnectionInfo.SourceAccessDenied();
                string myErrorInfo = "Access denied while reading the file";
                LogHelper.Error(myErrorInfo + " " + FileName, e);

                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.IOError, myErrorInfo);
                OnError(this, ErrorCodes.OperationFailed, myErrorInfo + " " + FileName);
                _ConnectionInfo.ConnectionError();
                return false;
            }
            catch (NotSupportedException e)
            {
                // NotSupportedException comes from a path format the stream cannot open.
                _ConnectionInfo.SourceAccessDenied();
                string myErrorInfo = "Bad Connection / Invalid path";
                LogHelper.Error(myErrorInfo + " for " + FileName, e);

                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.IOError, myErrorInfo);
                OnError(this, ErrorCodes.OperationFailed, myErrorInfo + " for " + FileName);
                _ConnectionInfo.ConnectionError();
                return false;

            }
            catch (Exception)
            {
                // This catch-all reports without logging the exception.
                string myErrorInfo = "Could not correctly load the file";
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ReadingError, myErrorInfo);
                OnError(this, ErrorCodes.OperationFailed, myErrorInfo);

                _ConnectionInfo.ConnectionError();
                return false;
            }
            // Reached only after a successful load, which is the only path that closes the stream
            // here.
            if (TwidoDocStream != null)
            {
                TwidoDocStream.Close();
                TwidoDocStream.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Parses the link format's ModuleParameters string as XML; malformed text makes the
        /// InnerXml assignment throw, which ReadFromSource reports through its catch and which
        /// UpdateFromSource turns into Fatal.
        /// </summary>
        private void GetModuleSettings()
        {
            XmlDocument MyModuleParameters = new XmlDocument();
            MyModuleParameters.InnerXml = _AssociatedLinkFormat.ModuleParameters;

            // Build the List of Groups On Symbols !
            XmlNode MyParameter = MyModuleParameters.DocumentElement["CreatesGroups"];
            //------------------------------------------------------------------------

            if (MyParameter != null)
            {
                XmlAttribute MyAttribut = MyParameter.Attributes["Value"];
                if (MyAttribut != null)
                {
                    // Only the exact lowercase text counts: Value="True" sets grouping off, and a
                    // missing CreatesGroups element leaves the previous setting.
                    this._CreatesSymbolsGroup = (MyAttribut.Value == "true");
                }
            }

            // Only direct SupportType children of the root are read; unknown Type values are
            // ignored.
            foreach (XmlNode MyLocalNode in MyModuleParameters.DocumentElement.SelectNodes("SupportType"))
            {
                XmlAttribute MyAttribut = MyLocalNode.Attributes["Type"];
                if (MyAttribut != null)
                {
                    switch (MyAttribut.Value)
                    {
                        case "SystemBits":
                            _SupportSystemBits = true;
                            break;
                        case "SystemWords":
                            _SupportSystemWords = true;
                            break;
                        default:
                            break;
                    }
                }
            }

            MyParameter = MyModuleParameters.DocumentElement["IncludesDefinition"];

            if (MyParameter != null)
            {
                XmlAttribute MyAttribut = MyParameter.Attributes["File"];
                if (MyAttribut != null)
                {
                    // Path.Combine returns the attribute unchanged when it is an absolute path,
                    // otherwise it is resolved under the module folder.
                    _IncludeDefinitionFile = Path.Combine(SymbolsSharingManager.ModuleFolder, MyAttribut.Value);
                    // An include file forces both system categories on, whatever SupportType
                    // entries say.
                    _SupportSystemBits = true;
                    _SupportSystemWords = true;
                }
            }
            MyParameter = MyModuleParameters.DocumentElement["ChangeResolution"];
            if (MyParameter != null)
            {
                XmlAttribute MyAttribut = MyParameter.Attributes["Mode"];
                // Any mode text other than SymbolNameDriven selects address matching.
                _IsNameDriven = (MyAttribut.Value == "SymbolNameDriven");
            }
            else
            {
                // Without a ChangeResolution element, matching goes by address.
                _IsNameDriven = false;
            }

        }

        #endregion// of Specific


        /// <summary>
        /// Read (Subscribe) and fill the symbol and data types lists
        /// </summary>
        public SubscribeResult Read()
        {
            // Just prevent from protocol interception
            if (!Enumerable.SequenceEqual(Assembly.GetCallingAssembly().GetName().GetPublicKey(), ModuleSign.ExpectedSignatureKey)) return SubscribeResult.Fatal;
            // Reached only when the calling assembly's public key equals
            // ModuleSign.ExpectedSignatureKey; otherwise Read returns Fatal without opening the
            // file.
            return ReadFromSource();
        }

        /// <summary>
        /// Reads the file once the caller has passed the signature check
        /// </summary>
        internal SubscribeResult ReadFromSource()
        {
            XmlDocument MyDoc = null;
            // Stays Fatal unless ReadSymbols returns true without an exception.
            SubscribeResult Result = SubscribeResult.Fatal;

            // OnError is raised here before any file access when no connection has been assigned.
            if (_ConnectionInfo == null)
            {
                OnError(this, ErrorCodes.NoConnection, "Connection Info Missing");
                return Result;
            }

            // The path comes from the link's own connection identifier, not from the connection
            // held in this module.
            if (!OpenTWDSDocument(out MyDoc, _AssociatedLink.Connection.IdentifierName))
            {
                return Result;
            }


            try
            {
                // Repeats the state already set by a successful open.
                _ConnectionInfo.ConnectionEstablished();

                // Comments created during this read are stored under the current UI culture name,
                // for example fr-FR.
                _Language = CultureInfo.CurrentUICulture.Name;

                XmlNode MyDocElement;
                MyDocElement = MyDoc.DocumentElement;

                // Same root names as the subscriber validation; a different root is a connection
                // error and returns Fatal.
                if ((MyDocElement.Name != "KampaiApplication") && (MyDocElement.Name != "TwidoApplication"))
                {
                    _ConnectionInfo.ConnectionError();
                    return Result;
                }

                // The indexer of an empty XmlNodeList returns null rather than throwing, which
                // sends control to the fallback name from the connection.
                XmlNode xName = MyDocElement.SelectNodes("KampaiApplication/Resources/AppTable/AppName")[0];

                if (xName != null)
                {
                    _AssociatedLink.Name = xName.Value;
                }
                else
                {
                    _AssociatedLink.Name = _ConnectionInfo.ConnectionLinkName;
                }

                // Must run before ReadSymbols, since grouping, system categories and the include
                // file all come from these settings.
                GetModuleSettings();

                // The symbols that have to be read !
                XmlNode TheSymbolTableNode = MyDocElement["SymbolTable"];

                // Here SymbolTable must be a direct child of the root element.
                if (TheSymbolTableNode == null)
                {
                    _ConnectionInfo.ConnectionError();
                    return Result;
                }

                // Build the list according to the current FileLink Settings
                if (!string.IsNullOrEmpty(_IncludeDefinitionFile))
                {
                    // The include definitions are appended into this document's SymbolTable before
                    // reading, so they are selected by the same ObjectType queries as the file's
                    // own symbols.
                    LoadSystemSymbolsDefinition(TheSymbolTableNode);
                }

                // ReadSymbols returns true whenever it finishes without an exception.
                if (ReadSymbols(TheSymbolTableNode))
                {
                    Result = SubscribeResult.Success;
                }
            }
            catch (Exception TheException)
            {
                // Any exception during parsing, for example a Symbol without an Address element,
                // lands here; symbols created before it stay on the link and Fatal is returned.
                string myErrorInfo = "Twido Soft / Suite invalid data";
                LogHelper.Error(myErrorInfo, TheException);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ReadingError, myErrorInfo);
                OnError(this, ErrorCodes.OperationFailed, myErrorInfo);

            }

            return Result;
        }

        /// <summary>
        /// Reads the eight categories in a fixed order; with grouping on, each category gets a new
        /// group even when no symbol of that type exists, and with grouping off MyGroup stays null.
        /// </summary>
        private bool ReadSymbols(XmlNode TheRootNode)
        {
            SymbolsGroup MyGroup = null;
            #region Discrets Inputs
            // The XPath selects direct Symbol children whose ObjectType child element has the text
            // 17.
            string BinDiscretInpuSelection = @"Symbol[ObjectType='17']"; // real discrets Inputs

            if (this._CreatesSymbolsGroup)
            {
                // The group IDs SG1 to SG8 must stay the same as those given in
                // CollectFutureSymbols, since updates find groups again by these IDs.
                MyGroup = new SymbolsGroup(_AssociatedLink, null, "SG1", "Discret Inputs");
                MyGroup.Origin = OriginType.Reverse;
            }
            // Twido File are part of an HW Topology
            foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
            {
                // False means access is derived from the address prefix, not read from the file.
                ReadSimpleSymbol(TheSymbolNode, MyGroup, false);
            }
            //------------------------------------------------------------------------
            #endregion

            #region Analog Inputs
            BinDiscretInpuSelection = @"Symbol[ObjectType='21']"; // Analog Inputs
            // The selection string is reused for each category in turn.
            if (this._CreatesSymbolsGroup)
            {
                MyGroup = new SymbolsGroup(_AssociatedLink, null, "SG2", "Analog Inputs");
                MyGroup.Origin = OriginType.Reverse;
            }
            foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
            {
                ReadSimpleSymbol(TheSymbolNode, MyGroup, false);
            }
            #endregion

            #region Discret Outputs 
            // Same pattern as the input categories, with its own group.
            BinDiscretInpuSelection = @"Symbol[ObjectType='18']"; // Discret Outputs  

            if (this._CreatesSymbolsGroup)
            {
                MyGroup = new SymbolsGroup(_AssociatedLink, null, "SG3", "Discret Outputs");
                MyGroup.Origin = OriginType.Reverse;
            }
            foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
            {
                ReadSimpleSymbol(TheSymbolNode, MyGroup, false);
            }
            #endregion

            #region Analog Outputs 
            // Analog outputs get group SG4.
            BinDiscretInpuSelection = @"Symbol[ObjectType='22']"; // Analog Outputs        

            if (this._CreatesSymbolsGroup)
            {
                MyGroup = new SymbolsGroup(_AssociatedLink, null, "SG4", "Analog Outputs");
                MyGroup.Origin = OriginType.Reverse;
            }
            foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
            {
                ReadSimpleSymbol(TheSymbolNode, MyGroup, false);
            }

            #endregion

            #region Memory Bit
            // Memory bits get group SG5.
            BinDiscretInpuSelection = @"Symbol[ObjectType='16']"; // Memory Bits

            if (this._CreatesSymbolsGroup)
            {
                MyGroup = new SymbolsGroup(_AssociatedLink, null, "SG5", "Memory Bits");
                MyGroup.Origin = OriginType.Reverse;
            }
            foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
            {
                ReadSimpleSymbol(TheSymbolNode, MyGroup, false);
            }

            #endregion

            #region Memory Word
            // Memory words get group SG6.
            BinDiscretInpuSelection = @"Symbol[ObjectType='20']"; // Memory Words

            if (this._CreatesSymbolsGroup)
            {
                MyGroup = new SymbolsGroup(_AssociatedLink, null, "SG6", "Memory Words");
                MyGroup.Origin = OriginType.Reverse;
            }
            foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
            {
                ReadSimpleSymbol(TheSymbolNode, MyGroup, false);
            }

            #endregion

            #region Syst Bits
            // System bits are read only when SupportType or an include file turned them on.
            if (_SupportSystemBits)
            {
                //Select Sys Bit
                if (!string.IsNullOrEmpty(_IncludeDefinitionFile))
                {
                    // With an include file, ObjectType 115 is selected, which the appended
                    // definitions can supply.
                    BinDiscretInpuSelection = @"Symbol[ObjectType='115']"; // Syst Bit on correct defined address
                }
                else
                {
                    // Without an include file, the file's own ObjectType 15 entries are used.
                    BinDiscretInpuSelection = @"Symbol[ObjectType='15']"; // Syst Bit on incorrect undefined address
                }

                if (this._CreatesSymbolsGroup)
                {
                    MyGroup = new SymbolsGroup(_AssociatedLink, null, "SG7", "System Bits");
                    MyGroup.Origin = OriginType.Reverse;
                }
                foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
                {
                    // Access is read from the symbol's Access element only when an include file is
                    // configured.
                    ReadSimpleSymbol(TheSymbolNode, MyGroup, !String.IsNullOrEmpty(_IncludeDefinitionFile));
                }
            }
            #endregion

            #region Syst Words
            // System words follow the same rules as system bits, with ObjectType 119 or 19.
            if (_SupportSystemWords)
            {
                // Select Sys Words
                if (!string.IsNullOrEmpty(_IncludeDefinitionFile))
                {
                    BinDiscretInpuSelection = @"Symbol[ObjectType='119']"; // Syst Bit on correct defined address
                }
                else
                {
                    BinDiscretInpuSelection = @"Symbol[ObjectType='19']"; // Syst Bit on incorrect undefined address
                }

                if (this._CreatesSymbolsGroup)
                {
                    MyGroup = new SymbolsGroup(_AssociatedLink, null, "SG8", "System Words");
                    MyGroup.Origin = OriginType.Reverse;
                }
                foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
                {
                    // As for system bits, the Access element is used only with an include file.
                    ReadSimpleSymbol(TheSymbolNode, MyGroup, !String.IsNullOrEmpty(_IncludeDefinitionFile));
                }
            }
            #endregion


            // Always true; failures surface as exceptions to ReadFromSource instead.
            return true;
        }

        /// <summary>
        /// Builds one symbol from a Symbol element; it is also used by UpdateSymbols to create
        /// symbols that have no existing match.
        /// </summary>
        private void ReadSimpleSymbol(XmlNode CurrentNode, SymbolsGroup Parent, bool LookForAccess)
        {
            XmlNode TheNode;
            string xName = "";
            string xAddress = "";
            string xComment = "";
            AccessMode MyAccessMode = AccessMode.NotDefined;

            TheNode = CurrentNode["SymbolName"];
            // The SymbolName and Address elements must exist; a missing one throws a
            // NullReferenceException that ends the whole read in the caller's catch.
            xName = TheNode.InnerText;
            TheNode = CurrentNode["Address"];

            xAddress = TheNode.InnerText;

            // An address text of exactly "$" skips the entry, and no symbol is created.
            if (xAddress == "$") return;

            TheNode = CurrentNode["Comment"];

            if (TheNode != null)
            {
                xComment = TheNode.InnerText;
                // A comment of "$" is treated as no comment.
                if (xComment == "$") xComment = "";
            }

            // This file format has no such notion !
            if (LookForAccess)
            {
                TheNode = CurrentNode["Access"];
                if (TheNode != null)
                {
                    // This is Enum.TryParse on AccessMode: case-sensitive, it also accepts numeric
                    // text, and on failure it sets the result to the enum's zero value; a missing
                    // Access element leaves NotDefined.
                    AccessMode.TryParse(TheNode.InnerText, out MyAccessMode);
                }
            }
            else
            {
                // For example %Q0.1 gives Write and %I0.2 gives Read.
                MyAccessMode = FindAccessFromSymbolAddress(xAddress);
            }

            DataTypeKind TheDataTypeKind;

            // The data type always comes from the address prefix, even when access comes from the
            // file.
            TheDataTypeKind = FindDataTypeFromSymbolAddress(xAddress);



            // The parent is null when grouping is off.
            CreatesSymbol(TheDataTypeKind, Parent, xName, MyAccessMode, xAddress, xComment);

        }

        /// <summary>
        /// The symbol is not stored anywhere here; the Symbol constructor receives the link and the
        /// parent group.
        /// </summary>
        private void CreatesSymbol(DataTypeKind TheDataTypeKind, SymbolsGroup Parent, string SymbolName, AccessMode TheAccess, string Address, string Comment)
        {
            Symbol MySymbol = new Symbol(_AssociatedLink, Parent, TheDataTypeKind);

            // For Backward compa
            switch (TheDataTypeKind)
            {
                // Only four kinds get a visible type name; Bloc and unknown kinds keep whatever
                // the constructor set.
                case DataTypeKind.Bit:
                    MySymbol.UserVisibleTypeName = "Bit";
                    break;
                case DataTypeKind.Word:
                    MySymbol.UserVisibleTypeName = "Word";
                    break;
                case DataTypeKind.DoubleWord:
                    MySymbol.UserVisibleTypeName = "Double Word";
                    break;
                case DataTypeKind.Real:
                    MySymbol.UserVisibleTypeName = "Float";
                    break;
                case DataTypeKind.Bloc:
                    break;
                default:
                    break;
            }

            MySymbol.Name = SymbolName;

            MySymbol.Access = TheAccess;

            // The address is kept as the raw text from the file, marked as direct.
            MySymbol.Address.LocatedType = LocatingType.Direct;
            MySymbol.Address.NetworkAddress = Address;

            // An empty comment adds nothing, so the symbol keeps its default comment.
            if (!string.IsNullOrEmpty(Comment))
            {
                MySymbol.Comment.AddString(Comment, this._Language);
            }

        }

        /// <summary>
        /// Compute a Datatype from the Address
        /// </summary>
        private DataTypeKind FindDataTypeFromSymbolAddress(string Address)
        {

            // Order matters: longer prefixes are tested before shorter ones, so %MW10 gives Word,
            // while testing %M first would give Bit.
            if (Address.StartsWith("%MW", StringComparison.CurrentCulture)) return DataTypeKind.Word;

            if (Address.StartsWith("%MF", StringComparison.CurrentCulture)) return DataTypeKind.Real;

            if (Address.StartsWith("%MD", StringComparison.CurrentCulture)) return DataTypeKind.DoubleWord;

            // Any other %M address, such as %M12, is a bit.
            if (Address.StartsWith("%M", StringComparison.CurrentCulture)) return DataTypeKind.Bit;

            if (Address.StartsWith("%QW", StringComparison.CurrentCulture)) return DataTypeKind.Word;

            // Outputs have only Word and Bit cases, so %Q0.3 gives Bit.
            if (Address.StartsWith("%Q", StringComparison.CurrentCulture)) return DataTypeKind.Bit;

            if (Address.StartsWith("%IW", StringComparison.CurrentCulture)) return DataTypeKind.Word;

            if (Address.StartsWith("%I", StringComparison.CurrentCulture)) return DataTypeKind.Bit;

            if (Address.StartsWith("%SW", StringComparison.CurrentCulture)) return DataTypeKind.Word;

            // %S after %SW: %S5 gives Bit, %SW5 gives Word.
            if (Address.StartsWith("%S", StringComparison.CurrentCulture)) return DataTypeKind.Bit;

            // Any address matching none of the prefixes gives Unknow.
            return DataTypeKind.Unknow;

        }

        /// <summary>
        /// Compute Read/Write etc from the Address
        /// </summary>
        private AccessMode FindAccessFromSymbolAddress(string Address)
        {

            // The prefix list mirrors the data type method and must be kept in the same order;
            // memory addresses are read-write.
            if (Address.StartsWith("%MW", StringComparison.CurrentCulture)) return AccessMode.ReadWrite;

            if (Address.StartsWith("%MF", StringComparison.CurrentCulture)) return AccessMode.ReadWrite;

            if (Address.StartsWith("%MD", StringComparison.CurrentCulture)) return AccessMode.ReadWrite;

            if (Address.StartsWith("%M", StringComparison.CurrentCulture)) return AccessMode.ReadWrite;

            // Outputs are write-only.
            if (Address.StartsWith("%QW", StringComparison.CurrentCulture)) return AccessMode.Write;

            if (Address.StartsWith("%Q", StringComparison.CurrentCulture)) return AccessMode.Write;

            // Inputs are read-only.
            if (Address.StartsWith("%IW", StringComparison.CurrentCulture)) return AccessMode.Read;

            if (Address.StartsWith("%I", StringComparison.CurrentCulture)) return AccessMode.Read;

            // System bits and words are read-write.
            if (Address.StartsWith("%SW", StringComparison.CurrentCulture)) return AccessMode.ReadWrite;

            if (Address.StartsWith("%S", StringComparison.CurrentCulture)) return AccessMode.ReadWrite;

            // An unmatched address gets ReadWrite, while the data type method gives Unknow for the
            // same text.
            return AccessMode.ReadWrite;

        }

        /// <summary>
        /// Copies every child of the include file's root into the given SymbolTable node.
        /// </summary>
        private void LoadSystemSymbolsDefinition(XmlNode ANode)
        {

            try
            {

                XmlDocument TheParticularSymboDefinition = new XmlDocument();

                // Load resolves a relative path against the process's current directory, but
                // GetModuleSettings has already combined it with the module folder.
                TheParticularSymboDefinition.Load(_IncludeDefinitionFile);

                foreach (XmlNode TheLocalNode in TheParticularSymboDefinition.DocumentElement)
                {
                    // ImportNode is required because XmlNode.AppendChild refuses a node created by
                    // another document.
                    XmlNode NodeToBeImported = ANode.OwnerDocument.ImportNode(TheLocalNode, true);

                    ANode.AppendChild(NodeToBeImported);
                }
            }
            catch (Exception TheException)
            {
                // A failed include is logged and added as a data error only; no OnError is raised,
                // and the read goes on with the file's own symbols.
                string myErrorInfo = "System Definition failed to be included";
                LogHelper.Error(myErrorInfo, TheException);

                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.Default, myErrorInfo);

            }

        }

        /// <summary>
        /// Update the current content based on a new file version
        /// Verify availability of the file if not -> FileConnectionerror ! Revert to cache !
        /// </summary>
        public SubscribeResult Update()
        {

            // Just prevent from protocol interception
            if (!Enumerable.SequenceEqual(Assembly.GetCallingAssembly().GetName().GetPublicKey(), ModuleSign.ExpectedSignatureKey)) return SubscribeResult.Fatal;
            // The same public key check as Read guards this entry point.
            return UpdateFromSource();
        }

        /// <summary>
        /// Updates from the file once the caller has passed the signature check
        /// </summary>
        internal SubscribeResult UpdateFromSource()
        {
            XmlDocument MyDoc = null;
            SubscribeResult Result = SubscribeResult.Fatal;

            if (!OpenTWDSDocument(out MyDoc, _AssociatedLink.Connection.IdentifierName))
            {
                // An open failure gives FileUpdateError here, while Read gives Fatal for the same
                // failure.
                return SubscribeResult.FileUpdateError;
            }

            try
            {
                // UpdateContent returns false for a wrong root or a missing SymbolTable;
                // exceptions are swallowed by the empty catch and leave Fatal, with nothing
                // logged.
                if (UpdateContent(MyDoc))
                {
                    Result = SubscribeResult.Success;
                }
            }
            catch
            {
            }

            // Success only when UpdateContent returned true.
            return Result;

        }
        /// <summary>
        /// Runs the same reconciliation as UpdateFromSource on a file path chosen by the caller;
        /// OpenTWDSDocument also records that file's write time as the link's source date.
        /// </summary>
        public bool UpdateWithCachedFile(string FileName)
        {
            XmlDocument MyDoc = null;
            bool result = false;

            if (!OpenTWDSDocument(out MyDoc, FileName))
            {
                return false;
            }

            try
            {
                // Marked again after a successful open, as in ReadFromSource.
                _ConnectionInfo.ConnectionEstablished();

                result = UpdateContent(MyDoc);
            }
            catch
            {
                // Any exception gives false, with nothing logged or raised.
                return false;
            }
            return result;
        }

        // Do do not update but try to preserve the existing symbols and links
        // 
        private bool UpdateContent(XmlDocument MyDoc)
        {
            // Reconciles the link's symbols with the document so that existing Symbol objects, and
            // the links attached to them, survive an update.
            XmlNode MyDocElement;
            MyDocElement = MyDoc.DocumentElement;

            // Same root check as ReadFromSource.
            if ((MyDocElement.Name != "KampaiApplication") && (MyDocElement.Name != "TwidoApplication"))
            {
                _ConnectionInfo.ConnectionError();
                return false;
            }

            // Same name lookup and fallback as in ReadFromSource.
            XmlNode xName = MyDocElement.SelectNodes("KampaiApplication/Resources/AppTable/AppName")[0];

            if (xName != null)
            {
                _AssociatedLink.Name = xName.Value;
            }
            else
            {
                _AssociatedLink.Name = _ConnectionInfo.ConnectionLinkName;
            }

            // Settings are reloaded on every update, so the matching mode, grouping and system
            // categories follow the current module parameters.
            GetModuleSettings();

            // The symbols that have to be read !
            XmlNode TheSymbolTableNode = MyDocElement["SymbolTable"];

            // A missing SymbolTable stops the update before any symbol is touched.
            if (TheSymbolTableNode == null)
            {
                _ConnectionInfo.ConnectionError();
                return false;
            }

            // Used for comments written by UpdateSimpleSymbol.
            _Language = CultureInfo.CurrentUICulture.Name;

            // Resolving begins here!!
            // Collect the existing symbols
            _ExistingSymbols = new Dictionary<string, ExistingSymbol>();
            // Collect the new definitions
            _FutureSymbols = new Dictionary<string, FutureSymbol>();

            // Both dictionaries are filled before any symbol is changed, so a duplicate key
            // exception in either step leaves the link unchanged.
            CollectExistingSymbols(_AssociatedLink.Symbols, null);
            // Unlike ReadFromSource, no include definitions are appended here, so the ObjectType
            // 115 and 119 queries only find entries present in the file itself.
            CollectFutureSymbols(TheSymbolTableNode);

            // Sets HasBeenUpdated on every matched entry, which CleanRemainingSymbols relies on;
            // the two calls must stay in this order.
            UpdateSymbols();
            // Disposes the existing symbols that no incoming definition matched.
            CleanRemainingSymbols();

            // Both dictionaries are dropped, so they are null outside an UpdateContent run.
            _FutureSymbols.Clear();
            _FutureSymbols = null;
            _ExistingSymbols.Clear();
            _ExistingSymbols = null;

            // Only the two early checks give false; other failures come out as exceptions.
            return true;

        }

        /// <summary>
        /// Uses the same selections and order as ReadSymbols, but records each definition with its
        /// group ID instead of building symbols.
        /// </summary>
        private void CollectFutureSymbols(XmlNode TheRootNode)
        {
            // Group IDs passed here must match those created by ReadSymbols.
            string BinDiscretInpuSelection = @"Symbol[ObjectType='17']"; // real discrets Inputs

            foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
            {
                CollectSimpleSymbol(TheSymbolNode, "SG1", false);
            }

            // Analog inputs keep group SG2.
            BinDiscretInpuSelection = @"Symbol[ObjectType='21']"; // Analog Inputs
            foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
            {
                CollectSimpleSymbol(TheSymbolNode, "SG2", false);
            }

            // Discrete outputs keep group SG3.
            BinDiscretInpuSelection = @"Symbol[ObjectType='18']"; // Discret Outputs  

            foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
            {
                CollectSimpleSymbol(TheSymbolNode, "SG3", false);
            }

            // Analog outputs keep group SG4.
            BinDiscretInpuSelection = @"Symbol[ObjectType='22']"; // Analog Outputs        

            foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
            {
                CollectSimpleSymbol(TheSymbolNode, "SG4", false);
            }

            // Memory bits keep group SG5.
            BinDiscretInpuSelection = @"Symbol[ObjectType='16']"; // Memory Bits

            foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
            {
                CollectSimpleSymbol(TheSymbolNode, "SG5", false);
            }

            // Memory words keep group SG6.
            BinDiscretInpuSelection = @"Symbol[ObjectType='20']"; // Memory Words

            foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
            {
                CollectSimpleSymbol(TheSymbolNode, "SG6", false);
            }
            // The system categories are collected under the same conditions as in ReadSymbols.
            if (_SupportSystemBits)
            {
                //Select Sys Bit
                if (!string.IsNullOrEmpty(_IncludeDefinitionFile))
                {
                    BinDiscretInpuSelection = @"Symbol[ObjectType='115']"; // Syst Bit on correct defined address
                }
                else
                {
                    BinDiscretInpuSelection = @"Symbol[ObjectType='15']"; // Syst Bit on incorrect undefined address
                }

                foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
                {
                    // Access is read from the file only when an include file is configured.
                    CollectSimpleSymbol(TheSymbolNode, "SG7", !String.IsNullOrEmpty(_IncludeDefinitionFile));
                }
            }
            // System words mirror system bits, with ObjectType 119 or 19.
            if (_SupportSystemWords)
            {
                // Select Sys Words
                if (!string.IsNullOrEmpty(_IncludeDefinitionFile))
                {
                    BinDiscretInpuSelection = @"Symbol[ObjectType='119']"; // Syst Bit on correct defined address
                }
                else
                {
                    BinDiscretInpuSelection = @"Symbol[ObjectType='19']"; // Syst Bit on incorrect undefined address
                }

                foreach (XmlNode TheSymbolNode in TheRootNode.SelectNodes(BinDiscretInpuSelection))
                {
                    // Collected under group SG8.
                    CollectSimpleSymbol(TheSymbolNode, "SG8", !String.IsNullOrEmpty(_IncludeDefinitionFile));
                }
            }
        }

        /// <summary>
        /// Wraps one Symbol element as a pending definition keyed by name or by address, depending
        /// on the matching mode.
        /// </summary>
        private void CollectSimpleSymbol(XmlNode CurrentNode, string GroupOwnerID, bool LookForAccess)
        {
            XmlNode TheNode;
            String ResolvingKeyNodeName;
            if (_IsNameDriven)
            {
                ResolvingKeyNodeName = "SymbolName";
            }
            else
            {
                ResolvingKeyNodeName = "Address";
            }

            // The key element must exist; a missing one throws before any symbol is changed.
            TheNode = CurrentNode[ResolvingKeyNodeName];

            // Unlike ReadSimpleSymbol, a "$" address is not skipped here; with no match, the later
            // ReadSimpleSymbol call skips it, but it still takes a key.
            string xResolvingKey = TheNode.InnerText;

            FutureSymbol MyFutureSymbol = new FutureSymbol();

            MyFutureSymbol.FutureOwnergroupID = GroupOwnerID;
            MyFutureSymbol.ResolvingKey = xResolvingKey;

            // The name is stored separately only in address mode; in name mode the key itself
            // holds it.
            if (!_IsNameDriven)
            {
                TheNode = CurrentNode["SymbolName"];
                MyFutureSymbol.SymbolName = TheNode.InnerText;
            }

            // The XML node is kept so the symbol can later be built or updated from it.
            MyFutureSymbol.TheSymbolDefinition = CurrentNode;

            MyFutureSymbol.LookForAccess = LookForAccess;
            // Dictionary.Add throws on a repeated key, so two entries with the same address, or
            // the same name in name mode, abort the update.
            _FutureSymbols.Add(xResolvingKey, MyFutureSymbol);

        }

        /// <summary>
        /// For each incoming definition, either creates a new symbol or updates the matching
        /// existing one in place.
        /// </summary>
        private void UpdateSymbols()
        {
            foreach (FutureSymbol TheFutureSymbol in _FutureSymbols.Values)
            {
                // No match means the definition is new to the link.
                if (!_ExistingSymbols.TryGetValue(TheFutureSymbol.ResolvingKey, out ExistingSymbol MyExistingSymbol))
                {
                    // No existing symbol correspond to the current definition (Addres)
                    // So just create a new one with the previous method to benefit from creation checks
                    if (_IsNameDriven)
                    {
                        // If a symbol with this name already exist delete it
                        if (this._AssociatedLink.Symbols.GetByName(TheFutureSymbol.SymbolName) is Symbol MyExitingSymbol)
                        {
                            // A symbol already on the link under this name is disposed before the
                            // new one is built.
                            MyExitingSymbol.Dispose();
                        }
                    }

                    if (_CreatesSymbolsGroup)
                    {
                        // With grouping on, the new symbol goes into the group whose ID the link
                        // returns for the recorded category.
                        ReadSimpleSymbol(TheFutureSymbol.TheSymbolDefinition, _AssociatedLink.GetSymbolsGroupByID(TheFutureSymbol.FutureOwnergroupID), TheFutureSymbol.LookForAccess);
                    }
                    else
                    {
                        ReadSimpleSymbol(TheFutureSymbol.TheSymbolDefinition, null, TheFutureSymbol.LookForAccess);
                    }
                }
                else
                {
                    // Marks the match so CleanRemainingSymbols keeps this symbol.
                    MyExistingSymbol.HasBeenUpdated = true;
                    if (_IsNameDriven)
                    {
                        // In name mode the match is by name, so no other symbol can hold this
                        // name.
                        UpdateSimpleSymbol(TheFutureSymbol, MyExistingSymbol.TheSymbol);
                    }
                    else
                    {
                        // If another symbol with this name already exist delete it
                        if (this._AssociatedLink.Symbols.GetByName(TheFutureSymbol.SymbolName) is Symbol MyExitingSymbol && MyExitingSymbol != MyExistingSymbol.TheSymbol)
                        {
                            // In address mode, the new name may belong to a symbol at another
                            // address; that symbol is disposed so the renamed one does not share
                            // its name.
                            MyExitingSymbol.Dispose();
                        }
                        // The matched Symbol object is updated in place instead of being replaced.
                        UpdateSimpleSymbol(TheFutureSymbol, MyExistingSymbol.TheSymbol);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the stored definition to an existing symbol with the same parsing rules as
        /// ReadSimpleSymbol, including the "$" comment rule and the access choice.
        /// </summary>
        private void UpdateSimpleSymbol(FutureSymbol TheFutureSymbol, Symbol TheExistingSymbol)
        {
            XmlNode TheNode;
            string xName = "";
            string xAddress = "";
            string xComment = "";
            string Language = CultureInfo.CurrentUICulture.Name;
            AccessMode MyAccessMode = AccessMode.NotDefined;

            TheNode = TheFutureSymbol.TheSymbolDefinition["SymbolName"];
            xName = TheNode.InnerText;
            TheNode = TheFutureSymbol.TheSymbolDefinition["Address"];

            xAddress = TheNode.InnerText;

            TheNode = TheFutureSymbol.TheSymbolDefinition["Comment"];

            if (TheNode != null)
            {
                xComment = TheNode.InnerText;
                // "$" means no comment, which clears the existing comment below.
                if (xComment == "$") xComment = "";
            }

            // This file format has no such notion !
            if (TheFutureSymbol.LookForAccess)
            {
                TheNode = TheFutureSymbol.TheSymbolDefinition["Access"];
                if (TheNode != null)
                {
                    // Same Enum.TryParse behaviour as in ReadSimpleSymbol.
                    AccessMode.TryParse(TheNode.InnerText, out MyAccessMode);
                }
            }
            else
            {
                // Derived from the address prefix, as on first read.
                MyAccessMode = FindAccessFromSymbolAddress(xAddress);
            }

            DataTypeKind TheDataTypeKind;

            // The data type may change, for example when a name-matched symbol moves from %M5 to
            // %MW5, giving Word instead of Bit.
            TheDataTypeKind = FindDataTypeFromSymbolAddress(xAddress);

            // The group is not needed to be change
            // Modify it if yes

            if (_CreatesSymbolsGroup)
            {
                // Moves a symbol only when grouping is on and it already sits in a group with a
                // different ID; a symbol with no group stays ungrouped.
                if ((TheExistingSymbol.GroupOwner != null) && TheFutureSymbol.FutureOwnergroupID != TheExistingSymbol.GroupOwner.ID)
                {
                    // The target group is looked up on the link by the recorded category ID.
                    TheExistingSymbol.GroupOwner = _AssociatedLink.GetSymbolsGroupByID(TheFutureSymbol.FutureOwnergroupID);
                }
            }

            // Don't touch that, that way we share the link
            TheExistingSymbol.Name = xName;
            TheExistingSymbol.DataTypeKind = TheDataTypeKind;
            // SetMonolanguageString replaces the comment, whereas the first read uses AddString.
            // It refuses an empty text, so an emptied comment in the file clears the old text.
            if (string.IsNullOrEmpty(xComment))
                TheExistingSymbol.Comment.DeleteAll();
            else
                TheExistingSymbol.Comment.SetMonolanguageString(xComment, this._Language);
            // Access is always overwritten, even when the file leaves it undefined.
            TheExistingSymbol.Access = MyAccessMode;

        }

        /// <summary>
        /// Walks the link's symbol tree recursively, keying each symbol by name or address
        /// according to the current mode and recording its owning group.
        /// </summary>
        private void CollectExistingSymbols(SymbolList TheList, SymbolsGroup TheOwner)
        {
            foreach (SymbolsListItem TheCurrentItem in TheList)
            {
                if (TheCurrentItem is Symbol TheSymbol)
                {
                    // We must import it for a futur comparison

                    string TheResolvingKey = "";

                    if (_IsNameDriven)
                    {
                        // In name mode the key is the symbol's current name.
                        TheResolvingKey = TheCurrentItem.Name;
                    }
                    else
                    {
                        // In address mode the key is the stored network address text.
                        TheResolvingKey = TheSymbol.Address.NetworkAddress;
                    }

                    ExistingSymbol MyCapsule = new ExistingSymbol();

                    MyCapsule.TheSymbol = TheSymbol;
                    MyCapsule.Owner = TheOwner;
                    // Two existing symbols with the same key make Add throw, which aborts the
                    // update before any change.
                    _ExistingSymbols.Add(TheResolvingKey, MyCapsule);
                }
                else
                {
                    // Every non-symbol item is cast to SymbolsGroup; any other item type would
                    // throw InvalidCastException.
                    SymbolsGroup MyGroup = (SymbolsGroup)TheCurrentItem;
                    // Nested groups are walked with the group as owner, so each symbol records its
                    // direct parent.
                    CollectExistingSymbols(MyGroup.Symbols, MyGroup);

                }
            }

        }

        /// <summary>
        /// Disposes every existing symbol left unmatched; for example a symbol at %M3 that no
        /// longer appears in the file is removed, while its group is kept even if it is now empty.
        /// </summary>
        private void CleanRemainingSymbols()
        {
            foreach (ExistingSymbol MyExistingSymbol in _ExistingSymbols.Values)
            {
                if (!MyExistingSymbol.HasBeenUpdated)
                {
                    // Whe should remove that to the desired package or to the root
                    MyExistingSymbol.TheSymbol.Dispose();
                }
            }
        }

    }
}
