/*
 * Supplies a PropertyInfoCollection of values asynchronously.
 */
using System.Threading.Tasks;

namespace Domain.Core.Common
{
    public interface IGlobalSourceInfoProvider
    {
        Task<PropertyInfoCollection> GetPropertyValuesAsync();
    }
}
