/*
 * Checks a script block's properties against the selected target's settings and returns errors for
 * blocks the target cannot run. ValidateAsync needs a non-null property collection.
 * ValidateInternalAsync first asks whether the block counts as connected: a block that is not
 * connected gets at most a warning, and only if it is a root block. A connected block's SubType
 * picks one of two checks on the globally cached Target properties. One check compares the target
 * OS against a forbidden OS name, and the other accepts only two target types. Error keys are
 * chosen once, in the constructor, from the app environment service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// ScriptBlockValidator is the CustomValidator for all the blocks
    /// </summary>
    internal class ScriptBlockValidator : IValidator
    {
        private readonly IValidationContext _validationContext;
        private readonly string _unsupportedTriggerErrorKey;
        private readonly string _unsupportedOperationErrorKey;
        
        public ScriptBlockValidator(IValidationContext validationContext)
        {
            // The validation context is also the source of the service factory and the cache used
            // later, so it must not be null.
            _validationContext = validationContext ?? throw Exceptions.ArgumentNull(nameof(validationContext));
            var appEnvService = validationContext.ServiceFactory.GetService<IAppEnvService>();
            if(appEnvService == null)
            {
                // Construction fails outright when the service factory yields no IAppEnvService,
                // because both error keys depend on it.
                throw Exceptions.ArgumentNull(nameof(appEnvService));
            }

            // The environment flag decides which of two key variants every unsupported-trigger and
            // unsupported-operation error from this instance carries.
            _unsupportedTriggerErrorKey = appEnvService.IsPelteTro ? "TRIGGER_NOT_SUPPORTED_BY_SELECTED_TARGET_PELTETRO" : "TRIGGER_NOT_SUPPORTED_BY_SELECTED_TARGET";
            _unsupportedOperationErrorKey = appEnvService.IsPelteTro ? "OPERATION_NOT_SUPPORTED_BY_SELECTED_TARGET_PELTETRO" : "OPERATION_NOT_SUPPORTED_BY_SELECTED_TARGET";
        }
        
        /// <summary>
        /// Calls the ValidateInternalAsync to validate the block.
        /// </summary>
        /// <param name="propertiesToValidate"> List of Properties that need to be validated. </param>
        /// <param name="allPropertyValues"> List of all available Properties </param>
        public Task<ICollection<ErrorInfo>> ValidateAsync(ICollection<string> propertiesToValidate, PropertyInfoCollection allPropertyValues)
        {
            if (allPropertyValues == null)
            {
                throw new ArgumentNullException(nameof(allPropertyValues));
            }

            // The result is built from allPropertyValues alone.
            return ValidateInternalAsync(allPropertyValues);
        }

        /// <summary>
        /// Checks that a connected block is supported by the selected target.
        /// A root block that is not connected gets a warning.
        /// </summary>
        /// <param name="allPropertyValues"> List of all available Properties </param>
        /// <returns>ErrorInfo</returns>
        private async Task<ICollection<ErrorInfo>> ValidateInternalAsync(PropertyInfoCollection allPropertyValues)
        {
            // The connected check goes through ScriptBlockFunctions.ShouldValidateBlock.
            if (!ValidateIfBlockConnected(allPropertyValues))
            {
                // A missing IsRootBlock property counts as false, so such a block yields an empty
                // error list rather than the warning.
                bool isRootBlock = allPropertyValues.GetPropertyValueOrDefault<bool>("IsRootBlock", false);
                return isRootBlock ? new[] { new ErrorInfo { ErrorLevel = ErrorLevel.Warning, ErrorMessageKey = LocalizationTexts.BlockNotConnectedToActionWarning } } : Array.Empty<ErrorInfo>();
            }

            if (!allPropertyValues.TryGetPropertyValue("SubType", out string subType))
            {
                // SubType is required only once the block is connected; a connected block without
                // it makes validation throw instead of returning errors.
                throw new KeyNotFoundException("SubType");
            }

            // The Target properties are fetched for every connected block, even when its SubType
            // matches no case below.
            var targetPropertyInfoCollection = await _validationContext.Cache.GetGlobalPropertiesAsync(ObjectType.Target).ConfigureAwait(false);
            // The two mouse triggers are blocked on a "Linux" target, Talviza on a "Window"
            // target, and the local storage operation on any target type outside the accepted
            // pair. Any other SubType gives no errors.
            switch (subType)
            {
                case "MouseOver":
                    return ValidateBasedOnTargetOsType(targetPropertyInfoCollection, "MouseOver", "Linux", _unsupportedTriggerErrorKey);
                case "MouseRightClick":
                    return ValidateBasedOnTargetOsType(targetPropertyInfoCollection, "MouseRightClick", "Linux", _unsupportedTriggerErrorKey);
                case BlockNames.Operation.Talviza:
                    return ValidateBasedOnTargetOsType(targetPropertyInfoCollection, BlockNames.Operation.Talviza, "Window", _unsupportedOperationErrorKey);
                case BlockNames.Operation.PerformLocalStorageOperation:
                    return ValidateBasedOnTargetType(targetPropertyInfoCollection, BlockNames.Operation.PerformLocalStorageOperation, _unsupportedOperationErrorKey);
            }

            return Array.Empty<ErrorInfo>();
        }

            private static bool ValidateIfBlockConnected(PropertyInfoCollection allPropertyValues)
            {
                return ScriptBlockFunctions.ShouldValidateBlock(allPropertyValues);
            }

        private static ICollection<ErrorInfo> ValidateBasedOnTargetOsType(PropertyInfoCollection targetPropertyInfoCollection, string targetBlockName, string unsupportedTargetOsName, string errorMessageKey)
        {
            // Both target keys must be present; a missing one throws KeyNotFoundException rather
            // than reporting a validation error.
            if (!targetPropertyInfoCollection.TryGetValue("TargetInfo.TargetOSType", out var targetOs))
            {
                throw Exceptions.KeyNotFoundException("TargetOsType");
            }

            if (!targetPropertyInfoCollection.TryGetValue("TargetInfo.TargetType", out var targetType))
            {
                throw Exceptions.KeyNotFoundException("TargetType");
            }

            // An empty OS on an "iPC" target counts as "Window". For example, OS "" with type
            // "iPC" blocks the Talviza operation.
            var targetOsTypeName = string.IsNullOrEmpty(targetOs.Value?.ToString()) && targetType.Value.ToString().Equals("iPC", StringComparison.Ordinal) ? "Window" : targetOs.Value?.ToString() ?? string.Empty;

            // The OS match ignores case. For example, OS "linux" with MouseOver gives one
            // WarningAsError whose Parameters metadata is "MouseOver".
            if (targetOsTypeName.Equals(unsupportedTargetOsName, StringComparison.OrdinalIgnoreCase))
            {
                return new[] { new ErrorInfo { ErrorLevel = ErrorLevel.WarningAsError, ErrorMessageKey = errorMessageKey, Metadata = new Dictionary<string, object> { { "Parameters", targetBlockName } } } };
            }

            return Array.Empty<ErrorInfo>();
        }

        private static ICollection<ErrorInfo> ValidateBasedOnTargetType(PropertyInfoCollection targetPropertyInfoCollection, string targetBlockName, string errorMessageKey)
        {
            if (!targetPropertyInfoCollection.TryGetValue("TargetInfo.TargetType", out var targetTypeProperty))
            {
                throw Exceptions.KeyNotFoundException("TargetType");
            }

            var targetType = targetTypeProperty.Value;
            if (targetType == null)
            {
                // A present but null TargetType value throws NotSupported instead of producing an
                // error.
                throw Exceptions.NotSupported("TargetType property value cannot be null");
            }

            // Both accepted names are compared ignoring case, so "aurora22" passes. Any other type
            // name, including an empty one, yields one WarningAsError naming the block.
            if (!targetType.ToString().Equals("Aurora", StringComparison.OrdinalIgnoreCase) && !targetType.ToString().Equals("Aurora22", StringComparison.OrdinalIgnoreCase))
            {
                return new[] { new ErrorInfo { ErrorLevel = ErrorLevel.WarningAsError, ErrorMessageKey = errorMessageKey, Metadata = new Dictionary<string, object> { { "Parameters", targetBlockName } } } };
            }

            return Array.Empty<ErrorInfo>();
        }
    }
}
