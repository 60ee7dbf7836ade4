/*
 * Exposes the single operation-log object, fetched from the alarm service without cancellation, as
 * a source of property information.
 */
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.AlarmManagement
{
    internal partial class OperationLogSourceInfoProvider : SingleObjectSourceInfoProvider<OperationLog>
    {
        private readonly IAlarmService _service;

        public OperationLogSourceInfoProvider(IAlarmService service)
        {
            _service = service ?? throw Exceptions.ArgumentNull("service");
        }

        protected override Task<OperationLog> GetObjectAsync()
        {
            return _service.GetOperationLogAsync(CancellationToken.None);
        }
    }
}
