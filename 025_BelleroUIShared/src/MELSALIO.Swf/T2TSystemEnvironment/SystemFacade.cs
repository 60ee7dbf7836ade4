namespace MELSALIO.Swf.T2TSystemEnvironment
{
    /// <summary>
    /// The entry to the system environment that the host hands to the system project explorer through
    /// SystemProjectExplorerInvokeContext. No code of this program calls into it yet, so it has no members.
    /// </summary>
    public class SystemFacade
    {
    }
}
