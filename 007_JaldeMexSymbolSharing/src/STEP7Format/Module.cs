/*
 * Builds the link's data types and symbols from a project read through the AGL4 library, acting as
 * an IModuleExtension for the symbol sharing engine. Initialize reads the module parameters XML
 * and activates the library. A STEP7FormatFileConnection set through ConnectionInfo supplies the
 * project handle, and GetSymbolsContainerInformation lists the programs from which
 * SourceSymbolContainer is chosen. Read first checks the caller's signing key, then selects that
 * program and runs collect-then-load steps that fill per-read dictionaries, which exist only for
 * the length of the call. Errors reach the host through OnError and the link's data error list,
 * and publish validation is refused.
 */
using Accon.AGLink.AGL4;
using Accon.Symbolik;
using JaldeMex.SymbolSharing.Logging;
using JaldeMex.SymbolSharing.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace JaldeMex.SymbolSharing.STEP7Format
{
    /// <summary>
    /// Module wrapper for Step7 V5.
    /// </summary>
    public class Module : IModuleExtension, IDisposable
    {
        #region Attributes
        /// <summary>
        /// Activation key taken from the ActivationKey element's Value attribute by
        /// GetModuleSettings and passed to AGL4.Activate in Initialize.
        /// </summary>
        private string _DeltaLogicActivationKey;
        /// <summary>
        /// Expected serial number from the Serial attribute; Initialize compares it with
        /// AGL4.GetSerialNumber(). It stays 0 when the attribute is missing, and Int32.TryParse
        /// also writes 0 when the text cannot be parsed.
        /// </summary>
        private Int32 _DeltaLogicSerialNumber = 0;

        /// <summary>
        /// Set to true only in Initialize, after activation succeeds and the serial matches. Read
        /// and update check the connection's own ConnectionToAPIEstablished instead.
        /// </summary>
        private bool _ConnectionToAPIEstablished = false;

        /// <summary>
        /// Text of the link format's ModuleDescription, set by the AssociatedLinkFormat setter and
        /// used to prefix the invalid-data error messages.
        /// </summary>
        private string _ModuleName;
        private bool _NeedAllIntermediateVersions;
		/// <summary>
		/// Both uniqueness flags start true and are copied onto each link assigned through
		/// AssociatedLink.
		/// </summary>
		private bool _EnsureUniqueSymbolNames = true;
		private bool _EnsureUniqueDataTypeNames = true;
        /// <summary>
        /// Two-letter UI language captured at construction; every comment copied from the project
        /// into a data type, field or symbol is stored under this language.
        /// </summary>
        private string _Language;

        private LinkFormat _AssociatedLinkFormat = null;
        private STEP7FormatFileConnection _ConnectionInfo;
		private IInternalSymbolsLink _AssociatedLink;
		/// <summary>
		/// Single list instance that GetSymbolsContainerInformation clears and refills on each
		/// call.
		/// </summary>
		private SymbolsContainerIdentifierList _ContainerInformation;

        private SymbolList _ListOfSymbols;
        private DataTypeList _ListOfDataTypes;
		/// <summary>
		/// Blocks found in the project, keyed by their number as a decimal string. It is created at
		/// the start of a read or update and set to null at its end.
		/// </summary>
		private Dictionary<string, SourceDataTypeElement> _DataTypesToProcess;

        private bool _CreatesGroups;
        private bool _StopReadOnError;

        /// <summary>
        /// Chooses the key that CollectExistingSymbols and CollectExistingDataTypes use to index
        /// existing items.
        /// </summary>
        private ResolutionDrivenType _ResolutionDrivenType;
        private bool _IsInUpdate;
        
        /// <summary>
        /// Existing items indexed during an update. The HasBeenUpdated flag on each entry decides
        /// whether the Clean methods dispose it.
        /// </summary>
        private Dictionary<string, ExistingDataType> _ExistingDataTypes;
        private Dictionary<string, ExistingSymbol> _ExistingSymbols;
        /// <summary>
        /// Symbols read from the project before they become Symbol objects. They are keyed by the
        /// unquoted name as read, so a repeated name is caught as a duplicate.
        /// </summary>
        private Dictionary<string, FutureSymbol> _FutureSymbols;

        /// <summary>
        /// Key choices for matching existing items: ID, name, or, for symbols only, the address.
        /// Data types use the name for both NameDriven and AddressDriven.
        /// </summary>
        private enum ResolutionDrivenType
        {
            NotSupported,
            IdDriven,
            NameDriven,
            AddressDriven
        }

        /// <summary>
        /// Program chosen for reading. Its InternalName is passed to AGL4Sym.SelectProgram and is
        /// also split to build the link name.
        /// </summary>
        private InternalSymbolsContainerIdentifier _SelectedProgramContainer;
        /// <summary>
        /// When true, addresses use the I/Q prefixes and AGL4Sym.SetLanguage(1); when false, they
        /// use E/A and SetLanguage(0). Read and update always set the language from this flag.
        /// </summary>
        private bool _AddressInIEC=false;
        /// <summary>
        /// True when the IEC attribute equals Parameter; only then does the AddressInIEC setter
        /// take effect.
        /// </summary>
        private bool _AddressInIECAsParameter = false;
        #endregion// end of Attributes


        #region Properties

        /// <summary>
        /// Get/Set the source file path
        /// </summary>
        public IInternalSymbolsLink AssociatedLink
        {
            get
            {
                return _AssociatedLink;
            }
            set
            {
                _AssociatedLink = value;
                // The flags are copied only when a link is given; assigning null just drops the
                // reference.
                if (_AssociatedLink != null)
                {
                    _AssociatedLink.EnsureUniqueSymbolNames = _EnsureUniqueSymbolNames;
                    _AssociatedLink.EnsureUniqueDataTypeNames = _EnsureUniqueDataTypeNames;
                }
            }
        }

        /// <summary>
        /// Get/Set the path the source file
        /// (Redefine in order to add specific information)
        /// </summary>
        public IConnectionTo ConnectionInfo
        {
            get{return _ConnectionInfo;}
            set
            {
                // Null detaches both validation handlers and disconnects the old connection before
                // dropping it, so that connection no longer calls into this module.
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
                    STEP7FormatFileConnection NewFileConnection = value as STEP7FormatFileConnection;
                    if (NewFileConnection != null)
                    {
                        // Handlers are removed from the previous connection before the swap. Only
                        // the current connection's validation queries reach this module, and
                        // assigning the same connection again still leaves one subscription of
                        // each handler.
                        if (_ConnectionInfo != null)
                        {
                            _ConnectionInfo.OnSubscribingValidateQuery -= ValidateSubcriberConnection;
                            _ConnectionInfo.OnPublishingValidateQuery -= ValidatePublisherConnection;
                        }

                        _ConnectionInfo = NewFileConnection;

                        _ConnectionInfo.OnSubscribingValidateQuery += ValidateSubcriberConnection;
                        _ConnectionInfo.OnPublishingValidateQuery += ValidatePublisherConnection;
                    }
                    else
                    {
                        // A connection of any other type is reported through OnError and the
                        // current connection is kept.
                        RaiseError(ErrorCodes.BrickSystemInvalidParameter, "Invalid connection object");
                    }
                }
            }
        }

        /// <summary>
        /// Get specification/structure of the module dedicated parameter 
        /// </summary>
        public LinkFormat AssociatedLinkFormat
        {
            get { return _AssociatedLinkFormat; }
            set
            {
                // _ModuleName follows the new format; assigning the same instance again changes
                // nothing.
                if (_AssociatedLinkFormat != value)
                {
                    _AssociatedLinkFormat = value;
                    if (_AssociatedLinkFormat != null)
                    {
                        _ModuleName = _AssociatedLinkFormat.ModuleDescription.ToString();
                    }
                    else
                    {
                        _ModuleName = null;
                    }
                }
            }
        }

		/// <summary>
		/// Get/Set the symbols container unit ids
		/// </summary>
		public SymbolsContainerIdentifier SourceSymbolContainer
		{
			get { return _SelectedProgramContainer; }
			set
			{
				// The as cast turns an identifier of any other type into null, which makes read
				// and update skip all work.
				_SelectedProgramContainer = value as InternalSymbolsContainerIdentifier;
			}
		}

        /// <summary>
        /// Store list of loaded symbols
        /// </summary>
        public SymbolList ListOfSymbols
        {
            get { return _ListOfSymbols; }
            set { _ListOfSymbols=value; }
        }

        /// <summary>
        /// Store list of loaded data types
        /// </summary>
        public DataTypeList ListOfDataTypes
        {
            get { return _ListOfDataTypes; }
            set { _ListOfDataTypes = value; }
        }

        /// <summary>
        /// Indicates if this format need updates for all intermediate version
        /// </summary>
        /// <value><c>true</c> if need all intermediate version; otherwise, <c>false</c>.</value>
        public bool NeedAllIntermediateSourceFiles
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates if format is a format that supports only Dynamic Update  (no full update)
        /// </summary>
        /// <value><c>true</c> if this instance is only dynamic update; otherwise, <c>false</c>.</value>
        public bool IsOnlyDynamicUpdate
        {
            get { return false; }
        }

        public bool AddressInIECAsParameter
        {
            get { return _AddressInIECAsParameter; }
        }

        public bool ConnectionToAPIEstablished
        {
            get { return _ConnectionToAPIEstablished; }
        }

        public bool AddressInIEC
        {
            get { return _AddressInIEC; }
            set
            {
                // Ignored unless the IEC attribute is Parameter; otherwise only the configuration
                // sets the value. While the attribute stays Parameter, GetModuleSettings keeps
                // whatever value was set here across later calls.
                if(_AddressInIECAsParameter)
                {
                    _AddressInIEC = value;
                }
            }
        }

        #endregion // End of Properties

        public Module()
        {
            _ContainerInformation = new SymbolsContainerIdentifierList();

            // Captured once here; GetLabel instead reads the current UI culture again on each
            // call.
            _Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            _NeedAllIntermediateVersions = true;
        }

        #region construction
        /// <summary>
        /// Initializes the specified format module.
        /// </summary>
        /// <param name="WithAssociatedLinkFormat">The format specification for this module.</param>
        public void Initialize(LinkFormat WithAssociatedLinkFormat)
        {
            // Activation runs only when a different format is given, so repeating Initialize with
            // the same format does nothing. A null format is stored without activation.
            if (_AssociatedLinkFormat != WithAssociatedLinkFormat)
            {
                _AssociatedLinkFormat = WithAssociatedLinkFormat;
                if (_AssociatedLinkFormat != null)
                {
                    // Settings are read first so that the activation key and serial are available
                    // to the lines below.
                    GetModuleSettings();
                    try
                    { 
                        AGL4.Activate(_DeltaLogicActivationKey);
                        // A mismatched serial, or any exception from activation, leaves
                        // _ConnectionToAPIEstablished false and reports
                        // BrickSystemInvalidParameter through OnError.
                        if (AGL4.GetSerialNumber() != _DeltaLogicSerialNumber)
                        {
                            LogHelper.Error("Siemens Step7 Connection: bad serial number ");
                            RaiseError(ErrorCodes.BrickSystemInvalidParameter, "Step7 format not correctly installed: invalid activation key or serial number");
                        }
                        else
                        {
                            _ConnectionToAPIEstablished = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("Siemens Step7 Connection creation exception :" + ex.Message);
                        RaiseError(ErrorCodes.BrickSystemInvalidParameter, "Step7 format not correctly installed, some dll are missing or activation key is invalid");
                    }
                }
            }
        }   

        /// <summary>
        /// Creates a new connection object (will be associated to the link).
        /// </summary>
        /// <param name="WhishedAccess">The connection I/O type (Read/Write/Both, <see cref="SymbolsFormatAccess"/>).</param>
        /// <returns>The module specific Connection object (<see cref="IConnectionTo"/>).</returns>
        public IConnectionTo CreatesNewConnection(SymbolsFormatAccess WhishedAccess)
        {
            // Each call builds a fresh connection for the requested access direction, tied to this
            // module.
            return new STEP7FormatFileConnection(WhishedAccess, this);
        }

        /// <summary>
        /// Creates a new connection.
        /// </summary>
        /// <param name="BasedOnThisConnection">Base the new connection on this model.</param>
        /// <returns>The new connection object (<see cref="IConnectionTo"/>).</returns>
        public IConnectionTo CreatesNewConnection(IConnectionTo BasedOnThisConnection)
        {
            // Only this format's connections can serve as a model.
            if (BasedOnThisConnection is STEP7FormatFileConnection == false)
            {
                throw new InvalidOperationException("Connection is not an ModuleNameFileConnection ");
            }

            STEP7FormatFileConnection NewConnection = new STEP7FormatFileConnection(BasedOnThisConnection.Direction, this);
            // Copies each parameter value by name into the same-named parameter of the new
            // connection, so the model must expose only names the new connection also has.
            foreach (ConnectionParameter oneParameter in BasedOnThisConnection.Parameters)
            {
                NewConnection.Parameters[oneParameter.Name].Value = oneParameter.Value;
            }

            return NewConnection;
        }

		/// <summary>
		/// Gets the symbols container information.
		/// Used for program selection
		/// </summary>
		/// <returns>List of SymbolsContainerIdentifier</returns>
		public SymbolsContainerIdentifierList GetSymbolsContainerInformation()
		{
			// Clears the shared list first, which also empties a list returned by an earlier call.
			// With no established API connection the result is empty; _ConnectionInfo must already
			// be set.
			_ContainerInformation.Clear();

			if (_ConnectionInfo.ConnectionToAPIEstablished)
			{
				int ProgramCount = 0;
				// A nonzero return from GetProgramCount leaves the list empty.
				if (AGL4Sym.GetProgramCount(_ConnectionInfo.ProjectHandle, ref ProgramCount) == 0)
				{
					int Counter = 1;
					if (ProgramCount > 0)
					{
						string ContainerName = string.Empty;
						// FindFirstProgram starts the enumeration, so Counter begins at 1 and the
						// loop fetches ProgramCount - 1 more names with FindNextProgram.
						AGL4Sym.FindFirstProgram(_ConnectionInfo.ProjectHandle, ref ContainerName);
						// Blank names are skipped but still take up a position. With three
						// programs where the second is blank, the other two get ProjectOrder 0 and
						// 2.
						if (String.IsNullOrWhiteSpace(ContainerName) == false)
						{
							InternalSymbolsContainerIdentifier NewProgram = new InternalSymbolsContainerIdentifier(ContainerName);
							NewProgram.ProjectOrder = 0;
							_ContainerInformation.Add(NewProgram);
						}
						for (; Counter < ProgramCount; Counter++)
						{
							AGL4Sym.FindNextProgram(_ConnectionInfo.ProjectHandle, ref ContainerName);
							if (String.IsNullOrWhiteSpace(ContainerName) == false)
							{
								InternalSymbolsContainerIdentifier NewProgram = new InternalSymbolsContainerIdentifier(ContainerName);
								NewProgram.ProjectOrder = Counter;
								_ContainerInformation.Add(NewProgram);
							}
						}
						// Ends the enumeration begun by FindFirstProgram; reached only when at
						// least one program was counted.
						AGL4Sym.FindCloseProgram(_ConnectionInfo.ProjectHandle);
					}
				}
			}
			return _ContainerInformation;
		}

        public void Dispose()
        {
			// Releases the list, the event subscribers and the connection, leaving the module
			// unusable. The events can be cleared by assignment because they are declared in this
			// class.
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
                _ConnectionInfo.Dispose();
            }
            _ConnectionInfo = null;
            _AssociatedLinkFormat = null;
            _AssociatedLink = null;
        }
        #endregion // End of Constructor

        #region file and connection
        /// <summary>
        /// Close this instance : free resources
        /// </summary>
        public void Close()
        {
            // Disconnects but keeps the connection object, unlike Dispose, which disposes it and
            // drops the reference.
            if (_ConnectionInfo != null)
            {
                _ConnectionInfo.Disconnect();
            }
        }

        public void SuspendEvents()
        {
        }

        public void ResumeEvents()
        {
        }

        /// <summary>
        /// <see cref="ModuleStateEventHandler"/>
        /// </summary>
        public event ModuleStateEventHandler OnSourceModified;

		/// <summary>
		/// <see cref="ModuleWriteModeOnLinkHandler"/>
		/// </summary>
		public event ModuleWriteModeOnLinkHandler OnRequestWriteAccess;

        /// <summary>
        /// <see cref="LinkSateFromModuleHandler"/>
        /// </summary>
        public event LinkSateFromModuleHandler OnRequestStateSetFromModule;

        /// <summary>
        /// <see cref="ModuleErrorHandler"/>
        /// </summary>
        public event ModuleErrorHandler OnError;

        /// <summary>
        /// <see cref="QueryLinkCreationEventHander"/>
        /// </summary>
        public event QueryLinkCreationEventHander OnRequestVirtualLinkCreation;  
        #endregion Construction


        #region Utility
        internal virtual void GetLocalisationSettings()
        {
        }

        /// <summary>
        /// Gets the label associated to intended parameter name
        /// </summary>
        /// <param name="ParameterName">Name of the parameter</param>
        /// <returns>Label</returns>
        internal string GetLabel(string ParameterName)
        {
            // Returns an empty string when no label matches.
            string Label = "";
            XmlDocument Infos = new XmlDocument();
            // The module parameters XML is parsed again on every call.
            Infos.InnerXml = _AssociatedLinkFormat.ModuleParameters;

			// fallback on Label tag content if needed
			string Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			// Labels for the current UI language are searched first; English is used only when
			// that language has no Label nodes at all. For a French UI the first path is
			// Parameters/Localisation[@lang="fr"]/Label.
			string XPath = "Parameters/Localisation[@lang=\"" + Language + "\"]/Label";
            XmlNodeList allElements = Infos.DocumentElement.SelectNodes(XPath);
			if (allElements.Count == 0)
			{
				XPath = "Parameters/Localisation[@lang=\"en\"]/Label";
				allElements = Infos.DocumentElement.SelectNodes(XPath);
			}

			// test Label tags content
            if (allElements.Count > 0)
            {
                foreach (XmlNode Element in allElements)
                {
                    // The first Label whose Name attribute equals ParameterName wins.
                    if (Element.Attributes["Name"].Value == ParameterName)
                    {
                        Label = Element.InnerText;
                        break;
                    }
                }
            }

            return Label;
        }

		#endregion // End of Utility

		#region Connections validation methods
		/// <summary>
		/// imports the selected file
		/// </summary>
		/// <param name="FromStream">the given text file to read</param>
		/// <returns><see cref="SourceValidateConnectionStatus"/></returns>
		protected static SourceValidateConnectionStatus OnValidateConnection(Stream FromStream)
		{
			// class name is FirstNodeName
			SourceValidateConnectionStatus TheResult;

			// CloseInput makes closing the reader also close the given stream, so the stream
			// cannot be reused afterwards.
			XmlReaderSettings XmlReaderSettings = new XmlReaderSettings();
			XmlReaderSettings.CloseInput = true;
			XmlReaderSettings.IgnoreComments = true;
			XmlReaderSettings.IgnoreProcessingInstructions = true;

			XmlReader ImportedXmlParsing = XmlReader.Create(FromStream, XmlReaderSettings);
			// IsStartElement moves past the XML declaration and whitespace to the first element;
			// only a root element named FirstNodeName counts as Valid.
			if (ImportedXmlParsing.IsStartElement() == true && ImportedXmlParsing.Name == "FirstNodeName")
				TheResult = SourceValidateConnectionStatus.Valid;
			else
				TheResult = SourceValidateConnectionStatus.FormatMismatchBetweenConnectionAndModule;

			ImportedXmlParsing.Close();
			ImportedXmlParsing = null;

			return TheResult;
		}

		/// <summary>
		/// Validates the subcriber connection.
		/// </summary>
		/// <param name="TheConnection">The connection.</param>
		/// <returns></returns>
		SourceValidateConnectionStatus ValidateSubcriberConnection(IConnectionTo TheConnection)
		{
			// The status stays CannotConnect when the connection is of another type or Exist() is
			// false.
			STEP7FormatFileConnection FileConnection = TheConnection as STEP7FormatFileConnection;
			SourceValidateConnectionStatus RetStatus = SourceValidateConnectionStatus.CannotConnect;
			if (FileConnection != null)
			{
				if (FileConnection.Exist())
				{
					try
					{
                        // An unestablished API connection and a project that TryOpenProject cannot
                        // open are both reported as a format mismatch.
                        if (FileConnection.ConnectionToAPIEstablished)
                        {
                            if (FileConnection.TryOpenProject() == true)
                            {
                                RetStatus = SourceValidateConnectionStatus.Valid;
                            }
                            else
                            {
                                RetStatus = SourceValidateConnectionStatus.FormatMismatchBetweenConnectionAndModule;
                            }
                        }
                        else
                        {
                            RetStatus = SourceValidateConnectionStatus.FormatMismatchBetweenConnectionAndModule;
                        }
					}
					catch (System.Security.SecurityException)
					{
						// Exceptions map to statuses as follows: SecurityException gives
						// AccessForbidden, IOException gives SourceLocked, and anything else gives
						// a format mismatch.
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
			}
			return RetStatus;
		}
		SourceValidateConnectionStatus ValidatePublisherConnection(IConnectionTo TheConnection)
		{
			// This handler is attached to OnPublishingValidateQuery, so any publish validation on
			// this module's connection ends in an InvalidOperationException.
			throw new InvalidOperationException("Step7 do not supports Publish");
		}
		#endregion //end of connections validation methods

		#region Error management
		internal void RaiseError(ErrorCodes TheError, string Info)
        {
			// Passes this module, the code and the text to OnError subscribers; most error paths
			// in this module end here.
			OnError(this, TheError, Info);
        }

		private void ManageReadInteruptedOnReadError(string ErrorMessage, ErrorCodes TheErrorCode, DataExchangeErrorCode TheErrorInformation)
		{
			// Logs the message with the connection identifier as prefix, records it on the link,
			// then raises it. The caller continues afterwards, so a duplicate symbol is reported
			// and skipped rather than ending the read.
			LogHelper.Error(_ConnectionInfo.IdentifierName + "->" + ErrorMessage);
			_AssociatedLink.AddDataErrorInfo(TheErrorInformation, ErrorMessage);
			RaiseError(TheErrorCode, ErrorMessage);
		}

		private bool IsInternalException(Exception TheException)
		{
			bool BrickException = false;

			// Classifies the exception by the module of the method that threw it: the core library
			// (typeof(object)), a dynamic in-memory module, this assembly, or an assembly the link
			// format claims. Read and update report such exceptions as invalid data and wrap all
			// others in UserCodeException.
			string FilterName = TheException.TargetSite.Module.Name;
			string ThisAssemblyName = Assembly.GetExecutingAssembly().ManifestModule.Name;

			if (_AssociatedLinkFormat != null)
			{
				BrickException = _AssociatedLinkFormat.IsAssemblyIsThisFormat(FilterName);
			}

			return ((FilterName == typeof(object).Module.Name) ||
					(FilterName == "<In Memory Module>") ||
					(FilterName == ThisAssemblyName) ||
					BrickException);
		}

		private bool IsEngineException(Exception TheException)
		{
			// An exception thrown from the assembly that defines IModuleExtension counts as
			// engine-side and is handled like an internal one.
			return (TheException.TargetSite.Module.Name == typeof(IModuleExtension).Module.Name);
		}

		#endregion // End of Error management

		#region Specific  implementation
		/// <summary>
		/// Re-run at the start of each read and update, so configuration changes take effect
		/// without calling Initialize again.
		/// </summary>
		private void GetModuleSettings()
        {
            XmlDocument ModuleConfig = new XmlDocument();
            ModuleConfig.InnerXml = _AssociatedLinkFormat.ModuleParameters;

            XmlAttribute TheAttributeValue;
            XmlNode Element = null;

			Element = ModuleConfig.DocumentElement["SyntaxHandling"];
			if (Element != null)
			{
				TheAttributeValue = Element.Attributes["IEC"];
				if (TheAttributeValue != null)
				{
					bool WasParameter = _AddressInIECAsParameter;
					// If the value is Parameter, parameter mode turns on, and IEC addressing is
					// switched on only on the first switch into that mode; later calls keep what
					// the AddressInIEC setter chose. Any other value turns parameter mode off and
					// sets IEC addressing to whether the value is exactly true, so "True" means
					// off.
					_AddressInIECAsParameter = (TheAttributeValue.Value == "Parameter");
					if (_AddressInIECAsParameter == false)
					{
						_AddressInIEC = (TheAttributeValue.Value == "true");
					}
					else if (WasParameter == false)
					{
						_AddressInIEC = true;
					}
				}
			}
			// When an attribute is missing, the activation key or serial keeps its value from an
			// earlier call.
			Element = ModuleConfig.DocumentElement["ActivationKey"];
            if (Element != null)
            {
                TheAttributeValue = Element.Attributes["Value"];
                if (TheAttributeValue != null)
                {
                    _DeltaLogicActivationKey = TheAttributeValue.Value;
                }

                TheAttributeValue = Element.Attributes["Serial"];
                if (TheAttributeValue != null)
                {
                    // Unparsable text sets the serial to 0, because TryParse writes the default
                    // value on failure.
                    Int32.TryParse(TheAttributeValue.Value, out _DeltaLogicSerialNumber);
                }
            }
        }

        /// <summary>
        /// Maps the library's numeric format code to a kind. Codes missing from the switch, such as
        /// 13, give Unknown. Only code 20 sets IsPointer. Code 12 gives Word, while
        /// ConvertStep7TypeToUserVisibleType names it S5TIME.
        /// </summary>
        private DataTypeKind ConvertStep7TypeToBrickType(int Format, out bool IsPointer)
        {
            DataTypeKind TheBrickType = DataTypeKind.UserStructure;
            IsPointer = false;
            switch (Format)
            {
                case -1: TheBrickType = DataTypeKind.UserStructure; break;
                case 0: TheBrickType = DataTypeKind.UserStructure; break;
                case 1:
                    TheBrickType = DataTypeKind.Bit;
                    break;
                case 2: TheBrickType = DataTypeKind.Byte; break;
                case 3: TheBrickType = DataTypeKind.Character; break;
                case 4: TheBrickType = DataTypeKind.Word; break;
                case 5: TheBrickType = DataTypeKind.Int; break;
                case 6: TheBrickType = DataTypeKind.DoubleWord; break;
                case 7: TheBrickType = DataTypeKind.DoubleInt; break;
                case 8: TheBrickType = DataTypeKind.Real; break;
                case 9: TheBrickType = DataTypeKind.Date; break;
                case 10: TheBrickType = DataTypeKind.TimeofDay; break;
                case 11: TheBrickType = DataTypeKind.Time; break;
                case 12: TheBrickType = DataTypeKind.Word; break; // S5Time - Word
                case 14: TheBrickType = DataTypeKind.DateAndTime; break;
                case 19: TheBrickType = DataTypeKind.String; break;
                case 20: TheBrickType = DataTypeKind.UserStructure; IsPointer = true; break;
                case 22: TheBrickType = DataTypeKind.UserStructure; break; 
                case 23: TheBrickType = DataTypeKind.Structure; break;
                case 24: TheBrickType = DataTypeKind.Structure; break; 
                case 25: TheBrickType = DataTypeKind.Structure; break;
                case 26: TheBrickType = DataTypeKind.Structure; break; 
                case 28: TheBrickType = DataTypeKind.UserStructure; break;
                case 29: TheBrickType = DataTypeKind.UserStructure; break; 
                default: TheBrickType = DataTypeKind.Unknown; break;
            }
            return TheBrickType;
        }

        /// <summary>
        /// Uses the same codes as ConvertStep7TypeToBrickType. Codes missing from the switch give
        /// an empty string, which LoadASymbol treats as having no type name.
        /// </summary>
        private string ConvertStep7TypeToUserVisibleType(int Format)
        {
            string UserVisibleType = String.Empty;
            switch (Format)
            {
                case -1: UserVisibleType = "NONE"; break;
                case 0: UserVisibleType = "VOID"; break;
                case 1: UserVisibleType = "BOOL"; break;
                case 2: UserVisibleType = "BYTE"; break;
                case 3: UserVisibleType = "CHAR"; break;
                case 4: UserVisibleType = "WORD"; break;
                case 5: UserVisibleType = "INT"; break;
                case 6: UserVisibleType = "DWORD"; break;
                case 7: UserVisibleType = "DINT"; break;
                case 8: UserVisibleType = "REAL"; break;
                case 9: UserVisibleType = "DATE"; break;
                case 10: UserVisibleType = "TIMEOFDAY"; break;
                case 11: UserVisibleType = "TIME"; break;
                case 12: UserVisibleType = "S5TIME"; break;
                case 14: UserVisibleType = "DATEANDTIME"; break;
                case 19: UserVisibleType = "STRING"; break;
                case 20: UserVisibleType = "POINTER"; break;
                case 22: UserVisibleType = "ANY"; break;
                case 23: UserVisibleType = "BLOCKFB"; break;
                case 24: UserVisibleType = "BLOCKFC"; break;
                case 25: UserVisibleType = "BLOCKDB"; break;
                case 26: UserVisibleType = "BLOCKSDB"; break;
                case 28: UserVisibleType = "COUNTER"; break;
                case 29: UserVisibleType = "TIMER"; break;
            }
            return UserVisibleType;
        }

        private string FormatSymbolNetworkAddress(string InputAddress)
        {
            // Removes every space, so an address such as "Q  4.0" becomes "Q4.0" before its prefix
            // decides the access mode.
            return InputAddress.Replace(" ", "");
        }

        /// <summary>
        /// Picks the prefix set that matches the address style selected with SetLanguage during the
        /// read.
        /// </summary>
        private AccessMode GetAccessFromNetworkAddress(string FromAddress)
        {
			if (_AddressInIEC)
			{
				return GetAccessFromNetworkAddressAsIEC(FromAddress);
			}
			return GetAccessFromNetworkAddressAsSimatic(FromAddress);
		}

		private AccessMode GetAccessFromNetworkAddressAsIEC(string FromAddress)
		{
			AccessMode TheAccess = AccessMode.Hidden;
			if (FromAddress.StartsWith("I"))
			{
				TheAccess = AccessMode.ReadOnly;
			}
			else if (FromAddress.StartsWith("Q"))
			{
				TheAccess = AccessMode.Cyclic;
			}
			return TheAccess;
		}

		private AccessMode GetAccessFromNetworkAddressAsSimatic(string FromAddress)
		{
			// Same rule with E for read-only and A for cyclic, so E1.0 gives ReadOnly and I1.0
			// gives Hidden.
			AccessMode TheAccess = AccessMode.Hidden;
			if (FromAddress.StartsWith("E"))
			{
				TheAccess = AccessMode.ReadOnly;
			}
			else if (FromAddress.StartsWith("A"))
			{
				TheAccess = AccessMode.Cyclic;
			}
			return TheAccess;
		}

		private void CleanRemainingDataTypes()
        {
            // Disposes each existing data type that was not marked HasBeenUpdated during the
            // update. It needs _ExistingDataTypes to have been created for that update.
            foreach (ExistingDataType ot in _ExistingDataTypes.Values)
            {
                if (ot.HasBeenUpdated == false)
                {
                    ot.TheDataType.Dispose();
                }
            }
        }

        private void CleanRemainingSymbols()
        {
            // Disposes each existing symbol that was not marked HasBeenUpdated; it needs
            // _ExistingSymbols to have been created for that update.
            foreach (ExistingSymbol os in _ExistingSymbols.Values)
            {
                if (os.HasBeenUpdated == false)
                {
                    os.TheSymbol.Dispose();
                }
            }
        }
		#endregion source file parsing

		#region Reading methods	
		public SubscribeResult Read()
        {
            // Only a caller whose assembly public key equals ModuleSign.ExpectedSignatureKey may
            // read; any other caller gets DllDoNotMatchSignature before any library call is made.
            if (System.Linq.Enumerable.SequenceEqual(Assembly.GetCallingAssembly().GetName().GetPublicKey(),
				   ModuleSign.ExpectedSignatureKey) == false)
            {
                return SubscribeResult.DllDoNotMatchSignature;
            }

            return ReadFromSource();
        }

        /// <summary>
        /// Reads the selected program once the caller has passed the signature check.
        /// </summary>
        internal SubscribeResult ReadFromSource()
        {
            // Settings are refreshed so that the address style chosen below matches the current
            // configuration.
            GetModuleSettings();

            // Starts as the failure value, so a missing API connection, a missing program or a
            // nonzero SelectProgram result all return DllDoNotMatchSignature.
            SubscribeResult RetValue = SubscribeResult.DllDoNotMatchSignature;

			if (_ConnectionInfo.ConnectionToAPIEstablished)
			{
				if (_SelectedProgramContainer != null)
				{
					int Result = AGL4Sym.SelectProgram(_ConnectionInfo.ProjectHandle, _SelectedProgramContainer.InternalName);
					if (Result == 0)
					{
						// The language is set before anything is read, so addresses come back in
						// the style that GetAccessFromNetworkAddress expects.
						if (_AddressInIEC)
						{
							AGL4Sym.SetLanguage(1);
						}
						else
						{
							AGL4Sym.SetLanguage(0);
						}
						bool HasSucceeded = true;
						try
						{
							_StopReadOnError = false;

							// Fresh dictionaries are created for each read and are cleared and set
							// to null after the steps complete.
							_DataTypesToProcess = new Dictionary<string, SourceDataTypeElement>();
							_FutureSymbols = new Dictionary<string, FutureSymbol>();

							// Each step runs even when an earlier one failed, because &= still
							// evaluates the call. The order matters: each Collect step fills the
							// dictionary that the following Load step walks.
							HasSucceeded &= OnFillLinkInformationInfoFromSource();

							HasSucceeded &= CollectSourceDataTypes();
							HasSucceeded &= LoadSourceDataTypes();
							HasSucceeded &= CollectSourceSymbolsToBeLoaded();
							HasSucceeded &= LoadSourceSymbols();

							_DataTypesToProcess.Clear();
							_DataTypesToProcess = null;
							_FutureSymbols.Clear();
							_FutureSymbols = null;

							// Success requires all five steps to return true.
							if (HasSucceeded)
							{
								RetValue = SubscribeResult.Success;
							}
						}
						catch (UserCodeException)
						{
							// Application exceptions are passed on to the caller after OnError is
							// raised.
							RaiseError(ErrorCodes.ExceptionInApplication, "Exception in Application : Read not completed");
							throw;
						}
						catch (Exception ex)
						{
							// Module or engine exceptions end the read with a data error on the
							// link and DllDoNotMatchSignature; any other exception is wrapped in
							// UserCodeException for the caller.
							if (IsInternalException(ex) || IsEngineException(ex))
							{
								string ModuleError = _ModuleName + " Format : invalid data";
								LogHelper.Error(ModuleError, ex);
								_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NoSuccessfulDataExchangeFromDevice, ModuleError);
								OnError(this, ErrorCodes.CreatesSymbolsFailedBricksReachesItsLimits, ModuleError);
								return SubscribeResult.DllDoNotMatchSignature;
							}
							else
							{
								throw new UserCodeException(ex);
							}
						}
					}
				}
			}
			return RetValue;
        }

        protected bool OnFillLinkInformationInfoFromSource()
        {
            // Names the link from the first and last backslash-separated parts of the program
            // path. Proj\Station\Prog gives Proj-Prog, and a path without backslashes such as Prog
            // gives Prog-Prog.
            string[] SplittedContainerName = _SelectedProgramContainer.InternalName.Split('\\');

            // Some property values
            _AssociatedLink.Name = SplittedContainerName[0] + "-" + SplittedContainerName[SplittedContainerName.Length-1];
            _AssociatedLink.Manufacturer = "Siemens";
            _AssociatedLink.EngineeringTool = "Simatic";
            _AssociatedLink.SymbolsLinkSourceApplicativeStatus = SymbolsLinkSourceApplicativeStatus.Valid;
            return true;
        }

		private bool CollectSourceDataTypes()
		{
			bool RetvalueOK = true;
			int DataTypeCount = 0;
			// A nonzero result when reading the count fails the step without reading the list.
			if (AGL4Sym.ReadPrjDBCount(_ConnectionInfo.ProjectHandle, ref DataTypeCount) == 0)
			{
				UInt16[] DataTypeNumbers = new UInt16[DataTypeCount];
				// Numbers are keyed as decimal strings; a repeated number makes Dictionary.Add
				// throw ArgumentException, which reaches the caller's exception handling.
				AGL4Sym.ReadPrjDBList(_ConnectionInfo.ProjectHandle, ref DataTypeNumbers, DataTypeCount);
				for (int Count = 0; Count < DataTypeCount; Count++)
				{
					SourceDataTypeElement NewElement = new SourceDataTypeElement();
					NewElement.Number = DataTypeNumbers[Count];
					_DataTypesToProcess.Add(NewElement.Number.ToString(), NewElement);
				}
			}
			else
			{
				RetvalueOK = false;
			}
			return RetvalueOK;
		}

		protected bool LoadSourceDataTypes()
        {
            bool RetvalueOK = true;
            // Only unprocessed entries are loaded, and LoadADataType marks each one it handles.
            foreach (SourceDataTypeElement ot in _DataTypesToProcess.Values)
            {
				if (ot.Processed == false)
                {
                    RetvalueOK &= LoadADataType(ot);
                }
            }

            return RetvalueOK;
        }

        private bool LoadADataType(SourceDataTypeElement TheDataType)
        {
			bool Status = true;
			// The entry is marked before loading, so LoadSourceDataTypes never loads the same
			// block twice.
			TheDataType.Processed = true;
			// Each block becomes a structure type named DB followed by its number; for example,
			// number 12 gives DB12.
			string Name = "DB" + TheDataType.Number.ToString();

			StructureDataType NewDT = new StructureDataType(_AssociatedLink, null, null, Name);

			NewDT.Origin = OriginType.ImportedFile;

			if (String.IsNullOrEmpty(TheDataType.Comment) == false)
			{
				NewDT.Comment.SetMonolanguageString(TheDataType.Comment, _Language);
			}


			AGL4Sym.DATA_DBSYM40 dbsym = new AGL4Sym.DATA_DBSYM40();
			int RetValue;
			int TotalDBSize = 0;
			string FieldName = null;

			// Walks the block's entries from FindFirstDbSymbolEx until a call returns nonzero;
			// FindCloseDbSymbol after the loop ends the enumeration.
			RetValue = AGL4Sym.FindFirstDbSymbolEx(_ConnectionInfo.ProjectHandle, TheDataType.Number, ref dbsym, "");
			while (RetValue == 0)
			{
				bool AcceptSymbol = true;
				// The field name is the last dotted part of the entry's symbol. For
				// "Tank".Level[3], the index is cut off to give Level, and the entry is accepted
				// only if the type has no field named Level yet, so array elements collapse into
				// one field.
				string[] SplittedFullSymbolName = dbsym.Symbol.Split('.');
				if (SplittedFullSymbolName.Length >= 1)
				{
					// Get Symbol Info
					string Prefix;
					if (SplittedFullSymbolName[0].IndexOf('"') == 0)
					{
						// A quoted first part loses its first and last characters; for example,
						// "Tank" gives Tank.
						Prefix = SplittedFullSymbolName[0].Substring(1, SplittedFullSymbolName[0].Length - 2);
					}
					else
						Prefix = SplittedFullSymbolName[0];

					FieldName = SplittedFullSymbolName[SplittedFullSymbolName.Length - 1];
					int NoIndexPosition = FieldName.IndexOf('[');
					if (NoIndexPosition >= 0)
					{
						FieldName = FieldName.Substring(0, NoIndexPosition);
						AcceptSymbol = NewDT.Fields.FindFieldByName(FieldName) == null;
					}
				}
				else
				{
					AcceptSymbol = false;
				}
				if (AcceptSymbol)
				{
					// The field is created under the IEC-compatible form of the name.
					FieldName = Utilities.MakeItemNameIECCompatibleName(FieldName);
					bool IsPointer;
					Field NewField = new Field(NewDT.Fields, null, FieldName);
					if (String.IsNullOrEmpty(dbsym.Comment) == false)
					{
						NewField.Comment.SetMonolanguageString(dbsym.Comment, _Language);
					}

					DataTypeKind Type = ConvertStep7TypeToBrickType(dbsym.Format, out IsPointer);
					// Only the basic kinds, ordered before Unknown in DataTypeKind, set the
					// field's kind and visible type name (a field takes no structure kind);
					// structures and Unknown leave them unset; the address is still assigned.
					if (Type < DataTypeKind.Unknown)
					{
						NewField.DataTypeKind = Type;
						NewField.UserVisibleTypeName = dbsym.DataType;
					}
					// The absolute operand reported by the library becomes the field's unlocated
					// address name, whatever the field's kind.
					NewField.Address.UnlocatedAddress.Name = dbsym.AbsOpd;
				}

				// Sizes are summed over every entry, accepted or not; entries of size 2, 2 and 4
				// give an ExternDataSize of 8.
				TotalDBSize += dbsym.Size;
				RetValue = AGL4Sym.FindNextDbSymbolEx(_ConnectionInfo.ProjectHandle, ref dbsym);
			}
			NewDT.ExternDataSize = TotalDBSize;

			AGL4Sym.FindCloseDbSymbol(_ConnectionInfo.ProjectHandle);
			return Status;
		}



        private bool CollectSourceSymbolsToBeLoaded()
        {
			// Reads all plain symbols into _FutureSymbols without creating Symbol objects, so
			// duplicates are found before anything is loaded.
			bool RetvalueOK = true;
			int SymbolCount = 0;
            string Address = "";
            string SymbolName = "";
            string Comment = "";
            int ProjectHandle = _ConnectionInfo.ProjectHandle;
            int Format = 0;

            AGL4Sym.GetSymbolCount(ProjectHandle, ref SymbolCount);
            if (SymbolCount > 0)
            {
                // FindFirstSymbol returns the first symbol, so the loop below starts at index 1
                // and asks for SymbolCount - 1 more.
                if (AGL4Sym.FindFirstSymbol(ProjectHandle, ref Address, ref SymbolName, ref Comment, ref Format) == 0)
                {
                    FutureSymbol NewSymbol = new FutureSymbol();
					// A quoted name loses its surrounding quotes, so "Motor1" gives Motor1. That
					// text becomes the resolving key, while Name holds its IEC-compatible form.
					if (SymbolName.StartsWith("\""))
					{
						SymbolName = SymbolName.Substring(1, SymbolName.Length - 2);
					}
					NewSymbol.ResolvingKey = SymbolName;
					NewSymbol.Name = Utilities.MakeItemNameIECCompatibleName(SymbolName);
					NewSymbol.Format = Format;
                    NewSymbol.Comment = Comment;
                    NewSymbol.Address = Address;
					try
					{ 
						// A repeated unquoted name makes Add throw; the duplicate is reported and
						// skipped, and collection continues.
						_FutureSymbols.Add(SymbolName, NewSymbol);
					}
					catch
                    {
						ManageReadInteruptedOnReadError("Duplicate Symbol " + SymbolName, ErrorCodes.CollectSymbolFailedBricksReachesItsLimits, DataExchangeErrorCode.NoSuccessfulDataExchangeWithMissingData);
					}

					for (int SymbolIndex = 1; SymbolIndex < SymbolCount; SymbolIndex++)
                    {
                        if (AGL4Sym.FindNextSymbol(ProjectHandle, ref Address, ref SymbolName, ref Comment, ref Format) == 0)
                        {
							NewSymbol = new FutureSymbol();
							if (SymbolName.StartsWith("\""))
							{
								SymbolName = SymbolName.Substring(1, SymbolName.Length - 2);
							}
							NewSymbol.ResolvingKey = SymbolName;
							NewSymbol.Name = Utilities.MakeItemNameIECCompatibleName(SymbolName);
							NewSymbol.Format = Format;
                            NewSymbol.Comment = Comment;
                            NewSymbol.Address = Address;
							try
							{ 
								_FutureSymbols.Add(SymbolName, NewSymbol);
							}
							catch
							{
								ManageReadInteruptedOnReadError("Duplicate Symbol " + SymbolName, ErrorCodes.CollectSymbolFailedBricksReachesItsLimits, DataExchangeErrorCode.NoSuccessfulDataExchangeWithMissingData);
							}
						}
						else
						{
							// A failed FindNextSymbol marks the step as failed and ends the loop
							// by moving the index to SymbolCount.
							RetvalueOK = false;
							SymbolIndex = SymbolCount;
						}
                    }
                }
                else
                {
                    RetvalueOK = false;
                }

                // The enumeration is closed whenever the count was positive, including after a
                // failed FindFirstSymbol.
                AGL4Sym.FindCloseSymbol(_ConnectionInfo.ProjectHandle);
            }

            return RetvalueOK;
        }

        private bool LoadSourceSymbols()
        {
            bool RetvalueOK = true;

            // Loads in dictionary order; the result becomes false only if a LoadASymbol call
            // returns false.
            foreach (FutureSymbol s in _FutureSymbols.Values)
            {
                RetvalueOK &= LoadASymbol(s);
            }

            return RetvalueOK;
        }

        private void GetSubTypeFromTagName(string InputName)
        {
            int PartsCount = InputName.Split('.').Length;
        }

		private bool LoadASymbol(FutureSymbol TheFutureSymbol)
		{
			Symbol NewSymbol = null;

			bool IsPointer;
			DataTypeKind BrickPrimitiveType = ConvertStep7TypeToBrickType(TheFutureSymbol.Format, out IsPointer);
			// Only basic kinds (a symbol takes no structure kind) that are not pointers become
			// symbols; other symbols are skipped and still count as loaded, since the method
			// always returns true.
			if ((BrickPrimitiveType != DataTypeKind.Unknown) && 
				(BrickPrimitiveType < DataTypeKind.Unknown) &&			// other types are not primitive type
				(IsPointer == false))	// do not handle pointer yet
			{
				try
				{
					// A throwing Symbol constructor is reported as a duplicate that names both the
					// IEC-compatible name and the resolving key, and the symbol is skipped.
					NewSymbol = new Symbol(_AssociatedLink, null, BrickPrimitiveType, TheFutureSymbol.Name);
				}
				catch
				{
					ManageReadInteruptedOnReadError("Duplicate Symbol " + TheFutureSymbol.Name + " from " + TheFutureSymbol.ResolvingKey, 
						ErrorCodes.CollectSymbolFailedBricksReachesItsLimits, 
						DataExchangeErrorCode.NoSuccessfulDataExchangeWithMissingData);
					return true;
				}
				// If the Symbol constructor threw, the symbol was skipped in the catch above, so
				// NewSymbol is set here.
				NewSymbol.Address.LocatedType = LocatingType.Parameterized;
				// Spaces are removed before the address prefix sets Access; for example, "A 4.0"
				// becomes A4.0 and is cyclic in the E/A style.
				NewSymbol.Address.NetworkAddress = FormatSymbolNetworkAddress(TheFutureSymbol.Address);
				NewSymbol.Access = GetAccessFromNetworkAddress(NewSymbol.Address.NetworkAddress);
				// The visible type name comes from the format code. A code missing from that
				// switch leaves the name the Symbol constructor set.
				string TypeName = ConvertStep7TypeToUserVisibleType(TheFutureSymbol.Format);
				if (!String.IsNullOrEmpty(TypeName))
				{
					NewSymbol.UserVisibleTypeName = TypeName;
				}
				if (String.IsNullOrEmpty(TheFutureSymbol.Comment) == false)
				{
					NewSymbol.Comment.SetMonolanguageString(TheFutureSymbol.Comment, _Language);
				}
			}
			return true;
		}

		#endregion reading methods


		#region Publish methods
		public PublishResult Publish()
		{
			// Publishes through the link's current connection using this module's format.
			return Publish(_AssociatedLinkFormat, _AssociatedLink.Connection);
		}

		public PublishResult Publish(IConnectionTo WithConnection)
		{
			return Publish(_AssociatedLinkFormat, WithConnection);
		}

		public PublishResult Publish(LinkFormat WithLinkFormat, IConnectionTo WithConnection)
		{
			Enumerable.SequenceEqual(Assembly.GetCallingAssembly().GetName().GetPublicKey(),
			   ModuleSign.ExpectedSignatureKey);

			PublishResult RetValue = PublishResult.CheckForValidInformation;
			return RetValue;
		}
		#endregion // End of methods related to publish

		#region Update methods
		public SubscribeResult Update()
        {
            // Same signing-key check as Read, done before any settings are read.
            if (Enumerable.SequenceEqual(Assembly.GetCallingAssembly().GetName().GetPublicKey(),
                        ModuleSign.ExpectedSignatureKey) == false)
            {
                return SubscribeResult.DllDoNotMatchSignature;
            }

            SubscribeResult RetValue = SubscribeResult.DllDoNotMatchSignature;

            // Settings are read here and read again inside UpdateContent.
            GetModuleSettings();

            try
            {
                if (UpdateContent() == true)
                {
                    RetValue = SubscribeResult.Success;
                }
            }
			catch (UserCodeException)
			{
				// Unlike Read, an application exception during update also records on the link
				// that its data may be inconsistent before it is rethrown.
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InErrorDataMayBeUnconsistent, "Exception in Application : Update not completed");
				RaiseError(ErrorCodes.ExceptionInApplication, "Exception in Application : Update not completed");
				throw;
			}
			catch (Exception ex)
            {
                // Internal exceptions are logged and reported, and Update then returns the initial
                // DllDoNotMatchSignature.
                if (IsInternalException(ex) || IsEngineException(ex))
                {
                    string ModuleError = _ModuleName + " Format : invalid data";
                    LogHelper.Error(ModuleError, ex);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NoSuccessfulDataExchangeFromDevice, ModuleError);

                    OnError(this, ErrorCodes.CreatesSymbolsFailedBricksReachesItsLimits, ModuleError);
                }
                else
                {
                    throw new UserCodeException(ex);
                }
            }
            return RetValue;
        }

        public bool UpdateWithCachedFile(string FileName)
        {
            bool cacheupdated = false;
            GetModuleSettings();

            return cacheupdated;
        }
        #endregion

        #region Update macro methods
        private void CollectExistingDataTypes(DataTypeList TheList, DataTypesGroup TheOwner)
        {
            // Walks groups recursively: an item that is not a DataTypeBase is cast to
            // DataTypesGroup and its DataTypes are searched, so nested data types are indexed too.
            foreach (DataTypeListItem otli in TheList)
            {
                DataTypeBase ot = otli as DataTypeBase;
                if (ot == null)
                {
                    DataTypesGroup otg = (DataTypesGroup)otli;
                    CollectExistingDataTypes(otg.DataTypes, otg);
                }
                else
                {
                    string FindingKey = String.Empty;
                    // The key is the ID or the name, chosen by _ResolutionDrivenType;
                    // AddressDriven also uses the name for data types. Add throws on a repeated
                    // key.
                    switch (_ResolutionDrivenType)
                    {
                        case ResolutionDrivenType.IdDriven:
                            {
                                FindingKey = otli.ID;
                            }break;
                        case ResolutionDrivenType.NameDriven:
                        case ResolutionDrivenType.AddressDriven:
                            {
                                FindingKey = otli.Name;
                            }break;
                    }

					ExistingDataType NewItem = new ExistingDataType();
					NewItem.TheDataType = ot;
					_ExistingDataTypes.Add(FindingKey, NewItem);
                }
            }
        }

        private void CollectExistingSymbols(SymbolList TheList, SymbolsGroup TheOwner)
        {
            // Same recursion through SymbolsGroup. Here symbols can also be keyed by address text,
            // so two symbols with the same address collide in Add.
            foreach (SymbolsListItem osli in TheList)
            {
                Symbol os = osli as Symbol;
                if (os == null)
                {
                    SymbolsGroup otg = (SymbolsGroup)osli;
                    CollectExistingSymbols(otg.Symbols, otg);
                }
                else
                {
                    string FindingKey = String.Empty;
                    ExistingSymbol NewItem = new ExistingSymbol();
                    NewItem.TheSymbol = os;

                    switch (_ResolutionDrivenType)
                    {
                        case ResolutionDrivenType.IdDriven:
                            {
                                FindingKey = os.ID;
                            } break;
                        case ResolutionDrivenType.NameDriven:
                            {
                                FindingKey = os.Name;
                            } break;
                        case ResolutionDrivenType.AddressDriven:
                            {
                                FindingKey = os.Address.ToString();
                            } break;
                    }

                    _ExistingSymbols.Add(FindingKey, NewItem);
                }
            }
        }

        #endregion

        #region update methods
        protected bool UpdateContent()
        {
            GetModuleSettings();
			// Same program selection and address-style setup as ReadFromSource.
			if(_ConnectionInfo.ConnectionToAPIEstablished)
			{
				if (_SelectedProgramContainer != null)
				{
					int Result = AGL4Sym.SelectProgram(_ConnectionInfo.ProjectHandle, _SelectedProgramContainer.InternalName);
					if (Result == 0)
					{
						if (_AddressInIEC)
						{
							AGL4Sym.SetLanguage(1);
						}
						else
						{
							AGL4Sym.SetLanguage(0);
						}
						// All four dictionaries are created before the try block, so the finally
						// block can clear them on every exit path.
						_DataTypesToProcess = new Dictionary<string, SourceDataTypeElement>();
						_FutureSymbols = new Dictionary<string, FutureSymbol>();
						_ExistingSymbols = new Dictionary<string, ExistingSymbol>();
						_ExistingDataTypes = new Dictionary<string, ExistingDataType>();
						try
						{
							UpdateLinkInformation();

							// Each stage runs only if the previous one returned true.
							// CleanRemainingDataTypes runs after any successful collection, even
							// if UpdateDataTypes fails, while CleanRemainingSymbols runs only
							// after the symbol stages.
							if (CollectSourceDataTypes())
							{
								if (UpdateDataTypes())
								{
									if (CollectFutureSymbols())
									{
										UpdateSymbols();
										CleanRemainingSymbols();
									}
								}
								CleanRemainingDataTypes();
							}
						}
						catch (UserCodeException)
						{
							RaiseError(ErrorCodes.ExceptionInApplication, "Exception in Application : Update not completed");
							throw;
						}
						catch (Exception ex)
						{
							if (IsInternalException(ex) || IsEngineException(ex))
							{
								// Only the first error is logged and raised; if the link already
								// holds data errors, the exception is absorbed silently.
								if (_AssociatedLink.DataErrors.Count == 0)
								{
									string ModuleError = "Update Exception :" + ex.Message;
									LogHelper.Error(ModuleError + " at " + ex.StackTrace, ex);
									_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NoSuccessfulDataExchangeFromDevice, ModuleError + " " + ex.Source);
									RaiseError(ErrorCodes.CollectSymbolFailedBricksReachesItsLimits, ModuleError);
								}
							}
							else
							{
								throw new UserCodeException(ex);
							}
						}
						finally
						{
							// Runs on every exit, including rethrows, so the dictionaries never
							// outlive the call.
							_IsInUpdate = false;

							_FutureSymbols.Clear();
							_FutureSymbols = null;
							_ExistingSymbols.Clear();
							_ExistingSymbols = null;

							_DataTypesToProcess.Clear();
							_DataTypesToProcess = null;
							_ExistingDataTypes.Clear();
							_ExistingDataTypes = null;
						}
					}
				}
			}
			return false;
        }

        protected bool UpdateLinkInformation()
        {
            return false;
        }

        protected bool CollectFutureSymbols()
        {
            return false;
        }

        protected bool UpdateDataTypes()
        {
            return false;
        }

        protected bool UpdateSymbols()
        {
            return false;
        }
        #endregion
    }
}
