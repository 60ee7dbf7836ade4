using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Bellero.Shared.Extensions;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Helpers;
using Domain.Core.BindingSystem;
using Domain.Core.CodeGeneration;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;
using Domain.Core.ValidationSystem;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Shared script block functions known in the Business object level.
    /// </summary>
    public static partial class ScriptBlockFunctions
    {
        #region VariableDefinition related Functions

        /// <summary>
        /// Validates the indirect binding of the GlobalVariable, if specified
        /// </summary>
        /// <param name="props">The property values</param>
        /// <returns>The validation result</returns>
        [Function("ScriptBlockFunctions", "ValidateVariableIndirectBindingAsync")]
        public static Task<object> ValidateVariableIndirectBindingAsync(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            return ValidateVariableIndirectBindingInternalAsync(props);
        }

        #endregion

        #region StorageDefinition related Functions

        /// <summary>
        /// This function gets the allowed storage types list which will be applied in the storage type property value filter collection
        /// </summary>
        /// <param name="props">Function Parameter props containing all the property values</param>
        /// <returns>List of allowed storage types based on the target configured</returns>
        [Function("ScriptBlockFunctions", "GetAllowedStorageTypes")]
        public static Task<object> GetAllowedStorageTypes(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            if (props.Args == null || props.Args.Length < 1)
            {
                throw new InvalidOperationException("Args is null or Args count is not as expected");
            }

            return GetAllowedStorageTypesImplementation(props);
        }

        /// <summary>
        /// This function gets the allowed storage types list which will be applied in the storage type property value filter collection
        /// </summary>
        /// <param name="props">Function Parameter props containing all the property values</param>
        /// <returns>List of allowed storage types based on the target configured</returns>
        private static async Task<object> GetAllowedStorageTypesImplementation(FunctionParameter props)
        {
            string storagePropertyFullName = props.Args[0] as string;
            // Defaults to true, so with a single argument local storage is offered whenever the
            // device supports it. If the second argument fails to convert, the result of
            // TryConvert decides the flag.
            bool isLocalStorageSupportedByBlock = true;
            if (props.Args.Length > 1)
            {
                // If SDCards and USB are supported but Local storage is not then safely assuming that file system is not there (or file system validation will fail) 
                // hence no need to filter Istorage type "localstorage" here.
                PrimitiveValueConverter.TryConvert(props.Args[1], out isLocalStorageSupportedByBlock);
            }

            // A storage property name that is missing from the property values, including a null
            // first argument, yields null and not an empty list.
            if (!props.PropertyValues.TryGetValue(storagePropertyFullName, out PropertyInfo storagePropertyInfo))
            {
                return null;
            }

            Target target = await props.ValidationContext.ServiceFactory.GetService<ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false);

            // Offers only the enum names the target and block accept. USBStorage and SDCard follow
            // only the device; LocalStorage also needs the block flag, so a block without local
            // support never lists it. The result is lazily evaluated over the enum definition's
            // value list.
            return PropertyHelper.EnumDefinitionStore.GetEnumDefinition(storagePropertyInfo.Type)
                .ValueDefinitions.Where(option => IsStorageTypeSupportedByTarget(option.Name, target, isLocalStorageSupportedByBlock))
                .Select(o => o.Name);
        }

        /// <summary>
        /// Indicates whether the specified storage type is supported on the target device/system.
        /// </summary>
        /// <param name="storageType">Storage type</param>
        /// <param name="target">Target</param>
        /// <param name="isLocalStorageSupportedByBlock">Indicates whether local storage is supported by block</param>
        /// <returns>true if supported, false otherwise.</returns>
        private static bool IsStorageTypeSupportedByTarget(string storageType, Target target, bool isLocalStorageSupportedByBlock)
        {
            // Storage types are matched by enum member name and case-sensitively. Any other name,
            // including an unknown member, is reported as unsupported.
            if (storageType == "USBStorage" && target.TargetDeviceInfo.IsUsbSupported())
            {
                return true;
            }

            if (storageType == "SDCard" && target.TargetDeviceInfo.IsSdCardSupported())
            {
                return true;
            }

            return storageType == "LocalStorage" && target.TargetDeviceInfo.IsLocalStorageSupported() && isLocalStorageSupportedByBlock;
        }

        /// <summary>
        /// This function validates the storage type support on the target device/system
        /// </summary>
        /// <param name="props">Function Parameter props containing all the property values</param>
        /// <returns>True if the validation is success otherwise false with errors.</returns>
        [Function("ScriptBlockFunctions", "ValidateStorageType")]
        public static Task<object> ValidateStorageType(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            return ValidateStorageTypeImplementation(props);
        }

        /// <summary>
        /// This function validates the storage type support on the target device/system
        /// </summary>
        /// <param name="props">Function Parameter props containing all the property values</param>
        /// <returns>True if the validation is success otherwise false with errors.</returns>
        private static async Task<object> ValidateStorageTypeImplementation(FunctionParameter props)
        {
            string propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            // Indexes directly rather than using TryGetValue, so the property being validated must
            // be present in PropertyValues.
            PropertyInfo storagePropertyInfo = props.PropertyValues[propertyFullName];

            Target target = await props.ValidationContext.ServiceFactory.GetService<ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false);
            bool supportSdCard = target.TargetDeviceInfo.IsSdCardSupported();
            bool supportUsbStorage = target.TargetDeviceInfo.IsUsbSupported();
            bool supportLocalStorage = target.TargetDeviceInfo.IsLocalStorageSupported();
            EnumDefinition enumDefinition = props.ValidationContext.ServiceFactory.GetService<IEnumDefinitionStore>().GetEnumDefinition(storagePropertyInfo.Type);

            string currentSelectedOption = storagePropertyInfo.Value?.ToString();

            // Compares by enum value text, not by name, because the stored property value is the
            // enum value. First throws if the enum definition lacks any of these three members, so
            // all three must always be defined.
            string usb = enumDefinition.ValueDefinitions.First(x => x.Name == "USBStorage").Value.ToString();
            string sdCard = enumDefinition.ValueDefinitions.First(x => x.Name == "SDCard").Value.ToString();
            string local = enumDefinition.ValueDefinitions.First(x => x.Name == "LocalStorage").Value.ToString();
            // An empty or null selection counts as invalid storage, so a storage choice is
            // mandatory. A selected value not matching any of the three members passes this check.
            if (string.IsNullOrEmpty(currentSelectedOption) || (usb == currentSelectedOption && !supportUsbStorage) || (sdCard == currentSelectedOption && !supportSdCard) || (local == currentSelectedOption && !supportLocalStorage))
            {
                return new ErrorInfo
                {
                    PropertyFullName = propertyFullName,
                    ErrorMessageKey = "ERROR_INVALID_STORAGE",
                    ErrorLevel = ErrorLevel.Error
                };
            }

            // Check for ExternalEditor constraint only if this function is invoked as part of the Eject OperationEnum validation
            if (!props.PropertyValues.TryGetPropertyValue("Operation", out string operation) || operation != "Eject")
            {
                return null;
            }

            return await ValidateDataLocationForExternalDevice(props, propertyFullName, currentSelectedOption).ConfigureAwait(false);
        }

        /// <summary>
        /// This function validates persisted parent screens with StorageDLocation referencing external device
        /// </summary>
        /// <param name="props">Function Parameter props containing all the property values</param>
        /// <param name="propertyFullName">Property full name</param>
        /// <param name="storageValue">Selected storage value</param>
        /// <returns>Collection of validation errors</returns>
        private static async Task<object> ValidateDataLocationForExternalDevice(FunctionParameter props, string propertyFullName, string storageValue)
        {
            Collection<ErrorInfo> errorsInfo = new Collection<ErrorInfo>();

            // Screens, screen groups and popups are each checked against the global DataLocation
            // of that object type, and each contributes at most one error.
            ErrorInfo validationErrorScreens = await ValidateDataLocationPropertyForExternalOperationAsync(props, ObjectType.Screen, storageValue).ConfigureAwait(false);
            if (validationErrorScreens != null)
            {
                errorsInfo.Add(validationErrorScreens);
            }

            ErrorInfo validationErrorScreenGroups = await ValidateDataLocationPropertyForExternalOperationAsync(props, ObjectType.ScreenGroup, storageValue).ConfigureAwait(false);
            if (validationErrorScreenGroups != null)
            {
                errorsInfo.Add(validationErrorScreenGroups);
            }

            ErrorInfo validationErrorPopups = await ValidateDataLocationPropertyForExternalOperationAsync(props, ObjectType.Popup, storageValue).ConfigureAwait(false);
            if (validationErrorPopups != null)
            {
                errorsInfo.Add(validationErrorPopups);
            }

            if (!errorsInfo.Any())
            {
                return null;
            }

            // The summary error on the validated property is added after the per-object errors,
            // and only when at least one object type uses the ejected storage. The caller then
            // gets a collection of errors rather than a single ErrorInfo.
            errorsInfo.Add(new ErrorInfo
            {
                PropertyFullName = propertyFullName,
                ErrorMessageKey = "ERROR_EXTERNAL_STORAGE_OPERATIONS",
                ErrorLevel = ErrorLevel.Error
            });

            return errorsInfo;
        }

        /// <summary>
        /// This function validates persisted parent screens with StorageDLocation referencing external device
        /// </summary>
        /// <param name="props">Function Parameter props containing all the property values</param>
        /// <param name="objectType">Object Type</param>
        /// <param name="storageValue">Selected storage value</param>
        /// <returns>Collection of validation errors</returns>
        private static async Task<ErrorInfo> ValidateDataLocationPropertyForExternalOperationAsync(FunctionParameter props, ObjectType objectType, string storageValue)
        {
            PropertyInfoCollection screenProperties = await props.ValidationContext.Cache.GetGlobalPropertiesAsync(objectType).ConfigureAwait(false);
            DataLocation dataLocation = screenProperties.GetPropertyValueOrDefault("DataLocation", DataLocation.Default);

            // Default never conflicts. Otherwise the DataLocation name is compared
            // case-insensitively with the selected storage value, so that value text must match
            // the DataLocation member name.
            if (dataLocation == DataLocation.Default || !string.Equals(dataLocation.ToString(), storageValue, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // Lookup failures are ignored here, leaving an empty Guid or a null name in the error.
            screenProperties.TryGetPropertyValue("UniqueId", out Guid currentObjectuniqueId);
            screenProperties.TryGetPropertyValue("FullName", out string fullName);

            return new ErrorInfo
            {
                PropertyFullName = "DataLocation",
                ErrorMessageKey = "ERROR_EXTERNAL_STORAGE_EDITORS",
                ObjectType = objectType,
                ErrorLevel = ErrorLevel.Error,
                ParentIds = null,
                Subtype = null,
                ObjectUniqueId = currentObjectuniqueId,
                ObjectFullName = fullName,
                DeleteBeforeAdd = true
            };
        }

        #endregion

        #region HardwareConfiguration related Functions

        /// <summary>
        /// This function can be used to validate if the object passed is restricted or not
        /// </summary>
        /// <param name="props">The property values</param>
        /// <returns>Validates if the object passed is restricted and return appropriate error</returns>
        [Function]
        public static object IsPrimaryObjectType(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // Exactly two arguments are required: the name of the property holding the binding,
            // and the expected primary object type name.
            if (props.Args == null || props.Args.Length != 2)
            {
                throw new InvalidOperationException("Args is null or Args count is not as expected");
            }

            var restrictedObject = props.Args[0] as string;
            var primaryObjectType = props.Args[1] as string;
            // A missing property, or a value that is not a BindingValue, returns false rather than
            // an error.
            if (!props.PropertyValues.TryGetPropertyValue(restrictedObject, out object propertyValue) ||
                propertyValue is not BindingValue bindingValue)
            {
                return false;
            }

            // A null primary object type gives null after ToString, which never equals a non-null
            // expected name.
            var isCurrentObjectPrimaryObjectType =
                BindingTextHelper.GetPrimaryObjectType(bindingValue)?.ToString() == primaryObjectType;

            return isCurrentObjectPrimaryObjectType;
        }
        #endregion

        /// <summary>
        /// Validates the property value based on the type
        /// </summary>
        /// <param name="props">The property values</param>
        /// <returns>The validation result</returns>
        [Function]
        public static object ValidateDataTypeAndRange(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // A missing DataType, or one not listed below, skips validation and returns null.
            var dataType = props.PropertyValues.GetPropertyValueOrDefault("DataType", string.Empty);
            var result = dataType switch
            {
                "Bool" => ValidateBoolean(props),
                "String" => ValidateString(props),
                "Float" => ValidateDouble(props),
                "Time" => ValidateTime(props),
                "Date" => ValidateDate(props),
                "TimeOfDay" => ValidateTimeOfDay(props),
                "DateAndTime" => ValidateDateTime(props),
                "Int" => ValidateInt(props),
                "Address" => ValidateAddress(props),
                _ => null
            };

            return result;
        }

        /// <summary>
        /// Validates the property of type bool in Value Expression.
        /// </summary>
        /// <param name="props">The property values</param>
        /// <returns>The validation result</returns>
        private static object ValidateBoolean(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            return props.PropertyValues.TryGetPropertyValue<bool>("Value", out _)
                ? null
                : props.CreateError("ERROR_MESSAGE_INVALID_DATATYPE", ErrorLevel.Error);
        }

        /// <summary>
        /// Validates the property of type string in Value Expression.
        /// </summary>
        /// <param name="props">The property values</param>
        /// <returns>The validation result</returns>
        private static object ValidateString(FunctionParameter props)
        {
            const int MaxStringLength = 1024;
            var stringValue = props.PropertyValues.GetPropertyValueOrDefault<string>("Value", string.Empty);
            // A null or missing value passes. Only strings longer than 1024 characters fail, so
            // exactly 1024 is accepted.
            if (!(stringValue?.Length > MaxStringLength))
            {
                return null;
            }

            return props.CreateError("ERROR_STRINGLENGTHOVER", ErrorLevel.Error, 0, MaxStringLength);
        }

        /// <summary>
        /// Validates the property of type double in Value Expression.
        /// </summary>
        /// <param name="props">The property values</param>
        /// <returns>The validation result</returns>
        private static object ValidateDouble(FunctionParameter props)
        {
            // Only the conversion to double is checked. The reported range is the full double
            // range, so there is no extra bound.
            return props.PropertyValues.TryGetPropertyValue("Value", out double _)
                       ? null
                       : props.CreateError("ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT", ErrorLevel.Error, double.MinValue, double.MaxValue);
        }

        /// <summary>
        /// Validates the property of type time in miliseconds in Value Expression.
        /// </summary>
        /// <param name="props">The property values</param>
        /// <returns>The validation result</returns>
        private static object ValidateTime(FunctionParameter props)
        {
            // Time is held as an int millisecond count, so any value that converts to int passes.
            return props.PropertyValues.TryGetPropertyValue("Value", out int _)
                       ? null
                       : props.CreateError("ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT", ErrorLevel.Error, int.MinValue, int.MaxValue);
        }

        /// <summary>
        /// Validates the property of type date in Value Expression.
        /// </summary>
        /// <param name="props">The property values</param>
        /// <returns>The validation result</returns>
        private static object ValidateDate(FunctionParameter props)
        {
            // Both an unconvertible value and an out-of-range date fail. The bounds are shown in
            // invariant MM/dd/yyyy format, so the message does not depend on the current culture.
            return !props.PropertyValues.TryGetPropertyValue("Value", out DateTime dateTime) || (dateTime < DateTimeFunctions.MinDate || dateTime > DateTimeFunctions.MaxDate)
                       ? props.CreateError("ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT", ErrorLevel.Error, DateTimeFunctions.MinDate.ToString("MM/dd/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo), DateTimeFunctions.MaxDate.ToString("MM/dd/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo))
                       : null;
        }

        /// <summary>
        /// Validates the property of type TimeOfDay in Value Expression.
        /// </summary>
        /// <param name="props">The property values</param>
        /// <returns>The validation result</returns>
        private static object ValidateTimeOfDay(FunctionParameter props)
        {
            if (props == null)
            {
                throw new ArgumentNullException(nameof(props));
            }

            // TimeOfDay must lie between zero and TimeOfDayMax inclusive. Negative spans are
            // rejected.
            return !props.PropertyValues.TryGetPropertyValue("Value", out TimeSpan timeOfDay) || (timeOfDay < TimeSpan.Zero || timeOfDay > DateTimeFunctions.TimeOfDayMax)
                       ? props.CreateError("ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT", ErrorLevel.Error, TimeSpan.Zero, DateTimeFunctions.TimeOfDayMax)
                       : null;
        }

        /// <summary>
        /// Validates the property of type date time in Value Expression.
        /// </summary>
        /// <param name="props">The property values</param>
        /// <returns>The validation result</returns>
        private static object ValidateDateTime(FunctionParameter props)
        {
            return !props.PropertyValues.TryGetPropertyValue("Value", out DateTime dateTime) || (dateTime < DateTimeFunctions.MinDate || dateTime > DateTimeFunctions.MaxDate)
                       ? props.CreateError("ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT", ErrorLevel.Error, DateTimeFunctions.MinDate.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), DateTimeFunctions.MaxDate.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo))
                       : null;
        }

        /// <summary>
        /// Validates the property of type int in Value Expression.
        /// </summary>
        /// <param name="props">The property values</param>
        /// <returns>The validation result</returns>
        private static object ValidateInt(FunctionParameter props)
        {
            // The value is read as long so the signed and unsigned 32-bit ranges can both be
            // accepted. For example, -2147483648 and 4294967295 pass, but 4294967296 fails.
            var validInt = props.PropertyValues.TryGetPropertyValue("Value", out long value) &&
                           (value is >= int.MinValue and <= uint.MaxValue);
            return validInt ? null : props.CreateError("ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT", ErrorLevel.Error, int.MinValue, uint.MaxValue);
        }

        /// <summary>
        /// Validates the property of type Address in Value Expression.
        /// </summary>
        /// <param name="props">The property values</param>
        /// <returns>The validation result</returns>
        private static object ValidateAddress(FunctionParameter props)
        {
            return !props.PropertyValues.TryGetPropertyValue("Value", out string ipAddress) || !IpAddressHelper.IsAddressValid(ipAddress)
                       ? props.CreateError("ERROR_INVALID_IPADDRESS", ErrorLevel.Error)
                       : null;
        }

        /// <summary>
        /// Trigger blocks are validated only when they have an Actions script block. Every other
        /// block is validated only when IsConnectedToTriggerWithOperation is true, so a missing
        /// flag means skip.
        /// </summary>
        public static bool ShouldValidateBlock(PropertyInfoCollection props)
        {
            bool IsTriggerBlock()
            {
                return props.TryGetPropertyValue("Type", out string type) && type == "Trigger";
            }

            bool ShouldValidateTrigger()
            {
                return props.TryGetPropertyValue("Actions", out ScriptBlock _);
            }

            bool IsConnectedToTrigger()
            {
                return props.TryGetPropertyValue("IsConnectedToTriggerWithOperation", out bool value) && value;
            }

            if (IsTriggerBlock())
            {
                return ShouldValidateTrigger();
            }

            return IsConnectedToTrigger();
        }

        /// <summary>
        /// Validates the Object Property for Value Expression.
        /// </summary>
        /// <param name="scriptBlock">Script block </param>
        /// <returns>Error info </returns>
        private static ErrorInfo ValidateObjectProperty(ScriptBlock scriptBlock)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            // constant and localized texts have no objects
            // so avoid validating them for the presence of objects
            if (scriptBlock.ScriptObjectType != ScriptBlockType.Object ||
                scriptBlock.ScriptTypeName.Equals("Constant", StringComparison.OrdinalIgnoreCase) ||
                scriptBlock.ScriptTypeName.Equals("LanguageTextId", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var bindingSource = CodeGeneratorHelper.GetValueBlockSourcePropertyName(scriptBlock.ScriptTypeName);

            // Missing or undefined bindings are not reported by this check.
            if (!scriptBlock.TryGetValue<BindingValue>(bindingSource, out var bindingValue) || bindingValue.IsUndefined)
            {
                return null;
            }

            var primaryBindingSource = BindingValidationHelper.TryGetPrimarySource(bindingValue, out var nestedExecBinding);
            if (primaryBindingSource == null)
            {
                // could be an empty binding or undefined
                return null;
            }

            // A binding with no property is allowed only for an ExtendedFunctionLibrary or
            // FunctionBlock source. Any other object without a property is an error.
            if (primaryBindingSource.PropertyFullName == null)
            {
                if (primaryBindingSource.ObjectType == ObjectType.ExtendedFunctionLibrary ||
                    primaryBindingSource.ObjectType == ObjectType.FunctionBlock)
                {
                    return null;
                }

                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NO_PROPERTY"
                };
            }

            var propertyDefinition = PropertyHelper.PropertyDefinitionStore.GetPropertyDefinition(
                primaryBindingSource.ObjectType,
                primaryBindingSource.SubType,
                primaryBindingSource.PropertyFullName);

            // A property with no definition for this object type and subtype gets the same
            // no-property error as a missing property name.
            if (propertyDefinition == null)
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_NO_PROPERTY"
                };
            }

            // The property exists but is not marked as a binding source. The property full name is
            // passed as the message parameter.
            if (!propertyDefinition.AllowAsBindingSource)
            {
                var propertyFullName = propertyDefinition.PropertyFullName;
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "ERROR_MESSAGE_SOURCE_BINDABLE",
                    Metadata = new Dictionary<string, object>
                    {
                        { "Parameters", new List<string>() { propertyFullName } }
                    }
                };
            }

            return null;
        }

        /// <summary>
        /// Validate Unsupported Trigger Connections
        /// </summary>
        /// <param name="props">Function Parameter</param>
        /// <returns>error inforamation</returns>
        private static ErrorInfo ValidateUnsupportedTriggerConnections(FunctionParameter props)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            if (!props.PropertyValues.TryGetPropertyValue(propertyFullName, out ScriptBlock scriptBlock))
            {
                return null;
            }

            var bindingSource = CodeGeneratorHelper.GetValueBlockSourcePropertyName(scriptBlock.ScriptTypeName);
            if (!scriptBlock.TryGetValue(bindingSource, out BindingValue bindingValue))
            {
                return null;
            }

            var primaryBindingSource = BindingValidationHelper.TryGetPrimarySource(bindingValue, out var nestedExecBinding);
            // Only DataItem sources whose subtype is in UnsupportedTouchTriggerObjectList are
            // rejected. The parameter is the object full name, not a list.
            if (primaryBindingSource != null && primaryBindingSource.ObjectType == ObjectType.DataItem && UnsupportedTouchTriggerObjectList.Contains(primaryBindingSource.SubType))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALID_OBJECT",
                    Metadata = new Dictionary<string, object>
                {
                    { "Parameters", primaryBindingSource.ObjectFullName }
                }
                };
            }

            return null;
        }

        /// <summary>
        /// Validates if the object is supported
        /// </summary>
        /// <param name="properties">Properties collection</param>
        /// <param name="objectName">The object name to be full and front cased </param>
        /// <returns>Error if any</returns>
        private static ErrorInfo ValidateIfObjectSupported(PropertyInfoCollection properties, string objectName)
        {
            const string BuildErrorMessageUnsupportedObject = "BUILD_ERROR_MESSAGE_UNSUPPORTED_OBJECT";
            // A missing Type is treated as unsupported rather than skipped.
            if (!properties.TryGetPropertyValue("Type", out string objectType))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = BuildErrorMessageUnsupportedObject,
                    Metadata = new Dictionary<string, object>
                                 {
                                     { "Parameters", objectName }
                                 }
                };
            }

            // Any type name that parses as a LayoutType is rejected, along with the listed
            // unsupported touch-trigger types.
            if (UnsupportedTouchTriggerObjectList.Contains(objectType) || objectType.TryParseToEnum(out LayoutType type))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = BuildErrorMessageUnsupportedObject,
                    Metadata = new Dictionary<string, object>
                                 {
                                     { "Parameters", objectName }
                                 }
                };
            }

            return null;
        }

        /// <summary>
        /// Get binding source
        /// </summary>
        /// <param name="props">function parameter</param>
        /// <returns>binding source</returns>
        private static BindingSource GetBindingSource(FunctionParameter props)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;

            // if not value block skip
            if (!props.PropertyValues.TryGetPropertyValue(propertyFullName, out ScriptBlock scriptBlock) ||
                !scriptBlock.ScriptTypeName.Equals("ScreenObject", StringComparison.Ordinal))
            {
                return null;
            }

            var bindingSource = CodeGeneratorHelper.GetValueBlockSourcePropertyName(scriptBlock.ScriptTypeName);
            if (!scriptBlock.TryGetValue(bindingSource, out BindingValue bindingValue) ||
                bindingValue.IsUndefined)
            {
                return null;
            }

            return BindingValidationHelper.TryGetPrimarySource(bindingValue, out var nestedExecBinding);
        }

        private static object ValidateScheduleTriggerProperty(FunctionParameter props, string errorMessageKey)
        {
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            // A missing or empty schedule value gives a warning with the caller's message key, not
            // an error, so the build is not blocked.
            if (!props.PropertyValues.TryGetPropertyValue(propertyFullName, out string value) || string.IsNullOrEmpty(value))
            {
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Warning,
                    ErrorMessageKey = errorMessageKey,
                };
            }

            return null;
        }
    }
}
