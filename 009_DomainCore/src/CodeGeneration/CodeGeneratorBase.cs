/*
 * Base for generators that run the component generators a subclass supplies, one after another.
 * The constructor rejects null services, and subclasses can then use them to build their component
 * list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    internal abstract class CodeGeneratorBase : ICodeGenerator
    {
        protected CodeGeneratorBase(IAppEnvService appEnvService,
            IDataChangeTracker dataChangeTracker,
            IComponentCodeGeneratorFactory componentCodeGeneratorFactory)
        {
            AppEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
            ChangeTracker = dataChangeTracker ?? throw new ArgumentNullException(nameof(dataChangeTracker));
            ComponentCodeGeneratorFactory = componentCodeGeneratorFactory ??
                                            throw new ArgumentNullException(nameof(componentCodeGeneratorFactory));
        }

        protected IAppEnvService AppEnvService { get; }

        protected IComponentCodeGeneratorFactory ComponentCodeGeneratorFactory { get; }

        protected IDataChangeTracker ChangeTracker { get; }

        /// <summary>
        /// Each component is awaited before the next one starts, so the order of the list is the
        /// order of the work. An exception or a cancellation from one component stops the rest and
        /// propagates to the caller. Success is returned only when all components have completed.
        /// </summary>
        public async Task<GenerationResult> GenerateAsync(
            GenerationType generationType, StoreInfo storeInfo, string outputRootDirectory,
            ProgressReporter progressReporter, CancellationToken cancellationToken = default)
        {
            var componentGenerators = GetComponentGenerators();
            foreach (var componentCodeGenerator in componentGenerators)
            {
                await componentCodeGenerator.GenerateAsync(cancellationToken).ConfigureAwait(false);
            }

            return GenerationResult.Success();
        }

        /// <summary>
        /// This is called once for each GenerateAsync call.
        /// </summary>
        protected abstract IList<ComponentCodeGenerator> GetComponentGenerators();
    }
}
