/*
 * Computes a size figure for one store's alarm data by asking that store's alarm service for
 * counts and sizes and adding them to a fixed base. A store with no alarm groups returns zero and
 * makes no further service calls; otherwise the base, the group size, the alarm kind size and a
 * per-record term are summed.
 */
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;

namespace Domain.Core.TargetManagement
{
	internal class AlarmSizeCalculator : ISizeCalculator
	{
		private readonly IServiceFactory _serviceFactory;

		private const double Initialization = 20000;

		public AlarmSizeCalculator(IServiceFactory serviceFactory)
		{
			_serviceFactory = serviceFactory ?? throw Exceptions.ArgumentNull(nameof(serviceFactory));
		}

		public virtual async Task<double> CalculateSizeAsync(StoreInfo storeInfo, CancellationToken cancellationToken = default)
		{
			double currentCapacity = 0;
			var alarmService = _serviceFactory.GetService<IAlarmService>(storeInfo);
			var groupCount = await alarmService.GetAllCountAsync<AlarmGroup>(cancellationToken).ConfigureAwait(false);
			if (groupCount <= 0)
			{
				return currentCapacity;
			}

			var allAlarm = await alarmService.GetAllAlarmAsync(cancellationToken).ConfigureAwait(false);
			// The per-record term grows linearly: a MaxRecord of 100 adds 2200.
			var alarmSize = allAlarm.MaxRecord * 22;

			var alarmGroup = await alarmService.CalculateAlarmGroupSizeAsync(cancellationToken).ConfigureAwait(false);
			var alarmKind = await alarmService.CalculateAlarmSizeAsync(cancellationToken).ConfigureAwait(false);
			// Example: base 20000, group 500, kind 300 and 100 records gives 20000 + 500 + 300 +
			// 2200 = 23000.
			currentCapacity = Initialization + alarmGroup + alarmKind + alarmSize;
			return currentCapacity;
		}
	}
}
