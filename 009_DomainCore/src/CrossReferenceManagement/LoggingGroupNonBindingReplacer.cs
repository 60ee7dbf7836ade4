using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;

namespace Domain.Core.CrossReferenceManagement
{
    /// <summary>
    /// Patches plain-text references inside logging groups through the logging service.
    /// </summary>
    internal class LoggingGroupNonBindingReplacer : NonBindingReplacerBase<LoggingGroup>
    {
        public LoggingGroupNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory,
            IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        { }

        protected override ObjectType ObjectType => ObjectType.LoggingGroup;

        protected override IServiceBase GetService()
        {
            return ServiceFactory.GetService<ILoggingService>();
        }
    }
}
