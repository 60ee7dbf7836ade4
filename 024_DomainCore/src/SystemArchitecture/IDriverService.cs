/*
 * Extends the base and paged data services with equipment lookup by name, a set of all IP
 * addresses, and a driver support check.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Domain.Core.Common;

namespace Domain.Core.SystemArchitecture
{
	public interface IDriverService : IServiceBase, IPagedDataProviderService
    {
        IAsyncEnumerable<Equipment> GetEquipmentByName(string name);

        Task<ISet<string>> GetAllIpAddressAsync();

        Task<bool> IsDriverSupported(string driverInternalName);
    }
}
