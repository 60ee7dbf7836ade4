/*
 * Runs a simulation with progress reporting and cancellation, returning a GenerationResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.SimulationManagement
{
    public interface ISimulationService
    {
        Task<GenerationResult> Simulate(ProgressReporter progressReporter, CancellationToken cancellationToken = default);
    }
}
