/*
 * Supplies the three data-logging generators, DataLoggingDbLuaGenerator,
 * DataLoggingExportLuaGenerator and DataLoggingLuaGenerator, all built with this aggregator's
 * service factory and generation context.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.PropertySystem;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
	internal class DataLoggingGeneratorAggregator : CodeGeneratorAggregatorBase
	{
		internal DataLoggingGeneratorAggregator(IServiceFactory serviceFactory, CodeGenerationContext context)
			: base(serviceFactory, context)
		{ }
		/// <summary>
		/// Completes synchronously through Task.FromResult; building the list runs each
		/// constructor, so a missing logging service throws here.
		/// </summary>
		internal Task<IList<IComponentCodeGenerator>> GetGeneratorsAsync(CancellationToken token)
		{
			return Task.FromResult<IList<IComponentCodeGenerator>>(new List<IComponentCodeGenerator>
			{
				new DataLoggingDbLuaGenerator(ServiceFactory, this.CodeGenerationContext),
				new DataLoggingExportLuaGenerator(ServiceFactory, this.CodeGenerationContext),
				new DataLoggingLuaGenerator(ServiceFactory, this.CodeGenerationContext)
			});
		}
	}
}
