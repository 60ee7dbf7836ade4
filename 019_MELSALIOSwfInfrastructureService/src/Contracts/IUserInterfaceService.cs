namespace MELSALIO.Swf.Infrastructure.Contracts
{
    /// <summary>
    /// Shows to the user that the tool is busy.
    /// </summary>
    public interface IUserInterfaceService
    {
        void SetBusyState(bool busy);
    }
}
