/*
 * Supplies the target component generators in a fixed order, the Lua generator before
 * TargetCodeGenerator. Each call creates new instances that share this aggregator's service
 * factory and context, and the task is already complete when returned.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    internal class TargetCodeGeneratorAggregator : CodeGeneratorAggregatorBase
    {
        #region Intern Methods

        internal TargetCodeGeneratorAggregator(IServiceFactory serviceFactory, CodeGenerationContext context)
            : base(serviceFactory, context)
        {
        }

        #endregion Intern Methods

        #region Internal Methods
        internal Task<IList<IComponentCodeGenerator>> GetGeneratorsAsync(CancellationToken token)
            => Task.FromResult<IList<IComponentCodeGenerator>>(new List<IComponentCodeGenerator>
        {
            new TargetLuaCodeGenerator(ServiceFactory, CodeGenerationContext),
            new TargetCodeGenerator(ServiceFactory, CodeGenerationContext),
        });

        #endregion
    }
}
