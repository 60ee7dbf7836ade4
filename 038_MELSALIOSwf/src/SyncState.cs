/*
 * Lists sync states between working copy and repository; Unknown is zero, the default value.
 */
namespace MELSALIO.Swf
{
    public enum SyncState
    {
        Unknown,

        OnlyInWorkingCopy,

        OnlyInRepository,

        UpToDate,

        ModifiedInRepository,

        ModifiedInWorkingCopy,

        DeletedFromRepository,

        Conflicted,
    }
}
