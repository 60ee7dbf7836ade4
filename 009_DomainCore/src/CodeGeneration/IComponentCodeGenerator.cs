using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Represents a generator for project artifacts.
    /// </summary>
    internal interface IComponentCodeGenerator
    {
        /// <summary>
        /// Generates a source lua file contains the artifacts information.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The local SD card path.</returns>
        Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken);
    }
}
