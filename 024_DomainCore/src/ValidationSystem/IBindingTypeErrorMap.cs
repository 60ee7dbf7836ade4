using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Rates a binding from a source type to a target type.
    /// </summary>
    internal interface IBindingTypeErrorMap
    {
        ErrorLevel GetErrorLevel(PrimitiveType sourceType, PrimitiveType targetType);
    }
}
