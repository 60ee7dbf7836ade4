/*
 * Collects string constants for the download flow: captions, message keys for prompts and errors,
 * and a few plain names. Most message keys are upper-case literals whose text does not follow the
 * constant's name. Entries built with nameof, such as BrandName, Red and the group at the end,
 * equal their identifier, so renaming one also changes its value. Lookups keyed by these strings
 * need an exact match, including underscores and signs.
 */
namespace Domain.Core.DownloadManagement;

public static class DownloadControllerConstants
{
    // Captions
    public const string BrandName = nameof(BrandName);
    /// <summary>
    /// These are literal upper-case words, unlike BrandName, whose value is its own mixed-case
    /// name.
    /// </summary>
    public const string TargetName = "TARGET";
    public const string PanelName = "PANEL";

    public const string Notification = nameof(Notification);
    /// <summary>
    /// LoginTargetMaxAttempts holds a name string through nameof, not a numeric limit.
    /// </summary>
    public const string LoginTargetMaxAttempts = nameof(LoginTargetMaxAttempts);
    
    //CommunicationError messages
    public const string CommunicationErrorMessage = "COMMUNICATIONERRORMESSAGE";

    /// <summary>
    /// The value of Red is simply "Red". ColorLightGray below uses a different spelling scheme.
    /// </summary>
    public const string Red = nameof(Red);

    /// <summary>
    /// The leading plus sign is part of each of these three values.
    /// </summary>
    public const string PlusSp5B40 = "+SP5B40";

    public const string PlusHmiG5U = "+HMIG5U";

    public const string PlusHmiG5U2 = "+HMIG5U2";
    
    public const string DownloadManager = "DOWNLOAD_MANAGER";

    public const string DownloadFailed = "DOWNLOAD_FAILED";

    public const string DownloadSuccessfully = "DOWNLOAD_SUCCESSFULLY";

    /// <summary>
    /// Trailing and doubled underscores are part of the key text here and in several keys below, so
    /// they must be copied exactly.
    /// </summary>
    public const string Downloading = "DOWNLOADING___";

    public const string DownloadDeployStartedMessage = "DOWNLOAD_DEPLOY_STARTED_MESSAGE";

    public const string DownLoadCompletePeltetro = "DOWNLOAD_COMPLETE_PELTETRO";

    public const string DownLoadComplete = "DOWNLOAD_COMPLETE";

    public const string BelleRo = "BELLERO";

    /// <summary>
    /// The numeric suffix belongs to the key text in this constant and the next two.
    /// </summary>
    public const string BuildStarted30177 = "BUILD_STARTED_30177";

    public const string BuildSuccessfulDownloadInProgress30177 = "BUILD_SUCCESSFUL_DOWNLOAD_IN_PROGRESS_30177";

    public const string BuildSuccessful30177 = "BUILD_SUCCESSFUL_30177";
    
    public const string TargetConnectionLost = "CONNECTION_WITH_TARGET_HAS_BEEN_LOST_";

    public const string TargetSystemCannotChange = "THE_TARGET_SYSTEM_CANNOT_CHANGE_DUE_TO_OS_TYPE_IS_X86";

    public const string TargetOldRevision = "TARGET_IS_OLD_REVISION_TARGET";

    public const string TargetTypeDifferentTryAgain = "TARGET_TYPE_IS_DIFFERENT__SELECT_THE_CORRECT_TARGET_TYPE_AND_TRY_AGAIN";

    public const string TargetInvalidFormat = "TARGET_IS_NOT_A_VALID___FORMAT___HMI_DEVICE";

    /// <summary>
    /// The ___FORMAT___ segment is literal text inside this key, as it is in TargetInvalidFormat.
    /// Any substitution is left to the code that uses the key.
    /// </summary>
    public const string TargetSystemLegacyReplaceFormat = "TARGET_SYSTEM_IS_LEGACY_DO_YOU_WANT_TO_REPLACE___FORMAT___";

    public const string DeploymentOnTargetFailed = "DEPLOYMENT_ON_TARGET_FAILED";

    public const string ReplacingTargetSystem = "NOW_REPLACING_TARGET_SYSTEM___";

    public const string TransferLocationIsInvalid = "TRANSFER_LOCATION_IS_INVALID";

    public const string InvalidPassword = "INVALID_PASSWORD";

    public const string InvalidUserName = "INVALID_USER_NAME";

    public const string HigherSecurityRequired = "A_HIGHER_DOWNLOAD_SECURITY_IS_REQUIRED_TO_DOWNLOAD";

    public const string CancelOperation = "CANCEL_OPERATION";

    public const string MaxAttemptsReached = "MAXIMUM_NUMBER_OF_ATTEMPTS_REACHED";

    public const string RuntimeVersionOn = "RUN_TIME_VERSION_ON_";

    public const string ChangeRtSystemRequired = "DO_YOU_WANT_TO_CHANGE_RT_SYSTEM_";

    public const string ConfirmProductVersion = "CONFIRM_THE_PRODUCT_VERSION_IS_SUPPORTED_BY_";

    public const string FailedToRecognizeDisplayUnit = "FAILED_TO_RECOGNIZE_THE_DISPLAY_UNIT";

    public const string FailedToRecognizeTargetMachine = "FAILED_TO_RECOGNIZE_THE_TARGET_MACHINE";

    public const string PanelTypeDifferentTryAgain = "PANEL_TYPE_IS_DIFFERENT__SELECT_THE_CORRECT_PANEL_TYPE_AND_TRY_AGAIN";

    public const string EwfEnabledTargetDownload = "EWF_IS_ENABLED_ON_TARGET__DOWNLOAD";

    public const string EwfEnabledPanelDownload = "EWF_IS_ENABLED_ON_PANEL__DOWNLOAD";

    public const string SecurityPolicyChangeTargetMachine = "DUE_TO_SECURITY_POLICY_CHANGE_USER_MANAGEMENT_OVERWRITTEN_TARGET_MACHINE";

    public const string SecurityPolicyChangeDisplayUnit = "DUE_TO_SECURITY_POLICY_CHANGE_USER_MANAGEMENT_OVERWRITTEN_DISPLAY_UNIT";

    public const string UserManagementDataChangedDisplayUnit = "USER_MANAGEMENT_DATA_HAS_CHANGED_DISPLAY_UNIT";

    public const string UserManagementDataChangedTargetMachine = "USER_MANAGEMENT_DATA_HAS_CHANGED_TARGET_MACHINE";

    public const string AskDisconnectUsbCableDisplayUnit = "ASK_DISCONNECT_USB_CABLE_DISPLAY_UNIT";

    public const string AskDisconnectUsbCablePanel = "ASK_DISCONNECT_USB_CABLE_PANEL";

    /// <summary>
    /// This is the only value written in mixed case with an underscore.
    /// </summary>
    public const string ColorLightGray = "Color_LightGray";

    public const string ProjectSizeExceedsMaximumSize = "THE_PROJECT_SIZE_EXCEEDS_THE_MAXIMUM_SIZE_ALLOWED";

    public const string IncompatibleRuntimeVersion = "INCOMPATIBLE_RUNTIME_VERSION_UPDATE_WITH_INSTALLER";

    public const string ExportOperationLogFailed = "EXPORT_OPERATION_LOG_FAILED";

    public const string CommunicationErrorMessage23920 = "COMMUNICATION_ERROR_MESSAGE_NOT_RECEIVED_23920";

    public const string SystemReplacedLegacySystemNotAvailable = "ONCE_THE_SYSTEM_IS_REPLACED_THE_LEGACY_SYSTEM_SOFTWARE_WILL_NOT_BE_AVAILABLE";
    
    /// <summary>
    /// These two key strings do not follow their constant names, so search by value when tracing
    /// where they are used.
    /// </summary>
    public const string CodeGenerationFailedMessage = "MSG_MSG_FAILED_TRANSFER_SIMULATE";

    public const string CodeGenerationFailedDialogHeader = "MSG_CAP_FAILED_TRANSFER_SIMULATE";

    /// <summary>
    /// Each remaining value comes from nameof and equals its constant's name. Ethernet1, Ethernet2
    /// and KeepLocalStorage share their names with CommunicationReturnStatus members, and Ethernet1
    /// and Ethernet2 also match NetworkSettings constants.
    /// </summary>
    public const string Ethernet1 = nameof(Ethernet1);

    public const string Ethernet2 = nameof(Ethernet2);

    public const string KeepLocalStorage = nameof(KeepLocalStorage);

    public const string UserManagement = nameof(UserManagement);

    public const string DataLogging = nameof(DataLogging);

    public const string Alarm = nameof(Alarm);

    public const string OperationLog = nameof(OperationLog);
}
