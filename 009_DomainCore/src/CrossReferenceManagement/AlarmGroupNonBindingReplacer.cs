/*
 * Replacer for non-binding references held by alarm groups. It supplies the AlarmGroup object type
 * and the alarm service, and leaves the replace work to the generic base class.
 */
using Domain.Core.AlarmManagement;
using Domain.Core.Common;

namespace Domain.Core.CrossReferenceManagement
{
    internal class AlarmGroupNonBindingReplacer : NonBindingReplacerBase<AlarmGroup>
    {
        public AlarmGroupNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory,
            IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        { }

        protected override ObjectType ObjectType => ObjectType.AlarmGroup;

        protected override IServiceBase GetService()
        {
            // The alarm service is requested without a store. The converter and language replacers
            // scope theirs to StoreInfo.
            return ServiceFactory.GetService<IAlarmService>();
        }
    }
}
