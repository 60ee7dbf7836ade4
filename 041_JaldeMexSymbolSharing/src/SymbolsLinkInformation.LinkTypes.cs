using System;
using System.Linq;
using JaldeMex.SymbolSharing.DataExtension;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Interface for information of a link, all link inherit of it because of it's own informations et link's information itself
    /// </summary>
    public interface ISymbolsLinkInformation
    {
        /// <summary>
        /// Manufacturer reported by the source
        /// </summary>
        string Manufacturer { get; set; }
        /// <summary>
        /// Engineering tool name reported by the source
        /// </summary>
        string EngineeringTool { get; set; }
        /// <summary>
        /// Logical name of the target, target of the application may be multiple (multiple equipment)
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Application version of the target
        /// </summary>
        string ApplicativeVersion { get; set; }
        /// <summary>
        /// Manufacturer specific information of the source, prefixed with Specific_ in the source
        /// </summary>
        SpecificLinkProperties SpecificLinkProperties { get; }
        /// <summary>
        /// Application life cycle information of the target
        /// </summary>
        SymbolsLinkSourceApplicativeStatus SymbolsLinkSourceApplicativeStatus { get; set; }
        /// <summary>
        /// Link identification information (build by the manufacturer)
        /// </summary>
        string ApplicativeID { get; set; }
        /// <summary>
        /// Extended identification information (build by the manufacturer)
        /// </summary>
        MultiLanguageString Comment { get; }
    }

    #region State
    /// <summary>
    /// Link update method or state
    /// </summary>
    public enum SymbolsLinkUpdateMode
    {
        /// <summary>
        /// No update of the link (no publish and no update), the link is frozen and assistant menu is disabled
        /// </summary>
        None,
        /// <summary>
        /// The user must request an update to a "not completely loaded" link must be "more recent" than the last update, updates are manually called by User
        /// </summary>
        OnDemand,
        /// <summary>
        /// The link is automatically updated, the source may considered as On demand, but source could manage notification of change, changes are automatically silently applied in the current programming context
        /// </summary>
        Dynamic,
        // Names the format modules use for these values (one value where two names mean one thing).
        ReadFromDevice = OnDemand
    }
    /// <summary>
    /// A set of source source validation facilities
    /// </summary>
    public enum SourceValidateConnectionStatus
    {
        /// <summary>
        /// The connection is not validable (object are not connectable, no matter of valu)
        /// </summary>
        SourceNotValidable,
        /// <summary>
        /// The connection has not been validated yet (to use with SymbolsLinkGroup.VerifyLinkReadState querry)
        /// </summary>
        SourceNotValidated,
        /// <summary>
        /// The connection has been tested, but connection failed
        /// </summary>
        SourceNotFound,
        /// <summary>
        /// Access is denied to the file
        /// </summary>
        SourceAccessDenied,
        /// <summary>
        /// The source seem unreadable, wrong format
        /// </summary>
        SourceBadFormat,
        /// <summary>
        /// Read error occurred
        /// </summary>
        SourceReadError,
        /// <summary>
        /// Container not found with a multiple container file or database source
        /// </summary>
        ContainerNotFound,
        /// <summary>
        /// Authentication required
        /// </summary>
        AuthenticationRequiredAndPending,
        /// <summary>
        /// A system error appened
        /// </summary>
        SystemError,
        /// <summary>
        /// The source connection is OK and has been checked
        /// </summary>
        Valid,
        // Names the format modules use for these values (one value where two names mean one thing).
        MissingConnectionObject = SourceNotValidable, StatusInvalid = SourceNotValidable, Invalid = SourceNotValidable, InvalidDestination = SourceNotValidable,
        CONNECTION_NEW = SourceNotValidated, CONNECTION_PENDING = SourceNotValidated, Unknown = SourceNotValidated, StatusConnectionNotReady = SourceNotValidated,
        CONNECTION_FILE_ERROR = SourceNotFound, SourceFileNotFound = SourceNotFound, SourceDataNoLongerAvailable = SourceNotFound, InvalidPath = SourceNotFound, CannotConnect = SourceNotFound,
        AccessDenied = SourceAccessDenied, AccessForbidden = SourceAccessDenied, Forbidden = SourceAccessDenied, StatusAccessDenied = SourceAccessDenied, CONNECTION_PERMISSION_DENIED = SourceAccessDenied, Busy = SourceAccessDenied, SourceLocked = SourceAccessDenied, SourceFileAccessLocked = SourceAccessDenied, CannotSaveDueToInDeficeientDiskPermition = SourceAccessDenied, CannotSaveDueToReadOnlyConnection = SourceAccessDenied,
        FormatError = SourceBadFormat, FormatMismatchBetweenConnectionAndModule = SourceBadFormat, StatusBadFormat = SourceBadFormat, CONNECTION_WRONG_SOURCE_CONTENT = SourceBadFormat, CONNECTION_WRONG_SOURCE_TYPE = SourceBadFormat, NotCompatible = SourceBadFormat, InvalidSource = SourceBadFormat, ConnectionMismatch = SourceBadFormat, NoDataInside = SourceBadFormat, UnsupportedFeature = SourceBadFormat,
        AccessError = SourceReadError,
        CannotSaveDueToDiskFull = SystemError, CannotSaveDueToOtherReason = SystemError, CannotLoadDueToOtherReason = SystemError,
        Success = Valid, CONNECTION_ESTABLISHED = Valid, ValidSource = Valid, SourceDataValidated = Valid, Compatible = Valid, CanSave = Valid, StatusSupportPublish = Valid, StatusSupportSubscribe = Valid
    }
    /// <summary>
    /// A set of link states
    /// </summary>
    public enum SymbolsLinkState
    {
        /// <summary>
        /// Link in an indeterminate state
        /// </summary>
        Unknown,
        /// <summary>
        /// Update process in progress
        /// </summary>
        UpdateInProgress,
        /// <summary>
        /// Source not found during connect, pull or open
        /// </summary>
        SourceNotFound,
        /// <summary> 
        /// Module not found for this link
        /// </summary>
        ModuleNotFound,
        /// <summary>
        /// The source content does not match the format of the file (error to report asap in a log)
        /// </summary>
        SourceContentError,
        /// <summary>
        /// A newer version of the source exists
        /// </summary>
        NewVersionExist,
        /// <summary>
        /// The link is up to date with its source
        /// </summary>
        UpToDate
    }
    /// <summary>
    /// Where the source of the link has been obtained
    /// </summary>
    public enum SymbolsLinkSource
    {
        /// <summary>
        /// Nothing set as source of this link
        /// </summary>
        NoSource,
        /// <summary>
        /// Link loaded from external source 
        /// </summary>
        Connection,
        /// <summary>
        /// Link loaded from external source (local file of virgin backup)
        /// </summary>
        Loaded,
        /// <summary>
        /// Link restored from backup
        /// </summary>
        BackUp
    }
    /// <summary>
    /// Result enum used in publish process
    /// </summary>
    public enum PublishResult
    {
        /// <summary>
        /// The publish has successfuly ended, publish can work asynchronously
        /// </summary>
        Success,
        /// <summary>
        /// The publish has failed by any way
        /// </summary>
        Failed,
        /// <summary>
        /// The publish request been sent to the module and will be managed asynchronously, it will report its result after link destransion using the OnLinkPublished event
        /// </summary>
        Pending,
        // Names the format modules use for these values (one value where two names mean one thing).
        Done = Success, Ok = Success, Successful = Success,
        BadLink = Failed, CheckForValidInformation = Failed, Error = Failed, InvalidDestinationData = Failed, NotPublished = Failed, NotSupported = Failed, WriteError = Failed
    }
    /// <summary>
    /// Result enum about read/update process
    /// </summary>
    public enum SubscribeResult
    {
        /// <summary>
        /// Source read/update has ended without any error
        /// </summary>
        Completed,
        /// <summary>
        /// The read/update has been started and it must be run asynchronously, the result will be obtained by the link.LinkUpdated event different from the UpToDate state
        /// </summary>
        InProgress,
        /// <summary>
        /// Thread authentication not given while needed
        /// </summary>
        BadAuthentication,
        /// <summary>
        /// The source has not been found, maybe none or bad parameters
        /// </summary>
        BadSource,
        /// <summary>
        /// Read / update has failed by any way
        /// </summary>
        Failed,
        /// <summary>
        /// Same as Completed
        /// </summary>
        Success = Completed,
        // Names the format modules use for these values (one value where two names mean one thing).
        Ok = Completed, OK = Completed, Successful = Completed, SuccessCanExportAndCanUpdate = Completed, TargetIsCompatible = Completed, Supports_Import = Completed,
        FileAccessDenied = BadAuthentication,
        CantConnect = BadSource, ConnectionFailed = BadSource,
        Aborted = Failed, Error = Failed, Fatal = Failed, FileUpdateError = Failed, InvalidRequest = Failed, InvalidSourceData = Failed, MissingLinkObject = Failed, NotAManagedDocument = Failed, NotRecognized = Failed, NotSupported = Failed, OnErrorCanceled = Failed, OnFatalErrorCanceled = Failed, Rejected = Failed, SyntaxError = Failed, UnManagedFormat = Failed, UnknownError = Failed, DllDoNotMatchSignature = Failed, CantSupportFormat = Failed, Undefined = Failed, Is_Not_Subscribed = Failed
    }
    #endregion

    #region Symbol Sharing Yearly Objects

    /// <summary>
    /// The symbols link delegate
    /// </summary>
    /// <param name="TheGroup">The symbol link whitch is received</param>
    public delegate void SymbolsLinkGroupEventHandler(SymbolsLinkGroup TheGroup);

    /// <summary>
    /// The symbols link group list handler event
    /// </summary>
    /// <param name="TheGroup">The symbols link group triggerring the event</param>
    public delegate void SymbolsLinkGroupListEventHandler(SymbolsLinkGroup TheGroup);

    /// <summary>
    /// Delegate for symbol sharing event used in SharingLinkList member
    /// </summary>
    /// <param name="TheLinkList">The symbol link list on witch the event has been call</param>
    /// <param name="TheLink">The symbol link for which the event has been call</param>
    public delegate void SymbolsLinkListEventHandler(SymbolsLinkList TheLinkList, ISymbolsLink TheLink);

    /// <summary>
    /// The link event handler
    /// </summary>
    /// <param name="Obj">The internal object triggering the event</param>
    /// <param name="LinkInfo">The symbol sharing link triggering the event</param>
    public delegate void LinkEventHandler(object Obj, ISymbolsLink LinkInfo);

    /// <summary>
    /// The link event handler
    /// </summary>
    /// <param name="Obj">Link format object</param>
    /// <param name="LinkFormat">Link format</param>
    public delegate void LinkFormatEventHandler(object Obj, LinkFormat LinkFormat);

    /// <summary>
    /// The validate connection event handler
    /// </summary>
    /// <param name="TheConnection">The connection triggering event</param>
    /// <returns>The connnection validate connection status</returns>
    public delegate SourceValidateConnectionStatus ValidateConnectionEventHandler(IModuleConnectionTo TheConnection);

    /// <summary>
    /// Symbol sharing relative connection resolution event handler
    /// </summary>
    /// <param name="RequestingLink">The link from which the file is requested</param>
    /// <param name="RequestingConnection">The link connection for which the file is requested</param>
    /// <returns>The absolute paull path of the requested source</returns>
    public delegate string RelativeConnectionResolutionEventHandler(ISymbolsLink RequestingLink, IConnectionTo RequestingConnection);

    /// <summary>
    /// The symbol shring manager handler error
    /// </summary>
    /// <param name="TheError">The error code</param>
    /// <param name="Info">The information about the error</param>
    public delegate void SymbolSharingManagerErrorHandler(ErrorCodes TheError, string Info);

    /// <summary>
    /// The symbol sharing group event
    /// </summary>
    /// <param name="TheGroup">The group triggering the event</param>
    public delegate void SymbolsGroupEventHandler(SymbolsGroup TheGroup);

    /// <summary>
    /// The symbol listitem event
    /// </summary>
    /// <param name="TheItem">The item triggering the event</param>
    public delegate void SymbolsListItemEventHandler(IItemCommonProperties TheItem);
    #endregion

    /// <summary>
    /// Delegate for symbol list events
    /// </summary>
    public delegate void SymbolListEventHandler(SymbolList TheList, IItemCommonProperties Element);
    /// <summary>
    /// Delegate for sub symbol list events
    /// </summary>
    public delegate void SubSymbolListEventHandler(SubSymbol Element);

    /// <summary>
    /// Data source application status during work or engineering
    /// </summary>
    public enum SymbolsLinkSourceApplicativeStatus
    {
        /// <summary>
        /// The source does not support engineering information within its specific properties
        /// </summary>
        InformationNotSupported,
        /// <summary>
        /// The engineering infirmation is supported but the engineering statement is not filled or unknown in the source
        /// </summary>
        Unknown,
        /// <summary>
        /// The source is in a modification process volatile changes may occurred
        /// </summary>
        Volatile,
        /// <summary>
        /// The source as been saved and the project is not finished yet
        /// </summary>
        Draft,
        /// <summary>
        /// The source has been built and it is correct
        /// </summary>
        Built,
        /// <summary>
        /// The source is deployed on the target
        /// </summary>
        Deployed,
        // Names the format modules use for these values (one value where two names mean one thing).
        NotApplicable = InformationNotSupported, Definition_InitialVersion = InformationNotSupported,
        NotSupportedUncompiled = Draft, UnityProApplication_Source = Draft,
        BuildMode = Built, Release = Built, Valid = Built, UnityProApplication_Intermediate = Built
    }
}
