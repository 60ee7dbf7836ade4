/*
 * Supplies the variable code generators, VariableDbCodeGenerator and then VariableLuaGenerator,
 * each built from the aggregator's service factory and generation context.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    internal class VariableCodeGeneratorAggregator : CodeGeneratorAggregatorBase
    {
        internal VariableCodeGeneratorAggregator(IServiceFactory serviceFactory, CodeGenerationContext context) : base(serviceFactory, context)
        {
        }

        internal Task<IList<IComponentCodeGenerator>> GetGeneratorsAsync(CancellationToken token)
        {
            // The list is built synchronously and returned as an already completed task. The token
            // is never checked, and every call creates new generator instances.
            return Task.FromResult<IList<IComponentCodeGenerator>>(new List<IComponentCodeGenerator>()
            {
                new VariableDbCodeGenerator(ServiceFactory, CodeGenerationContext),
                new VariableLuaGenerator(ServiceFactory, CodeGenerationContext)
            });
        }
    }
}
