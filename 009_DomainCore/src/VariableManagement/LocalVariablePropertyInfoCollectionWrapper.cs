/*
 * Wraps a screen-bound LocalVariable's properties, passing its screen id to the shared base and
 * adding only the element count.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    internal class LocalVariablePropertyInfoCollectionWrapper : VariablePropertyInfoCollectionWrapperBase
    {
        public LocalVariablePropertyInfoCollectionWrapper(LocalVariable variable, System.Guid screenId)
               : base(variable, screenId) =>
            SetValue("NoOfElements", variable.NoOfElements, PrimitiveType.Int64);
    }
}
