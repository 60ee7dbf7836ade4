/*
 * Outcomes that ITransferManager.CheckSecurityVersion returns when it compares target and local
 * security data.
 */
namespace TransferManagerInterface {
    public enum SecurityVersions {
        BothEmpty,
        TargetEmpty_LocalNotEmpty,
        TargetNotEmpty_LocalEmpty,
        KeepUserManagementNotSupport,
        KeepUserManagementSupport,
        TargetHasNoData,
        NotSupported
    }
}
