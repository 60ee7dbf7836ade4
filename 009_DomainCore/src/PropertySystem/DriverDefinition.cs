/*
 * Property definitions keyed by driver or equipment TypeKey, plus enum definitions by name.
 */
#nullable enable
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
	internal record DriverDefinition(IDictionary<TypeKey, PropertyDefinitionCollection> PropertyDefinitions, IDictionary<string, EnumDefinition> EnumDefinitions);
}
