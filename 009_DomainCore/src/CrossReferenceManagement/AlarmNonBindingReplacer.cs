/*
 * Replacer for non-binding references held by alarm objects. It supplies the Alarm object type and
 * the alarm service, and leaves the replace work to the generic base class.
 */
using Domain.Core.AlarmManagement;
using Domain.Core.Common;

namespace Domain.Core.CrossReferenceManagement
{
    internal class AlarmNonBindingReplacer : NonBindingReplacerBase<AlarmObject>
    {
        public AlarmNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory,
            IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        { }

        protected override ObjectType ObjectType => ObjectType.Alarm;

        protected override IServiceBase GetService()
        {
            return ServiceFactory.GetService<IAlarmService>();
        }
    }
}
