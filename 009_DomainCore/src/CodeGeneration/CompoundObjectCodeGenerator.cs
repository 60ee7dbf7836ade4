using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
	/// <summary>
	/// Adds nothing to its base; it passes the app environment, change tracker and generator
	/// factory through.
	/// </summary>
	internal class CompoundObjectCodeGenerator : CodeGeneratorBase
	{
		public CompoundObjectCodeGenerator(IAppEnvService appEnvService, IDataChangeTracker dataChangeTracker, IComponentCodeGeneratorFactory componentCodeGeneratorFactory)
			: base(appEnvService, dataChangeTracker, componentCodeGeneratorFactory)
		{

		}
	}
}
