/*
 * Holds the store, caches and service factory that validators share for one store, and builds
 * error entries through the factory's error-info service.
 */
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem;

internal sealed class ValidationContext : IValidationContext
{
    private readonly IErrorInfoFactory _errorInfoFactory;

    public StoreInfo StoreInfo { get; }

    public IPropertyValueCache Cache { get; }

    public IServiceFactory ServiceFactory { get; }

    public IConverterTypeCache ConverterTypeCache { get; }

    public IVariableTypeCache VariableTypeCache { get; }

    public ISourceInfoProviderFactory SourceInfoProviderFactory { get; }

    public ValidationContext(ISourceInfoProviderFactory sourceInfoProviderFactory, IConditionChecker conditionChecker, IServiceFactory serviceFactory, StoreInfo storeInfo)
    {
        StoreInfo = storeInfo ?? throw Exceptions.ArgumentNull(nameof(storeInfo));
        SourceInfoProviderFactory = sourceInfoProviderFactory ?? throw Exceptions.ArgumentNull(nameof(sourceInfoProviderFactory));
        // The cache gets this context while ServiceFactory and the type caches are still unset, so
        // reordering these assignments changes what the cache can reach while it is created.
        Cache = PropertyValueCache.CreateDefault(this, sourceInfoProviderFactory, conditionChecker);
        ServiceFactory = serviceFactory ?? throw Exceptions.ArgumentNull(nameof(ServiceFactory));
        ConverterTypeCache = new ConverterTypeCache(this);
        VariableTypeCache = new VariableTypeCache(serviceFactory, storeInfo);
        // The error factory is resolved once here and reused by every CreateError call.
        _errorInfoFactory = serviceFactory.GetService<IErrorInfoFactory>();
    }

    public ErrorInfo CreateError(string messageKey, ErrorLevel errorLevel, PropertyInfo propertyInfo, object?[]? parameters = null)
    {
        return _errorInfoFactory.CreateError(messageKey, errorLevel, propertyInfo, parameters);
    }
}
