/*
 * Adds to the default-value provider a lookup of global defaults by actual type name.
 */
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    public interface IScreenDefaultValueProvider : IDefaultValueProvider
    {
        PropertyInfoCollection GetGlobalDefaults(string actualTypeName);
    }
}
