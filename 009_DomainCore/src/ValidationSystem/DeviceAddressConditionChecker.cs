using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem
{
	/// <summary>
	/// Checks the conditions defined in a property value definition to determine whether the value is valid or not. 
	/// This is meant to be used by DeviceAddress validator only!
	/// </summary>
	internal class DeviceAddressConditionChecker : ConditionChecker, IDeviceAddressConditionChecker
	{
		/// <summary>
		/// Initializes a new instance of <see cref="DeviceAddressConditionChecker"/>.
		/// </summary>
		/// <param name="propertyDefinitionStore">The property definition store to use for getting property info.</param>
		/// <param name="enumDefinitionStore">The enum definition store to use for enum related checks.</param>
		/// <param name="functionProvider">A function provider for evaluating function expressions.</param>
		/// <param name="validationContextFactory">A factory for creating validation contexts.</param>
		/// <exception cref="ArgumentNullException"><paramref name="propertyDefinitionStore"/>, <paramref name="enumDefinitionStore"/>, 
		/// <paramref name="functionProvider"/>, or <paramref name="validationContextFactory"/> is null.</exception>
		public DeviceAddressConditionChecker(IDeviceAddressPropertyDefinitionReader propertyDefinitionStore, IEnumDefinitionStore enumDefinitionStore,
			IFunctionProvider functionProvider, IValidationContextFactory validationContextFactory)
			: base(propertyDefinitionStore, enumDefinitionStore, functionProvider, validationContextFactory)
		{
		}

		/// <inheritdoc/>
		protected override async Task<IList<EnumValueDefinition>> GetAllowedEnumValuesAsync(PropertyDefinition impactedPropertyDefinition,
			ValueInfoValueResolver valueResolver, string actionValue)
		{
			// Only properties whose default value is a device address choice selector get their
			// choices from the selector; every other property falls through to the base checker
			// unchanged.
			if (impactedPropertyDefinition.DefaultValue is DeviceAddressChoiceSelector choiceSelector)
			{
				var valueToSet = await GetValueToSetAsync(valueResolver, actionValue).ConfigureAwait(false);
				// When no value to set can be resolved, no choice is allowed, so an empty list is
				// returned rather than the full option set.
				if (valueToSet == null)
					return Array.Empty<EnumValueDefinition>();

				var choices = new EnumDefinition();
				// The options depend on the local "DeviceAddressDataType" property, which must be
				// present with a non-null value here; the null-forgiving operators only silence
				// warnings, so a missing property throws at run time.
				choices.ValueDefinitions.AddRange(choiceSelector.GetOptions(valueResolver.GetLocalProperty("DeviceAddressDataType")!.Value!.ToString()!));
				return PrimitiveValueConverter.ConvertToEnumValueDefinitions(choices, valueToSet);
			}

			return await base.GetAllowedEnumValuesAsync(impactedPropertyDefinition, valueResolver, actionValue).ConfigureAwait(false);
		}
	}
}
