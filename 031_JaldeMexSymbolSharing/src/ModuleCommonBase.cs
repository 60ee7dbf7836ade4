using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using JaldeMex.SymbolSharing.L5KFormat;
using JaldeMex.SymbolSharing.Logging;

namespace JaldeMex.SymbolSharing
{
	/// <summary>
	/// The common base class for Modules. 
	/// </summary>
	public abstract class ModuleCommonBase : IModuleExtension, IDisposable
	{
		/// <summary>
		/// Upper bound of the second accepted version range checked in OnValidateConnection;
		/// raising it widens which header versions validate as Valid.
		/// </summary>
		internal static int MaximumSupportedVersion = 36;

		/// <summary>
		/// Number of lines read from the file start while looking for the version header; blank
		/// lines use up this budget too.
		/// </summary>
		private const int _MaxNumberOfLineInHeader = 10;
		protected Dictionary<string, SymbolsGroup> _ExistingSymbolGroups;
		protected string _ModuleName;
		protected bool _EnsureUniqueSymbolNames;
		protected bool _EnsureUniqueDataTypeNames;
		protected string _Language;
		protected bool _FileOpenned;
		protected LinkFormat _AssociatedLinkFormat;
		protected SimpleFileConnection _ConnectionInfo;
		protected IInternalSymbolsLink _AssociatedLink;
		protected SymbolsContainerIdentifierList _ContainerInformation;
		protected SymbolList _ListOfSymbols;
		protected DataTypeList _ListOfDataTypes;
		protected Dictionary<string, SourceDataTypeElement> _DataTypesToProcess;
		protected bool _CreatesGroups;
		protected bool _StopReadOnError;
		protected ResolutionDrivenType _ResolutionDrivenType;
		protected bool _IsInUpdate;
		/// <summary>
		/// Dictionary of existing data types (DataTypeBase) in the link, indexed by the data type ID.
		/// </summary>
		protected Dictionary<string, ExistingDataType> _ExistingDataTypes;
		/// <summary>
		/// Dictionary of existing symbols in the link, indexed by the symbol full name.
		/// </summary>
		protected Dictionary<string, ExistingSymbolListItem> _ExistingSymbols;
		protected Dictionary<string, FutureSymbol> _FutureSymbols;
		private bool _ParametersLabelsLoaded;
		private bool _ModuleParametersLoadedForCurrentInstance;

		/// <summary>
		/// Abstract method to be overridden that will be called after a successfull file opening
		/// using the Connection File object passed to Subscribe.
		/// </summary>
		/// <param name="FromStream">A stream object that allow reading the file.</param>
		/// <param name="TheSourceDocument">An output object that
		/// represents the content of the file and is passed to most of module extension method.</param>
		/// <returns>A SubscribeResult enumeration member that identify successful or failure condition.</returns>
		protected abstract SubscribeResult OnOpenDocument(Stream FromStream, out object TheSourceDocument);

		/// <summary>
		/// Close the opened document (database).
		/// </summary>
		/// <remarks>On subclasses, close all previously allocated document specific resources.</remarks>
		protected abstract void OnClose();

		/// <summary>
		/// When the module is disposes. Dispose module specific stuff's.
		/// </summary>
		protected abstract void OnDispose();

		/// <summary>
		/// Called after the opening of the file or database to populate the LinkInformation container
		/// with valid data.
		/// </summary>
		/// <param name="SourceContent">The document object representing the data base.</param>
		/// <returns>A boolean which is "True" in case of success and "False" in case a of failure or if
		/// data represented by the object are corrupted.</returns>
		protected abstract bool OnFillLinkInformationInfoFromSource(object SourceContent);

		protected abstract bool UpdateLinkInformation(object TheSourceDocumant);

		protected abstract bool CollectSourceDataTypes(object SourceContent);

		protected abstract bool LoadSourceDataTypes(object SourceContent);

		protected abstract bool LoadSourceSymbols(object SourceContent);

		protected abstract bool CollectFutureSymbols(object TheSourceDocumant);

		protected abstract bool UpdateDataTypes(object SourceContent);

		protected abstract bool UpdateSymbols(object SourceContent);

		protected abstract bool OnPublish(Stream DestinationContent);

		private static SourceValidateConnectionStatus OnValidateConnection(System.IO.Stream FromStream, IConnectionTo TheConnection)
		{
			var res = SourceValidateConnectionStatus.ConnectionMismatch;
			res = SourceValidateConnectionStatus.ConnectionMismatch;
			var reader = new StreamReader(FromStream);
			// Disposing the reader also closes FromStream, so the caller's later Close in
			// ValidateSubscriberConnection acts on a stream that is already closed.
			using (reader)
			{
				bool lookForHeader = true;
				int countLine = 0;
				string line;

				while (lookForHeader && countLine < _MaxNumberOfLineInHeader)
				{
					countLine++;
					line = reader.ReadLine();
					if (line == null)
					{
						// End of stream: pushing the counter past the limit ends the loop while
						// lookForHeader stays true, so the result becomes ConnectionMismatch.
						countLine = _MaxNumberOfLineInHeader + 1;
						continue;
					}
					line = line.Trim();
					if (string.IsNullOrEmpty(line))
					{
						// try to find it on the Next line
						continue;
					}
					else
					{
						// The header is searched only within the first ten lines; blank lines
						// count toward that limit, and a missing header leaves the result as
						// ConnectionMismatch.
						var indexV = line.IndexOf("RSLogix 5000 v");
						if (indexV != -1)
						{
							// The first "v" in the trimmed line is used, so any text before the
							// marker that contains a lowercase "v" would move the cut point; the
							// marker itself is expected at the start of the line.
							indexV = line.IndexOf("v");
							line = line.Substring(indexV + 1).Trim();
							// The major version ends at the first comma or dot, e.g. "RSLogix 5000
							// v32.01" gives "32.01" and then 32. With neither character present,
							// dotPosition is -1 and Substring throws; the caller reports that as
							// ConnectionMismatch.
							var dotPosition = line.IndexOfAny(new[] { ',', '.' });
							var version = int.Parse(line.Substring(0, dotPosition));
							// Two accepted ranges: 13 to 21, and 28 up to MaximumSupportedVersion.
							// Versions 22 to 27 and anything above the maximum are Invalid rather
							// than a mismatch, because the file is recognised but not supported.
							if (version <= 21 && version >= 13)
							{
								res = SourceValidateConnectionStatus.Valid;
							}
							else if (version <= MaximumSupportedVersion && version >= 28)
							{
								res = SourceValidateConnectionStatus.Valid;
							}
							else
							{
								res = SourceValidateConnectionStatus.Invalid;
							}

							// found it we do not have to parse the document
							lookForHeader = false;
						}
					}
				}
				if (lookForHeader)
				{
					// did not find the header
					res = SourceValidateConnectionStatus.ConnectionMismatch;
				}
			}
			return res;
		}

		/// <summary>
		/// Creates a new connection object specific from that Module for source (Subscriber or Read) access
		/// thru a file connection. 
		/// </summary>
		/// <param name="WhishedAccess">Source or Publish  access.</param>
		/// <returns>An instance of IModuleConnectionTo object.</returns>
		public IConnectionTo CreatesNewConnection(SymbolsFormatAccess WhishedAccess)
		{
			IConnectionTo TheConnection = new L5KFormatFileConnection(WhishedAccess);
			return TheConnection;
		}


		/// <summary>
		/// Creates a new connection object specific from that Module based on another connection (usually
		/// created using the first overload).
		/// </summary>
		/// <param name="BasedOnThisConnection">The connection object that will be compared to module interface capabilities.</param>
		/// <returns>An instance of IModuleConnectionTo object.</returns>
		public IConnectionTo CreatesNewConnection(IConnectionTo BasedOnThisConnection)
		{
			// Only connections created by this module are accepted; parameters are copied by name,
			// so every parameter of the source must also exist on the new connection or the
			// indexer lookup fails.
			if (!(BasedOnThisConnection is L5KFormatFileConnection))
				throw new InvalidOperationException("Connection is not an XVMFileConnection ");

			var TheConnection = new L5KFormatFileConnection(BasedOnThisConnection.Direction);
			foreach (ConnectionParameter Parameter in BasedOnThisConnection.Parameters)
			{
				TheConnection.Parameters[Parameter.Name].Value = Parameter.Value;
			}
			return TheConnection;
		}

		private void ApplyConnectionParameters()
		{
		}

		/// <summary>
		/// Flattens the data type tree into _ExistingDataTypes keyed by ID. Groups are recursed
		/// into and not stored themselves; a duplicate ID anywhere in the tree makes Add throw.
		/// </summary>
		private void CollectExistingDataTypes(DataTypeList TheList, DataTypesGroup TheOwner)
		{
			foreach (DataTypeListItem TheItem in TheList)
			{
				var TheData = TheItem as DataTypeBase;
				if (TheData == null)
				{
					// group
					var Group = (DataTypesGroup)TheItem;
					CollectExistingDataTypes(Group.DataTypes, Group);
				}
				else
				{
					var key = TheItem.ID;
					var elem = new ExistingDataType();
					elem.TheDataType = TheData;
					_ExistingDataTypes.Add(key, elem);
				}
			}
		}

		/// <summary>
		/// Flattens the symbol tree into _ExistingSymbols keyed by full name; a duplicate full name
		/// makes Add throw.
		/// </summary>
		private void CollectExistingSymbols(SymbolList TheList, SymbolsGroup TheOwner)
		{
			// possibly add pre-load of groups
			if (_ExistingSymbolGroups == null)
			{
				_ExistingSymbolGroups = new Dictionary<string, SymbolsGroup>();
			}
			else if (TheOwner == null)
			{
				_ExistingSymbolGroups.Clear();
			}
			foreach (SymbolsListItem TheItem in TheList)
			{
				var Symbol = TheItem as Symbol;
				if (Symbol == null)
				{
					// group
					var Group = (SymbolsGroup)TheItem;
					CollectExistingSymbols(Group.Symbols, Group);
					// The group is registered after its children have been recursed.
					_ExistingSymbolGroups.Add(Group.ID, Group);
				}
				else
				{
					var key = TheItem.FullName;
					var elem = new ExistingSymbolListItem();
					elem.TheSymbol = Symbol;
					_ExistingSymbols.Add(key, elem);
				}
			}
		}

		/// <summary>
		/// Closes the opened Document.
		/// </summary>
		/// <param name="SourceContent">The document object representing the data base.</param>
		/// <param name="ProcessResult">The process result.</param>
		protected void OnCloseDocument(object SourceContent, SubscribeResult ProcessResult)
		{
			// The source document is cast back to L5KFile at run time; a document of another type
			// throws here, inside the callers' finally blocks.
			L5KFile SourceFile = (dynamic)SourceContent;
			if (SourceFile != null)
			{
				SourceFile.Dispose();
				SourceFile = null;
			}
		}

		protected bool _NeedAllIntermediateVersions = true;
		protected ParameterLabels _ParameterLabels = new ParameterLabels();
		/// <summary>
		/// A simple constructor
		/// </summary>
		public ModuleCommonBase()
		{
			// initialization is done by Associated link
			_ContainerInformation = new SymbolsContainerIdentifierList();

			// set default language
			_Language = System.Globalization.CultureInfo.CurrentUICulture.Name;
		}

		/// <summary>
		/// Gets or Sets the AssociatedLink value
		/// </summary>
		public IInternalSymbolsLink AssociatedLink
		{
			get { return _AssociatedLink; }
			set
			{
				_AssociatedLink = value;
				// The uniqueness flags are pushed to the link only when it is assigned, so
				// changing the fields afterwards does not reach an already assigned link.
				if (_AssociatedLink != null)
				{
					// initialize link with flags
					_AssociatedLink.EnsureUniqueSymbolNames = _EnsureUniqueSymbolNames;
					_AssociatedLink.EnsureUniqueDataTypeNames = _EnsureUniqueDataTypeNames;
				}
			}
		}

		/// <summary>
		/// Gets or Sets the ConnectionInfo value
		/// </summary>
		public IConnectionTo ConnectionInfo
		{
			get { return _ConnectionInfo; }
			set
			{
				// Assigning null detaches the validation handlers before the connection is
				// dropped, so the old connection no longer calls into this module.
				if (value == null)
				{
					// clear old connection object
					if (_ConnectionInfo != null)
					{
						_ConnectionInfo.OnSubscribingValidateQuery -= ValidateSubscriberConnection;
						_ConnectionInfo.OnPublishingValidateQuery -= ValidatePublisherConnection;
					}
					_ConnectionInfo = null;
					return;
				}
				var ConnectionObject = value as SimpleFileConnection;

				// Handlers are removed from the previous connection before new ones are attached,
				// so a connection never holds two subscriptions from this module.
				if (ConnectionObject != null)
				{
					// clear old connection object
					if (_ConnectionInfo != null)
					{
						_ConnectionInfo.OnSubscribingValidateQuery -= ValidateSubscriberConnection;
						_ConnectionInfo.OnPublishingValidateQuery -= ValidatePublisherConnection;
					}
					_ConnectionInfo = ConnectionObject;
					_ConnectionInfo.OnSubscribingValidateQuery += ValidateSubscriberConnection;
					_ConnectionInfo.OnPublishingValidateQuery += ValidatePublisherConnection;
				}
				else
				{
					// A connection that is not a SimpleFileConnection is rejected by raising an
					// error, and the current connection is kept.
					RaiseError(ErrorCodes.InvalidConnectionType, "Invalid connection object");
				}
			}
		}


		/// <summary>
		/// Gets the AssociatedLinkFormat if a link exist and is opened for this extension. null otherwise
		/// </summary>
		public LinkFormat AssociatedLinkFormat
		{
			get { return _AssociatedLinkFormat; }
		}


		/// <summary>
		/// Gets or sets the symbol container in the source database (document) that * should be mirrored in the symbol tree of the destination * tool.
		/// </summary>
		public SymbolsContainerIdentifier SourceSymbolContainer { get; set; }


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
			get { return _NeedAllIntermediateVersions; }
		}

		public bool IsOnlyDynamicUpdate
		{
			get { return false; }
		}

		/// <summary>
		/// The containing object (either the Application object or the LinkCreator object
		/// that hold this extension. Implements IDisposable.
		/// </summary>
		public void Dispose()
		{
			// allow overload to do any memory cleaning.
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
				_ConnectionInfo.Dispose();
			}
			_ConnectionInfo = null;
			_AssociatedLinkFormat = null;
			_AssociatedLink = null;
			// _ParameterLabels is not recreated, so the module cannot be used after Dispose.
			_ParameterLabels.Dispose();
		}

		/// <summary>
		/// Initialize the Module Extension. Must be called by the containing objects.
		/// </summary>
		public void Initialize(LinkFormat WithAssociatedLinkFormat)
		{
			// if we changed the associated link format re-load module parameters.
			if (_AssociatedLinkFormat != WithAssociatedLinkFormat)
			{
				_AssociatedLinkFormat = WithAssociatedLinkFormat;
				// take care of module specific parameters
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
		/// Gets the list of well-known containers that can be mirrored by expert software.
		/// </summary>
		/// <returns>The list of well-known containers.</returns>
		public SymbolsContainerIdentifierList GetSymbolsContainerInformation()
		{
			// Containers are collected only while no file is open, so an open file's container
			// list is not rebuilt.
			if (!_FileOpenned)
				OnCollectSymbolsContainer();

			return _ContainerInformation;
		}

		/// <summary>
		/// Closes the opened connection (the file)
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


		/// <summary>
		/// Suspends generation of events.
		/// </summary>
		public void SuspendEvents()
		{
			// do nothing
		}


		/// <summary>
		/// Restore generation of events.
		/// </summary>
		public void ResumeEvents()
		{
			// do nothing
		}

		/// <summary>
		/// Initializes the Data Exchange Link and reads the source document.
		/// </summary>
		/// <returns>A member of the SubscribeResult enumeration.</returns>
		public SubscribeResult Read()
		{
			// do a first check
			if (!Assembly.GetCallingAssembly().GetName().GetPublicKey().SequenceEqual(ModuleSign.ExpectedSignatureKey))
			{
				return SubscribeResult.Aborted;
			}
			return ReadContent();
		}

		/// <summary>
		/// What Read does once its caller is accepted.
		/// </summary>
		internal SubscribeResult ReadContent()
		{

			SubscribeResult Result = SubscribeResult.Aborted;

			// PTS 248
			GetModuleSettings();

			// open file
			object TheSourceDocument;
			Result = OpenDocument(out TheSourceDocument, _ConnectionInfo.IdentifierName);

			// When opening fails, the document is null and nothing needs closing, so the method
			// returns before the try block.
			if (Result != SubscribeResult.Success)
				return Result;

			bool Ok = true;
			//
			try
			{
				//
				_StopReadOnError = false;

				// Created before the steps run because the derived collect and load steps fill it;
				// the finally block clears it and drops it again.
				_DataTypesToProcess = new Dictionary<string, SourceDataTypeElement>();
				// take care of defined parameters
				Ok &= OnFillLinkInformationInfoFromSource(TheSourceDocument);
				// collect main source Data Types
				Ok &= CollectSourceDataTypes(TheSourceDocument);
				// load the types
				Ok &= LoadSourceDataTypes(TheSourceDocument);
				// collect symbols that need to be loaded
				Ok &= CollectSourceSymbolsToBeLoaded(TheSourceDocument);
				// Load Symbols
				Ok &= LoadSourceSymbols(TheSourceDocument);

				Result = Ok ? SubscribeResult.Success : SubscribeResult.Aborted;
			}
			catch (UserCodeException Exception)
			{
				string ErrorMessage = $"{_ModuleName}Exception in Application : Read not completed -{Exception.Message}";
				LogHelper.Error(ErrorMessage, Exception);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MappingFailed, ErrorMessage);
				RaiseError(ErrorCodes.CoreError, ErrorMessage);
				throw;
			}
			catch (DllNotFoundException Exception)
			{
				// this is an older version that we need to update.
				string ErrorMessage = _ModuleName + " Dll load error / not found : " + Exception.Message;
				LogHelper.Error(ErrorMessage, Exception);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorMessage);
				RaiseError(ErrorCodes.CoreError, ErrorMessage);
				// mark core error
				Result = SubscribeResult.Failed;
			}
			catch (Exception Exception)
			{
				// Exceptions thrown from assemblies other than this format, mscorlib or the engine
				// are treated as caller code and rethrown wrapped, so the finally block still
				// closes the document.
				if (!IsInternalException(Exception) && !IsEngineException(Exception))
				{
					throw new UserCodeException(Exception);
				}

				string ErrorMessage = _ModuleName + " Format : invalid data";
				LogHelper.Error(ErrorMessage, Exception);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorMessage);
				// OnError is invoked directly, so the call throws when no handler is subscribed.
				OnError(this, ErrorCodes.InvalidFile, ErrorMessage);
				// mark error
				Result = SubscribeResult.Failed;
			}
			finally
			{
				// free memory

				_DataTypesToProcess.Clear();
				_DataTypesToProcess = null;
				OnCloseDocument(TheSourceDocument, Result);
				TheSourceDocument = null;
			}

			return Result;
		}

		/// <summary>
		/// Order the implementation to Publish to the associated link.
		/// </summary>
		/// <returns>Enumerated value that tells the reason of failure or success.</returns>
		public PublishResult Publish()
		{
			return Publish(_AssociatedLinkFormat, _AssociatedLink.Connection);
		}

		/// <summary>
		/// Order the implementation to Publish to the associated link.
		/// </summary>
		/// <returns>Enumerated value that tells the reason of failure or success.</returns>
		public PublishResult Publish(IConnectionTo WithConnection)
		{
			return Publish(_AssociatedLinkFormat, WithConnection);
		}

		/// <summary>
		/// Order the implementation to write the current Link with the specified Link format.
		/// </summary>
		/// <param name="WithLinkFormat">The Link format used to create the Link</param>
		/// <returns>object describing the result of the destination created</returns>
		public PublishResult Publish(LinkFormat WithLinkFormat, IConnectionTo WithConnection)
		{
			// do a first check
			if (!Assembly.GetCallingAssembly().GetName().GetPublicKey().SequenceEqual(ModuleSign.ExpectedSignatureKey))
			{
				return PublishResult.WriteError;
			}
			return PublishContent(WithLinkFormat, WithConnection);
		}

		/// <summary>
		/// What Publish does once its caller is accepted.
		/// </summary>
		internal PublishResult PublishContent(LinkFormat WithLinkFormat, IConnectionTo WithConnection)
		{

			var Result = false;

			var Connection = WithConnection as SimpleFileConnection;
			if (Connection == null)
			{
				var ErrorMessage = "Bad Connection for " + WithConnection.IdentifierName;
				LogHelper.Error(ErrorMessage);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidDestinationConnection, ErrorMessage);
				OnError(this, ErrorCodes.InvalidConnectionType, ErrorMessage);

				return PublishResult.WriteError;
			}

			Stream FileStream = null;
			try
			{
				// Truncate is used for an existing file and Create for a new one; either way the
				// destination is rewritten from empty.
				var theFileMode = FileMode.Create;
				if (File.Exists(Connection.IdentifierName))
				{
					theFileMode = FileMode.Truncate;
				}
				// FileShare.None keeps other processes from reading or writing the file while it
				// is being published.
				FileStream = new FileStream(Connection.IdentifierName, theFileMode, FileAccess.Write, FileShare.None);

				GetModuleSettings();
				Result = OnPublish(FileStream);
				if (Result)
				{
					// mark associated link as Published
					_AssociatedLink.ResetAllModifiedFlag();
				}
			}
			catch (IOException ioException)
			{
				var ErrorMessage = "IO Error in the Publish process";
				LogHelper.Error(ErrorMessage, ioException);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidDestinationConnection, ErrorMessage);
				OnError(this, ErrorCodes.CannotWriteFile, ErrorMessage);
				Connection.ConnectionError();
			}
			catch (UnauthorizedAccessException accessDeniedException)
			{
				Connection.SourceAccessDenied();
				var ErrorMessage = "Access denied while Publishing for " + Connection.IdentifierName;
				LogHelper.Error(ErrorMessage, accessDeniedException);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidDestinationConnection, ErrorMessage);
				OnError(this, ErrorCodes.CannotWriteFile, ErrorMessage);
			}
			catch (NotSupportedException notSupportedException)
			{
				Connection.SourceAccessDenied();
				var ErrorMessage = "Bad Connection / Invalid path for Publishing " + Connection.IdentifierName;
				LogHelper.Error(ErrorMessage, notSupportedException);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidDestinationConnection, ErrorMessage);
				OnError(this, ErrorCodes.CannotWriteFile, ErrorMessage);
			}
			catch (UserCodeException)
			{
				RaiseError(ErrorCodes.CoreError, "Exception in Application : Publish not completed");
				throw;
			}
			catch (Exception exception)
			{
				if (!IsInternalException(exception) && !IsEngineException(exception)) {
					throw new UserCodeException(exception);
				}

				var ErrorMessage = "Error in the Publish process for " + Connection.IdentifierName;
				LogHelper.Error(ErrorMessage, exception);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidDestinationConnection, ErrorMessage);
				OnError(this, ErrorCodes.CannotWriteFile, ErrorMessage);
				Connection.ConnectionError();
			}
			finally
			{
				if (FileStream != null)
				{
					FileStream.Close();
				}
			}
			return Result ? PublishResult.Success : PublishResult.WriteError;
		}

		/// <summary>
		/// Gets the label for standard "Interuptable"
		/// </summary>
		internal string GetLabel(string ParameterName)
		{
			// Labels are loaded on first request and stay cached until
			// ResetSpecificModuleParameters runs.
			if (!_ParametersLabelsLoaded)
			{
				GetSpecificConnectionParameterSettings();
			}
			return _ParameterLabels.GetLabel(ParameterName, System.Globalization.CultureInfo.CurrentUICulture.Name);
		}

		/// <summary>
		/// Reads the format's parameter XML once per loaded format; labels for every language are
		/// stored, and the current UI culture is chosen only at lookup time.
		/// </summary>
		internal virtual void GetSpecificConnectionParameterSettings()
		{
			var xmldoc = new XmlDocument();
			xmldoc.InnerXml = _AssociatedLinkFormat.ModuleParameters;

			if (!_ModuleParametersLoadedForCurrentInstance)
			{
				// get generic parameter before calling overload to allow overload to overwrite default
				var ParametersLabels = xmldoc.DocumentElement.SelectSingleNode("Parameters/ParameterLocalization");
				if (ParametersLabels != null)
				{
					foreach (XmlNode Parameter in ParametersLabels.SelectNodes("Parameter"))
					{
						// A Parameter node without a Name attribute, or a Language node without
						// Code, throws a NullReferenceException here.
						var ParameterName = Parameter.Attributes["Name"].Value;

						foreach (XmlNode  LanguageInfo in Parameter.SelectNodes("Language"))
						{
							_ParameterLabels.SetLabel(ParameterName, LanguageInfo.Attributes["Code"].Value, LanguageInfo.InnerXml);
						}
					}
				}
			
			// take care of derived class
				_ParametersLabelsLoaded = true;
				OnGetSpecificModulesettings(xmldoc);
				_ModuleParametersLoadedForCurrentInstance = true;
			}
		}


		/// <summary>
		/// Clearing both flags and the labels makes the next GetLabel reload everything for the
		/// newly associated format.
		/// </summary>
		private void ResetSpecificModuleParameters()
		{
			_ParametersLabelsLoaded = false;
			_ModuleParametersLoadedForCurrentInstance = false;
			_ParameterLabels.Clear();
		}

		/// <summary>
		/// Initializes the Data Exchange Link and reads the source document.
		/// </summary>
		/// <returns>A member of the SubscribeResult enumeration.</returns>
		public SubscribeResult Update()
		{
			// do a first check
			if (!Assembly.GetCallingAssembly().GetName().GetPublicKey().SequenceEqual(ModuleSign.ExpectedSignatureKey))
			{
				return SubscribeResult.Aborted;
			}

			var Result = SubscribeResult.Aborted;
			object TheSourceDocument = null;

			// PTS 248
			GetModuleSettings();

			var OpenResult = SubscribeResult.Aborted;

			// open file
			OpenResult = OpenDocument(out TheSourceDocument, _ConnectionInfo.IdentifierName);
			if (OpenResult != SubscribeResult.Success)
			{
				return OpenResult;
			}

			try
			{
				if (UpdateContent(TheSourceDocument))
				{
					// A false result from UpdateContent leaves Result as Aborted, while the
					// document is still closed in the finally block.
					Result = SubscribeResult.Success;
				}
			}
			catch (UserCodeException)
			{
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MappingFailed, "Exception in Application : Update not completed");
				RaiseError(ErrorCodes.CoreError, "Exception in Application : Update not completed");
				throw;
			}
			catch (Exception exception)
			{
				if (!IsInternalException(exception) && !IsEngineException(exception))
				{
					// came from user code
					throw new UserCodeException(exception);
				}

				var ErrorMessage = _ModuleName + " Format : invalid data";
				LogHelper.Error(ErrorMessage, exception);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorMessage);
				OnError(this, ErrorCodes.InvalidFile, ErrorMessage);
				// mark error
				Result = SubscribeResult.Aborted;
			}
			finally
			{
				OnCloseDocument(TheSourceDocument, Result);
				TheSourceDocument = null;
			}
			return Result;
		}

		/// <summary>
		/// Initializes the Data Exchange Link and reads the source document.
		/// </summary>
		/// <returns>True when update occured.</returns>
		public bool UpdateWithCachedFile(string FileName)
		{
			var Result = false;
			var InternalResult = SubscribeResult.Aborted;

			// PTS 248
			GetModuleSettings();

			object TheSourceDocument;
			if (OpenDocument(out TheSourceDocument, FileName) != SubscribeResult.Success)
				return false;
			try
			{
				// mark connection has validated
				_ConnectionInfo.ConnectionEstablished();
				Result = UpdateContent(TheSourceDocument);
				InternalResult = SubscribeResult.Success;
			}
			catch (UserCodeException)
			{
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MappingFailed, "Exception in Application : Update not completed");
				RaiseError(ErrorCodes.CoreError, "Exception in Application : Update not completed");
				throw;
			}
			catch (Exception exception)
			{
				if (!IsInternalException(exception) && !IsEngineException(exception))
				{
					throw new UserCodeException(exception);
				}

				var ErrorMessage = _ModuleName + " Format : invalid data";
				LogHelper.Error(ErrorMessage, exception);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorMessage);
				OnError(this, ErrorCodes.InvalidFile, ErrorMessage);
				// mark error
				Result = false;
			}
			finally
			{
				OnCloseDocument(TheSourceDocument, InternalResult);
				TheSourceDocument = null;
			}
			return Result;
		}

		/// <summary>
		/// Event raised by the module to indicate that the content of the Data Link is not up to date
		/// with the read source.
		/// </summary>
		public event ModuleStateEventHandler OnSourceModified;

		/// <summary>
		/// Event raised by a module to request the container that it can support edit and write operation
		/// </summary>
		public event ModuleWriteModeOnLinkHandler OnRequestWriteAccess;

		/// <summary>
		/// Event raised by the module when it has been initialized or has read the source link from
		/// persistent storage.
		/// </summary>
		public event LinkSateFromModuleHandler OnRequestStateSetFromModule;

		/// <summary>
		/// Event raised by the module to indicate that an error occurred.
		/// </summary>
		public event ModuleErrorHandler OnError;

		/// <summary>
		/// Event raised when a module detect that some version of the document seems consistent for that interface but referes to another file. 
		/// </summary>
		public event QueryLinkCreationEventHander OnRequestVirtualLinkCreation;

		#region protected methods
		protected void ManageReadInteruptedOnReadError(string ErrorMessage, ErrorCodes TheErrorCode, DataExchangeErrorCode TheErrorInformation)
		{
			LogHelper.Error(_ConnectionInfo.IdentifierName + "->" + ErrorMessage);
			_AssociatedLink.AddDataErrorInfo(TheErrorInformation, ErrorMessage);
			RaiseError(TheErrorCode, ErrorMessage);
		}

		/// <summary>
		/// The exception counts as internal when it was thrown in mscorlib, in a dynamic module, in
		/// this assembly, or in an assembly the format claims. TargetSite is null for some
		/// exceptions, and the method then throws.
		/// </summary>
		protected bool IsInternalException(Exception TheException)
		{
			var res = false;
			var theStrModule = TheException.TargetSite.Module.Name;
			var myModule = Assembly.GetExecutingAssembly().ManifestModule.Name;
			if (_AssociatedLinkFormat != null)
			{
				res = _AssociatedLinkFormat.IsAssemblyIsThisFormat(theStrModule);
			}
			return theStrModule == typeof(object).Module.Name ||
									theStrModule == "<In Memory Module>" ||
									theStrModule == myModule ||
									res;
		}

		protected bool IsEngineException(Exception TheException)
		{
			return TheException.TargetSite.Module.Name == typeof(SymbolsSharingManager).Module.Name;
		}

		/// <summary>
		/// Raise a module error.
		/// </summary>
		/// <param name="TheError">A source document access error enumerator</param>
		/// <param name="Info">Some human readable information</param>
		protected void RaiseError(ErrorCodes TheError, string Info)
		{
			OnError(this, TheError, Info);
		}

		/// <summary>
		/// Method to be overridden to populate the list of supported containers
		/// </summary>
		/// <remarks>
		/// Derived classes may implement this method to add <see cref="SymbolsContainerIdentifier"/>
		/// to the list <see cref="_ContainerInformation"/>.
		/// </remarks>
		protected virtual void OnCollectSymbolsContainer()
		{
		}

		/// <summary>
		/// Method called right after the basic settings folder has been parsed to allow module specific install settings 
		/// </summary>
		protected virtual void OnGetSpecificModulesettings(XmlDocument TheSettings)
		{
		}

		/// <summary>
		/// Called when the update processus end the validate that the update was done correctly. 
		/// </summary>
		/// <param name="UpdateCompletedSuccessfully">Tell if the update proccess ended in error. </param>
		protected virtual void WhenUpdateCompleted(bool UpdateCompletedSuccessfully)
		{
		}

		/// <remarks>
		/// Clients should overwrites this method to collect name of symbols
		/// which are going to be mirrored from the source connection.
		/// Clients may override the method <see cref="LoadSourceSymbols"/> 
		/// to allow safe or efficient execution.
		/// </remarks>
		protected virtual bool CollectSourceSymbolsToBeLoaded(object SourceContent)
		{
			return true;
		}

		/// <remarks>
		/// This method is called during an update after all remaining symbols have been
		/// cleaned. Client can override this method to complete the update.
		/// </remarks>
		protected virtual bool AfterCleaningSymbols()
		{
			return true;
		}


		/// <summary>
		/// Raised when the subscriber connection has to be validated.
		/// </summary>
		/// <param name="TheConnection">The connection object that triggered the event.</param>
		/// <returns>A SourceValidateConnectionStatus enum member that tells if the file is valid for this module.</returns>
		private SourceValidateConnectionStatus ValidateSubscriberConnection(IModuleConnectionTo TheConnection)
		{
			// check if it is a file connection 
			var Result = SourceValidateConnectionStatus.Unknown;
			var TheSimpleFileConnection = TheConnection as SimpleFileConnection;
			if (TheSimpleFileConnection == null)
			{
				var ErrorMessage = "The IConnectionTo is not Valid for this operation Expected SimpleFileConnection implementation but request is for ";
				ErrorMessage += TheConnection == null ? "null IConnectionTo" : TheConnection.GetType().ToString();
				LogHelper.Error(ErrorMessage);
				RaiseError(ErrorCodes.InvalidConnectionType, ErrorMessage);
				throw new InvalidOperationException(ErrorMessage);
			}

			// The direction is checked before anything is read, so a publisher connection never
			// reaches header validation.
			if (TheSimpleFileConnection.Direction != SymbolsFormatAccess.Source)
			{
				throw new InvalidOperationException("Trying to Subscribe on a Publisher Connection");
			}
			if (TheSimpleFileConnection != null && TheSimpleFileConnection.Exist())
			{
				Stream FileStream = null;
				try
				{
					// FileShare.ReadWrite lets the file be validated while another program holds
					// it open for writing.
					FileStream = new FileStream(TheSimpleFileConnection.IdentifierName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					Result = OnValidateConnection(FileStream, TheConnection);
				}
				catch (System.Security.SecurityException)
				{
					Result = SourceValidateConnectionStatus.AccessDenied;
				}
				catch (IOException)
				{
					// An IOException while opening is reported as Busy, on the assumption that the
					// file is locked.
					Result = SourceValidateConnectionStatus.Busy;
				}
				catch (NullReferenceException e)
				{
					Result = SourceValidateConnectionStatus.ConnectionMismatch;
					RaiseError(ErrorCodes.InvalidConnectionType, e.Message);
				}
				catch (ConnectionException e)
				{
					Result = SourceValidateConnectionStatus.ConnectionMismatch;
					RaiseError(ErrorCodes.InvalidConnectionType, e.Message);
				}
				catch (Exception e)
				{
					Result = SourceValidateConnectionStatus.ConnectionMismatch;
					RaiseError(ErrorCodes.CoreError, e.Message);
				}
				finally
				{
					if (FileStream != null)
					{
						FileStream.Close();
					}
				}
			}
			return Result;
		}

		private SourceValidateConnectionStatus ValidatePublisherConnection(IModuleConnectionTo TheConnection)
		{
			var Connection = TheConnection as SimpleFileConnection;
			var res = SourceValidateConnectionStatus.Invalid;
			// Connection is dereferenced before the null check below, so a connection of another
			// type throws a NullReferenceException here instead of returning Invalid.
			if (Connection.Direction != SymbolsFormatAccess.Publisher)
			{
				throw new InvalidOperationException("Trying to Publish on a Subscriber Connection");
			}
			if (Connection != null)
			{
				try
				{
					var FileName = System.IO.Path.GetFileName(Connection.IdentifierName);
					var PathExist = System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(Connection.IdentifierName));
					if (PathExist)
					{
						if (System.IO.File.Exists(Connection.IdentifierName))
						{
							var attr = System.IO.File.GetAttributes(Connection.IdentifierName);
							// The attributes are tested as flags, so a file with ReadOnly or
							// Directory set is rejected whatever other attributes it has.
							if ((attr & (FileAttributes.Directory | FileAttributes.ReadOnly)) == 0)
							{
								res = SourceValidateConnectionStatus.Valid;
							}
						}
						else
						{
							// ok
							res = SourceValidateConnectionStatus.Valid;
						}
					}
				}
				catch (System.Security.SecurityException)
				{
					res = SourceValidateConnectionStatus.AccessDenied;
				}
				catch (IOException)
				{
					res = SourceValidateConnectionStatus.Busy;
				}
				catch (Exception)
				{
					res = SourceValidateConnectionStatus.ConnectionMismatch;
				}
			}
			return res;
		}


		private SubscribeResult OpenDocument(out object TheDoc, string FileName)
		{
			var Result = SubscribeResult.Aborted;
			TheDoc = null;
			// A missing file is reported as access denied and returns Aborted with no error event
			// raised.
			if (!_ConnectionInfo.Exist())
			{
				_ConnectionInfo.SourceAccessDenied();
				return SubscribeResult.Aborted;
			}
			// The write time is stored before the read, so it is set even when the open then
			// fails.
			_AssociatedLink.SourceFileDate = File.GetLastWriteTime(FileName);
			Stream FileStream = null;
			try
			{
				FileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				Result = OnOpenDocument(FileStream, out TheDoc);
			}
			catch (IOException ioException)
			{
				var ErrorMessage = "IO error wile reading the file";
				LogHelper.Error(ErrorMessage + " " + FileName, ioException);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidDestinationConnection, ErrorMessage);
				OnError(this, ErrorCodes.InvalidFile, ErrorMessage);
				_ConnectionInfo.ConnectionError();
			}
			catch (UnauthorizedAccessException accessDeniedException)
			{
				_ConnectionInfo.SourceAccessDenied();
				var ErrorMessage = "Access denied while reading the file";
				LogHelper.Error(ErrorMessage + " " + FileName, accessDeniedException);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidDestinationConnection, ErrorMessage);
				OnError(this, ErrorCodes.InvalidFile, ErrorMessage + " " + FileName);
			}
			catch (NotSupportedException notSupportedException)
			{
				var ErrorMessage = "Bad Connection / Invalid path";
				LogHelper.Error(ErrorMessage + " for " + FileName, notSupportedException);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidDestinationConnection, ErrorMessage);
				OnError(this, ErrorCodes.InvalidFile, ErrorMessage + " for " + FileName);
				_ConnectionInfo.ConnectionError();
			}
			catch (Exception)
			{
				var ErrorMessage = "Could not correctly load the file";
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorMessage);
				OnError(this, ErrorCodes.InvalidFile, ErrorMessage);
				_ConnectionInfo.ConnectionError();
			}
			finally
			{
				if (FileStream != null)
				{
					FileStream.Close();
					FileStream.Dispose();
				}
			}
			return Result;
		}

		private void GetModuleSettings()
		{
			var xmldoc = new XmlDocument();
			// _AssociatedLinkFormat must be set through Initialize before this is called, or this
			// line throws.
			xmldoc.InnerXml = _AssociatedLinkFormat.ModuleParameters;

			// get generic parameter

			// extract parameter from document
			XmlNode CreatesGroupsInfo = xmldoc.DocumentElement["CreatesGroups"];
			if (CreatesGroupsInfo != null)
			{
				var GroupsInfo = CreatesGroupsInfo.Attributes["Value"];
				if (GroupsInfo != null)
				{
					_CreatesGroups = (GroupsInfo.Value == "true");
				}
			}

			XmlNode ChangeResolutionInfo = xmldoc.DocumentElement["ChangeResolution"];
			if (ChangeResolutionInfo != null)
			{
				var DriveInfo = ChangeResolutionInfo.Attributes["Mode"];
				// Any Mode value other than the three known ones leaves the previous resolution
				// type unchanged; a ChangeResolution node without a Mode attribute throws here.
				if (DriveInfo.Value == "SymbolNameDriven")
				{
					_ResolutionDrivenType = ResolutionDrivenType.NameDriven;
				}

				if (DriveInfo.Value == "SymbolAddressDriven")
				{
					_ResolutionDrivenType = ResolutionDrivenType.AddressDriven;
				}

				if (DriveInfo.Value == "SymbolIDDriven")
				{
					_ResolutionDrivenType = ResolutionDrivenType.IdDriven;
				}
			}
			else
			{
				// An absent ChangeResolution node always resets the type to NotSupported.
				_ResolutionDrivenType = ResolutionDrivenType.NotSupported;
			}

			// take care of derived class
			OnGetSpecificModulesettings(xmldoc);
		}

		private bool UpdateContent(object TheSourceDocument)
		{
			// Ok stays false when any collect or update step fails, so a partial update is
			// reported as unsuccessful.
			var Ok = false;

			_IsInUpdate = true;
			_StopReadOnError = false;

			// initiatlize
			_ExistingDataTypes = new Dictionary<string, ExistingDataType>();
			_DataTypesToProcess = new Dictionary<string, SourceDataTypeElement>();
			_ExistingSymbols = new Dictionary<string, ExistingSymbolListItem>();
			_FutureSymbols = new Dictionary<string, FutureSymbol>();

			ApplyConnectionParameters();
			// collect existing on DataLink
			CollectExistingDataTypes(_ListOfDataTypes, null);
			CollectExistingSymbols(_ListOfSymbols, null);
			//
			try
			{
				// The result is ignored, so a failure to update the link information does not stop
				// the update of data types and symbols.
				UpdateLinkInformation(TheSourceDocument);
				// collect main source Data Types

				if (CollectSourceDataTypes(TheSourceDocument))
				{
					if (UpdateDataTypes(TheSourceDocument))
					{
						if (CollectFutureSymbols(TheSourceDocument))
						{
							Ok = UpdateSymbols(TheSourceDocument);
							// Symbols are cleaned before data types, so unmatched symbols are
							// disposed while the data types they may reference still exist.
							CleanRemainingSymbols();
							Ok &= AfterCleaningSymbols();
							// Data types are cleaned only once the data types were updated and
							// the symbols collected; any type not marked as updated is disposed.
							CleanRemainingDataTypes();
						}
					}
				}
			}
			catch (UserCodeException)
			{
				RaiseError(ErrorCodes.CoreError, "Exception in Application : Update not completed");
				throw;
			}
			catch (DllNotFoundException Exception)
			{
				// this is an older version that we need to update.
				string ErrorMessage = _ModuleName + " Dll load error / not found : " + Exception.Message;
				LogHelper.Error(ErrorMessage, Exception);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorMessage);
				RaiseError(ErrorCodes.CoreError, ErrorMessage);
				// mark core error
			}
			catch (Exception exception)
			{
				if (!IsInternalException(exception) && !IsEngineException(exception))
				{
					// did not came from a module
					throw new UserCodeException(exception);
				}

				// Details are added only when no data error was recorded yet, so an error already
				// reported by a derived step is not duplicated.
				if ((((List<DataExchangeError>)_AssociatedLink.DataErrors).Count == 0))
				{
					var ErrorMessage = "Update Exception :" + exception.Message;
					LogHelper.Error(ErrorMessage + " at " + exception.StackTrace, exception);
					_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.WriteError, ErrorMessage + " " + exception.Source);
					RaiseError(ErrorCodes.Unknown, ErrorMessage);
				}
			}
			finally
			{
				// The working dictionaries are dropped on every path, and WhenUpdateCompleted
				// always runs last with the final Ok.
				_IsInUpdate = false;
				_FutureSymbols.Clear();
				_FutureSymbols = null;
				_ExistingSymbols.Clear();
				_ExistingSymbols = null;

				_DataTypesToProcess.Clear();
				_DataTypesToProcess = null;

				_ExistingDataTypes.Clear();
				_ExistingDataTypes = null;
				// let overload have a chance to finalize
				WhenUpdateCompleted(Ok);
			}
			return Ok;
		}

		/// <summary>
		/// Disposes every existing data type that the update did not mark, which removes types
		/// missing from the new file.
		/// </summary>
		private void CleanRemainingDataTypes()
		{
			foreach (var ExistingDataType in _ExistingDataTypes.Values)
			{
				if (!ExistingDataType.HasBeenUpdated)
				{
					// this data type has to be removed
					ExistingDataType.TheDataType.Dispose();
				}
			}
		}

		/// <summary>
		/// Disposes every existing symbol that the update did not mark, which removes symbols
		/// missing from the new file.
		/// </summary>
		private void CleanRemainingSymbols()
		{
			foreach (var ExistingSymbol in _ExistingSymbols.Values)
			{
				if (!ExistingSymbol.HasBeenUpdated)
				{
					// this symbol has to be removed
					ExistingSymbol.TheSymbol.Dispose();
				}
			}
		}

		/// <summary>
		/// Chosen from the ChangeResolution Mode setting; NotSupported applies when the setting is
		/// absent.
		/// </summary>
		protected enum ResolutionDrivenType
		{
			NotSupported,
			IdDriven,
			NameDriven,
			AddressDriven
		}
		#endregion
	}
}
