namespace MELSALIO.Swf.Spm
{
    /// <summary>
    /// Read-only snapshot of a system project with its single sync state.
    /// </summary>
    public interface ValreDexProjectState
    {
        ValreDexProject SystemProject { get; }

        SyncState SyncState { get; }
    }
}
