using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq.Expressions;
using System.Security;
using JaldeMex.SymbolSharing.XVMFormat;
using JaldeMex.SymbolSharing.Logging;

namespace JaldeMex.SymbolSharing
{
	/// <summary>
	/// Class ModuleCommonBase.
	/// This class is the common class for all SymbolSharing modules.
	/// </summary>
	/// <seealso cref="System.IDisposable" />
	/// <seealso cref="JaldeMex.SymbolSharing.IModuleExtension" />
	public abstract class ModuleCommonBase : IModuleExtension, IDisposable
	{
		#region Enums and Protected Fields

		/// <summary>
		/// Enum ResolutionDrivenType
		/// </summary>
		protected enum ResolutionDrivenType {NotSupported, IdDriven,NameDriven,AddressDriven}

		/// <summary>
		/// The used unity pro version
		/// </summary>
		protected string _UsedUnityProVersion = "";
        /// <summary>
        /// The creation unity pro version
        /// </summary>
		protected string _CreationUnityProVersion = "";
		/// <summary>
		/// The existing data types by name
		/// </summary>
		protected Dictionary<string, ExistingDataType> _ExistingDataTypesByName;
		/// <summary>
		/// The module name
		/// </summary>
		protected string _ModuleName;
		/// <summary>
		/// The ensure unique symbol names
		/// </summary>
		protected bool _EnsureUniqueSymbolNames;
		/// <summary>
		/// The ensure unique data type names
		/// </summary>
		protected bool _EnsureUniqueDataTypeNames;
		/// <summary>
		/// The language
		/// </summary>
		protected string _Language;
		/// <summary>
		/// The file openned
		/// </summary>
		protected bool _FileOpenned;
		/// <summary>
		/// The need all intermediate versions
		/// </summary>
		protected bool _NeedAllIntermediateVersions = true;
		/// <summary>
		/// The parameter labels
		/// </summary>
		protected ParameterLabels _ParameterLabels = new ParameterLabels();
		/// <summary>
		/// The associated link format
		/// </summary>
		protected LinkFormat _AssociatedLinkFormat;
		/// <summary>
		/// The connection information
		/// </summary>
		protected SimpleFileConnection _ConnectionInfo;
		/// <summary>
		/// The associated link
		/// </summary>
		protected IInternalSymbolsLink _AssociatedLink;
		/// <summary>
		/// The container information
		/// </summary>
		protected SymbolsContainerIdentifierList _ContainerInformation;
		/// <summary>
		/// The list of symbols
		/// </summary>
		protected SymbolList _ListOfSymbols;
		/// <summary>
		/// The list of data types
		/// </summary>
		protected DataTypeList _ListOfDataTypes;
		/// <summary>
		/// The data types to process
		/// </summary>
		protected Dictionary<string, SourceDataTypeElement> _DataTypesToProcess;
		/// <summary>
		/// The creates groups
		/// </summary>
		protected bool _CreatesGroups;
		/// <summary>
		/// The stop read on error
		/// </summary>
		protected bool _StopReadOnError;
		/// <summary>
		/// The resolution driven type
		/// </summary>
		protected ResolutionDrivenType _ResolutionDrivenType;
		/// <summary>
		/// The parameters labels loaded
		/// </summary>
		private bool _ParametersLabelsLoaded;
		/// <summary>
		/// The module parameters loaded for current instance
		/// </summary>
		private bool _ModuleParametersLoadedForCurrentInstance ;

		#region Update management
		/// <summary>
		/// The is in update
		/// </summary>
		protected bool _IsInUpdate;
		/// <summary>
		/// The existing data types
		/// </summary>
		protected Dictionary<string, ExistingDataType> _ExistingDataTypes;
		/// <summary>
		/// The existing symbols
		/// </summary>
		protected Dictionary<string, ExistingSymbolListItem> _ExistingSymbols;
		/// <summary>
		/// The future symbols
		/// </summary>
		protected Dictionary<string, FutureSymbol> _FutureSymbols;
		#endregion

		#endregion


		/// <summary>
		/// Initializes a new instance of the <see cref="ModuleCommonBase"/> class.
		/// </summary>
		public ModuleCommonBase()
		{
			_ContainerInformation = new SymbolsContainerIdentifierList();
			_Language = CultureInfo.CurrentUICulture.Name;
		}

		#region Abstract methods to be Overriden

		/// <summary>
		/// Called when [open document].
		/// </summary>
		/// <param name="FromStream">From stream.</param>
		/// <param name="TheSourceDocument">The source document.</param>
		/// <returns>SubscribeResult.</returns>
		protected abstract SubscribeResult OnOpenDocument(Stream FromStream, out object TheSourceDocument);
        /// <summary>
        /// Called when [close document].
        /// </summary>
		protected abstract void OnClose();
		/// <summary>
		/// Called when [dispose].
		/// </summary>
		protected abstract void OnDispose();

        /// <summary>
        /// Called when [fill link information information from source].
        /// </summary>
        /// <param name="SourceContent">Content of the source.</param>
        /// <returns>System.Boolean.</returns>
		protected abstract bool OnFillLinkInformationInfoFromSource(object SourceContent);

        /// <summary>
        /// Updates the link information.
        /// </summary>
        /// <param name="TheSourceDocumant">The source documant.</param>
        /// <returns>System.Boolean.</returns>
		protected abstract bool UpdateLinkInformation(object TheSourceDocumant);

        /// <summary>
        /// Collects the data types in source.
        /// </summary>
        /// <param name="SourceContent">Content of the source.</param>
        /// <returns>System.Boolean.</returns>
		protected abstract bool CollectSourceDataTypes(object SourceContent);
        /// <summary>
        /// Loads the data types in source.
        /// </summary>
        /// <param name="SourceContent">Content of the source.</param>
        /// <returns>System.Boolean.</returns>
		protected abstract bool LoadSourceDataTypes(object SourceContent);
        /// <summary>
        /// Loads the source symbols.
        /// </summary>
        /// <param name="SourceContent">Content of the source.</param>
        /// <returns>System.Boolean.</returns>
		protected abstract bool LoadSourceSymbols(object SourceContent);
        /// <summary>
        /// Collects the future symbols.
        /// </summary>
        /// <param name="TheSourceDocumant">The source documant.</param>
        /// <returns>System.Boolean.</returns>
		protected abstract bool CollectFutureSymbols(object TheSourceDocumant);
        /// <summary>
        /// Updates the data types.
        /// </summary>
        /// <param name="SourceContent">Content of the source.</param>
        /// <returns>System.Boolean.</returns>
		protected abstract bool UpdateDataTypes(object SourceContent);
        /// <summary>
        /// Updates the symbols.
        /// </summary>
        /// <param name="SourceContent">Content of the source.</param>
        /// <returns>System.Boolean.</returns>
		protected abstract bool UpdateSymbols(object SourceContent);


		/// <summary>
		/// Called when [publish].
		/// </summary>
		/// <param name="DestinationContent">Content of the destination.</param>
		/// <returns>System.Boolean.</returns>
		protected abstract bool OnPublish(Stream DestinationContent);
		#endregion

		#region Specific Events

		/// <summary>
		/// Called when [validate connection].
		/// </summary>
		/// <param name="FromStream">From stream.</param>
		/// <param name="TheConnection">The connection.</param>
		/// <returns>SourceValidateConnectionStatus.</returns>
		private static SourceValidateConnectionStatus OnValidateConnection(Stream FromStream, IConnectionTo TheConnection)
		{
			SourceValidateConnectionStatus ValidationStatus =  SourceValidateConnectionStatus.NotCompatible;

			// default is not OK
			ValidationStatus = SourceValidateConnectionStatus.NotCompatible;

			XmlReaderSettings XmlReadSettings = new XmlReaderSettings();
			XmlReadSettings.CloseInput = true;
			XmlReadSettings.IgnoreComments = true;
			XmlReadSettings.IgnoreProcessingInstructions = true;
			
			// CloseInput is set, so closing this reader also closes the caller's stream. The
			// caller's later Close on that stream is then a no-op.
			XmlReader XReader = XmlReader.Create(FromStream, XmlReadSettings);
			if (XReader.IsStartElement())
			{
				// Either root element name is accepted. The root name alone decides compatibility;
				// the file extension only affects the parameter lock below.
				if (XReader.Name == "VariablesExchangeFile" || XReader.Name == "XVMExchangeFile")
				{
					ValidationStatus = SourceValidateConnectionStatus.Compatible;

					if (Path.GetExtension(TheConnection.IdentifierName).ToUpper() == ".XVM")
					{
						// a little complex because file header position is not mandatory and NameSpace support.
						if (XReader.ReadToFollowing("fileHeader"))
						{
							while (XReader.MoveToNextAttribute())
							{
								if (XReader.Name == "product")
								{
									// Item2 is the text after " V" in the product attribute,
									// parsed as a System.Version. For example, "Unity Pro XL V12.0
									// - 170915" gives "12.0", which is below 13.1, so the second
									// connection parameter is locked. A product value with no '-'
									// makes the helper return null, and this line then throws.
									bool LegacyUnityPro = new Version(CalculateUnityProNameAndVersion(XReader.Value).Item2) < new Version("13.1");

									((XVMYesNoParameter)TheConnection.Parameters[1]).ForceLockThisParameter = LegacyUnityPro;

									if (LegacyUnityPro)
									{
										((XVMYesNoParameter)TheConnection.Parameters[1]).ForceValueWhenLocked("true");
									}
								}
							}
						}
					}
					else
					{
						((XVMYesNoParameter)TheConnection.Parameters[1]).ForceValueWhenLocked("true");
						((XVMYesNoParameter)TheConnection.Parameters[1]).ForceLockThisParameter = true;			
					}

					// This early return skips XReader.Close. Both callers close the underlying
					// stream in their own finally blocks.
					return ValidationStatus;
				}
				else
				{
					ValidationStatus = SourceValidateConnectionStatus.NotCompatible;
				}
			}
			else
			{
				ValidationStatus = SourceValidateConnectionStatus.NotCompatible;
			}
			
			XReader.Close();
			XReader = null;

			return ValidationStatus; ;
		}
		#endregion

		#region Document management

		/// <summary>
		/// Called when [close document].
		/// </summary>
		/// <param name="SourceContent">Content of the source.</param>
		/// <param name="ProcessResult">The process result.</param>
		protected void OnCloseDocument(object SourceContent, SubscribeResult ProcessResult)
		{
			if (_ExistingDataTypesByName != null)
			{
				_ExistingDataTypesByName.Clear();
				_ExistingDataTypesByName = null;
			}
		}

		/// <summary>
		/// Calculates the unity pro name and version from the product information.
		/// </summary>
		/// <param name="XVMContent">The product information.</param>
		/// <returns>Tuple holding the product name and the version.</returns>
		protected static Tuple<string, string> CalculateUnityProNameAndVersion(string XVMContent)
		{
			Tuple<string, string> NameAndVersion = null;

			// The text before the first '-' holds "<name> V<version>". For "Unity Pro XL V13.1 -
			// 180823" this gives ("Unity Pro XL", "13.1").
			int SeparatorPosition = XVMContent.IndexOf('-');
			// A '-' at index 0, or no '-' at all, returns null rather than a tuple.
			if (SeparatorPosition > 0)
			{
				XVMContent = XVMContent.Substring(0, SeparatorPosition).Trim();
				// If " V" is missing here, IndexOf gives -1 and Substring throws
				// ArgumentOutOfRangeException.
				SeparatorPosition = XVMContent.IndexOf(" V");
				NameAndVersion = new Tuple<string, string>(XVMContent.Substring(0, SeparatorPosition).Trim(), XVMContent.Substring(SeparatorPosition + 2).Trim());
			}

			return NameAndVersion;
		}

		#endregion

		#region Update helpers

		/// <summary>
		/// Applies the connection parameters.
		/// </summary>
		private void ApplyConnectionParameters()
		{
			if (_ConnectionInfo.Parameters.Count > 1)
			{
				// Only the value "false" (any case) selects ID-driven keys. Any other value, or
				// having one parameter or fewer, keeps name-driven keys.
				if (_ConnectionInfo.Parameters[1].Value.ToUpper() == "FALSE")
				{
					_ResolutionDrivenType = ResolutionDrivenType.IdDriven;
					return;
				}
				_ResolutionDrivenType = ResolutionDrivenType.NameDriven;
				return;
			}
			_ResolutionDrivenType = ResolutionDrivenType.NameDriven;
		}

		/// <summary>
		/// Collects the existing data types.
		/// </summary>
		/// <param name="TheList">The list.</param>
		/// <param name="TheOwner">The owner.</param>
		private void CollectExistingDataTypes(DataTypeList TheList, DataTypesGroup TheOwner)
		{
			// The by-name index is rebuilt on every update and released in OnCloseDocument. It
			// exists only while a document is being processed.
			_ExistingDataTypesByName = new Dictionary<string, ExistingDataType>();

			foreach (DataTypeBase CurrentDataType in TheList)
			{
				ExistingDataType NewExistingDataType = new ExistingDataType();
				NewExistingDataType.TheDataType = CurrentDataType;

				string DataTypeKey = "";
				// The key follows the resolution mode: ID when ID-driven, otherwise Name. Two data
				// types with the same key throw ArgumentException from Add. The by-name index
				// keeps the first data type found for a given Name.
				if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
				{
					DataTypeKey = CurrentDataType.ID;
				}
				else
				{
					DataTypeKey = CurrentDataType.Name;
				}

				_ExistingDataTypes.Add(DataTypeKey, NewExistingDataType);
				if (!_ExistingDataTypesByName.ContainsKey(CurrentDataType.Name))
				{
					_ExistingDataTypesByName.Add(CurrentDataType.Name, NewExistingDataType);
				}
			}
		}

		/// <summary>
		/// Collects the existing symbols.
		/// </summary>
		/// <param name="TheList">The list.</param>
		/// <param name="TheOwner">The owner.</param>
		private void CollectExistingSymbols(SymbolList TheList, SymbolsGroup TheOwner)
		{
			foreach (SymbolsListItem CurrentItem in TheList)
			{
				Symbol CurrentSymbol = CurrentItem as Symbol;
				if (CurrentSymbol == null)
				{
					// Any list item that is not a Symbol is treated as a SymbolsGroup. Another
					// item type would throw InvalidCastException.
					SymbolsGroup CurrentGroup = (SymbolsGroup)CurrentItem;
					// Groups recurse before they are added, so child entries are added to the
					// dictionary before their parent group.
					CollectExistingSymbols(CurrentGroup.Symbols, CurrentGroup);

					ExistingSymbolListItem ExistingGroup = new ExistingSymbolListItem();
					ExistingGroup.TheSymbol = CurrentItem;
					// Groups are always keyed by ID, whatever the resolution mode. Symbols use ID
					// or FullName. A group ID equal to a symbol key makes Add throw.
					_ExistingSymbols.Add(CurrentItem.ID, ExistingGroup);
				}
				else
				{
					ExistingSymbolListItem ExistingSymbol = new ExistingSymbolListItem();
					ExistingSymbol.TheSymbol = CurrentSymbol;

					string SymbolKey;
					if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
					{
						SymbolKey = CurrentItem.ID;
					}
					else
					{
						// FullName is used so that symbols with the same short name in different
						// groups stay distinct under name-driven resolution.
						SymbolKey = CurrentItem.FullName;
					}
					_ExistingSymbols.Add(SymbolKey, ExistingSymbol);
				}
			}
		}

		#endregion

		#region IModuleExtension Members
		
		/// <summary>
		/// Gets the associated link.
		/// </summary>
		/// <value>The associated link.</value>
		public IInternalSymbolsLink AssociatedLink
		{
			get
			{
				return _AssociatedLink;
			}
			set
			{
				_AssociatedLink = value;
				if(_AssociatedLink != null)
				{
					// Both uniqueness flags are pushed to each new link on assignment. Changing
					// the fields later does not update a link that is already attached.
					_AssociatedLink.EnsureUniqueSymbolNames = _EnsureUniqueSymbolNames;
					
					_AssociatedLink.EnsureUniqueDataTypeNames = _EnsureUniqueDataTypeNames;		
				}
			}
		}

		/// <summary>
		/// Gets or sets the connection information.
		/// </summary>
		/// <value>The connection information.</value>
		public IConnectionTo ConnectionInfo
		{
			get
			{	
				return _ConnectionInfo;
			}
			set
			{
				// manages nullity first
				if(value == null)
				{
					if(_ConnectionInfo != null)
					{	
						_ConnectionInfo.OnSubscribingValidateQuery -= new ValidateConnectionEventHandler(ValidateSubscriberConnection);
						_ConnectionInfo.OnPublishingValidateQuery -= new ValidateConnectionEventHandler(ValidatePublisherConnection);
					}
					_ConnectionInfo = null;
					return;
				}
				// now manages the right connections assignment
				SimpleFileConnection NewValue = value as SimpleFileConnection;
				// Only SimpleFileConnection instances are accepted. Any other type raises an error
				// and keeps the previous connection, with its handlers still attached.
				if(NewValue != null)
				{
					// Handlers are removed from the previous connection first, so a connection
					// that is replaced never calls back into this module.
					if(_ConnectionInfo != null)
					{	
						_ConnectionInfo.OnSubscribingValidateQuery -= new ValidateConnectionEventHandler(ValidateSubscriberConnection);
						_ConnectionInfo.OnPublishingValidateQuery -= new ValidateConnectionEventHandler(ValidatePublisherConnection);
					}
					_ConnectionInfo = NewValue;
					_ConnectionInfo.OnSubscribingValidateQuery += new ValidateConnectionEventHandler(ValidateSubscriberConnection);
					_ConnectionInfo.OnPublishingValidateQuery += new ValidateConnectionEventHandler(ValidatePublisherConnection);
				}
				else
				{
					OnError(this, ErrorCodes.ConnectionFailed, "Invalid connection object");
				}
			}
		}

		/// <summary>
		/// Gets the associated link format.
		/// </summary>
		/// <value>The associated link format.</value>
		public LinkFormat AssociatedLinkFormat
		{
			get
			{
				return _AssociatedLinkFormat;
			}
		}

		/// <summary>
		/// Gets or sets the source symbol container.
		/// </summary>
		/// <value>The source symbol container.</value>
		public SymbolsContainerIdentifier SourceSymbolContainer { get; set; }

		/// <summary>
		/// Gets or sets the list of symbols.
		/// </summary>
		/// <value>The list of symbols.</value>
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

		/// <summary>
		/// Gets or sets the list of data types.
		/// </summary>
		/// <value>The list of data types.</value>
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

		/// <summary>
		/// Gets a value indicating whether [need all intermediate source files].
		/// </summary>
		/// <value><c>true</c> if [need all intermediate source files]; otherwise, <c>false</c>.</value>
		public bool NeedAllIntermediateSourceFiles
		{
			get
			{
				return _NeedAllIntermediateVersions;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is only dynamic update.
		/// </summary>
		/// <value><c>true</c> if this instance is only dynamic update; otherwise, <c>false</c>.</value>
		public bool IsOnlyDynamicUpdate
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			// The derived class's OnDispose runs first, while the connection and link are still
			// set.
			OnDispose();
			if (_ContainerInformation != null)
			{
				_ContainerInformation.Clear();
			}
			_ContainerInformation = null;
			_Language = null;
			
			// The events are set to null before the connection is disposed. Nothing can reach old
			// handlers through OnError after this point.
			OnError = null;
			OnSourceModified = null;
			OnRequestVirtualLinkCreation = null;
			
			if(_ConnectionInfo != null)
			{
				_ConnectionInfo.Dispose();
			}
			_ConnectionInfo = null;
			
			_AssociatedLinkFormat = null;
			_AssociatedLink = null;
			_ParameterLabels.Dispose();
		}

		/// <summary>
		/// Initializes the module with the specified format for associated link.
		/// </summary>
		/// <param name="WithAssociatedLinkFormat">The with associated link format.</param>
		public void Initialize(LinkFormat WithAssociatedLinkFormat)
		{
			// Nothing is reset when the same format is passed again, so the parameter labels stay
			// loaded.
			if (_AssociatedLinkFormat != WithAssociatedLinkFormat)
			{
				_AssociatedLinkFormat = WithAssociatedLinkFormat;
				if (_AssociatedLinkFormat != null)
				{
					// The module name starts every error message built in Read and Update.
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
		/// Gets the symbols container information for configuration.
		/// </summary>
		/// <returns>SymbolsContainerIdentifierList.</returns>
		public SymbolsContainerIdentifierList GetSymbolsContainerInformation()
		{
			if (!_FileOpenned)
			{
				// The container list is rebuilt only while no file is open. Otherwise the cached
				// list is returned as it is.
				OnCollectSymbolsContainer();
			}
			return _ContainerInformation;
		}

		/// <summary>
		/// Closes this instance.
		/// </summary>
		public void Close()
		{
		    // OnClose runs before Disconnect, so derived classes can still use the connection
		    // while releasing their document.
		    OnClose();
			if(_ConnectionInfo != null)
			{
				_ConnectionInfo.Disconnect();
			}
			_FileOpenned = false;
		}

		/// <summary>
		/// Suspends the events.
		/// </summary>
		public void SuspendEvents()
		{
			
		}

		/// <summary>
		/// Resumes the events.
		/// </summary>
		public void ResumeEvents()
		{
			
		}

		/// <summary>
		/// Reads this instance.
		/// </summary>
		/// <returns>SubscribeResult.</returns>
		/// <exception cref="UserCodeException"></exception>
		public SubscribeResult Read()
		{
			// Read runs only when the calling assembly's public key matches the expected signature
			// key byte for byte. Any other caller gets Failed before any file is touched.
			if (!Assembly.GetCallingAssembly().GetName().GetPublicKey().SequenceEqual(ModuleSign.ExpectedSignatureKey))
				return SubscribeResult.Failed;
			return ReadFromSource();
		}

		/// <summary>
		/// Reads the source once the caller has passed the signature check.
		/// </summary>
		internal SubscribeResult ReadFromSource()
		{
			SubscribeResult SubscribeState = SubscribeResult.Failed;

			// Important
			GetModuleSettings();

			// in common for read and for update so
			dynamic TheSourceDocument;
			// On a failed open, OpenDocument has already reported the error, so its state is
			// returned unchanged.
			SubscribeState = OpenDocument(out TheSourceDocument, ConnectionInfo.IdentifierName);
			if (SubscribeState != SubscribeResult.Successful)
			{
				// whatever the case we noticed it.
				return SubscribeState;
			}

			bool SourceReadCompleted = true;

			try
			{
				_StopReadOnError = false;

				// Every step below reads this dictionary. The finally block clears it and sets it
				// to null, so it exists only during one Read.
				_DataTypesToProcess = new Dictionary<string, SourceDataTypeElement>();

				// The steps use &= rather than stopping early. Every step runs even after a
				// failure, and Read reports Successful only if all five return true.
				SourceReadCompleted &= OnFillLinkInformationInfoFromSource(TheSourceDocument);

				SourceReadCompleted &= CollectSourceDataTypes(TheSourceDocument);

				SourceReadCompleted &= LoadSourceDataTypes(TheSourceDocument);

				SourceReadCompleted &= CollectSourceSymbolsToBeLoaded(TheSourceDocument);

				SourceReadCompleted &= LoadSourceSymbols(TheSourceDocument);

                if (SourceReadCompleted)
                {
                    SubscribeState = SubscribeResult.Successful;
                }
                else
                {
                    SubscribeState = SubscribeResult.Failed;
                }
            }
			catch (UserCodeException ex)
			{
                string ReadFailedMessage = _ModuleName + "Exception in Application : Read not completed -" + ex.Message;

                LogHelper.Error(ReadFailedMessage, ex);

                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidUserRequest, ReadFailedMessage);
 				// RaiseError calls OnError directly. After Dispose, or when no handler is
 				// attached, OnError is null and this call throws NullReferenceException.
 				RaiseError(ErrorCodes.InvalidUserRequest, ReadFailedMessage);
 				throw;
			}
			catch (DllNotFoundException dllNotFoundException)
			{
				string MessageForError = _ModuleName + " Dll load error / not found : " + dllNotFoundException.Message;

				LogHelper.Error(MessageForError, dllNotFoundException);

				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidAccessCredential, MessageForError);
				RaiseError(ErrorCodes.InvalidUserRequest, MessageForError);

				SubscribeState = SubscribeResult.InvalidRequest;

			}
			catch (Exception UnexpectedException)
			{
				// Only exceptions from this module, the runtime or the engine become a data error
				// here. Exceptions from any other module are rethrown wrapped in
				// UserCodeException, so the caller sees them as application failures.
				if ((IsInternalException(UnexpectedException) == false) && (IsEngineException(UnexpectedException) == false))
				{
					// Wrapping the exception sends it past this method's own handlers. A caller
					// higher up sees a UserCodeException, with the original as its inner
					// exception.
					throw new UserCodeException(UnexpectedException);
				}
				else
				{
					string MessageForError = _ModuleName + " Format : invalid data";

					LogHelper.Error(MessageForError, UnexpectedException);

					_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidAccessCredential, MessageForError);
					OnError(this, ErrorCodes.InvalidData, MessageForError);

					SubscribeState = SubscribeResult.InvalidRequest;
				}

				

			}
			finally
			{
				_DataTypesToProcess.Clear();
				_DataTypesToProcess = null;
                // OnCloseDocument runs in the finally block, so the by-name data type index is
                // released whether the read succeeded, failed or threw.
                OnCloseDocument(TheSourceDocument, SubscribeState);
				TheSourceDocument = null;
			}

			return SubscribeState;

			
		}

		/// <summary>
		/// Publishes this instance.
		/// </summary>
		/// <returns>PublishResult.</returns>
		public PublishResult Publish()
		{
			return Publish(_AssociatedLinkFormat, _AssociatedLink.Connection);
		}

		/// <summary>
		/// Publishes the specified connection.
		/// </summary>
		/// <param name="WithConnection">The with connection.</param>
		/// <returns>PublishResult.</returns>
		public PublishResult Publish(IConnectionTo WithConnection)
		{
			return Publish(_AssociatedLinkFormat, WithConnection);
		}

		/// <summary>
		/// Publishes the specified with link format.
		/// </summary>
		/// <param name="WithLinkFormat">The with link format.</param>
		/// <param name="WithConnection">The with connection.</param>
		/// <returns>PublishResult.</returns>
		public PublishResult Publish(LinkFormat WithLinkFormat, IConnectionTo WithConnection)
		{
			// Same caller-key gate as Read. A mismatch returns Failed with no error raised and no
			// file opened.
			if (!Assembly.GetCallingAssembly().GetName().GetPublicKey().SequenceEqual(ModuleSign.ExpectedSignatureKey))
				return PublishResult.Failed;
			return PublishToConnection(WithConnection);
		}

		/// <summary>
		/// Publishes once the caller has passed the signature check.
		/// </summary>
		internal PublishResult PublishToConnection(IConnectionTo WithConnection)
		{
			bool PublishResultSuccess = false;
			Stream DestinationDocument = null;

			SimpleFileConnection DestFile = WithConnection as SimpleFileConnection;

			if (DestFile == null)
			{
				// WithConnection itself may be null. This line then throws before any error is
				// raised.
				string MessageForError = "Bad Connection for " + WithConnection.IdentifierName;
				LogHelper.Error(MessageForError);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.DestinationAccessError, MessageForError);
				OnError(this, ErrorCodes.ConnectionFailed, MessageForError);
				return PublishResult.Failed;
			}

			try
			{
				// Create is used for a new file and Truncate for an existing one. Either way the
				// previous content is emptied before OnPublish writes.
				FileMode WhichMode = FileMode.Create;
				// check if existing file to see if we emptied it
				if (File.Exists(DestFile.IdentifierName))
				{
					WhichMode = FileMode.Truncate;
				}

				// FileShare.None keeps other processes from opening the destination until the
				// finally block closes it.
				DestinationDocument = new FileStream(DestFile.IdentifierName, WhichMode, FileAccess.Write, FileShare.None);

				// Important
				GetModuleSettings();

				PublishResultSuccess = OnPublish(DestinationDocument);

				// Modified flags are reset only after OnPublish reports success. After a failed
				// publish the link still shows its pending changes.
				if (PublishResultSuccess)
				{
					// reset modification flags
					_AssociatedLink.ResetAllModifiedFlag();
				}
			}
			catch (IOException IOEx)
			{
				string MessageForError = "IO Error in the Publish process";
				LogHelper.Error(MessageForError, IOEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.DestinationAccessError, MessageForError);
				OnError(this, ErrorCodes.DestinationError, MessageForError);
				// The connection is told about the failure, so its state reflects the IO error.
				DestFile.ConnectionError();
			}
			catch (UnauthorizedAccessException UnAuthEx)
			{
				DestFile.SourceAccessDenied();
				string MessageForError = "Access denied while Publishing for " + DestFile.IdentifierName;
				LogHelper.Error(MessageForError, UnAuthEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.DestinationAccessError, MessageForError);
				OnError(this, ErrorCodes.DestinationError, MessageForError);
			}
			catch (NotSupportedException NotSupEx)
			{
				DestFile.SourceAccessDenied();
				string MessageForError = "Bad Connection / Invalid path for Publishing " + DestFile.IdentifierName;
				LogHelper.Error(MessageForError, NotSupEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.DestinationAccessError, MessageForError);
				OnError(this, ErrorCodes.DestinationError, MessageForError);
			}
			catch (UserCodeException)
			{
				RaiseError(ErrorCodes.InvalidUserRequest, "Exception in Application : Publish not completed");
				throw;
			}
			catch (Exception UnexpectedException)
			{
				if ((IsInternalException(UnexpectedException) == false) && (IsEngineException(UnexpectedException) == false))
				{
					throw new UserCodeException(UnexpectedException);
				}
				else
				{
					string MessageForError = "Error in the Publish process for "+ DestFile.IdentifierName;
					LogHelper.Error(MessageForError, UnexpectedException);
					_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.DestinationAccessError, MessageForError);
					OnError(this, ErrorCodes.DestinationError, MessageForError);
					DestFile.ConnectionError();
				}
			}
			finally
			{
				if (DestinationDocument != null)
				{
					DestinationDocument.Close();
				}
			}

			if (PublishResultSuccess)
			{
				return PublishResult.Successful;
			}

			return PublishResult.Failed;
		}

		/// <summary>
		/// Updates this instance from its source.
		/// </summary>
		/// <returns>SubscribeResult.</returns>
		public SubscribeResult Update()
		{
			// Same caller-key gate as Read and Publish.
			if (!Assembly.GetCallingAssembly().GetName().GetPublicKey().SequenceEqual(ModuleSign.ExpectedSignatureKey))
				return SubscribeResult.Failed;
			return UpdateFromSource();
		}

		/// <summary>
		/// Updates from the source once the caller has passed the signature check.
		/// </summary>
		internal SubscribeResult UpdateFromSource()
		{
			SubscribeResult UpdateState = SubscribeResult.Failed;
			dynamic TheSourceDocument = null;

			// Important
			GetModuleSettings();

			SubscribeResult OpenState = SubscribeResult.Failed;
			OpenState = OpenDocument(out TheSourceDocument, _ConnectionInfo.IdentifierName);
			if (OpenState != SubscribeResult.Successful)
			{
				return OpenState;
			}

			try
			{
				if (UpdateContent(TheSourceDocument))
				{
					UpdateState = SubscribeResult.Successful;
				}
			}
			catch (UserCodeException)
			{
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidUserRequest, "Exception in Application : Update not completed");
				RaiseError(ErrorCodes.InvalidUserRequest, "Exception in Application : Update not completed");
				throw;
			}
			catch (Exception UnexpectedException)
			{
				if ((IsInternalException(UnexpectedException) == false) && (IsEngineException(UnexpectedException) == false))
				{
					throw new UserCodeException(UnexpectedException);
				}

				string MessageForError = _ModuleName + " Format : invalid data";
				LogHelper.Error(MessageForError, UnexpectedException);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidAccessCredential, MessageForError);
				OnError(this, ErrorCodes.InvalidData, MessageForError);
				UpdateState = SubscribeResult.Failed;
			}
			finally
			{
				OnCloseDocument(TheSourceDocument, UpdateState);
				TheSourceDocument = null;
			}

			return UpdateState;
		}

		/// <summary>
		/// Updates this instance with the cached file.
		/// </summary>
		/// <param name="FileName">Name of the file.</param>
		/// <returns><c>true</c> if the update succeeded; otherwise, <c>false</c>.</returns>
		public bool UpdateWithCachedFile(string FileName)
		{
			bool UpdateSucceeded = false;
			SubscribeResult CloseState = SubscribeResult.Failed;

			// Important
			GetModuleSettings();

			dynamic TheSourceDocument;
			// The document is opened from the cached file given by the FileName argument.
			if (OpenDocument(out TheSourceDocument, FileName) != SubscribeResult.Successful)
			{
				return false;
			}

			try
			{
				// The connection is marked established before the update, so a failed update still
				// leaves it established.
				_ConnectionInfo.ConnectionEstablished();
				UpdateSucceeded = UpdateContent(TheSourceDocument);
				// CloseState means only that no exception escaped UpdateContent. The returned flag
				// carries the update's actual outcome.
				CloseState = SubscribeResult.Successful;
			}
			catch (UserCodeException)
			{
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidUserRequest, "Exception in Application : Update not completed");
				RaiseError(ErrorCodes.InvalidUserRequest, "Exception in Application : Update not completed");
				throw;
			}
			catch (Exception UnexpectedException)
			{
				if ((IsInternalException(UnexpectedException) == false) && (IsEngineException(UnexpectedException) == false))
				{
					throw new UserCodeException(UnexpectedException);
				}

				string MessageForError = _ModuleName + " Format : invalid data";
				LogHelper.Error(MessageForError, UnexpectedException);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidAccessCredential, MessageForError);
				OnError(this, ErrorCodes.InvalidData, MessageForError);
				UpdateSucceeded = false;
			}
			finally
			{
				OnCloseDocument(TheSourceDocument, CloseState);
				TheSourceDocument = null;
			}

			return UpdateSucceeded;
		}

		/// <summary>
		/// Creates the new connection.
		/// </summary>
		/// <param name="WhishedAccess">The whished access.</param>
		/// <returns>IConnectionTo.</returns>
		public IConnectionTo CreatesNewConnection(SymbolsFormatAccess WhishedAccess)
		{
			if (WhishedAccess == SymbolsFormatAccess.Subscriber)
			{
				// Only subscriber connections are created. Any other access value returns null.
				return new XVMFileConnection(this);
			}
			return null;
		}

		/// <summary>
		/// Creates the new connection.
		/// </summary>
		/// <param name="BasedOnThisConnection">The based on this connection.</param>
		/// <returns>IConnectionTo.</returns>
		/// <exception cref="System.InvalidOperationException">Connection is not an XVMFileConnection </exception>
        public IConnectionTo CreatesNewConnection(IConnectionTo BasedOnThisConnection)
        {
            if (BasedOnThisConnection is XVMFileConnection == false)
            {
                throw new InvalidOperationException("Connection is not an XVMFileConnection ");
            }

            XVMFileConnection GeneratedConnection = new XVMFileConnection(this);
            
            foreach (var ConnectionParamToClone in BasedOnThisConnection.Parameters)
            {
                // Parameters are matched by name. The new connection must already define every
                // parameter name that the source connection carries.
                GeneratedConnection.Parameters[ConnectionParamToClone.Name].CloneFrom(ConnectionParamToClone);
            }

            return GeneratedConnection;
        }

		/// <summary>
		/// Occurs when [on source modified].
		/// </summary>
		public event ModuleStateEventHandler OnSourceModified;
		/// <summary>
		/// Occurs when [on request write access].
		/// </summary>
		public event ModuleWriteModeOnLinkHandler OnRequestWriteAccess;
		/// <summary>
		/// Occurs when [on request state set from module].
		/// </summary>
		public event LinkSateFromModuleHandler OnRequestStateSetFromModule;
		/// <summary>
		/// Occurs when [on error].
		/// </summary>
		public event ModuleErrorHandler OnError;

		/// <summary>
		/// Occurs when [on request virtual link creation].
		/// </summary>
		public event QueryLinkCreationEventHander OnRequestVirtualLinkCreation;
        #endregion

        // Protected methods can only use OnInternalReadError(errorText, ErrorCode) wrapper
        // for reading issues for better log handling and traces.
        /// <summary>
        /// Managements the read interupted on read error.
        /// </summary>
        /// <param name="ErrorMessage">The error message.</param>
        /// <param name="TheErrorCode">The error code.</param>
        /// <param name="TheErrorInformation">The error information.</param>
        protected void ManageReadInteruptedOnReadError(string ErrorMessage, ErrorCodes TheErrorCode, DataExchangeErrorCode TheErrorInformation)
        {
            // Read errors are logged with the source identifier as a prefix. The link and OnError
            // receive only the bare message.
            LogHelper.Error(ConnectionInfo.IdentifierName + "->" + ErrorMessage);
            _AssociatedLink.AddDataErrorInfo(TheErrorInformation, ErrorMessage);
            RaiseError(TheErrorCode, ErrorMessage);
        }

        /// <summary>
        /// Determines whether [is internal exception] [the specified the exception].
        /// </summary>
        /// <param name="TheException">The exception.</param>
        /// <returns><c>true</c> if [is internal exception] [the specified the exception]; otherwise, <c>false</c>.</returns>
        protected bool IsInternalException(Exception TheException)
        {
            bool LinkFormatException = false;

            // TargetSite can be null for some exceptions; this line dereferences it without a
            // check.
            string ErroredModule = TheException.TargetSite.Module.Name;
            string CurrentlyExecutingModuleName = Assembly.GetExecutingAssembly().ManifestModule.Name;
            if (_AssociatedLinkFormat != null)
            {
                LinkFormatException = _AssociatedLinkFormat.IsAssemblyIsThisFormat(ErroredModule);
            }
            
            // Returns true when the failing method lives in the core runtime library, in a
            // dynamically emitted module, in this module's own assembly, or in an assembly the
            // link format claims. Read, Update and Publish treat any other origin as user code and
            // wrap it in a UserCodeException.
            return ((ErroredModule == typeof(object).Module.Name) || (ErroredModule == "<In Memory Module>") || (ErroredModule == CurrentlyExecutingModuleName) || LinkFormatException);
        }

        /// <summary>
        /// Determines whether [is engine exception] [the specified the exception].
        /// </summary>
        /// <param name="TheException">The exception.</param>
        /// <returns><c>true</c> if [is engine exception] [the specified the exception]; otherwise, <c>false</c>.</returns>
        protected bool IsEngineException(Exception TheException)
        {
            string ErroredModule = TheException.TargetSite.Module.Name;
            // The module name is compared exactly, including case, with the engine's.
            return ErroredModule == typeof(IModuleExtension).Module.Name;
        }

		/// <summary>
		/// Raises the error.
		/// </summary>
		/// <param name="TheError">The error.</param>
		/// <param name="Info">The info.</param>
		protected void RaiseError(ErrorCodes TheError, string Info)
		{
			OnError(this, TheError, Info);
		}

		/// <summary>
		/// Called when [collect symbols container].
		/// </summary>
		protected virtual void OnCollectSymbolsContainer()
		{
		}

        /// <summary>
        /// Called when [get specific modulesettings].
        /// </summary>
        /// <param name="TheSettings">The settings.</param>
		protected virtual void OnGetSpecificModulesettings(XmlDocument TheSettings)
		{
		    // does nothing by default.
		}

		/// <summary>
		/// Called when the update is completed.
		/// </summary>
		/// <param name="UpdateCompletedSuccessfully">if set to <c>true</c> the update completed successfully.</param>
		protected virtual void WhenUpdateCompleted(bool UpdateCompletedSuccessfully)
		{
		}

		/// <summary>
		/// Collects the source symbols to be loaded.
		/// </summary>
		/// <param name="SourceContent">Content of the source.</param>
		/// <returns>System.Boolean.</returns>
		protected virtual bool CollectSourceSymbolsToBeLoaded(object SourceContent)
		{
			return true;
		}

		/// <summary>
		/// Called after the remaining symbols have been cleaned.
		/// </summary>
		/// <returns>System.Boolean.</returns>
		protected virtual bool AfterCleaningSymbols()
		{
			return true;
		}

		#region Connection validation

		/// <summary>
		/// Validates the state of the subscriber connection.
		/// </summary>
		/// <param name="TheConnection">The connection.</param>
		/// <returns>SourceValidateConnectionStatus.</returns>
		/// <exception cref="System.InvalidOperationException">The IConnectionTo is not Valid for this operation Expected SimpleFileConnection implementation but request is for FromStream</exception>
		private SourceValidateConnectionStatus ValidateSubscriberConnection(IModuleConnectionTo TheConnection)
		{
			SourceValidateConnectionStatus ValidationStatus = SourceValidateConnectionStatus.SourceNotFound;

			SimpleFileConnection SourceFile = TheConnection as SimpleFileConnection;
			if (SourceFile == null)
			{
				string MessageForError = "The IConnectionTo is not Valid for this operation Expected SimpleFileConnection implementation but request is for ";
				if (TheConnection == null)
				{
					MessageForError += "null IConnectionTo";
				}
				else
				{
					MessageForError += TheConnection.GetType().ToString();
				}
				LogHelper.Error(MessageForError);
				RaiseError(ErrorCodes.ConnectionFailed, MessageForError);
				throw new InvalidOperationException(MessageForError);
			}

			// Subscriber validation fails with an exception on a publisher connection, not with a
			// status value.
			if (SourceFile.Direction != SymbolsFormatAccess.Subscriber)
			{
				throw new InvalidOperationException("Trying to Subscribe on a Publisher Connection");
			}

			// A missing file keeps the SourceNotFound status, and no error is raised.
			if (SourceFile != null && SourceFile.Exist())
			{
				Stream ValidationStream = null;
				try
				{
					// ReadWrite sharing lets validation run while another program holds the file
					// open.
					ValidationStream = new FileStream(SourceFile.IdentifierName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					ValidationStatus = OnValidateConnection(ValidationStream, TheConnection);
				}
				catch (SecurityException)
				{
					ValidationStatus = SourceValidateConnectionStatus.AccessDenied;
				}
				catch (IOException)
				{
					ValidationStatus = SourceValidateConnectionStatus.AccessError;
				}
				catch (NullReferenceException NullRefEx)
				{
					ValidationStatus = SourceValidateConnectionStatus.NotCompatible;
					RaiseError(ErrorCodes.ConnectionFailed, NullRefEx.Message);
				}
				catch (ConnectionException ConnectionEx)
				{
					ValidationStatus = SourceValidateConnectionStatus.NotCompatible;
					RaiseError(ErrorCodes.ConnectionFailed, ConnectionEx.Message);
				}
				catch (Exception UnexpectedException)
				{
					ValidationStatus = SourceValidateConnectionStatus.NotCompatible;
					RaiseError(ErrorCodes.InvalidUserRequest, UnexpectedException.Message);
				}
				finally
				{
					if (ValidationStream != null)
					{
						ValidationStream.Close();
					}
				}
			}

			return ValidationStatus;
		}

		/// <summary>
		/// Validates the state of the publisher connection.
		/// </summary>
		/// <param name="TheConnection">The connection.</param>
		/// <returns>SourceValidateConnectionStatus.</returns>
		/// <exception cref="System.InvalidOperationException">Trying to Publish on a Subscriber Connection</exception>
		private SourceValidateConnectionStatus ValidatePublisherConnection(IModuleConnectionTo TheConnection)
		{
			SimpleFileConnection DestFile = TheConnection as SimpleFileConnection;
			SourceValidateConnectionStatus ValidationStatus = SourceValidateConnectionStatus.InvalidDestination;

			// DestFile is dereferenced before its null check, so a connection that is not a
			// SimpleFileConnection throws NullReferenceException here.
			if (DestFile.Direction != SymbolsFormatAccess.Publisher)
			{
				throw new InvalidOperationException("Trying to Publish on a Subscriber Connection");
			}

			if (DestFile != null)
			{
				try
				{
					Path.GetFileName(DestFile.IdentifierName);
					if (Directory.Exists(Path.GetDirectoryName(DestFile.IdentifierName)))
					{
						if (File.Exists(DestFile.IdentifierName))
						{
							FileAttributes DestAttributes = File.GetAttributes(DestFile.IdentifierName);
							// An existing destination is compatible only if it is neither a
							// directory nor read-only. A missing file in an existing directory is
							// also compatible.
							if ((DestAttributes & FileAttributes.Directory) == 0 && (DestAttributes & FileAttributes.ReadOnly) == 0)
							{
								ValidationStatus = SourceValidateConnectionStatus.Compatible;
							}
						}
						else
						{
							ValidationStatus = SourceValidateConnectionStatus.Compatible;
						}
					}
				}
				catch (SecurityException)
				{
					ValidationStatus = SourceValidateConnectionStatus.AccessDenied;
				}
				catch (IOException)
				{
					ValidationStatus = SourceValidateConnectionStatus.AccessError;
				}
				catch (Exception)
				{
					ValidationStatus = SourceValidateConnectionStatus.NotCompatible;
				}
			}

			return ValidationStatus;
		}

		#endregion

		#region Source reading and update

		/// <summary>
		/// Opens the document.
		/// </summary>
		/// <param name="TheDoc">The document.</param>
		/// <param name="FileName">Name of the file.</param>
		/// <returns>SubscribeResult.</returns>
		private SubscribeResult OpenDocument(out object TheDoc, string FileName)
		{
			SubscribeResult OpenState = SubscribeResult.Failed;
			TheDoc = null;

			// A missing source reports access denied and returns Failed without raising OnError.
			if (!_ConnectionInfo.Exist())
			{
				_ConnectionInfo.SourceAccessDenied();
				return SubscribeResult.Failed;
			}

			// The source date is recorded before the stream is opened, so it is set even if
			// opening the file fails later.
			_AssociatedLink.SourceFileDate = File.GetLastWriteTime(FileName);

			Stream SourceStream = null;
			try
			{
				// FileShare.ReadWrite lets the file be read while another program still has it
				// open for writing.
				SourceStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				// OnOpenDocument must fully read the stream. The stream is closed in the finally
				// block as soon as this call returns.
				OpenState = OnOpenDocument(SourceStream, out TheDoc);
			}
			catch (IOException IOEx)
			{
				string MessageForError = "IO error wile reading the file";
				LogHelper.Error(MessageForError + " " + FileName, IOEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.DestinationAccessError, MessageForError);
				OnError(this, ErrorCodes.InvalidData, MessageForError);
				_ConnectionInfo.ConnectionError();
			}
			catch (UnauthorizedAccessException UnAuthEx)
			{
				_ConnectionInfo.SourceAccessDenied();
				string MessageForError = "Access denied while reading the file";
				LogHelper.Error(MessageForError + " " + FileName, UnAuthEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.DestinationAccessError, MessageForError);
				OnError(this, ErrorCodes.InvalidData, MessageForError + " " + FileName);
			}
			catch (NotSupportedException NotSupEx)
			{
				string MessageForError = "Bad Connection / Invalid path";
				LogHelper.Error(MessageForError + " for " + FileName, NotSupEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.DestinationAccessError, MessageForError);
				OnError(this, ErrorCodes.InvalidData, MessageForError + " for " + FileName);
				_ConnectionInfo.ConnectionError();
			}
			catch (Exception)
			{
				string MessageForError = "Could not correctly load the file";
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidAccessCredential, MessageForError);
				OnError(this, ErrorCodes.InvalidData, MessageForError);
				_ConnectionInfo.ConnectionError();
			}
			finally
			{
				if (SourceStream != null)
				{
					SourceStream.Close();
					SourceStream.Dispose();
				}
			}

			return OpenState;
		}

		/// <summary>
		/// Gets the module settings.
		/// </summary>
		private void GetModuleSettings()
		{
			XmlDocument SettingsDoc = new XmlDocument();
			// ModuleParameters must be well-formed XML with a root element, or this line and the
			// next one throw.
			SettingsDoc.InnerXml = _AssociatedLinkFormat.ModuleParameters;

			XmlAttribute SettingAttribute;
			XmlNode SettingNode = SettingsDoc.DocumentElement["CreatesGroups"];
			if (SettingNode != null)
			{
				SettingAttribute = SettingNode.Attributes["Value"];
				if (SettingAttribute != null)
				{
					_CreatesGroups = SettingAttribute.Value == "true";
				}
			}

			SettingNode = SettingsDoc.DocumentElement["ChangeResolution"];
			if (SettingNode != null)
			{
				SettingAttribute = SettingNode.Attributes["Mode"];
				// A ChangeResolution node without a Mode attribute throws NullReferenceException
				// here. An unknown Mode value leaves the previous resolution mode unchanged.
				if (SettingAttribute.Value == "SymbolNameDriven")
				{
					_ResolutionDrivenType = ResolutionDrivenType.NameDriven;
				}
				if (SettingAttribute.Value == "SymbolAddressDriven")
				{
					_ResolutionDrivenType = ResolutionDrivenType.AddressDriven;
				}
				if (SettingAttribute.Value == "SymbolIDDriven")
				{
					_ResolutionDrivenType = ResolutionDrivenType.IdDriven;
				}
			}
			else
			{
				// With no ChangeResolution node the mode becomes NotSupported. UpdateContent
				// replaces it through ApplyConnectionParameters.
				_ResolutionDrivenType = ResolutionDrivenType.NotSupported;
			}

			OnGetSpecificModulesettings(SettingsDoc);
		}

		/// <summary>
		/// Updates the content of the link from the source document.
		/// </summary>
		/// <param name="TheSourceDocument">The source document.</param>
		/// <returns><c>true</c> if the update succeeded; otherwise, <c>false</c>.</returns>
		private bool UpdateContent(dynamic TheSourceDocument)
		{
			bool UpdateSucceeded = false;

			_IsInUpdate = true;
			_StopReadOnError = false;
			_ExistingDataTypes = new Dictionary<string, ExistingDataType>();
			_DataTypesToProcess = new Dictionary<string, SourceDataTypeElement>();
			_ExistingSymbols = new Dictionary<string, ExistingSymbolListItem>();
			_FutureSymbols = new Dictionary<string, FutureSymbol>();

			// This overrides whatever GetModuleSettings chose. During an update the resolution
			// mode comes only from connection parameter 1.
			ApplyConnectionParameters();
			// The existing data types and symbols must be indexed before any Update* step runs.
			// Those steps mark entries HasBeenUpdated, and the clean-up passes dispose every entry
			// that is left unmarked.
			CollectExistingDataTypes(_ListOfDataTypes, null);
			CollectExistingSymbols(_ListOfSymbols, null);

			try
			{
				// The boolean result of UpdateLinkInformation is not checked. The data-type steps
				// run whatever it returns.
				UpdateLinkInformation(TheSourceDocument);

				// The steps are nested because each one depends on the previous one: symbols need
				// their data types in place. If an earlier step fails, the later steps are skipped
				// and UpdateSucceeded stays false.
				if (CollectSourceDataTypes(TheSourceDocument))
				{
					if (UpdateDataTypes(TheSourceDocument))
					{
						if (CollectFutureSymbols(TheSourceDocument))
						{
							UpdateSucceeded = UpdateSymbols(TheSourceDocument);
							// Symbols are cleaned before data types, so that no disposed data type
							// is left referenced by a surviving symbol during clean-up.
							CleanRemainingSymbols();
							UpdateSucceeded &= AfterCleaningSymbols();
							// This runs only once the data types were updated and the symbols collected;
							// every unmarked existing data type is then disposed.
							CleanRemainingDataTypes();
						}
					}
				}
			}
			catch (UserCodeException)
			{
				RaiseError(ErrorCodes.InvalidUserRequest, "Exception in Application : Update not completed");
				throw;
			}
			catch (DllNotFoundException dllNotFoundException)
			{
				string MessageForError = _ModuleName + " Dll load error / not found : " + dllNotFoundException.Message;
				LogHelper.Error(MessageForError, dllNotFoundException);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidAccessCredential, MessageForError);
				RaiseError(ErrorCodes.InvalidUserRequest, MessageForError);
			}
			catch (Exception UnexpectedException)
			{
				if ((IsInternalException(UnexpectedException) == false) && (IsEngineException(UnexpectedException) == false))
				{
					throw new UserCodeException(UnexpectedException);
				}

				// A data error that an earlier step already recorded is kept as the only report.
				// This exception is then neither logged nor raised again.
				if (_AssociatedLink.DataErrors.Count == 0)
				{
					string MessageForError = "Update Exception :" + UnexpectedException.Message;
					LogHelper.Error(MessageForError + " at " + UnexpectedException.StackTrace, UnexpectedException);
					_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidAccessCredential, MessageForError + " " + UnexpectedException.Source);
					RaiseError(ErrorCodes.UpdateFailed, MessageForError);
				}
			}
			finally
			{
				// The finally block clears all update state, even when an exception is rethrown.
				// WhenUpdateCompleted then always receives the final success flag.
				_IsInUpdate = false;
				_FutureSymbols.Clear();
				_FutureSymbols = null;
				_ExistingSymbols.Clear();
				_ExistingSymbols = null;
				_DataTypesToProcess.Clear();
				_DataTypesToProcess = null;
				_ExistingDataTypes.Clear();
				_ExistingDataTypes = null;
				WhenUpdateCompleted(UpdateSucceeded);
			}

			return UpdateSucceeded;
		}

		/// <summary>
		/// Removes the data types that were not updated.
		/// </summary>
		private void CleanRemainingDataTypes()
		{
			// Entries never marked HasBeenUpdated had no match in the new source. Disposing them
			// removes them from the link.
			foreach (ExistingDataType RemainingDataType in _ExistingDataTypes.Values)
			{
				if (!RemainingDataType.HasBeenUpdated)
				{
					RemainingDataType.TheDataType.Dispose();
				}
			}
		}

		/// <summary>
		/// Removes the symbols that were not updated.
		/// </summary>
		private void CleanRemainingSymbols()
		{
			// Group entries are included, so a group that is absent from the source is disposed
			// along with its items.
			foreach (ExistingSymbolListItem RemainingSymbol in _ExistingSymbols.Values)
			{
				if (!RemainingSymbol.HasBeenUpdated)
				{
					RemainingSymbol.TheSymbol.Dispose();
				}
			}
		}

		#endregion

		#region Specific Modules Settings and Translations

		//initializes LabelizedSettings private Xml and its information.
		/// <summary>
		/// Called when [get specific connection parameter settings].
		/// </summary>
		internal virtual void GetSpecificConnectionParameterSettings()
		{
			XmlDocument SettingsDoc = new XmlDocument();
			SettingsDoc.InnerXml = _AssociatedLinkFormat.ModuleParameters;
			
			// The settings XML is parsed before this early return, so a malformed ModuleParameters
			// throws even after the labels are loaded.
			if (_ModuleParametersLoadedForCurrentInstance) return;

			XmlNode LocalizedStrings = SettingsDoc.DocumentElement.SelectSingleNode("Parameters/ParameterLocalization");
			if (LocalizedStrings != null)
			{
				foreach (XmlNode ParameterTranslation in LocalizedStrings.SelectNodes("Parameter"))
				{
					// Parameter and Language nodes must carry Name and Code attributes. A missing
					// attribute throws NullReferenceException.
					string ParameterName = ParameterTranslation.Attributes["Name"].Value;
					foreach (XmlNode Translation in ParameterTranslation.SelectNodes("Language"))
					{
						string LangCode = Translation.Attributes["Code"].Value;
						// sets the destination parameter on each of the name.
						_ParameterLabels.SetLabel(ParameterName, LangCode, Translation.InnerXml);
					}
				}
			}
			
			_ParametersLabelsLoaded = true;
			OnGetSpecificModulesettings(SettingsDoc);
			// Because of this flag, OnGetSpecificModulesettings runs once here per link format.
			// GetModuleSettings still calls it on every Read, Update and Publish.
			_ModuleParametersLoadedForCurrentInstance = true;
		}

		/// <summary>
		/// Gets the label.
		/// </summary>
		/// <param name="ParameterName">Name of the parameter.</param>
		/// <returns>System.String.</returns>
		internal string GetLabel(string ParameterName)
		{
			if (_ParametersLabelsLoaded == false)
			{
				GetSpecificConnectionParameterSettings();
			}
			// The label is looked up in the current UI culture at call time, not the culture
			// captured in the constructor.
			return _ParameterLabels.GetLabel(ParameterName, CultureInfo.CurrentUICulture.Name);
		}

		//Clear the LocalizedStrings and Parameters Section of the module parameter
		/// <summary>
		/// Resets the specific module parameters.
		/// </summary>
		private void ResetSpecificModuleParameters()
		{
			// A change of link format discards the cached labels, so the next GetLabel reloads
			// them from the new format's parameters.
			_ParametersLabelsLoaded = false;
			_ModuleParametersLoadedForCurrentInstance = false ;
			_ParameterLabels.Clear();
		}

		#endregion
	}
}
