/*
 * Transfer contract. CanTransfer reports whether a transfer may start, and Transfer runs it with
 * progress reporting and cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.DownloadManagement;

public interface IDownloadService
{
    Task<GenerationResult> Transfer(ProgressReporter progressReporter, CancellationToken cancellationToken = default);

    Task<bool> CanTransfer();
}
