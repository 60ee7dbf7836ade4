/*
 * Base for aggregators that build component generators. It checks and stores the service factory
 * and context, and installs a new BindingGenerator on the context.
 */
using Domain.Core.Common;
using System;

namespace Domain.Core.CodeGeneration
{
	internal abstract class CodeGeneratorAggregatorBase
	{
		protected CodeGeneratorAggregatorBase(IServiceFactory serviceFactory, CodeGenerationContext context)
		{
			ServiceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
			CodeGenerationContext = context ?? throw new ArgumentNullException(nameof(context));

			var factory = serviceFactory.GetService<IBindingScriptGeneratorFactory>()
						  ?? throw new InvalidOperationException($"{nameof(IBindingScriptGeneratorFactory)} cannot be null");
			// This runs on every construction, so each new aggregator replaces any binding
			// generator the shared context already held.
			context.BindingGenerator = new BindingGenerator(ServiceFactory, context, factory);
		}

		protected IServiceFactory ServiceFactory { get; }
		protected CodeGenerationContext CodeGenerationContext { get; }
	}
}
