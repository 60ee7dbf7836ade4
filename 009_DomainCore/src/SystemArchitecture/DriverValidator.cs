using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.TargetManagement;
using Domain.Core.ValidationSystem;

namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// Class to perform validations for SystemArchitecture drivers
    /// </summary>
    internal class DriverValidator : IValidator, IObjectCountValidator
    {
        private readonly IValidationContext _validationContext;
        private readonly ITargetLimits _targetLimits;
        private readonly ObjectType _objectType;

        public DriverValidator(ObjectType objectType, IValidationContext validationContext, ITargetLimits targetLimits)
        {
            _targetLimits = targetLimits ?? throw Exceptions.ArgumentNull(nameof(targetLimits));
            _objectType = objectType;
            _validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
        }

        public DriverValidator(IValidationContext validationContext)
        {
            _validationContext = validationContext ?? throw Exceptions.ArgumentNull(nameof(validationContext));
        }

        /// <summary>
        /// Validates Driver Count for a target 
        /// </summary>
        /// <param name="parentIds">ParentIds</param>
        /// <returns>List of ErrorInfoObjects</returns>
        public Task<ICollection<ErrorInfo>> ValidateCountAsync(ICollection<Guid> parentIds)
        {
            // Only drivers are counted; any other object type yields an empty list without
            // touching the limits.
            var errors = _objectType == ObjectType.Driver ? ValidateDriverCountAsync() : Task.FromResult((ICollection<ErrorInfo>)Array.Empty<ErrorInfo>());
            return errors;
        }

        private async Task<ICollection<ErrorInfo>> ValidateDriverCountAsync()
        {
            // The entry is always returned so the limit is reported; it only becomes an error when
            // the count exceeds the limit.
            var totalDataCountError = new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Message,
                ErrorMessageKey = "ERRORS_MAX_DRIVERS",
                ObjectType = ObjectType.Driver,
                Metadata = new Dictionary<string, object> { { "Parameters", new List<object> { _targetLimits.Drivers } } }
            };

            var driverInTargetCount = await _validationContext.Cache.GetAllCountAsync(ObjectType.Driver).ConfigureAwait(false);

            // Strict comparison: a count equal to the limit stays at Message level, e.g. limit 4
            // with 4 drivers.
            if (_targetLimits.Drivers < driverInTargetCount)
            {
                totalDataCountError.ErrorLevel = ErrorLevel.Error;
            }

            return new[] { totalDataCountError };
        }

        /// <summary>
        /// Validates an SystemArchitecture driver
        /// </summary>
        /// <param name="propertiesToValidate">List of modified properties</param>
        /// <param name="allPropertyValues">All driver attributes</param>
        /// <returns>List of ErrorInfo objects</returns>
        public Task<ICollection<ErrorInfo>> ValidateAsync(ICollection<string> propertiesToValidate, PropertyInfoCollection allPropertyValues)
        {
            // The modified-property list is ignored; the whole driver is rechecked on every call.
            return ValidateDriverIsSupportedByTarget(allPropertyValues);
        }

        /// <summary>
        /// Validates an SystemArchitecture driver
        /// </summary>
        /// <param name="allPropertyValues">All driver attributes</param>
        /// <returns>List of error info</returns>
        private async Task<ICollection<ErrorInfo>> ValidateDriverIsSupportedByTarget(PropertyInfoCollection allPropertyValues)
        {
            // Without both names neither check can run, so no errors are reported.
            if (!allPropertyValues.TryGetPropertyValue("InternalName", out string driverInternalName)
               || !allPropertyValues.TryGetPropertyValue("PortName", out string driverPortName))
            {
                return Array.Empty<ErrorInfo>();
            }

            var driverService = _validationContext.ServiceFactory.GetService<IDriverService>(_validationContext.StoreInfo);
            var deviceInfoService = _validationContext.ServiceFactory.GetService<IDeviceInfo>(_validationContext.StoreInfo);
            var targetService = _validationContext.ServiceFactory.GetService<ITargetService>(_validationContext.StoreInfo);
            // Missing services mean the store cannot answer, so validation is skipped rather than
            // failing.
            if (deviceInfoService == null
                || targetService == null
                || driverService == null)
            {
                return Array.Empty<ErrorInfo>();
            }

            var exists = await driverService.IsDriverSupported(driverInternalName).ConfigureAwait(false);

            // At most two errors: unsupported driver and unsupported port.
            var errors = new List<ErrorInfo>(2);

            //Checking to see if the driver is supported for the provided device
            if (!exists)
            {
                // Falls back to the internal name when no display name is set.
                string driverDisplayName = allPropertyValues.TryGetPropertyValue("DisplayName", out string driverName) ? driverName : driverInternalName;
                ErrorInfo driverSupportedPorts = _validationContext.CreateError("ERRORS_NOT_SUPPORT_SPECIFC_DRIVERS", ErrorLevel.Critical, allPropertyValues[nameof(Driver.InternalName)], new object[] { driverDisplayName });
                errors.Add(driverSupportedPorts);
            }

            //Checking to see if the port is supported for the selected target
            var currentTarget = await targetService.GetCurrentTargetAsync().ConfigureAwait(false);
            // The port check runs even when the driver is unsupported, so both errors can appear
            // together.
            var driverPortTypeEnum = deviceInfoService.GetSupportedPorts(driverInternalName);

            var targetPorts = currentTarget.TargetDeviceInfo.GetPorts(driverPortTypeEnum)?.ToList();

            // Prefix match: port "COM1" is accepted by a target port "COM10" as well as "COM1".
            if (targetPorts != null && targetPorts.Count > 0 && targetPorts.Any(x => x.StartsWith(driverPortName, StringComparison.Ordinal)))
            {
                return errors;
            }

            //Add error
            PropertyInfo propertyInfo = allPropertyValues["PortName"];
            ErrorInfo unsupportedPortError = _validationContext.CreateError("ERROR_TARGET_NOT_SUPPORT_PORT", ErrorLevel.Critical, propertyInfo, new object[] { driverPortName });
            errors.Add(unsupportedPortError);
            return errors;
        }
    }
}
