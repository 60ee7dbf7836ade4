using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
	/// <summary>
	/// Passes the app environment, change tracker and generator factory through to its base. A
	/// compound object store has no runtime output of its own (its objects are generated with the
	/// screens that place them), so it contributes no component generators.
	/// </summary>
	internal class CompoundObjectCodeGenerator : CodeGeneratorBase
	{
		public CompoundObjectCodeGenerator(IAppEnvService appEnvService, IDataChangeTracker dataChangeTracker, IComponentCodeGeneratorFactory componentCodeGeneratorFactory)
			: base(appEnvService, dataChangeTracker, componentCodeGeneratorFactory)
		{

		}

		protected override IList<ComponentCodeGenerator> GetComponentGenerators()
		{
			return new List<ComponentCodeGenerator>();
		}
	}
}
