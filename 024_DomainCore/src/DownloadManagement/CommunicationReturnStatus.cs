/*
 * Result codes for communication with a target, covering connection, transfer, version and project
 * checks, authentication, and choices such as keeping or clearing runtime data. No value is given
 * explicitly, so each member's number is its position from Successful at zero, and inserting a
 * member shifts every later value.
 */
namespace Domain.Core.DownloadManagement;

public enum CommunicationReturnStatus
{
    Successful, 

    ConnectionFailed,

    SynchronizeFailed,

    UpdateFailed,

    UploadFailed,

    DisconnectionFailed,

    CancelTransferFailed,

    StartOnlineFailed,

    StopOnlineFailed,

    BrandMismatch,

    ProjectIDMismatch,

    RTSystemVersionLower,

    RTSystemVersionHigher,

    RTSystemVersionLegacy,

    ProjectCorrupted,

    ProjectVersionLower,

    ProjectVersionHigher,

    RequireAuthentication,

    AuthenticationFailed,

    Cancelled,

    SwitchFailed,

    InvalidUsername,

    InvalidPassword,

    MaxLoginCountReached,

    TargetReadOnly,

    InvalidTargetModel,

    ProjectSizeExceedMax,

    TransferSecurityCorrupted,

    TransferInvalidSecurity,

    InvalidDRAMSize,

    InvalidHWRev,

    KeepRuntimeData,

    ClearRuntimeData,

    ExportFailed,

    PrepareUpdateFailed,

    HigherVersion,

    LowerVersion,

    LegacyVersion,

    Ethernet1,

    Ethernet2,

    KeepLocalStorage,

    VersionIncompatible
}
