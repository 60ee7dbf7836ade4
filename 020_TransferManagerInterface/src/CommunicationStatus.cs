namespace TransferManagerInterface {
    /// <summary>
    /// Shared result code for connection, version, protection and deployment checks; only
    /// Successful means the step passed. Several entries, such as KeepRuntimeData and Ethernet1,
    /// share names with RuntimeData values.
    /// </summary>
    public enum CommunicationStatus {
        Successful,
        ConnectionFailed,
        DifferentBrand,
        DifferentProjectID,
        EqualVersion,
        HigherVersion,
        LegacyVersion,
        InvalidProjectIdFormat,
        LowerVersion,
        ProjectMoreRecent,
        ProjectUpToDate,
        NoApplication,
        OtherError,
        TargetReadOnly,
        InvalidUserName,
        InvalidPassword,
        AuthenticationRequired,
        AuthenticationFailed,
        DifferentTargetModel,
        ProjectSizeExceedMax,
        SecurityCorrupted,
        InvalidSecurity,
        KeepRuntimeData,
        ExportFailed,
        PrepareUpdateFailed,
        Ethernet1,
        Ethernet2,
        KeepLocalStorage,
        VersionIncompatible,
        ClearRuntimeData
    }
}
