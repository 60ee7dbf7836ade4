/*
 * Exposes the single global AllAlarm object, fetched from the alarm service without cancellation,
 * as a source of property information.
 */
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.AlarmManagement
{
    internal partial class AllAlarmSourceInfoProvider : SingleObjectSourceInfoProvider<AllAlarm>
    {
        private readonly IAlarmService _service;

        public AllAlarmSourceInfoProvider(IAlarmService service)
        {
            _service = service ?? throw Exceptions.ArgumentNull("service");
        }

        protected override Task<AllAlarm> GetObjectAsync()
        {
            return _service.GetAllAlarmAsync(CancellationToken.None);
        }

        public override PropertyInfoCollection ConvertToPropertyInfoCollection(AllAlarm model)
        {
            var colelction = base.ConvertToPropertyInfoCollection(model);
            // Every collection built here carries an @IgnoreNameValidation flag set to true.
            colelction.SetValue("@IgnoreNameValidation", true, PrimitiveType.Boolean);
            return colelction;
        }
    }
}
