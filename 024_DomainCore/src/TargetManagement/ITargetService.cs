/*
 * Reads the current target, changes it to a series, model and resolution, applies a patch to it
 * that returns the resulting changes, and reports storage sizes.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Domain.Core.Common;
using Domain.Core.SystemArchitecture;

namespace Domain.Core.TargetManagement
{
	public interface ITargetService
    {
        Task<Target> GetCurrentTargetAsync();

        Task<Target> ChangeTargetAsync(string series, string model, TargetResolution resolution);

        Task<ChangeInfoCollection> ApplyPatchAsync(IPatch<Target> patch, CancellationToken cancellationToken = default);

        Task<IList<StorageSize>> GetTargetStorageInfoAsync(CancellationToken cancellation = default);
    }
}
