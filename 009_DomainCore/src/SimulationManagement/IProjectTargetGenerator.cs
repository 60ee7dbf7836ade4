using System.Threading;
using System.Threading.Tasks;
using Domain.Core.CodeGeneration;

namespace Domain.Core.SimulationManagement
{
	/// <summary>
	/// The results are stored in the context and not returned.
	/// </summary>
	internal interface IProjectTargetGenerator
	{
		/// <summary>
		/// Prepare all the project target information and stores it in the CodeGenerationContext.
		/// </summary>
		/// <param name="codeGenerationContext"></param>
		/// <param name="cancellation"></param>
		/// <returns></returns>
		Task PrepareProjectTargetDataAsync(CodeGenerationContext codeGenerationContext, CancellationToken cancellation = default);
	}
}
