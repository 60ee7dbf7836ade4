/*
 * Asynchronous contract for reading all alarms, the system error group and the operation log, and
 * for computing two sizes; every method takes an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.AlarmManagement;

public interface IAlarmService : IServiceBase, IPagedDataProviderService
{
    Task<AllAlarm> GetAllAlarmAsync(CancellationToken cancellationToken = default);

    Task<SystemErrorGroup> GetSystemErrorGroupAsync(CancellationToken cancellationToken = default);

    Task<OperationLog> GetOperationLogAsync(CancellationToken cancellationToken = default);

    Task<double> CalculateAlarmGroupSizeAsync(CancellationToken cancellationToken = default);

    Task<double> CalculateAlarmSizeAsync(CancellationToken cancellationToken = default);
}
