/*
 * Turns local variables into property-info collections for one screen. Each non-null model is
 * wrapped together with the screen id fixed at construction, and the service goes to the base
 * provider.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;

namespace Domain.Core.VariableManagement
{
    internal partial class LocalVariableSourceInfoProvider : SourceInfoProviderBase<ILocalVariableService, LocalVariable>
    {
        private readonly Guid _screenId;

        public LocalVariableSourceInfoProvider(Guid screenId, ILocalVariableService service) : base(service) => _screenId = screenId;

        public override PropertyInfoCollection ConvertToPropertyInfoCollection(LocalVariable model)
        {
            if (model is null) { throw new ArgumentNullException(nameof(model)); }
            return new LocalVariablePropertyInfoCollectionWrapper(model, _screenId);
        }
    }
}
