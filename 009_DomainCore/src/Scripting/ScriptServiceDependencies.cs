namespace Domain.Core.Scripting
{
	/// <summary>
	/// Bundles the block repository, the definition store and the sections serializer that every
	/// script service of a screen shares.
	/// </summary>
	internal class ScriptServiceDependencies : IScriptServiceDependencies
	{
		public ScriptServiceDependencies(
			IScriptBlockRepository repository,
			IScriptDefinitionStore definitionStore,
			IScriptSectionsSerializer serializer)
		{
			Repository = repository;
			DefinitionStore = definitionStore;
			Serializer = serializer;
		}

		public IScriptBlockRepository Repository { get; }

		public IScriptDefinitionStore DefinitionStore { get; }

		public IScriptSectionsSerializer Serializer { get; }
	}
}
