/*
 * Two providers add model-specific properties, one for alarm objects and one for alarm groups, on
 * top of what the shared source-info base writes. Each property is written into the wrapper as a
 * typed primitive.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

using System;

namespace Domain.Core.AlarmManagement
{
    class AlarmSourceInfoProvider : SourceInfoProviderBase<IAlarmService, AlarmObject>
    {
        public AlarmSourceInfoProvider(IAlarmService service) : base(service)
        {
        }

        protected override void AddAdditionalProperties(PropertyInfoCollectionWrapper properties, AlarmObject model)
        {
            // Each alarm object gets the '@'-prefixed flag set to true, along with its group name
            // and Id.
            properties.SetValue("@IgnoreNameValidation", true, PrimitiveType.Boolean);
            properties.SetValue(nameof(AlarmObject.AlarmGroupName), model.AlarmGroupName, PrimitiveType.String);
            properties.SetValue(nameof(AlarmObject.Id), model.Id, PrimitiveType.Int32);
        }
    }

    class AlarmGroupSourceInfoProvider : SourceInfoProviderBase<IAlarmService, AlarmGroup>
    {
        public AlarmGroupSourceInfoProvider(IAlarmService service) : base(service)
        {
        }

        protected override void AddAdditionalProperties(PropertyInfoCollectionWrapper properties, AlarmGroup model)
        {
            // nameof(AlarmObject.Id) evaluates to "Id", so groups and alarm objects write their Id
            // under the same key.
            properties.SetValue(nameof(AlarmObject.Id), model.Id, PrimitiveType.Int32);
        }
    }
}
