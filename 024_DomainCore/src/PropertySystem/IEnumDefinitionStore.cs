/*
 * Looks up one enum definition by type name, or returns all of them.
 */
using System.Collections.Generic;

namespace Domain.Core.PropertySystem;

public interface IEnumDefinitionStore
{
    EnumDefinition GetEnumDefinition(string typeName);

    ICollection<EnumDefinition> GetEnumDefinitions();
}
