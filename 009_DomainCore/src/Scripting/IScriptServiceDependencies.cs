/*
 * Groups the script repository, definition store and serializer as three read-only properties.
 */
using Domain.Core.Serialization;

namespace Domain.Core.Scripting
{
	internal interface IScriptServiceDependencies
	{
		IScriptBlockRepository Repository { get; }

		IScriptDefinitionStore DefinitionStore { get; }

		IScriptSectionsSerializer Serializer { get; }
	}
}
