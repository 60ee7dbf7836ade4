/*
 * Builds property information for logging records through the shared provider base; its single
 * override adds "@IgnoreNameValidation" set to true to each record's properties, casting the
 * wrapper to its underlying collection.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;

namespace Domain.Core.DataLoggingManagement
{
    internal class LoggingRecordInfoProvider : SourceInfoProviderBase<ILoggingService, LoggingRecord>
    {
        public LoggingRecordInfoProvider(ILoggingService service) : base(service)
        {
        }

        protected override void AddAdditionalProperties(PropertyInfoCollectionWrapper properties, LoggingRecord model)
        {
            ((PropertyInfoCollection)properties).SetValue("@IgnoreNameValidation", true, PrimitiveType.Boolean);
        }
    }
}
