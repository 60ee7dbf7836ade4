/*
 * States of target and local data and of keep support, with explicit values from zero to five.
 */
namespace Domain.Core.DownloadManagement;

public enum SecurityVersions
{
    BothEmpty = 0,
    TargetEmpty_LocalNotEmpty = 1,
    TargetNotEmpty_LocalEmpty = 2,
    KeepUserManagementNotSupport = 3,
    KeepUserManagementSupport = 4,
    TargetHasNoData = 5
}
