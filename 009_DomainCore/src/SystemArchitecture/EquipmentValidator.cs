/*
 * Validates equipment properties in two steps. First it loads the stored equipment through the
 * store's IDriverService and adds an informational entry when one of its checksum values converts
 * to 1. Then it checks the IP address format of each property named in propertiesToValidate. Both
 * steps append to one shared error list, which is returned to the caller. If any requested
 * property name is missing from the supplied values, the second step is skipped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// Class to perform validations for System Architecture equipment
    /// </summary>
    internal class EquipmentValidator : IValidator
    {
        private readonly IErrorInfoFactory _errorInfoFactory;
        private readonly IValidationContext _validationContext;

        public EquipmentValidator(IErrorInfoFactory errorInfoFactory, IValidationContext validationContext)
        {
            _errorInfoFactory = errorInfoFactory ?? throw Exceptions.ArgumentNull(nameof(errorInfoFactory));
            _validationContext = validationContext ?? throw Exceptions.ArgumentNull(nameof(validationContext));
        }

        /// <summary>
        /// Validates System Architecture equipment
        /// </summary>
        /// <param name="propertiesToValidate">List of modified properties</param>
        /// <param name="allPropertyValues">All equipment attributes</param>
        /// <returns>List of ErrorInfo objects</returns>
        public async Task<ICollection<ErrorInfo>> ValidateAsync(ICollection<string> propertiesToValidate, PropertyInfoCollection allPropertyValues)
        {
            var errors = new List<ErrorInfo>();
            // Runs before the property lookups, so its informational entry is still returned when
            // the loop below exits early.
            await ValidateComplexTypeCheckSumValueAsync(errors, allPropertyValues).ConfigureAwait(false);
            // Collects only the requested properties; a null propertiesToValidate leaves it empty,
            // and no IP check runs.
            var allEquipmentProperties = new PropertyInfoCollection();
            if (propertiesToValidate != null)
            {
                foreach (string prop in propertiesToValidate)
                {
                    if (allPropertyValues.TryGetValue(prop, out PropertyInfo propInfo))
                    {
                        allEquipmentProperties.Add(propInfo);
                    }
                    else
                    {
                        // A single unknown property name stops the whole pass, so properties found
                        // earlier in the loop are not IP-checked either.
                        return errors;
                    }
                }
            }

            ValidateEquipmentData(propertiesToValidate, allEquipmentProperties, errors);
            return errors;
        }

        private void ValidateEquipmentData(ICollection<string> propertiesToValidate, PropertyInfoCollection allPropertyValues, ICollection<ErrorInfo> errors)
        {
            if (propertiesToValidate != null)
            {
                foreach (string prop in propertiesToValidate)
                {
                    if (allPropertyValues.TryGetValue(prop, out PropertyInfo propertyInfo))
                    {
                        ValidateIpAddress(errors, propertyInfo);
                    }
                }
            }
        }

        private void ValidateIpAddress(ICollection<ErrorInfo> errors, PropertyInfo propertyInfo)
        {
            // Contains matches the name anywhere in the full name, so a nested path such as
            // "Settings.IpAddress" is checked as well as "IpAddress".
            if (propertyInfo.PropertyFullName.Contains(nameof(Equipment.IpAddress))
                && !IpAddressHelper.IsAddressValid(propertyInfo.Value.ToString()))
            {
                errors.Add(_errorInfoFactory.CreateError("ERROR_INVALID_IPADDRESS", ErrorLevel.Critical, propertyInfo));
            }
        }

        private async Task ValidateComplexTypeCheckSumValueAsync(ICollection<ErrorInfo> errors, PropertyInfoCollection allPropertyValues)
        {
            // Equipment is read through the IDriverService instance; with no such service
            // registered for the store, the checksum step adds nothing.
            var eqpSvc = _validationContext.ServiceFactory.GetService<IDriverService>(_validationContext.StoreInfo);
            if (eqpSvc == null)
            {
                return;
            }

            if (!allPropertyValues.TryGetValue(nameof(Equipment.UniqueId), out PropertyInfo uniqueIdProperty))
            {
                return;
            }

            // The conversion result is not checked, so a value that fails to convert falls through
            // to a lookup with the Guid's default value.
            PrimitiveValueConverter.TryConvert(uniqueIdProperty.Value, out Guid equipmentUniqueId);
            var equipment = await eqpSvc.GetByIdAsync<Equipment>(equipmentUniqueId).ConfigureAwait(false);
            if (equipment == null)
            {
                return;
            }

            // Only a checksum value that converts to the integer 1 yields the entry; 0, other
            // numbers or values that do not convert add nothing.
            if (PrimitiveValueConverter.TryConvert(equipment.ChecksumValues["SL_USESCOMPLEXTYPE"], out int complexTypeEnabled)
                && complexTypeEnabled == 1)
            {
                errors.Add(new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Informational,
                    ErrorMessageKey = "NESTED_UNLOCATED_VARIABLE_INFO",
                    ObjectUniqueId = equipmentUniqueId,
                    ObjectType = ObjectType.Equipment,
                    ObjectFullName = equipment.Name
                });
            }
        }
    }
}
