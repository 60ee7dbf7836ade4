#nullable disable

namespace MELSALIO.Swf.DataExchangeBrick
{
    /// <summary>
    /// Service contract exposing the component's helper utilities to callers.
    /// </summary>
    public interface IDataExchangeService
    {
        IDataExchangeUtilities Utilities { get; }
    }


}
