using System.Threading.Tasks;

namespace Domain.Core.Common
{
    /// <summary>
    /// This interface let classes be initialized asynchronously
    /// </summary>
    internal interface IAsyncInitialization
    {
        /// <summary>
        /// Gets initialization task.
        /// </summary>
        Task Initialization { get; }
    }
}
