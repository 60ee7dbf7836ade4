/*
 * Validation and applicability functions for accessory properties, each called with a
 * FunctionParameter. Both validators stay silent when the binding check already produced default
 * errors. Both share CheckIsExternalVariable, which loads the binding's primary source object from
 * the validation cache and flags it when that object's own Source is also a binding. They differ
 * only for an unbound value: scanned strings require a binding, while byte counts do not.
 */
using Domain.Core.Common;
using Domain.Core.ValidationSystem;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;

namespace Domain.Core.AccessoryManagement
{
    [CustomFunctionProvider(false)]
    public static class AccessoryFunctions
    {
        private const string LinuxTarget = "Linux";

        /// <summary>
        /// Validates that the scanned strings are bound to a variable
        /// </summary>
        [Function()]
        public static async Task<ErrorInfo> ValidateScannedStrings(FunctionParameter props)
        {
            // Default binding errors are already reported for this property, so returning null
            // avoids a second error for the same problem.
            if (props.BindingValidationResult.DefaultErrors.Count != 0)
            {
                return null;
            }
            // A bound value is judged by its source object, and any unbound value, such as a
            // literal, is reported as a missing variable.
            return props.PropertyToBeValidated.Value is BindingValue
                ? await CheckIsExternalVariable(props).ConfigureAwait(false)
                : props.CreateErrorWithDefaultParams("ERROR_USB_BARCODE_READER_EMPTY_VARIABLE", ErrorLevel.Error);
        }

        /// <summary>
        /// Checks whether the current object is bound with a variable
        /// </summary>
        private static async Task<ErrorInfo> CheckIsExternalVariable(FunctionParameter props)
        {
            var sourceId = props.BindingValidationResult.PrimarySource.ObjectId;
            // Without a source object id there is nothing to look up, so no error is raised.
            if (!sourceId.HasValue)
            {
                return null;
            }
            var properties = await props.ValidationContext.Cache.GetPropertiesAsync(props.BindingValidationResult.PrimarySource.ObjectType, sourceId.Value, props.BindingValidationResult.PrimarySource.ScreenId).ConfigureAwait(false);
            if (properties == null)
            {
                // A binding whose source object cannot be loaded is treated as an exception rather
                // than as a validation error.
                throw new ObjectNotFoundException(sourceId.Value, props.BindingValidationResult.PrimarySource.ObjectType);
            }
            // The error applies only when the source object's Source property is itself a binding.
            // A missing Source property or a plain value passes.
            if (properties.TryGetPropertyValue("Source", out var sourceValue) && sourceValue is BindingValue)
            {
                return props.CreateErrorWithDefaultParams("ERROR_USB_BARCODE_READER_EMPTY_VARIABLE", ErrorLevel.Error);
            }
            return null;
        }

        /// <summary>
        /// Validate number of bytes in the scanned strings
        /// </summary>
        [Function]
        public static async Task<ErrorInfo> ValidateNumberOfBytes(FunctionParameter props)
        {
            if (props.BindingValidationResult.DefaultErrors.Count != 0)
            {
                return null;
            }
            // Unlike ValidateScannedStrings, an unbound value is accepted here without any error.
            if (!(props.PropertyToBeValidated.Value is BindingValue))
            {
                return null;
            }
            return await CheckIsExternalVariable(props).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks whether the Key Code is applicable or not
        /// </summary>
        [Function("AccessoryFunctions", "IsKeyCodeApplicable")]
        public static object IsKeyCodeApplicable(FunctionParameter props)
        {
            // With no parameters or an empty argument list, the key code is reported as not
            // applicable.
            if (props == null || props.Args?.Length < 1)
            {
                return false;
            }
            var args = props.Args?.OfType<PropertyInfo>().First();
            // Returns true only when the first PropertyInfo argument has a non-null value other
            // than the Linux target: a value of "Linux" gives false, and any other value gives
            // true. A null Args also gives false, because args ends up null.
            return args != null && args.Value != null && !args.Value.Equals(LinuxTarget);
        }
    }
}
