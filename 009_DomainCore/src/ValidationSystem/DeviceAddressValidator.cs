using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem
{
	/// <summary>
	/// Validates a <see cref="DeviceAddress"/> object.
	/// </summary>
	internal class DeviceAddressValidator : IDeviceAddressValidator
	{
		private readonly IPropertyDefinitionStore _propertyDefinitionStore;
		private readonly IEnumDefinitionStore _enumDefinitionStore;
		private readonly ISourceInfoProviderFactory _sourceInfoProviderFactory;
		private readonly IFunctionProvider _functionProvider;
		private readonly IErrorInfoFactory _errorInfoFactory;
		private readonly IValidationContextFactory _validationContextFactory;

		/// <summary>
		/// Initializes a new instance of <see cref="DeviceAddressValidator"/>.
		/// </summary>
		/// <param name="propertyDefinitionStore">The property definition store to use.</param>
		/// <param name="enumDefinitionStore">The enum definition store to use.</param>
		/// <param name="sourceInfoProviderFactory">The factory to use for getting property values, properties and enum values
		/// based on <see cref="SourceInfo"/>.</param>
		/// <param name="functionProvider">The function provider to use for invoking functions.</param>
		/// <param name="errorInfoFactory">The factory to use to create error info instances.</param>
		/// <param name="validationContextFactory">The factory to use to create validation contexts.</param>
		/// <exception cref="ArgumentNullException">Any parameter is null.</exception>
		public DeviceAddressValidator(IDeviceAddressPropertyDefinitionReader propertyDefinitionStore, IEnumDefinitionStore enumDefinitionStore,
			ISourceInfoProviderFactory sourceInfoProviderFactory, IFunctionProvider functionProvider, IErrorInfoFactory errorInfoFactory,
			IValidationContextFactory validationContextFactory)
		{
			_propertyDefinitionStore = propertyDefinitionStore ?? throw new ArgumentNullException(nameof(propertyDefinitionStore));
			_enumDefinitionStore = enumDefinitionStore ?? throw new ArgumentNullException(nameof(enumDefinitionStore));
			_sourceInfoProviderFactory = sourceInfoProviderFactory ?? throw new ArgumentNullException(nameof(sourceInfoProviderFactory));
			_functionProvider = functionProvider ?? throw new ArgumentNullException(nameof(functionProvider));
			_errorInfoFactory = errorInfoFactory ?? throw new ArgumentNullException(nameof(errorInfoFactory));
			_validationContextFactory = validationContextFactory ?? throw new ArgumentNullException(nameof(validationContextFactory));
		}

		/// <inheritdoc />
		public async Task<ICollection<ErrorInfo>> ValidateAsync(ObjectInfo objectInfo, StoreInfo storeInfo)
		{
			// The names of all properties present on the object are passed along so the generic
			// validator knows which properties were stored.
			var storedStoreNameList = objectInfo.Properties.Select(property => property.PropertyFullName).ToList();
			// A fresh validation context is built per call from the store info, so nothing is
			// shared between validations.
			var validationContext = _validationContextFactory.CreateDefault(storeInfo);

			// A new generic validator is created for every call, scoped to the object's type and
			// sub type name.
			var deviceAddressPropertyValidator = new GenericPropertyValidator(objectInfo.Type, objectInfo.SubTypeName,
				_propertyDefinitionStore, _enumDefinitionStore, _functionProvider, _errorInfoFactory, validationContext);

			var result = await deviceAddressPropertyValidator.ValidateAsync(storedStoreNameList, objectInfo.Properties).ConfigureAwait(false);
			return result;
		}
	}
}
