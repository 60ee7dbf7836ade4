/*
 * Abstract root for component generators; each subclass supplies its own asynchronous generation
 * output.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
	internal abstract class ComponentCodeGenerator : IComponentCodeGenerator
	{
		public abstract Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken);
	}
}
