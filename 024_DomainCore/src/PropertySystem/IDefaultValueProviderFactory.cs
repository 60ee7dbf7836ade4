using Domain.Core.Common;

namespace Domain.Core.PropertySystem;

/// <summary>
/// This is used internally in PropertySystem.
/// </summary>
public interface IDefaultValueProviderFactory
{
    /// <summary>
    /// Picks the default value provider for an object type.
    /// </summary>
    IDefaultValueProvider GetDefaultValueProvider(ObjectType objectType);
}
