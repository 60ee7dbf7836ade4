/*
 * Returns the default property values for a type given by name.
 */
using Domain.Core.Common;

namespace Domain.Core.PropertySystem;

public interface IDefaultValueProvider
{
    PropertyInfoCollection GetDefaultValues(string actualTypeName);
}
