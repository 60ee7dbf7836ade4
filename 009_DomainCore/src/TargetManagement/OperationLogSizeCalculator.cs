/*
 * Estimates operation log storage for a store from the operation log object the alarm service
 * returns. The enabled flag and the SRAM record count are read as properties, and a disabled log
 * counts as 0.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.TargetManagement
{
    internal class OperationLogSizeCalculator : ISizeCalculator
    {
        private readonly IServiceFactory _serviceFactory;
        private const string OperationLogEnabledPropertyName = "OperationLog.Enabled";
        private const string OperationLogSramRecordsPropertyName = "OperationLog.SRAMRecords";

        public OperationLogSizeCalculator(IServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory ?? throw Exceptions.ArgumentNull(nameof(serviceFactory));
        }

        public virtual async Task<double> CalculateSizeAsync(StoreInfo storeInfo, CancellationToken cancellationToken = default)
        {
            double totalSize = 0;

            var operationLog = await _serviceFactory.GetService<IAlarmService>(storeInfo).GetOperationLogAsync(cancellationToken).ConfigureAwait(false);

            var operationLogEnabled = (bool)operationLog.GetValue(OperationLogEnabledPropertyName);
            var sramRecords = (long)operationLog.GetValue(OperationLogSramRecordsPropertyName);

            if (operationLogEnabled)
                totalSize = sramRecords * 520 + 2558;

            return totalSize;
        }
    }
}
