/*
 * Reads one PLC of a project opened through the AGLink symbolic API and turns its tag-table tags
 * and data blocks into symbols and structure data types of the associated link. Initialize
 * activates the library from the activation key and serial number found in the format's module
 * parameters. The connection property attaches validation handlers to a TIAPortalFileConnection,
 * and GetSymbolsContainerInformation lists the project's PLC nodes so one can be selected. Read
 * checks the caller's signature, then ReadFromSource works in two passes. CollectContainer,
 * CollectSymbol and CollectDataType record pending symbols and structures in per-read collections,
 * and once names are arbitrated, LoadADataType and LoadASymbol create the link objects. The
 * per-read collections exist only while a read runs, and update and publish report that they are
 * unsupported.
 */
using Accon.AGLink.AGL4;
using JaldeMex.SymbolSharing.Logging;
using JaldeMex.SymbolSharing.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace JaldeMex.SymbolSharing.TIAPortal
{
    /// <summary>
    /// Module wrapper for TIA Portal projects, read through the AGLink symbolic interface: the PLC tags of one
    /// PLC of the project (its tag tables and data blocks) become the link's symbols and data types.
    /// </summary>
    public class Module : IModuleExtension, IDisposable
    {
        #region Attributes
        /// <summary>
        /// Filled by GetModuleSettings from the Value attribute of the ActivationKey element and
        /// passed to AGL4.Activate in Initialize.
        /// </summary>
        private string _DeltaLogicActivationKey;
        /// <summary>
        /// Compared with AGL4.GetSerialNumber after activation; only a match sets
        /// _ConnectionToAPIEstablished.
        /// </summary>
        private Int32 _DeltaLogicSerialNumber = 0;

        /// <summary>
        /// Set to true only in Initialize, after activation succeeds with a matching serial number;
        /// nothing in this class sets it back to false.
        /// </summary>
        private bool _ConnectionToAPIEstablished = false;

        /// <summary>
        /// Both uniqueness options start true and are copied onto each link assigned through
        /// AssociatedLink.
        /// </summary>
        private bool _EnsureUniqueSymbolNames = true;
        private bool _EnsureUniqueDataTypeNames = true;
        /// <summary>
        /// Two-letter UI language taken at construction; SetComment files every imported comment
        /// under this language.
        /// </summary>
        private string _Language;

        private LinkFormat _AssociatedLinkFormat = null;
        private TIAPortalFileConnection _ConnectionInfo;
        private IInternalSymbolsLink _AssociatedLink;
        /// <summary>
        /// One list instance that each GetSymbolsContainerInformation call clears and refills, so a
        /// list returned earlier shows the newest content.
        /// </summary>
        private SymbolsContainerIdentifierList _ContainerInformation;

        private SymbolList _ListOfSymbols;
        private DataTypeList _ListOfDataTypes;

        /// <summary>
        /// Only its InternalName is used when reading, because the PLC node is looked up again by
        /// name in the currently opened project.
        /// </summary>
        private InternalSymbolsContainerIdentifier _SelectedContainer;
        /// <summary>
        /// Set at the start of each read from the connection's OnlyHMIVariables parameter; only the
        /// exact, case-sensitive text "true" turns the filter on.
        /// </summary>
        private bool _OnlyHMIVariables;

        /// <summary>
        /// Symbols found in the first pass, kept in discovery order and created only after all data
        /// types exist.
        /// </summary>
        private List<FutureSymbol> _FutureSymbols;
        /// <summary>
        /// Pending structures keyed by their resolving key, which is either a PLC data type name or
        /// an escaped full name; a key seen again reuses the existing entry.
        /// </summary>
        private Dictionary<string, SourceDataTypeElement> _DataTypesToProcess;
        /// <summary>
        /// Every pending symbol and structure is added to these lists so its name takes part in the
        /// arbitration done before anything is created.
        /// </summary>
        private SymbolRenamingList _SymbolRenaming;
        private DataTypeRenamingList _DataTypeRenaming;
        #endregion // end of Attributes

        #region Properties
        public IInternalSymbolsLink AssociatedLink
        {
            get { return _AssociatedLink; }
            set
            {
                // The uniqueness options are pushed to every new link because the link applies
                // them itself when symbols and data types are created.
                _AssociatedLink = value;
                if (_AssociatedLink != null)
                {
                    // Pushed on each assignment because the link applies these options itself when
                    // its symbols and data types are created.
                    _AssociatedLink.EnsureUniqueSymbolNames = _EnsureUniqueSymbolNames;
                    _AssociatedLink.EnsureUniqueDataTypeNames = _EnsureUniqueDataTypeNames;
                }
            }
        }

        public IConnectionTo ConnectionInfo
        {
            get { return _ConnectionInfo; }
            // Assigning null detaches the validation handlers and disconnects; a new connection
            // must be a TIAPortalFileConnection, otherwise an error is raised and the current
            // connection stays.
            set
            {
                if (value == null)
                {
                    if (_ConnectionInfo != null)
                    {
                        _ConnectionInfo.OnSubscribingValidateQuery -= ValidateSubcriberConnection;
                        _ConnectionInfo.OnPublishingValidateQuery -= ValidatePublisherConnection;
                        _ConnectionInfo.Disconnect();
                    }
                    _ConnectionInfo = null;
                }
                else
                {
                    TIAPortalFileConnection NewFileConnection = value as TIAPortalFileConnection;
                    if (NewFileConnection != null)
                    {
                        if (_ConnectionInfo != null)
                        {
                            // The old connection's handlers are detached before the new ones are
                            // attached, so a replaced connection no longer calls back into this
                            // module.
                            _ConnectionInfo.OnSubscribingValidateQuery -= ValidateSubcriberConnection;
                            _ConnectionInfo.OnPublishingValidateQuery -= ValidatePublisherConnection;
                        }

                        _ConnectionInfo = NewFileConnection;

                        _ConnectionInfo.OnSubscribingValidateQuery += ValidateSubcriberConnection;
                        _ConnectionInfo.OnPublishingValidateQuery += ValidatePublisherConnection;
                    }
                    else
                    {
                        RaiseError(ErrorCodes.BrickSystemInvalidParameter, "Invalid connection object");
                    }
                }
            }
        }

        public LinkFormat AssociatedLinkFormat
        {
            get { return _AssociatedLinkFormat; }
        }

        /// <summary>
        /// The PLC of the project to read
        /// </summary>
        public SymbolsContainerIdentifier SourceSymbolContainer
        {
            get { return _SelectedContainer; }
            // An identifier of any other type is stored as null, and ReadFromSource then returns
            // Failed.
            set { _SelectedContainer = value as InternalSymbolsContainerIdentifier; }
        }

        public SymbolList ListOfSymbols
        {
            get { return _ListOfSymbols; }
            set { _ListOfSymbols = value; }
        }

        public DataTypeList ListOfDataTypes
        {
            get { return _ListOfDataTypes; }
            set { _ListOfDataTypes = value; }
        }

        public bool NeedAllIntermediateSourceFiles
        {
            get { return false; }
        }

        public bool IsOnlyDynamicUpdate
        {
            get { return false; }
        }

        public bool ConnectionToAPIEstablished
        {
            get { return _ConnectionToAPIEstablished; }
        }
        #endregion // End of Properties

        public Module()
        {
            _ContainerInformation = new SymbolsContainerIdentifierList();
            // Captured once, so a UI culture change after construction does not affect the
            // language of imported comments.
            _Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        #region construction
        /// <summary>
        /// Initializes the module with its format and activates the AGLink library with the key and serial number
        /// of the module parameters.
        /// </summary>
        public void Initialize(LinkFormat WithAssociatedLinkFormat)
        {
            // Initialization happens only when the format changes, so calling it again with the
            // same format does not activate the library a second time.
            if (_AssociatedLinkFormat != WithAssociatedLinkFormat)
            {
                _AssociatedLinkFormat = WithAssociatedLinkFormat;
                if (_AssociatedLinkFormat != null)
                {
                    // The key and serial are read before activation each time the format changes,
                    // so they always come from the newly assigned format's parameters.
                    GetModuleSettings();
                    try
                    {
                        // A serial number that differs or any exception leaves
                        // _ConnectionToAPIEstablished false and raises an error.
                        AGL4.Activate(_DeltaLogicActivationKey);
                        if (AGL4.GetSerialNumber() != _DeltaLogicSerialNumber)
                        {
                            LogHelper.Error("Siemens TIAPortal Connection: bad serial number ");
                            RaiseError(ErrorCodes.BrickSystemInvalidParameter, "TIA Portal format not correctly installed: invalid activation key or serial number");
                        }
                        else
                        {
                            _ConnectionToAPIEstablished = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("Siemens TIAPortal Connection creation exception :" + ex.Message);
                        RaiseError(ErrorCodes.BrickSystemInvalidParameter, "TIA Portal format not correctly installed, some dll are missing or activation key is invalid");
                    }
                }
            }
        }

        public IConnectionTo CreatesNewConnection(SymbolsFormatAccess WhishedAccess)
        {
            // The new connection is bound to this module and uses the requested direction.
            return new TIAPortalFileConnection(WhishedAccess, this);
        }

        public IConnectionTo CreatesNewConnection(IConnectionTo BasedOnThisConnection)
        {
            if (BasedOnThisConnection is TIAPortalFileConnection == false)
            {
                throw new InvalidOperationException("Connection is not a TIAPortalFileConnection ");
            }

            // The copy takes its parameter set from its constructor; only values are carried over,
            // matched by parameter name.
            TIAPortalFileConnection NewConnection = new TIAPortalFileConnection(BasedOnThisConnection.Direction, this);
            foreach (ConnectionParameter oneParameter in BasedOnThisConnection.Parameters)
            {
                NewConnection.Parameters[oneParameter.Name].Value = oneParameter.Value;
            }
            return NewConnection;
        }

        /// <summary>
        /// The PLCs of the opened project, in project order.
        /// </summary>
        public SymbolsContainerIdentifierList GetSymbolsContainerInformation()
        {
            // The list is emptied first, so an empty list is returned when there is no connection,
            // no library or no opened project.
            _ContainerInformation.Clear();
            if (_ConnectionInfo != null && _ConnectionInfo.ConnectionToAPIEstablished && _ConnectionInfo.ProjectHandle != IntPtr.Zero)
            {
                int ChildCount;
                if (AGL4.Symbolic_GetChildCount(_ConnectionInfo.ProjectHandle, out ChildCount) == 0)
                {
                    for (int Index = 0; Index < ChildCount; Index++)
                    {
                        IntPtr Child;
                        HierarchyType Hierarchy;
                        string Name;
                        // Any child whose queries fail, or whose hierarchy type is not PLC, is
                        // skipped without an error.
                        if (AGL4.Symbolic_GetChildByIndex(_ConnectionInfo.ProjectHandle, Index, out Child) == 0 &&
                            AGL4.Symbolic_GetHierarchyType(Child, out Hierarchy) == 0 && Hierarchy == HierarchyType.PLC &&
                            AGL4.Symbolic_GetName(Child, out Name) == 0)
                        {
                            InternalSymbolsContainerIdentifier NewContainer = new InternalSymbolsContainerIdentifier(Name, null, Name, ContainerType.PLC, Child);
                            // The index counts all children of the project, so the order can have
                            // gaps; for children [HMI, PLC_1, PLC_2], the PLCs get 1 and 2.
                            NewContainer.ProjectOrder = Index;
                            _ContainerInformation.Add(NewContainer);
                        }
                    }
                }
            }
            return _ContainerInformation;
        }

        public void Dispose()
        {
            if (_ContainerInformation != null)
            {
                _ContainerInformation.Clear();
            }
            _ContainerInformation = null;
            _Language = null;

            // Clearing these events drops the references to their subscribers.
            OnError = null;
            OnSourceModified = null;
            OnRequestVirtualLinkCreation = null;

            if (_ConnectionInfo != null)
            {
                _ConnectionInfo.Dispose();
            }
            _ConnectionInfo = null;
            _AssociatedLinkFormat = null;
            _AssociatedLink = null;
        }
        #endregion // End of construction

        #region file and connection
        public void Close()
        {
            if (_ConnectionInfo != null)
            {
                // Only disconnects; the connection object and its validation handlers stay
                // attached.
                _ConnectionInfo.Disconnect();
            }
        }

        public void SuspendEvents()
        {
        }

        public void ResumeEvents()
        {
        }

        public event ModuleStateEventHandler OnSourceModified;
        public event ModuleWriteModeOnLinkHandler OnRequestWriteAccess;
        public event LinkSateFromModuleHandler OnRequestStateSetFromModule;
        public event ModuleErrorHandler OnError;
        public event QueryLinkCreationEventHander OnRequestVirtualLinkCreation;
        #endregion file and connection

        #region Utility
        /// <summary>
        /// Gets the label associated to intended parameter name
        /// </summary>
        /// <param name="ParameterName">Name of the parameter</param>
        /// <returns>Label</returns>
        internal string GetLabel(string ParameterName)
        {
            string Label = "";
            XmlDocument Infos = new XmlDocument();
            // The module parameters are parsed again on every call; nothing is cached.
            Infos.InnerXml = _AssociatedLinkFormat.ModuleParameters;

            // Labels for the current UI language are looked up first; if none exist the English
            // labels are used, and an empty string is returned when no label has the parameter
            // name.
            string Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            string XPath = "Parameters/Localisation[@lang=\"" + Language + "\"]/Label";
            XmlNodeList allElements = Infos.DocumentElement.SelectNodes(XPath);
            if (allElements.Count == 0)
            {
                // For example, with UI language "fr" and no fr localisation, the English labels
                // are searched instead.
                XPath = "Parameters/Localisation[@lang=\"en\"]/Label";
                allElements = Infos.DocumentElement.SelectNodes(XPath);
            }

            foreach (XmlNode Element in allElements)
            {
                // The first label whose Name attribute equals the parameter name wins; the
                // comparison is case-sensitive.
                if (Element.Attributes["Name"].Value == ParameterName)
                {
                    Label = Element.InnerText;
                    break;
                }
            }
            return Label;
        }

        private void GetModuleSettings()
        {
            XmlDocument ModuleConfig = new XmlDocument();
            ModuleConfig.InnerXml = _AssociatedLinkFormat.ModuleParameters;

            // Finds the first ActivationKey child of the root element; if it or its attributes are
            // absent, the fields keep their current values, which are null and 0 before any
            // earlier read.
            XmlElement Element = ModuleConfig.DocumentElement["ActivationKey"];
            if (Element != null)
            {
                XmlAttribute TheAttributeValue = Element.Attributes["Value"];
                if (TheAttributeValue != null)
                {
                    _DeltaLogicActivationKey = TheAttributeValue.Value;
                }

                TheAttributeValue = Element.Attributes["Serial"];
                if (TheAttributeValue != null)
                {
                    // If the serial number is missing or not a number, the activation check in
                    // Initialize compares against 0.
                    Int32.TryParse(TheAttributeValue.Value, out _DeltaLogicSerialNumber);
                }
            }
        }
        #endregion // End of Utility

        #region Connections validation methods
        SourceValidateConnectionStatus ValidateSubcriberConnection(IConnectionTo TheConnection)
        {
            TIAPortalFileConnection FileConnection = TheConnection as TIAPortalFileConnection;
            // Any connection that is not a TIAPortalFileConnection, or whose file does not exist,
            // gets this default status.
            SourceValidateConnectionStatus RetStatus = SourceValidateConnectionStatus.CannotConnect;
            // A missing file cannot connect; a file the library cannot load, or a connection
            // without the library, is a format mismatch.
            if (FileConnection != null && FileConnection.Exist())
            {
                try
                {
                    // The project is opened as part of the check, so a file the library cannot
                    // read is reported as a format mismatch rather than as missing.
                    if (FileConnection.ConnectionToAPIEstablished && FileConnection.TryOpenProject())
                    {
                        RetStatus = SourceValidateConnectionStatus.Valid;
                    }
                    else
                    {
                        RetStatus = SourceValidateConnectionStatus.FormatMismatchBetweenConnectionAndModule;
                    }
                }
                catch (System.Security.SecurityException)
                {
                    RetStatus = SourceValidateConnectionStatus.AccessForbidden;
                }
                catch (IOException)
                {
                    RetStatus = SourceValidateConnectionStatus.SourceLocked;
                }
                catch (Exception)
                {
                    RetStatus = SourceValidateConnectionStatus.FormatMismatchBetweenConnectionAndModule;
                }
            }
            return RetStatus;
        }

        SourceValidateConnectionStatus ValidatePublisherConnection(IConnectionTo TheConnection)
        {
            // Publishing is not supported, so the exception reaches whoever raised the publishing
            // validation query.
            throw new InvalidOperationException("TIA Portal do not supports Publish");
        }
        #endregion //end of connections validation methods

        #region Error management
        internal void RaiseError(ErrorCodes TheError, string Info)
        {
            // Errors are handed to the OnError subscribers synchronously, with this module as
            // sender.
            OnError(this, TheError, Info);
        }
        #endregion // End of Error management

        #region Reading methods
        public SubscribeResult Read()
        {
            // Only a caller assembly signed with ModuleSign.ExpectedSignatureKey may read.
            if (Enumerable.SequenceEqual(Assembly.GetCallingAssembly().GetName().GetPublicKey(),
                   ModuleSign.ExpectedSignatureKey) == false)
            {
                return SubscribeResult.DllDoNotMatchSignature;
            }
            return ReadFromSource();
        }

        /// <summary>
        /// Reads the selected PLC once the caller has passed the signature check: its tag tables give symbols, its
        /// data blocks give a structure each (and a symbol of it), their structured members the structures these
        /// fields take.
        /// </summary>
        internal SubscribeResult ReadFromSource()
        {
            SubscribeResult RetValue = SubscribeResult.Failed;
            // Without the library or a selected PLC, Failed is returned and the link is left
            // untouched.
            if (_ConnectionInfo.ConnectionToAPIEstablished && _SelectedContainer != null)
            {
                // Node handles change each time the project is opened, so the PLC is found again
                // by name in the project opened now.
                IntPtr ContainerNode = FindChildByName(_ConnectionInfo.ProjectHandle, _SelectedContainer.InternalName);
                // If no PLC with the stored name exists in the opened project, the result is also
                // Failed.
                if (ContainerNode != IntPtr.Zero)
                {
                    // The per-read collections are created fresh, so nothing carries over from an
                    // earlier read.
                    _OnlyHMIVariables = _ConnectionInfo.Parameters["OnlyHMIVariables"].Value == "true";
                    _FutureSymbols = new List<FutureSymbol>();
                    _DataTypesToProcess = new Dictionary<string, SourceDataTypeElement>();
                    _SymbolRenaming = new SymbolRenamingList();
                    _DataTypeRenaming = new DataTypeRenamingList();
                    try
                    {
                        // The IEC-compatible PLC name becomes the name of the root group for both
                        // symbols and data types.
                        string ContainerName = _SelectedContainer.InternalName.MakeItemNameIECCompatibleName();
                        // The link name uses the raw PLC name; connection link name "Line1" and
                        // PLC "PLC_1" give "Line1-PLC_1".
                        _AssociatedLink.Name = _ConnectionInfo.ConnectionLinkName + "-" + _SelectedContainer.InternalName;
                        _AssociatedLink.Manufacturer = "Siemens";
                        _AssociatedLink.EngineeringTool = "TIA Portal";
                        _AssociatedLink.SymbolsLinkSourceApplicativeStatus = SymbolsLinkSourceApplicativeStatus.Valid;

                        SymbolsGroup SymbolsParent = new SymbolsGroup(_AssociatedLink, null, null, ContainerName);
                        DataTypesGroup DataTypesParent = new DataTypesGroup(_AssociatedLink, null, null, ContainerName);
                        // A collection failure does not stop loading; HasSucceeded only
                        // accumulates, so everything that could be collected is still created.
                        bool HasSucceeded = CollectContainer(ContainerNode, ContainerName, SymbolsParent, DataTypesParent);

                        // Names are arbitrated once all are known, then the types are created
                        // before the symbols and fields that use them.
                        _DataTypeRenaming.ValidateRenamedDataTypesNames();
                        _SymbolRenaming.ValidateRenamedSymbolsNames();
                        // LoadADataType loads nested structures on demand and marks each one as
                        // processed, so every structure is created once whatever the enumeration
                        // order.
                        foreach (SourceDataTypeElement DataType in _DataTypesToProcess.Values)
                        {
                            HasSucceeded &= LoadADataType(DataType);
                        }
                        // Symbols come after all types because a structured symbol takes its type
                        // from CorrespondingLoadedType.
                        foreach (FutureSymbol TheSymbol in _FutureSymbols)
                        {
                            HasSucceeded &= LoadASymbol(TheSymbol);
                        }
                        // Success requires every step to succeed; otherwise Failed is returned,
                        // while the objects already created remain on the link.
                        if (HasSucceeded)
                        {
                            RetValue = SubscribeResult.Success;
                        }
                    }
                    catch (UserCodeException)
                    {
                        RaiseError(ErrorCodes.ExceptionInApplication, "Exception in Application : Read not completed");
                        throw;
                    }
                    catch (Exception ex)
                    {
                        string ModuleError = "TIA Portal Format : invalid data";
                        LogHelper.Error(ModuleError, ex);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NoSuccessfulDataExchangeFromDevice, ModuleError);
                        RaiseError(ErrorCodes.CreatesSymbolsFailedBricksReachesItsLimits, ModuleError);
                    }
                    finally
                    {
                        // The finally block releases the per-read state even when an exception is
                        // rethrown.
                        _FutureSymbols = null;
                        _DataTypesToProcess = null;
                        _SymbolRenaming = null;
                        _DataTypeRenaming = null;
                    }
                }
            }
            return RetValue;
        }

        /// <summary>
        /// Tags of the tag tables become symbols; each data block becomes a structure and a symbol of it.
        /// </summary>
        private bool CollectContainer(IntPtr ContainerNode, string ContainerName, SymbolsGroup SymbolsParent, DataTypesGroup DataTypesParent)
        {
            bool RetValueOK = true;
            foreach (IntPtr Block in Children(ContainerNode))
            {
                HierarchyType Hierarchy;
                RetValueOK &= AGL4.Symbolic_GetHierarchyType(Block, out Hierarchy) == 0;
                // Nodes of any other hierarchy type directly under the PLC are ignored.
                if (Hierarchy == HierarchyType.TagTable)
                {
                    // Only elementary tags are read from a tag table.
                    foreach (IntPtr Tag in Children(Block))
                    {
                        HierarchyType TagHierarchy;
                        // Tag-table children that are not elementary, or whose type query fails,
                        // are skipped without marking a failure.
                        if (AGL4.Symbolic_GetHierarchyType(Tag, out TagHierarchy) == 0 && TagHierarchy == HierarchyType.Elementary)
                        {
                            RetValueOK &= CollectSymbol(Tag, ContainerName, SymbolsParent);
                        }
                    }
                }
                else if (Hierarchy == HierarchyType.DataBlock)
                {
                    string Key;
                    string Name;
                    // The data block's escaped full name keys its structure; CollectSymbol reads
                    // the same escaped name from the same node, which lets a Struct-typed block
                    // symbol find this structure later.
                    if (AGL4.Symbolic_GetEscapedFullName(Block, out Key) == 0 && AGL4.Symbolic_GetName(Block, out Name) == 0)
                    {
                        // The structure is recorded even if CollectSymbol then leaves the block's
                        // symbol out, for example under the HMI filter.
                        CollectDataType(Block, Key, Name, ContainerName, DataTypesParent);
                        RetValueOK &= CollectSymbol(Block, ContainerName, SymbolsParent);
                    }
                    else
                    {
                        RetValueOK = false;
                    }
                }
            }
            return RetValueOK;
        }

        /// <summary>
        /// A tag or data block to be created as a symbol; an elementary tag of a type the module does not know is
        /// left out, as is any node not accessible from an HMI when only those are asked for.
        /// </summary>
        private bool CollectSymbol(IntPtr Node, string ContainerName, SymbolsGroup Parent)
        {
            string Name;
            string Key;
            string Address;
            SystemType Type;
            // Any failed query fails this node; the || stops at the first failure, so the
            // remaining queries are not made.
            if (AGL4.Symbolic_GetName(Node, out Name) != 0 || AGL4.Symbolic_GetEscapedFullName(Node, out Key) != 0 ||
                AGL4.Symbolic_GetAddress(Node, out Address) != 0 || AGL4.Symbolic_GetSystemType(Node, out Type) != 0)
            {
                return false;
            }
            // Skipped nodes return true because leaving them out is not an error; Struct is kept
            // even though it converts to Unknown, since it resolves to a collected structure.
            if (!IsWanted(Node) || (Type != SystemType.Struct && ConvertSystemTypeToBrickType(Type) == DataTypeKind.Unknown))
            {
                return true;
            }
            FutureSymbol NewSymbol = new FutureSymbol();
            NewSymbol.ResolvingKey = Key;
            NewSymbol.SymbolNodeHandle = Node;
            // The IEC-compatible name is used to create the symbol, while the original name is
            // kept alongside it.
            NewSymbol.IECName = Name.MakeItemNameIECCompatibleName();
            NewSymbol.TIAName = Name;
            NewSymbol.Format = Type;
            NewSymbol.Parent = Parent;
            NewSymbol.ContainerName = ContainerName;
            NewSymbol.Address = Address;
            _FutureSymbols.Add(NewSymbol);
            // Registering the symbol lets the renaming list arbitrate its name against all the
            // others before LoadASymbol runs.
            _SymbolRenaming.AddNew(NewSymbol);
            return true;
        }

        /// <summary>
        /// A structure to be created: a data block, or a structured member. Members of the same PLC data type
        /// resolve to one structure, keyed by the type's name; a data block or an anonymous structure is keyed by
        /// its escaped full name.
        /// </summary>
        private SourceDataTypeElement CollectDataType(IntPtr Node, string Key, string Name, string ContainerName, DataTypesGroup Parent)
        {
            SourceDataTypeElement TheDataType;
            // A key that is already known returns its entry, so a PLC data type used in several
            // places yields one structure, and recursion stops when it reaches a key it has seen.
            if (_DataTypesToProcess.TryGetValue(Key, out TheDataType))
            {
                return TheDataType;
            }
            TheDataType = new SourceDataTypeElement();
            // Index is the count before insertion, so structures are numbered 0, 1, 2 in discovery
            // order.
            TheDataType.Index = _DataTypesToProcess.Count;
            TheDataType.DataTypeNodeHandle = Node;
            TheDataType.Kind = ComplexDataTypeKind.Structure;
            TheDataType.ResolvingKey = Key;
            TheDataType.IECName = Name.MakeItemNameIECCompatibleName();
            TheDataType.TIAName = Name;
            TheDataType.Parent = Parent;
            TheDataType.ContainerName = ContainerName;
            // The entry is added before its members are visited, so a nested member that leads
            // back to this key finds it instead of recursing again.
            _DataTypesToProcess.Add(Key, TheDataType);
            _DataTypeRenaming.AddNew(TheDataType);

            foreach (IntPtr Member in Children(Node))
            {
                HierarchyType Hierarchy;
                // IsWanted is tested first, so members hidden by the HMI filter are never queried
                // or collected; only Structure members are recursed.
                if (IsWanted(Member) && AGL4.Symbolic_GetHierarchyType(Member, out Hierarchy) == 0 && Hierarchy == HierarchyType.Structure)
                {
                    string MemberKey;
                    string MemberName;
                    // The raw owner name is passed, so names chain; block "Motor" with anonymous
                    // member "Drive", itself holding "Speed", gives "Motor_Drive" and
                    // "Motor_Drive_Speed".
                    StructureOf(Member, Name, out MemberKey, out MemberName);
                    CollectDataType(Member, MemberKey, MemberName, ContainerName, Parent);
                }
            }
            return TheDataType;
        }

        /// <summary>
        /// Key and name of a structured member's type: its PLC data type name, or for an anonymous structure
        /// ("Struct") its escaped full name and the owner's name joined to its own, e.g. Motor_Drive.
        /// </summary>
        private void StructureOf(IntPtr Member, string OwnerName, out string Key, out string Name)
        {
            string TypeName;
            // The return code is ignored; a null or empty type name falls through to the
            // anonymous-structure path.
            AGL4.Symbolic_GetTypeName(Member, out TypeName);
            // Keying by type name merges every use of a PLC data type; two blocks with members of
            // type "UDT_Valve" share the key "UDT_Valve".
            if (!string.IsNullOrEmpty(TypeName) && TypeName != "Struct")
            {
                Key = TypeName;
                Name = TypeName;
            }
            else
            {
                string MemberName;
                // An anonymous structure is keyed by its own escaped full name, so each such
                // member gets a separate structure.
                AGL4.Symbolic_GetEscapedFullName(Member, out Key);
                AGL4.Symbolic_GetName(Member, out MemberName);
                Name = OwnerName + "_" + MemberName;
            }
        }

        /// <summary>
        /// Creates the structure with one field per wanted member, its structured members first; a field name that
        /// is already used in the structure once made IEC compatible gets the member's order appended.
        /// </summary>
        private bool LoadADataType(SourceDataTypeElement TheDataType)
        {
            // The flag is set before any member is loaded, so a nested lookup that reaches this
            // structure again returns at once instead of looping.
            if (TheDataType.Processed)
            {
                return true;
            }
            TheDataType.Processed = true;
            bool RetValueOK = true;

            FieldSettingList Fields = new FieldSettingList();
            // Order counts only the fields that are kept, so skipped members consume no number.
            uint Order = 0;
            foreach (IntPtr Member in Children(TheDataType.DataTypeNodeHandle))
            {
                string Name;
                HierarchyType Hierarchy;
                SystemType Type;
                if (!IsWanted(Member))
                {
                    continue;
                }
                // A member whose queries fail marks the structure as failed and is left out, but
                // loading continues with the next member.
                if (AGL4.Symbolic_GetName(Member, out Name) != 0 || AGL4.Symbolic_GetHierarchyType(Member, out Hierarchy) != 0 ||
                    AGL4.Symbolic_GetSystemType(Member, out Type) != 0)
                {
                    RetValueOK = false;
                    continue;
                }
                FieldSetting Setting = new FieldSetting();
                Setting.Handle = Member;
                Setting.Order = Order;
                Setting.TIAOriginalName = Name;
                Setting.Name = Name.MakeItemNameIECCompatibleName();
                Setting.SystemType = Type;
                // A Structure hierarchy overrides the system type; otherwise the system type
                // decides the kind, and Unknown drops the member.
                Setting.Kind = Hierarchy == HierarchyType.Structure ? DataTypeKind.Structure : ConvertSystemTypeToBrickType(Type);
                Setting.Access = AccessMode.ReadWrite;
                if (Setting.Kind == DataTypeKind.Unknown)
                {
                    continue;
                }
                // Suffixing makes clashing names distinct; if the fields at orders 0 and 1 both
                // become "Level", the second is named "Level_1" and flagged as generated.
                if (Fields.AFieldExistWithName(Setting.Name))
                {
                    Setting.Name = Setting.Name + "_" + Order.ToString(CultureInfo.InvariantCulture);
                    Setting.Generated = true;
                }
                Fields.Add(Setting);
                Order++;
            }
            // The check result is folded into the return value, and the fields are then created in
            // the list's resulting order.
            RetValueOK &= Fields.SortAndCheck();

            StructureDataType NewDataType = new StructureDataType(_AssociatedLink, TheDataType.Parent, null, TheDataType.IECName);
            NewDataType.Origin = OriginType.ImportedFile;
            SetComment(NewDataType.Comment, TheDataType.DataTypeNodeHandle);
            // The link object is recorded before the fields are built, so a nested lookup that
            // returns early through Processed still finds this structure.
            TheDataType.CorrespondingLoadedType = NewDataType;

            foreach (FieldSetting Setting in Fields)
            {
                Field NewField = new Field(NewDataType.Fields, null, Setting.Name);
                if (Setting.Kind == DataTypeKind.Structure)
                {
                    string Key;
                    string Name;
                    // The same owner name as in CollectDataType is used, so the rebuilt key
                    // matches the dictionary entry; the indexer throws if it is missing, and
                    // ReadFromSource catches that as invalid data.
                    StructureOf(Setting.Handle, TheDataType.TIAName, out Key, out Name);
                    SourceDataTypeElement MemberType = _DataTypesToProcess[Key];
                    RetValueOK &= LoadADataType(MemberType);
                    NewField.AttachedType = MemberType.CorrespondingLoadedType;
                }
                else
                {
                    NewField.DataTypeKind = Setting.Kind;
                    // Elementary fields keep the library's own type name for display next to the
                    // converted kind.
                    NewField.UserVisibleTypeName = TypeNameOf(Setting.Handle);
                }
                NewField.Access = Setting.Access;
                SetComment(NewField.Comment, Setting.Handle);
            }
            return RetValueOK;
        }

        private bool LoadASymbol(FutureSymbol TheFutureSymbol)
        {
            Symbol NewSymbol;
            if (TheFutureSymbol.Format == SystemType.Struct)
            {
                // For a data block, ResolvingKey is the escaped full name under which
                // CollectContainer collected its structure.
                DataTypeBase TheDataType = _DataTypesToProcess[TheFutureSymbol.ResolvingKey].CorrespondingLoadedType;
                NewSymbol = new Symbol(_AssociatedLink, TheFutureSymbol.Parent, TheDataType, TheFutureSymbol.IECName);
            }
            else
            {
                NewSymbol = new Symbol(_AssociatedLink, TheFutureSymbol.Parent, ConvertSystemTypeToBrickType(TheFutureSymbol.Format), TheFutureSymbol.IECName);
                NewSymbol.UserVisibleTypeName = TypeNameOf(TheFutureSymbol.SymbolNodeHandle);
            }
            // A tag is reached at its absolute address, a data block by its escaped name; inputs
            // are only read.
            NewSymbol.Address.LocatedType = LocatingType.Parameterized;
            // A symbol without an absolute address is reached by its escaped name and is always
            // read-write.
            if (String.IsNullOrEmpty(TheFutureSymbol.Address))
            {
                NewSymbol.Address.NetworkAddress = TheFutureSymbol.ResolvingKey;
                NewSymbol.Access = AccessMode.ReadWrite;
            }
            else
            {
                NewSymbol.Address.NetworkAddress = TheFutureSymbol.Address;
                // An address such as "%I0.0" gives a read-only symbol, while "%M10.0" or "%QW4"
                // stay read-write.
                NewSymbol.Access = TheFutureSymbol.Address.StartsWith("%I") ? AccessMode.ReadOnly : AccessMode.ReadWrite;
            }
            SetComment(NewSymbol.Comment, TheFutureSymbol.SymbolNodeHandle);
            // Creation itself never reports failure; exceptions from it reach the catch blocks in
            // ReadFromSource.
            return true;
        }
        #endregion reading methods

        #region Update and publish methods
        public SubscribeResult Update()
        {
            // Only full reads through Read are supported; updates always report NotSupported.
            return SubscribeResult.NotSupported;
        }

        public bool UpdateWithCachedFile(string FileName)
        {
            return false;
        }

        public PublishResult Publish()
        {
            // Both short overloads pass through to the full overload, which reports NotSupported.
            return Publish(_AssociatedLinkFormat, _AssociatedLink.Connection);
        }

        public PublishResult Publish(IConnectionTo WithConnection)
        {
            return Publish(_AssociatedLinkFormat, WithConnection);
        }

        public PublishResult Publish(LinkFormat WithLinkFormat, IConnectionTo WithConnection)
        {
            return PublishResult.NotSupported;
        }
        #endregion // End of update and publish methods

        #region Specific implementation
        /// <summary>
        /// The iterator is lazy: the count is queried when enumeration starts, a failed count
        /// yields nothing, and children whose handle query fails are skipped.
        /// </summary>
        private IEnumerable<IntPtr> Children(IntPtr Node)
        {
            int ChildCount;
            if (AGL4.Symbolic_GetChildCount(Node, out ChildCount) == 0)
            {
                for (int Index = 0; Index < ChildCount; Index++)
                {
                    IntPtr Child;
                    if (AGL4.Symbolic_GetChildByIndex(Node, Index, out Child) == 0)
                    {
                        yield return Child;
                    }
                }
            }
        }

        private IntPtr FindChildByName(IntPtr Node, string Name)
        {
            foreach (IntPtr Child in Children(Node))
            {
                string ChildName;
                // The first child whose name matches exactly, with a case-sensitive comparison, is
                // returned; IntPtr.Zero means there was no match.
                if (AGL4.Symbolic_GetName(Child, out ChildName) == 0 && ChildName == Name)
                {
                    return Child;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// With the OnlyHMIVariables parameter on, only nodes accessible from an HMI are read.
        /// </summary>
        private bool IsWanted(IntPtr Node)
        {
            bool Accessible;
            // With the filter off, no library call is made; with it on, a failed accessibility
            // query counts as not accessible.
            return !_OnlyHMIVariables || (AGL4.Symbolic_GetHMIAccessible(Node, out Accessible) == 0 && Accessible);
        }

        private string TypeNameOf(IntPtr Node)
        {
            string TypeName;
            // The return code is ignored, so a failed query yields whatever the library placed in
            // TypeName.
            AGL4.Symbolic_GetTypeName(Node, out TypeName);
            return TypeName;
        }

        private void SetComment(MultiLanguageString Comment, IntPtr Node)
        {
            string Text;
            // Empty comments, or comments whose query fails, leave the target comment unchanged.
            if (AGL4.Symbolic_GetComment(Node, out Text) == 0 && String.IsNullOrEmpty(Text) == false)
            {
                Comment.SetMonolanguageString(Text, _Language);
            }
        }

        private DataTypeKind ConvertSystemTypeToBrickType(SystemType Type)
        {
            // Several source types share one kind: WChar maps like Char, LTime like Time and LWord
            // like ULInt; any type not listed, Struct included, gives Unknown, which callers use
            // to leave an item out.
            switch (Type)
            {
                case SystemType.Bool: return DataTypeKind.Bit;
                case SystemType.Byte: return DataTypeKind.Byte;
                case SystemType.Word: return DataTypeKind.Word;
                case SystemType.DWord: return DataTypeKind.DoubleWord;
                case SystemType.LWord: return DataTypeKind.ULINT;
                case SystemType.SInt: return DataTypeKind.SINT;
                case SystemType.USInt: return DataTypeKind.USINT;
                case SystemType.Int: return DataTypeKind.INT;
                case SystemType.UInt: return DataTypeKind.UINT;
                case SystemType.DInt: return DataTypeKind.DINT;
                case SystemType.UDInt: return DataTypeKind.UDINT;
                case SystemType.LInt: return DataTypeKind.LINT;
                case SystemType.ULInt: return DataTypeKind.ULINT;
                case SystemType.Real: return DataTypeKind.REAL;
                case SystemType.LReal: return DataTypeKind.LREAL;
                case SystemType.Char: return DataTypeKind.Char;
                case SystemType.WChar: return DataTypeKind.Char;
                case SystemType.String: return DataTypeKind.STRING;
                case SystemType.WString: return DataTypeKind.WSTRING;
                case SystemType.Date: return DataTypeKind.DATE;
                case SystemType.Time: return DataTypeKind.TIME;
                case SystemType.LTime: return DataTypeKind.TIME;
                case SystemType.TimeOfDay: return DataTypeKind.TOD;
                case SystemType.DateAndTime: return DataTypeKind.DT;
                // S5TIME is kept as a Word.
                case SystemType.S5Time: return DataTypeKind.Word;
                default: return DataTypeKind.Unknown;
            }
        }
        #endregion // End of specific implementation
    }
}
