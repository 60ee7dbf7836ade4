/*
 * Reads a symbol source file into the associated link, updates the link's existing symbols and
 * data types from that file, and publishes the link back to a file. The format-specific parsing
 * and writing are left to abstract hooks in subclasses. Read, Update and Publish first compare the
 * calling assembly's public key with an expected key, then pass control to internal methods. Those
 * methods open the file, call the hooks in a fixed order and turn exceptions into error events,
 * data-error entries on the link and result codes. Module settings come from the link format's
 * ModuleParameters XML and are read again before every operation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using JaldeMex.SymbolSharing.SUSJSON;

// The SUSJSON module's copy of the common module base of the CSV format module (043): each format module carries its
// own copy, bound to its own connection class.

namespace JaldeMex .SymbolSharing 
{
  /// <summary>
  /// Initialize, ConnectionInfo and AssociatedLink must all be set before reading, updating or
  /// publishing, because those paths use the format, the connection and the link without null
  /// checks.
  /// </summary>
  public abstract class ModuleCommonBase
		: IModuleExtension
		, IDisposable
	{
		/// <summary>
		/// This is a public field with no reader in this class; subclasses or callers decide what
		/// it means.
		/// </summary>
		public bool SupportFileCharEncondingParameter = false;
		/// <summary>
		/// This value is exposed unchanged through NeedAllIntermediateSourceFiles and stays true
		/// unless a subclass changes it.
		/// </summary>
		protected bool _NeedAllIntermediateVersions = true;
		protected string _ModuleName;
		/// <summary>
		/// This flag and the next one are copied onto the link only when AssociatedLink is
		/// assigned, so changing them later has no effect on a link that is already set.
		/// </summary>
		protected bool _EnsureUniqueSymbolNames;
		protected bool _EnsureUniqueDataTypeNames;
		/// <summary>
		/// The constructor overwrites this with the current UI culture name, and Dispose sets it to
		/// null.
		/// </summary>
		protected string _Language ="";
		protected bool _FileOpenned;
		protected LinkFormat _AssociatedLinkFormat;
		protected SimpleFileConnection _ConnectionInfo;
		protected IInternalSymbolsLink _AssociatedLink;
		protected SymbolsContainerIdentifierList _ContainerInformation;
		protected SymbolList _ListOfSymbols;
		protected DataTypeList _ListOfDataTypes;
		/// <summary>
		/// This map is built at the start of each read and update and cleared and set to null in
		/// their finally blocks, so a hook that runs outside those paths sees null here.
		/// </summary>
		protected Dictionary<string, SourceDataTypeElement> _DataTypesToProcess;
		protected bool _CreatesGroups;
		protected bool _StopReadOnError;
		/// <summary>
		/// This mode decides which symbol property keys _ExistingSymbols during an update.
		/// GetModuleSettings sets it from the ChangeResolution node.
		/// </summary>
		protected ResolutionDrivenType _ResolutionDrivenType;
		protected ParameterLabels _ParameterLabels = new ParameterLabels();
		/// <summary>
		/// This flag is true only while UpdateContent runs, so shared hooks can tell an update from
		/// a first read.
		/// </summary>
		protected bool _IsInUpdate;
		/// <summary>
		/// This map and the next two exist only during UpdateContent. The subclass update hooks
		/// mark entries as updated, and the unmarked entries are disposed at the end.
		/// </summary>
		protected Dictionary<string, ExistingDataType> _ExistingDataTypes;
		protected Dictionary<string, ExistingSymbolListItem> _ExistingSymbols;
		protected Dictionary<string, FutureSymbol> _FutureSymbols;
		/// <summary>
		/// This flag and the next one make label and parameter loading lazy.
		/// ResetSpecificModuleParameters clears both flags when Initialize receives a different
		/// format.
		/// </summary>
		bool _ParametersLabelsLoaded;
		bool _ModuleParametersLoadedForCurrentInstance;
		/// <summary>
		/// NotSupported is chosen when the settings XML has no ChangeResolution node. In that case
		/// CollectExistingSymbols records no symbols, so an update disposes none.
		/// </summary>
		protected enum ResolutionDrivenType {
			NotSupported ,
			IdDriven ,
			NameDriven ,
			AddressDriven
		}

		/// <summary>
		/// The container list exists from construction so that GetSymbolsContainerInformation can
		/// return it before any file is read.
		/// </summary>
		public ModuleCommonBase() 
		{
			_ContainerInformation = new SymbolsContainerIdentifierList();
			_Language = CultureInfo.CurrentUICulture.Name;
		}
		
		#region IModuleExtension Members

		public IInternalSymbolsLink AssociatedLink 
		{
			get { return _AssociatedLink; }
			// The uniqueness flags are pushed to each newly assigned link. Assigning null only
			// clears the reference.
			set
			{
				_AssociatedLink = value;
				if (_AssociatedLink != null) {
					_AssociatedLink.EnsureUniqueSymbolNames = _EnsureUniqueSymbolNames;
					_AssociatedLink.EnsureUniqueDataTypeNames = _EnsureUniqueDataTypeNames;
				}
			}
		}
		public IConnectionTo ConnectionInfo {
			get
			{
				return _ConnectionInfo ;
			}
			// The handlers are always removed from the old connection before a new one is taken,
			// so a replaced connection no longer calls back into this module's validators.
			set
			{
				if (value == null)  {
					if (_ConnectionInfo != null) {
						_ConnectionInfo.OnSubscribingValidateQuery -= ValidateSubscriberConnection;
						_ConnectionInfo.OnPublishingValidateQuery -= ValidatePublisherConnection;
					}
					_ConnectionInfo = null;
					return;
				}
				
				if (value is SimpleFileConnection info)	{
					if (_ConnectionInfo != null) {						
						_ConnectionInfo.OnSubscribingValidateQuery -= ValidateSubscriberConnection;
						_ConnectionInfo.OnPublishingValidateQuery -= ValidatePublisherConnection;
					}
					_ConnectionInfo = info;
					_ConnectionInfo.OnSubscribingValidateQuery += ValidateSubscriberConnection;
					_ConnectionInfo.OnPublishingValidateQuery += ValidatePublisherConnection;
				}
				else {
					OnError( this , ErrorCodes.InvalidParameterValue ,"Invalid connection object" );
				}					
				
			}
		}
		public LinkFormat AssociatedLinkFormat  {
			get  {
				return _AssociatedLinkFormat;
			}
		}

		public SymbolsContainerIdentifier SourceSymbolContainer  { get; set; }

		public SymbolList ListOfSymbols  {
			get
			{
				return _ListOfSymbols ;
			}
			set
			{
				_ListOfSymbols = value;
			}
		}
		public DataTypeList ListOfDataTypes  {
			get
			{
				return _ListOfDataTypes ;
			}
			set
			{
				_ListOfDataTypes = value;
			}
		}
		public bool NeedAllIntermediateSourceFiles  {
			get
			{
				return _NeedAllIntermediateVersions;
			}
		}
		public bool IsOnlyDynamicUpdate {
			get
			{
				return false;
			}
		}

		public event ModuleStateEventHandler OnSourceModified;
		public event ModuleWriteModeOnLinkHandler OnRequestWriteAccess;
		public event LinkSateFromModuleHandler OnRequestStateSetFromModule;
		public event ModuleErrorHandler OnError;
		public event QueryLinkCreationEventHander OnRequestVirtualLinkCreation;
		/// <summary>
		/// OnDispose runs first, so the subclass cleanup still sees the connection, the link and
		/// the lists before they are cleared. The module disposes the connection it holds.
		/// </summary>
		public void Dispose() 
		{
			OnDispose();
			if ( _ContainerInformation != null ) {
				_ContainerInformation.Clear();
			}
			_ContainerInformation = null;
			_Language = null;
			OnError = null;
			OnSourceModified = null;
			OnRequestVirtualLinkCreation = null;
			if ( _ConnectionInfo != null ) {
				_ConnectionInfo.Dispose();
			}
			_ConnectionInfo = null;
			_AssociatedLinkFormat = null;
			_AssociatedLink = null;
			_ParameterLabels.Dispose();
		}

		/// <summary>
		/// Passing the same format again does nothing and keeps the loaded labels. A new format
		/// resets them so they are reloaded lazily from its ModuleParameters.
		/// </summary>
		public void Initialize( LinkFormat WithAssociatedLinkFormat)
		{
			if (_AssociatedLinkFormat != WithAssociatedLinkFormat)  {
				_AssociatedLinkFormat = WithAssociatedLinkFormat;
				if (_AssociatedLinkFormat != null) {
					_ModuleName = _AssociatedLinkFormat.ModuleDescription.ToString();
					ResetSpecificModuleParameters();
				}
				else {
					_ModuleName = null;
				}
			}
		}

		public IConnectionTo CreatesNewConnection( SymbolsFormatAccess WhishedAccess )
		{
			return new SUSJSONFileConnection(WhishedAccess, this);
		}

		/// <summary>
		/// The copy keeps the source connection's direction and copies each parameter value by
		/// name. The new connection must therefore define every parameter name that the source
		/// connection has.
		/// </summary>
		public IConnectionTo CreatesNewConnection( IConnectionTo BasedOnThisConnection )
		{
			if (!(BasedOnThisConnection is SUSJSONFileConnection)) {
				throw new InvalidOperationException("Connection is not an SUSJSONFileConnection ");
			}
			var NewConnection = new SUSJSONFileConnection(BasedOnThisConnection.Direction, this);
			foreach (ConnectionParameter TheParameter in BasedOnThisConnection.Parameters) {
				NewConnection.Parameters[TheParameter.Name].Value = TheParameter.Value;
			}
			return NewConnection;
		}

		public SymbolsContainerIdentifierList GetSymbolsContainerInformation()
		{
			// The OnCollectSymbolsContainer hook runs only while _FileOpenned is false. Close sets
			// the flag back to false and disconnects the connection after OnClose.
			if (!_FileOpenned) {
				OnCollectSymbolsContainer();
			}
			return _ContainerInformation;
		}

		public void Close()
		{
			OnClose();
			if (_ConnectionInfo != null) {
				_ConnectionInfo.Disconnect();
			}
			_FileOpenned = false;
		}

		public void SuspendEvents()
		{
		}

		public void ResumeEvents()
		{
		}

		/// <summary>
		/// This method records the failure in the log, on the link's data errors and through
		/// OnError, and then returns. Callers decide whether reading continues.
		/// </summary>
		protected void ManageReadInteruptedOnReadError(string ErrorMessage , ErrorCodes TheErrorCode,DataExchangeErrorCode TheErrorInformation )
		{
			Logging.LogHelper.Error(_ConnectionInfo.IdentifierName  + "->" + ErrorMessage );
			_AssociatedLink.AddDataErrorInfo(TheErrorInformation, ErrorMessage);
			RaiseError(TheErrorCode, ErrorMessage );
		}

		protected bool IsInternalException(Exception TheException )
		{
			// An exception counts as internal when its throwing method lives in the core library, in a
			// dynamically emitted module, in this assembly, or in an assembly that the associated
			// link format claims as its own.
			bool IsOperationFromAnExtension = false ;
			// Module.Name is the file name of the module that holds the throwing method. For
			// example, an exception from a parser in another DLL gives that DLL's name, and the
			// exception counts as internal only if the format claims that assembly.
			string AssemblyName = TheException.TargetSite.Module.Name;
			string myassemblyname = Assembly.GetExecutingAssembly().ManifestModule.Name;
			
			
			if (_AssociatedLinkFormat != null) {
				IsOperationFromAnExtension = _AssociatedLinkFormat.IsAssemblyIsThisFormat(AssemblyName);
			}

			return (AssemblyName == typeof(object).Module.Name || AssemblyName == "<In Memory Module>" || AssemblyName == myassemblyname) || IsOperationFromAnExtension;
		}

		protected bool IsEngineException(Exception TheException )
		{
			// This compares only the module name of the throwing method with the engine's.
			return (TheException.TargetSite.Module.Name  == typeof(IModuleExtension).Module.Name);
		}

		protected void RaiseError(ErrorCodes TheError , string Info )
		{
			OnError(this, TheError , Info );
		}

		/// <summary>
		/// OpenDocument closes the stream right after OnOpenDocument returns. The implementation
		/// must therefore read everything it needs into the returned document object.
		/// </summary>
		protected abstract SubscribeResult OnOpenDocument( Stream  FromStream, out object TheSourceDocument );
		protected abstract void OnClose();
		protected abstract void OnDispose();
		protected abstract bool OnFillLinkInformationInfoFromSource( object SourceContent );
		protected abstract bool UpdateLinkInformation( object TheSourceDocumant );
		protected abstract bool CollectSourceDataTypes( object SourceContent );
		protected abstract bool LoadSourceDataTypes( object SourceContent );
		protected abstract bool LoadSourceSymbols( object SourceContent );
		protected abstract bool CollectFutureSymbols( object TheSourceDocumant );
		protected abstract bool UpdateDataTypes( object SourceContent);
		protected abstract bool UpdateSymbols( object SourceContent );

		protected virtual void OnCollectSymbolsContainer()
		{
		}

		protected virtual void OnGetSpecificModulesettings( XmlDocument TheSettings )
		{			
		}
		
		protected virtual void WhenUpdateCompleted(bool UpdateCompletedSuccessfully )
		{
		}
		protected virtual bool CollectSourceSymbolsToBeLoaded( object SourceContent)
		{
			return true;
		}
		protected virtual bool AfterCleaningSymbols()
		{
			return true;
		}
		protected abstract bool OnPublish( Stream DestinationContent);

		/// <summary>
		/// The StreamReader detects a byte order mark on its first read. A UTF-16 file passes if
		/// its first line has any content. Other files pass only if that line starts with an ASCII
		/// letter, so a first line "{ ..." gives CannotSaveDueToOtherReason, and an empty first
		/// line fails as well.
		/// </summary>
		protected virtual SourceValidateConnectionStatus OnValidateConnection( Stream FromStream, IConnectionTo TheConnection )
		{
			var result = SourceValidateConnectionStatus.CannotSaveDueToOtherReason;
			// The using block disposes the reader and with it the stream passed in, so the
			// caller's later Close on that stream acts on a stream that is already closed.
			using (var TheReader = new StreamReader(FromStream)) {
				string FirstLine = TheReader.ReadLine();
				if (!string.IsNullOrEmpty(FirstLine)) {
					if (TheReader.CurrentEncoding.BodyName == "utf-16") {
						result = SourceValidateConnectionStatus.CanSave;
					}
					else {
						char FirstChar = FirstLine[0];
						if ((FirstChar >= 'A' && FirstChar <= 'Z') || (FirstChar >= 'a' && FirstChar <= 'z')) {
							result = SourceValidateConnectionStatus.CanSave;
						}
					}
				}
			}
			return result;
		}

		private SourceValidateConnectionStatus ValidateSubscriberConnection( IModuleConnectionTo TheConnection )
		{
			var result = SourceValidateConnectionStatus.CannotLoadDueToOtherReason;
			// A connection of the wrong type is logged, reported through OnError and then thrown,
			// so the validation query fails instead of returning a status.
			if ( ! (TheConnection is SimpleFileConnection myConnexion ) ) {
				string Message ="The IConnectionTo is not Valid for this operation Expected SimpleFileConnection implementation but request is for ";
				if (TheConnection ==null) {
					Message += "null IConnectionTo";
				}
				else {
					Message += TheConnection.GetType().ToString();
				}
				
				Logging.LogHelper.Error (Message);
				
				RaiseError(ErrorCodes.InvalidParameterValue,Message);
				throw new InvalidOperationException(Message) ;
			}
			// Subscriber validation throws unless the connection direction is SubscriberFile.
			if (myConnexion.Direction != SymbolsFormatAccess.SubscriberFile) {				
				throw new InvalidOperationException("Trying to Subscribe on a Publisher Connection") ;
			}
			// A file that does not exist keeps the CannotLoadDueToOtherReason default. Only an
			// existing file is opened and checked by content through OnValidateConnection.
			if (myConnexion != null && myConnexion.Exist()) {
				Stream FileStreamSource = null;
				try {					
					// FileShare.ReadWrite lets the file be inspected while another process still
					// has it open for writing.
					FileStreamSource = new FileStream(myConnexion.IdentifierName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					result = OnValidateConnection(FileStreamSource, TheConnection);
				}
				catch (System.Security.SecurityException) {//Drive locked

					result = SourceValidateConnectionStatus.CannotSaveDueToInDeficeientDiskPermition;
				}
				catch (System.IO.IOException) {

					result = SourceValidateConnectionStatus.CannotSaveDueToDiskFull;
				}
				catch (NullReferenceException theNullException) {
					result = SourceValidateConnectionStatus.CannotSaveDueToOtherReason;
					RaiseError(ErrorCodes.InvalidParameterValue, theNullException.Message);
				}
				catch (ConnectionException myConnectionException) {
					result = SourceValidateConnectionStatus.CannotSaveDueToOtherReason;
					RaiseError(ErrorCodes.InvalidParameterValue, myConnectionException.Message);
				}
				catch (Exception ex) {
					result = SourceValidateConnectionStatus.CannotSaveDueToOtherReason;
					RaiseError(ErrorCodes.UserCallbackRaisesAnException, ex.Message);
				}
				finally {					
					if (FileStreamSource != null) {
						FileStreamSource.Close();
					}
				}
			}

			return result;
		}

		SourceValidateConnectionStatus ValidatePublisherConnection(IModuleConnectionTo TheConnection)
		{
			SimpleFileConnection myConnection = TheConnection as SimpleFileConnection;
			// The read-only status stays the result whenever the target directory is missing or an
			// existing file has the ReadOnly or Directory attribute. For example, a new file in an
			// existing folder gives CanSave, while the same path with a missing folder keeps this
			// default.
			var result = SourceValidateConnectionStatus.CannotSaveDueToReadOnlyConnection;
			// Publisher validation throws unless the connection direction is PublisherFile.
			if (myConnection.Direction != SymbolsFormatAccess.PublisherFile) {
				throw new InvalidOperationException("Trying to Publish on a Subscriber Connection");
			}
			if (myConnection != null) {
				try {				
					Path.GetFileName(myConnection.IdentifierName);
					// Saving is allowed for a new file in an existing directory. An existing file
					// is allowed only when neither its Directory nor its ReadOnly attribute is set.
					if (Directory.Exists(Path.GetDirectoryName(myConnection.IdentifierName))) {
						if (File.Exists(myConnection.IdentifierName)) {
							var atts = File.GetAttributes(myConnection.IdentifierName);
							if ((atts & (FileAttributes.Directory | FileAttributes.ReadOnly)) == 0)
								result = SourceValidateConnectionStatus.CanSave;
						}
						else {
							result = SourceValidateConnectionStatus.CanSave;
						}
					}
				}
				catch (System.Security.SecurityException) {//Drive locked
					result = SourceValidateConnectionStatus.CannotSaveDueToInDeficeientDiskPermition;
				}
				catch (System.IO.IOException) {
					result = SourceValidateConnectionStatus.CannotSaveDueToDiskFull;
				}
				catch (Exception) {
					result = SourceValidateConnectionStatus.CannotSaveDueToOtherReason;
				}

			}
			return result;
		}

		#endregion

		#region Reading Properties - Events
		public SubscribeResult Read()
		{
			// The public key of the immediate caller's assembly must match
			// ModuleSign.ExpectedSignatureKey byte for byte. Any other caller gets
			// OnErrorCanceled, with no event and no logging.
			if (!Assembly.GetCallingAssembly().GetName().GetPublicKey().SequenceEqual(ModuleSign.ExpectedSignatureKey)) {
				return SubscribeResult.OnErrorCanceled;
			}
			return ReadFromSource();
		}

		/// <summary>
		/// Reads the source once the caller has passed the signature check.
		/// </summary>
		internal SubscribeResult ReadFromSource()
		{
			SubscribeResult TheResult = SubscribeResult.OnErrorCanceled;
			
			// Settings are read again on each read, so changes made to ModuleParameters since the
			// last call take effect here.
			GetModuleSettings();
			
			TheResult = OpenDocument( out object DocIns , _ConnectionInfo.IdentifierName );
			if (TheResult != SubscribeResult.OK) {
				return TheResult;
			}

			bool Result = true;
			try {
				_StopReadOnError = false;
				
				_DataTypesToProcess = new Dictionary<string, SourceDataTypeElement>();
	
				// The &= operator on bool does not short-circuit, so every step runs even after an
				// earlier step returns false. For example, if CollectSourceDataTypes fails,
				// LoadSourceDataTypes and the symbol steps still run, and the result becomes
				// OnErrorCanceled.
				Result = OnFillLinkInformationInfoFromSource(DocIns);
				Result &= CollectSourceDataTypes(DocIns);
				Result &= LoadSourceDataTypes(DocIns);
				Result &= CollectSourceSymbolsToBeLoaded(DocIns);
				Result &= LoadSourceSymbols(DocIns);
				TheResult = Result ? SubscribeResult.OK : SubscribeResult.OnErrorCanceled;
			}
			catch( UserCodeException TheExption ) {
				string Message = _ModuleName +"Exception in Application : Read not completed -" + TheExption.Message;
				Logging.LogHelper.Error(Message, TheExption);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InternalError, Message);
				RaiseError(ErrorCodes.UserCallbackRaisesAnException, Message);
				throw ;
			}
			catch (DllNotFoundException TheEx) {
				string Message = _ModuleName +" Dll load error / not found : " + TheEx.Message;
				Logging.LogHelper.Error(Message, TheEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidFormatError, Message);
				RaiseError(ErrorCodes.UserCallbackRaisesAnException,Message);
				TheResult = SubscribeResult.OnFatalErrorCanceled;
			}
			catch (Exception TheEx) {
				// Exceptions from outside this assembly, the core library, the engine or the
				// format's own assemblies are wrapped as UserCodeException and thrown. The
				// remaining exceptions become an invalid-data error with OnFatalErrorCanceled.
				if (!IsInternalException(TheEx) && !IsEngineException(TheEx)) {
					// exception risen from external lib
					throw new UserCodeException(TheEx);
				}
				string Message = _ModuleName +" Format : invalid data";
				Logging.LogHelper.Error(Message, TheEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidFormatError, Message);
				OnError(this,ErrorCodes.ReadFileError,Message);
				TheResult = SubscribeResult.OnFatalErrorCanceled;
			}
			finally {
				// The finally block runs after the try has assigned the map, so the map is never
				// null here. It is cleared on every exit, including rethrows.
				_DataTypesToProcess.Clear();
				_DataTypesToProcess = null;
				OnCloseDocument(DocIns, TheResult);
				DocIns = null;
			}
			return TheResult;
		}
		#endregion

		#region public publish event 

		public PublishResult Publish()
		{
			// This overload publishes to the link's own connection rather than to _ConnectionInfo.
			return Publish(_AssociatedLinkFormat, _AssociatedLink.Connection);
		}
		public PublishResult Publish(IConnectionTo WithConnection)			
		{
			return Publish(_AssociatedLinkFormat, WithConnection);
		}
		public PublishResult Publish(LinkFormat WithLinkFormat, IConnectionTo WithConnection)
		{
			// This is the same caller public-key check as in Read. A mismatch returns NotPublished
			// without raising an error.
			if (!Assembly.GetCallingAssembly().GetName().GetPublicKey().SequenceEqual(ModuleSign.ExpectedSignatureKey)) {
				return PublishResult.NotPublished;
			}
			return PublishToConnection(WithConnection);
		}

		/// <summary>
		/// Publishes once the caller has passed the signature check.
		/// </summary>
		internal PublishResult PublishToConnection(IConnectionTo WithConnection)
		{
			bool IsPublished = false;
			Stream DestinationStream = null;
			if (!(WithConnection is SimpleFileConnection myConnection)) {
				string Message = "Bad Connection for " + WithConnection.IdentifierName;
				Logging.LogHelper.Error(Message);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NotSaved, Message);
				OnError(this, ErrorCodes.InvalidParameterValue, Message);
				return PublishResult.NotPublished;
			}
			try {				
				// Both Truncate for an existing file and Create for a new one start from an empty
				// file. FileShare.None keeps other processes from opening the file while OnPublish
				// writes it.
				FileMode TargetFileMode = FileMode.Create;
				if (File.Exists(myConnection.IdentifierName)) {
					TargetFileMode = FileMode.Truncate;
				}
				DestinationStream = new FileStream(myConnection.IdentifierName, TargetFileMode, FileAccess.Write, FileShare.None);
				// Settings are loaded after the destination file is opened and before OnPublish,
				// so the hook sees the current CreatesGroups and resolution mode.
				GetModuleSettings();
				IsPublished = OnPublish(DestinationStream);
				if (IsPublished) {
					// Reset all modification triggers on the data that was saved
					_AssociatedLink.ResetAllModifiedFlag();
				}
			}
			catch (IOException e) {
				string Message = "IO Error in the Publish process";
				Logging.LogHelper.Error(Message, e);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NotSaved, Message);
				OnError(this, ErrorCodes.CannotWriteFileBusyFile, Message);
				// An IOException and an unclassified internal exception mark the connection as
				// failed through ConnectionError. Access-denied and bad-path errors call
				// SourceAccessDenied instead.
				myConnection.ConnectionError();
			}
			catch (UnauthorizedAccessException e) {
				myConnection.SourceAccessDenied();
				string Message = "Access denied while Publishing for " + myConnection.IdentifierName;
				Logging.LogHelper.Error(Message, e);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NotSaved, Message);
				OnError(this, ErrorCodes.CannotWriteFileBusyFile, Message);
			}
			catch (NotSupportedException e) {
				myConnection.SourceAccessDenied();
				string Message = "Bad Connection / Invalid path for Publishing " + myConnection.IdentifierName;
				Logging.LogHelper.Error(Message, e);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NotSaved, Message);
				OnError(this, ErrorCodes.CannotWriteFileBusyFile, Message);
			}
			catch (UserCodeException) {
				RaiseError(ErrorCodes.UserCallbackRaisesAnException, "Exception in Application : Publish not completed");
				throw;
			}
			catch (Exception e) {				
				if (!IsInternalException(e) && !IsEngineException(e)) {
					// exception risen from external lib
					throw new UserCodeException(e);
				}
				
				string Message = "Error in the Publish process for " + myConnection.IdentifierName;
				Logging.LogHelper.Error(Message, e);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NotSaved, Message);
				OnError(this, ErrorCodes.CannotWriteFileBusyFile, Message);
				myConnection.ConnectionError();
			}
			finally {
				if (DestinationStream != null) {
					DestinationStream.Close();
				}
			}
			// The result is Ok only when OnPublish returned true and nothing threw afterwards. The
			// modified flags are reset only in that case.
			return IsPublished ? PublishResult.Ok : PublishResult.NotPublished;
		}

		#endregion

		#region protected event for Stream managements
		protected void OnCloseDocument(object SourceContent, SubscribeResult ProcessResult)
		{
		}
		#endregion

		#region private Method

		/// <summary>
		/// The first call loads the labels from the format's ModuleParameters, and later calls look
		/// up the label for the current UI culture.
		/// </summary>
		internal string GetLabel(string ParameterName)
		{
			if (!_ParametersLabelsLoaded) {
				GetSpecificConnectionParameterSettings();
			}
			return _ParameterLabels.GetLabel(ParameterName,CultureInfo.CurrentUICulture.Name);
		}

		/// <summary>
		/// The expected XML shape is Parameters/ParameterLocalization/Parameter with a Name
		/// attribute, holding Language elements with a Code attribute. Each Language element's
		/// inner XML becomes the label for that name and language.
		/// </summary>
		internal virtual void GetSpecificConnectionParameterSettings()
		{
			var xmlDoc = new XmlDocument();
			xmlDoc.InnerXml = _AssociatedLinkFormat.ModuleParameters;
			
			if (!_ModuleParametersLoadedForCurrentInstance) {
				var ParameterLocalization = xmlDoc.DocumentElement.SelectSingleNode("Parameters/ParameterLocalization");
				if (ParameterLocalization != null) {
					foreach (XmlNode Parameters in ParameterLocalization.SelectNodes("Parameter")) {
						string ParameterName = Parameters.Attributes["Name"].Value;
						foreach (XmlNode Language in Parameters.SelectNodes("Language")) {
							_ParameterLabels.SetLabel(ParameterName, Language.Attributes["Code"].Value, Language.InnerXml);
						}
					}
				}
				_ParametersLabelsLoaded = true;
				// OnGetSpecificModulesettings also runs from GetModuleSettings, so subclass
				// settings may be applied both here and before each operation.
				OnGetSpecificModulesettings(xmlDoc);
				_ModuleParametersLoadedForCurrentInstance = true;
			}
		}
		void ResetSpecificModuleParameters()
		{
			_ParametersLabelsLoaded = false;
			_ModuleParametersLoadedForCurrentInstance = false;
			_ParameterLabels.Clear();
		}

		#endregion

		#region Update Methods
		
		public SubscribeResult Update()
		{
			// This is the same caller public-key check as in Read and Publish, and a mismatch
			// returns OnErrorCanceled.
			if (!Assembly.GetCallingAssembly().GetName().GetPublicKey().SequenceEqual(ModuleSign.ExpectedSignatureKey)) {
				return SubscribeResult.OnErrorCanceled;
			}
			return UpdateFromSource();
		}

		/// <summary>
		/// Updates from the source once the caller has passed the signature check.
		/// </summary>
		internal SubscribeResult UpdateFromSource()
		{
			SubscribeResult ret = SubscribeResult.OnErrorCanceled;
			object DocIns = null;

			GetModuleSettings();

			SubscribeResult result = SubscribeResult.OnErrorCanceled;
			result = OpenDocument(out DocIns, _ConnectionInfo.IdentifierName);
			if (result != SubscribeResult.OK) {
				return result;
			}

			try {				
				// Any false result from the UpdateContent chain leaves ret as OnErrorCanceled.
				// Only a full success yields OK.
				if (UpdateContent( DocIns )) {
					ret = SubscribeResult.OK;
				}
			}
			catch( UserCodeException ) {
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InternalError, "Exception in Application : Update not completed");
				RaiseError(ErrorCodes.UserCallbackRaisesAnException, "Exception in Application : Update not completed");
				throw ;
			}
			catch (Exception TheEx) {
				if (!IsInternalException(TheEx) && !IsEngineException(TheEx)) {
					// exception risen from external lib
					throw new UserCodeException(TheEx);
				}
				string Message = _ModuleName +" Format : invalid data";
				Logging.LogHelper.Error(Message, TheEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidFormatError, Message);
				OnError(this ,ErrorCodes.ReadFileError,Message);
				ret = SubscribeResult.OnErrorCanceled;
			}
			finally {
				OnCloseDocument(DocIns, ret);
				DocIns = null;
			}
			return ret;
		}

		/// <summary>
		/// The document is opened from the cached file given by FileName, and the connection is marked
		/// as established before the content is updated.
		/// </summary>
		public bool UpdateWithCachedFile( string FileName )
		{
			bool ret = false ;

			SubscribeResult TheResult = SubscribeResult.OnErrorCanceled;

			GetModuleSettings();

			// OpenDocument checks that the connection's own source exists, but it reads the file
			// named here and takes SourceFileDate from it. The connection therefore has to exist
			// even when the cached file is used.
			if (OpenDocument( out object DocIns , FileName ) != SubscribeResult.OK) {
				return false ;
			}

			try {
				// The connection is marked established before the content is applied, so the
				// connection's state already reflects success while the hooks run.
				_ConnectionInfo.ConnectionEstablished();
				ret = UpdateContent(DocIns);
				// TheResult is passed only to OnCloseDocument. It is set to OK even when
				// UpdateContent returns false, and the method's own return value is ret.
				TheResult = SubscribeResult.OK;
			}
			catch( UserCodeException ) {
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InternalError, "Exception in Application : Update not completed");
				RaiseError(ErrorCodes.UserCallbackRaisesAnException, "Exception in Application : Update not completed");
				throw ;
			}
			catch (Exception TheEx) {
				if (!IsInternalException(TheEx) && !IsEngineException(TheEx)) {
					// exception risen from external lib
					throw new UserCodeException(TheEx);
				}
				string Message = _ModuleName +" Format : invalid data";
				Logging.LogHelper.Error(Message, TheEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidFormatError, Message);
				OnError(this ,ErrorCodes.ReadFileError,Message );
				ret = false;
			}
			finally {
				OnCloseDocument(DocIns, TheResult );
				DocIns = null;
			}

			return ret;
		}
		#endregion 

		#region File Opening From Disk

		SubscribeResult OpenDocument( out object TheDoc, string FileName )
		{
			var result = SubscribeResult.OnErrorCanceled;
			TheDoc = null;


			// A missing source is reported as access denied and returns OnErrorCanceled, with no
			// OnError event and no data-error entry.
			if (!_ConnectionInfo.Exist()) {
				_ConnectionInfo.SourceAccessDenied();
				return SubscribeResult.OnErrorCanceled;
			}
			
			// The link records the last write time of the file actually opened, which is the
			// cached file when UpdateWithCachedFile calls this method.
			_AssociatedLink.SourceFileDate = File.GetLastWriteTime(FileName);
			
			Stream oFStr = null;
			try {
				oFStr = new FileStream(FileName, FileMode.Open, FileAccess.Read,  FileShare.ReadWrite);
				result = OnOpenDocument(oFStr, out TheDoc);
			}
			catch (IOException TheEx) {
				string Message = "IO error wile reading the file";
				Logging.LogHelper.Error(Message + " " + FileName, TheEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NotSaved, Message);
				OnError(this, ErrorCodes.ReadFileError, Message);
				_ConnectionInfo.ConnectionError();
			}
			catch (UnauthorizedAccessException TheEx) {
				_ConnectionInfo.SourceAccessDenied();
				string Message = "Access denied while reading the file";
				Logging.LogHelper.Error(Message + " " + FileName, TheEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NotSaved, Message);
				OnError(this, ErrorCodes.ReadFileError, Message +" " + FileName);
			}
			catch (NotSupportedException TheEx) {
                string Message = "Bad Connection / Invalid path";
				Logging.LogHelper.Error(Message + " for " + FileName, TheEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.NotSaved, Message);
				OnError(this, ErrorCodes.ReadFileError, Message + " for " + FileName);
				_ConnectionInfo.ConnectionError();
			}
			catch {
				string Message = "Could not correctly load the file";
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidFormatError, Message);
				OnError(this, ErrorCodes.ReadFileError, Message);
				_ConnectionInfo.ConnectionError();
			}
			finally {
				if (oFStr != null) {
					oFStr.Close();
					oFStr.Dispose();
				}
			}

			return result;
		}
		#endregion

		#region Module settings Export from Initial Module Creation


		/// <summary>
		/// This method runs before each read, update and publish. A CreatesGroups node sets
		/// _CreatesGroups only when its Value is exactly "true", so "True" gives false.
		/// </summary>
		void GetModuleSettings()
		{
			var xmlDoc = new XmlDocument();
			xmlDoc.InnerXml = _AssociatedLinkFormat.ModuleParameters;
			var ChangeGroupNodeFlag = xmlDoc.DocumentElement["CreatesGroups"];
			if (ChangeGroupNodeFlag != null) {
				var GroupCreationAttribute = ChangeGroupNodeFlag.Attributes["Value"];
				if (GroupCreationAttribute != null) {
					_CreatesGroups = (GroupCreationAttribute.Value == "true");
				}
			}
			// A Mode value other than the three known ones leaves _ResolutionDrivenType at its
			// previous value. Only a missing ChangeResolution node resets it to NotSupported.
			var CanOverideNameNode = xmlDoc.DocumentElement["ChangeResolution"];
			if (CanOverideNameNode != null) {
				var TypeAttribute = CanOverideNameNode.Attributes["Mode"];
				if (TypeAttribute.Value == "SymbolNameDriven") {
					_ResolutionDrivenType = ResolutionDrivenType.NameDriven ;
				}
				if (TypeAttribute.Value == "SymbolAddressDriven") {
					_ResolutionDrivenType = ResolutionDrivenType.AddressDriven;
				}
				if (TypeAttribute.Value == "SymbolIDDriven") {
					_ResolutionDrivenType = ResolutionDrivenType.IdDriven;
				}
			}
			else {
				_ResolutionDrivenType = ResolutionDrivenType.NotSupported;
			}

			OnGetSpecificModulesettings(xmlDoc);
		}
		private bool UpdateContent( object TheSourceDocument )
		{
			var ret = false;
			// We add the previously there items

			_IsInUpdate = true;
			_StopReadOnError = false;

			// The maps are rebuilt for each update from the link's current lists, before the
			// source is looked at. The hooks then match source items against these existing
			// entries.
			_ExistingDataTypes = new Dictionary<string, ExistingDataType>();
			_DataTypesToProcess = new Dictionary<string, SourceDataTypeElement>();
			_ExistingSymbols = new Dictionary<string, ExistingSymbolListItem>();
			_FutureSymbols = new Dictionary<string, FutureSymbol>();
			ApplyConnectionParameters();
			// Dictionary.Add throws on a duplicate key, such as two data types with the same name.
			// This happens before the try block, so the exception goes to the caller's handler.
			CollectExistingDataTypes(_ListOfDataTypes, null);
			CollectExistingSymbols(_ListOfSymbols, null);

			try {

				UpdateLinkInformation(TheSourceDocument);

				// In this event we collect all the future or existing datatype
				if (CollectSourceDataTypes(TheSourceDocument))    {
					//Load all datatypes that are not interlaced with the current datatypes
					if (UpdateDataTypes(TheSourceDocument))   {				
						// Cleaning runs only after CollectFutureSymbols succeeds. The order
						// matters: unmatched symbols are disposed and AfterCleaningSymbols runs
						// before unmatched data types are disposed, so symbols are removed before
						// the types they may use.
						if (CollectFutureSymbols(TheSourceDocument))    {
							ret = UpdateSymbols(TheSourceDocument);
							// Symbols and data types are cleaned only after CollectFutureSymbols
							// succeeds. If an earlier step fails, the old items stay in place.
							CleanRemainingSymbols();
							ret &= AfterCleaningSymbols();
							CleanRemainingDataTypes();
						}						
					}

				}
			}
			catch(UserCodeException )  {
				RaiseError(ErrorCodes.UserCallbackRaisesAnException, "Exception in Application : Update not completed");
				throw;
			}
			catch (DllNotFoundException TheEx) {
				string Message = _ModuleName +" Dll load error / not found : " + TheEx.Message;
				Logging.LogHelper.Error(Message, TheEx);
				_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidFormatError, Message);
				RaiseError(ErrorCodes.UserCallbackRaisesAnException,Message);
			}
			catch (Exception TheEx) {
				if (!IsInternalException(TheEx) && !IsEngineException(TheEx)) {
					// exception risen from external lib
					throw new UserCodeException(TheEx);
				}
				// A new entry is added only when the link has no data errors yet, so an error a
				// hook already recorded is not reported a second time. The exception itself is not
				// thrown again.
				if (_AssociatedLink.DataErrors.Count == 0) {
					string Message = "Update Exception :" + TheEx.Message;					
					Logging.LogHelper.Error(Message + " at " + TheEx.StackTrace, TheEx);
					_AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.InvalidFormatError, Message + " " + TheEx.Source);
					RaiseError(ErrorCodes.UpdateException, Message);
				}
			}
			finally {
				_IsInUpdate = false;
				_FutureSymbols.Clear();
				_FutureSymbols = null;
				_ExistingSymbols.Clear();
				_ExistingSymbols = null;
				_DataTypesToProcess.Clear();
				_DataTypesToProcess = null;
				_ExistingDataTypes.Clear();
				_ExistingDataTypes = null;
				// WhenUpdateCompleted receives the final ret after the maps are cleared, so the
				// hook cannot use them.
				WhenUpdateCompleted(ret);
			}
			
			return ret;
		}
		private void CleanRemainingDataTypes()
		{
			// Any data type that no update hook marked with HasBeenUpdated is disposed as no
			// longer present in the source.
			foreach (var TheExistingDataType in _ExistingDataTypes.Values) {
				if (!TheExistingDataType.HasBeenUpdated) {
					TheExistingDataType.TheDataType.Dispose();
				}
			}
		}
		private void CleanRemainingSymbols()
		{
			// Only symbols recorded in _ExistingSymbols are visited. Under NotSupported resolution
			// that map is empty, so no symbol is disposed.
			foreach (var TheExistingSymbol in _ExistingSymbols.Values) {
				if (!TheExistingSymbol.HasBeenUpdated) {
					TheExistingSymbol.TheSymbol.Dispose();
				}
			}
		}

		private void ApplyConnectionParameters()
		{
		}
		

		void CollectExistingDataTypes( DataTypeList TheList , DataTypesGroup TheOwner )
		{
			// Data types are always keyed by Name, whatever the resolution mode.
			foreach (DataTypeBase DataType in TheList) {
				var TheExistingDataType = new ExistingDataType();
				TheExistingDataType.TheDataType = DataType;
				// Adding to the List of Existing DataTypes
				_ExistingDataTypes.Add(DataType.Name, TheExistingDataType);
			}
		}
		void CollectExistingSymbols( SymbolList TheList , SymbolsGroup TheOwner )
		{
			foreach (Symbol TheSymbol in TheList) {
				var TheExistingSymbol = new ExistingSymbolListItem();
				TheExistingSymbol.TheSymbol = TheSymbol;
				// The key follows the resolution mode. For example, under AddressDriven a symbol
				// is keyed by the string form of its Address, so two symbols with equal addresses
				// make Add throw.
				switch (_ResolutionDrivenType) {
					case ResolutionDrivenType.IdDriven:
						_ExistingSymbols.Add(TheSymbol.ID, TheExistingSymbol);
						break;
					case ResolutionDrivenType.NameDriven:
						_ExistingSymbols.Add(TheSymbol.Name, TheExistingSymbol);
						break;
					case ResolutionDrivenType.AddressDriven:
						_ExistingSymbols.Add(TheSymbol.Address.ToString(), TheExistingSymbol);
						break;
				}
			}
		}
		#endregion

	}
}
