/*
 * Bundles what a validation run shares: the store, the property value, converter and variable type
 * caches, two factories, and a helper that builds an ErrorInfo from a message key and level.
 */
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
	internal interface IValidationContext
    {
        StoreInfo StoreInfo { get; }

        IPropertyValueCache Cache { get; }

        IConverterTypeCache ConverterTypeCache { get; }

        IVariableTypeCache VariableTypeCache { get; }

        IServiceFactory ServiceFactory { get; }

        ISourceInfoProviderFactory SourceInfoProviderFactory { get; }

        ErrorInfo CreateError(string messageKey, ErrorLevel errorLevel, PropertyInfo propertyInfo, object[] parameters = null);
    }
}
