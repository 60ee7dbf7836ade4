using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Represents a generator for project artifacts store as table.
    /// </summary>
    internal interface ITableCodeGenerator
    {
        /// <summary>
        /// Generates a project artifacts store as table.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The local SD card path.</returns>
        Task GenerateAsync(CancellationToken cancellationToken);
    }
}
