using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Represents a code generator.
    /// </summary>
    public interface ICodeGenerator
    {
        /// <summary>
        /// Generates a code.
        /// </summary>
        /// <param name="generationType">Type of the generation.</param>
        /// <param name="storeInfo">The store information.</param>
        /// <param name="outputRootDirectory">The output root directory.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The generation result output.</returns>
        Task<GenerationResult> GenerateAsync(
            GenerationType generationType, 
            StoreInfo storeInfo, 
            string outputRootDirectory,
            ProgressReporter progressReporter, 
            CancellationToken cancellationToken = default);
    }
}
