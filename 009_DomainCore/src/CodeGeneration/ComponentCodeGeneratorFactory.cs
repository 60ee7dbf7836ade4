/*
 * Chooses the component generators for one object type. Seven types are handed to a type-specific
 * aggregator built from the service factory and context, and that aggregator's asynchronous list
 * is returned as is. User credentials, language tables and accessories each get one fixed
 * generator. The factory keeps no state between calls, so each call builds fresh aggregators or
 * generators.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using System;

namespace Domain.Core.CodeGeneration
{
	internal class ComponentCodeGeneratorFactory : IComponentCodeGeneratorFactory
	{
		private readonly IServiceFactory _serviceFactory;

		public ComponentCodeGeneratorFactory(IServiceFactory serviceFactory)
		{
			_serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
		}

		public Task<IList<IComponentCodeGenerator>> GetCodeGeneratorsAsync(ObjectType objectType, CodeGenerationContext context, CancellationToken cancellationToken)
		{
			// A null context is rejected before any aggregator or generator is constructed.
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			switch (objectType)
			{
				case ObjectType.Variable:
					return new VariableCodeGeneratorAggregator(_serviceFactory, context).GetGeneratorsAsync(cancellationToken);
				case ObjectType.Alarm:
					return new AlarmCodeGeneratorAggregator(_serviceFactory, context).GetGeneratorsAsync(cancellationToken);
				case ObjectType.Recipe:
					return new RecipeCodeGeneratorAggregator(_serviceFactory, context).GetGeneratorsAsync(cancellationToken);
				case ObjectType.UserCredentials:
					// There is no aggregator here. The one-item list is built synchronously and
					// wrapped in a completed task to fit the async signature.
					return Task.FromResult<IList<IComponentCodeGenerator>>(new List<IComponentCodeGenerator>()
					{
						new UserManagementDbGenerator(_serviceFactory, context)
					});
				case ObjectType.DataLogging:
					return new DataLoggingGeneratorAggregator(_serviceFactory, context).GetGeneratorsAsync(cancellationToken);
				case ObjectType.Driver:
					return new DriverGeneratorAggregator(_serviceFactory, context).GetGeneratorsAsync(cancellationToken);
				case ObjectType.LanguageTable:
					return Task.FromResult<IList<IComponentCodeGenerator>>(new List<IComponentCodeGenerator>()
					{
						new LanguageTableLuaGenerator(_serviceFactory, context)
					});
				case ObjectType.ScreenDesign:
					return new ScreenDesignCodeGeneratorAggregator(_serviceFactory, context).GetGeneratorsAsync(cancellationToken);
				case ObjectType.Target:
					return new TargetCodeGeneratorAggregator(_serviceFactory, context).GetGeneratorsAsync(cancellationToken);
				case ObjectType.Accessory:
					return Task.FromResult<IList<IComponentCodeGenerator>>(new List<IComponentCodeGenerator>()
					{
						new AccessoryCodeGenerator(_serviceFactory, context)
					});

				// Any enum value without a case, including unnamed cast values, throws instead of
				// returning an empty list.
				default:
					throw new ArgumentOutOfRangeException(nameof(objectType), objectType, null);
			}
		}
	}
}
