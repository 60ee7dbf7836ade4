using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Represents a generator for a collection of project artifacts.
    /// </summary>
    internal interface IComponentCodeGeneratorFactory
    {
        /// <summary>
        /// Gets graphic object code generators.
        /// </summary>
        /// <param name="objectType">The object type.</param>
        /// <param name="context">The code generation context.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A list of graphic code generator.</returns>
        Task<IList<IComponentCodeGenerator>> GetCodeGeneratorsAsync(ObjectType objectType, CodeGenerationContext context, CancellationToken cancellationToken);
    }
}
