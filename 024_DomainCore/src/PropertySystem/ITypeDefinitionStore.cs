/*
 * Lists type definitions or finds one by type name. Only code inside the assembly can update them
 * from property definitions.
 */
using System.Collections.Generic;

namespace Domain.Core.PropertySystem
{
    public interface ITypeDefinitionStore
    {
        ICollection<TypeDefinition> GetTypeDefinitions();

        TypeDefinition GetTypeDefinition(string typeName);

        internal void UpdateTypeDefinitionForProperties(PropertyDefinitionCollection properties);
    }
}
