/*
 * Static validation and condition functions for variable properties, each marked [Function] and
 * reading the variable's values from a FunctionParameter bag keyed by property name. Boolean
 * checks return a boxed bool, and validators return null when the value is acceptable or an
 * ErrorInfo naming the property and a message key. The device-address checks share one path: the
 * binding Source gives the equipment, the equipment's ParentId gives the driver, both come from
 * the validation cache, and the driver's address reader or driver manager then judges the address.
 * The Min, Max and InitialValue checks compare strings against each other and against the limits
 * of the declared DataType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Contains validation functions for variable properties.
    /// </summary>
    [CustomFunctionProvider]
    public static class VariableFunctions
    {
        /// <summary>
        /// Check ParentId is empty
        /// </summary>
        /// <param name="props">function parameter for validation</param>
        /// <returns>returns if a variable is independent</returns>
        [Function]
        public static object IsParentNull(FunctionParameter props)
        {
            // A missing ParentId and an explicit Guid.Empty both count as a root-level variable.
            return (props.GetValueOrDefault<Guid?>("ParentId") ?? Guid.Empty) == Guid.Empty;
        }

        /// <summary>
        /// Check variable is Udt Structure
        /// </summary>
        /// <param name="props">function parameter for validation</param>
        /// <returns>returns if a variable is structure or not</returns>
        [Function]
        public static object IsUdtStructure(FunctionParameter props)
        {
            // The flag's stored value must be a boxed bool for the cast to succeed; an absent flag
            // or a null props yields false.
            return props != null && props.PropertyValues.TryGetValue(VariablePropertyName.IsUdtStructure, out var prop) && (bool)prop.Value;
        }

        /// <summary>
        /// Check variable is Udt Array
        /// </summary>
        /// <param name="props">function parameter for validation</param>
        /// <returns>returns if a variable is array or not</returns>
        [Function]
        public static object IsUdtArray(FunctionParameter props)
        {
            // Same pattern as IsUdtStructure: true only when the IsUdtArray flag is present and
            // set.
            return props != null && props.PropertyValues.TryGetValue(VariablePropertyName.IsUdtArray, out var prop) && (bool)prop.Value;
        }

        /// <summary>
        /// True only when DataType names a primitive type and the IsArray flag is set; a missing
        /// DataType or a non-primitive type name returns false without reading IsArray.
        /// </summary>
        [Function]
        public static object IsPrimitiveArray(FunctionParameter props)
        {
            if (props != null && props.PropertyValues.TryGetValue("DataType", out var propInfo))
            {
                // A null DataType value is checked as an empty string.
                if (VariableType.IsPrimitiveType(propInfo.Value?.ToString() ?? string.Empty))
                {
                    return props.PropertyValues.TryGetValue(VariablePropertyName.IsArray, out var prop) && (bool)prop.Value;
                }
            }

            return false;
        }

        /// <summary>
        /// Validate the variable's value
        /// </summary>
        /// <param name="props">function parameter for validation</param>
        /// <returns>error info if invalid value, otherwise null</returns>
        [Function]
        public static ErrorInfo ValidateVariableValue(FunctionParameter props)
        {
            // An empty value needs no binding, so it passes without further checks.
            if(PrimitiveValueConverter.IsEmpty(props.PropertyToBeValidated.Value))
            {
                return null;
            }

            object bindingValue = props.PropertyToBeValidated.Value;
            // Any non-empty value that is not a BindingValue, for example plain text typed by the
            // user, is reported as an invalid input format.
            if (!(bindingValue is BindingValue))
            {
                return props.CreateError(LocalizationKeys.InvalidInputFormat);
            }

            return null;
        }

        /// <summary>
        /// Decides whether a string size applies to the variable, and only for variables whose
        /// IsPrimitiveType flag is present and true.
        /// </summary>
        [Function]
        public static object IsStringSizeSupported(FunctionParameter props)
        {
            // The result of TryGetValue is ignored; a missing entry leaves the out value null,
            // which the next check treats as not primitive.
            props.PropertyValues.TryGetValue("IsPrimitiveType", out var isPrimitiveTypeVariable);
            if (isPrimitiveTypeVariable == null || isPrimitiveTypeVariable.Value == null || !(bool)isPrimitiveTypeVariable.Value)
            {
                return false;
            }
            props.PropertyValues.TryGetValue("DataType", out var propDataType);
            props.PropertyValues.TryGetValue("Source", out var propSource);
            props.PropertyValues.TryGetValue(VariablePropertyName.EnableVariableLength, out var propEnableVariableLength);

            string strVariableType = propDataType?.Value?.ToString();
            string source = propSource?.Value?.ToString();
            // A missing or null EnableVariableLength counts as disabled.
            bool enableVariableLength = propEnableVariableLength != null && propEnableVariableLength.Value != null && (bool)propEnableVariableLength.Value;

            // Because && binds tighter than ||, this reads as (internal and length disabled) or
            // not internal: a String has a size unless it is internal with variable length
            // enabled.
            if (strVariableType == VariableTypes.String.ToString() && (source == VariableExtensions.InternalSource && !enableVariableLength || source != VariableExtensions.InternalSource))
            {
                return true;
            }

            // A StringEx has a size only when its source is not internal.
            if (strVariableType == VariableTypes.StringEx.ToString() && source != VariableExtensions.InternalSource)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Flow: skip when there is nothing to check, read the primitive and symbol flags, skip
        /// placeholder addresses, resolve the driver, equipment and element type, then treat an
        /// empty address and a filled one differently.
        /// </summary>
        [Function]
        public static async Task<ErrorInfo> ValidateDeviceAddress(FunctionParameter props)
        {
            // No error is raised when props is null, when there is no Source property, or for an
            // intermediate variable.
            if (props == null || !props.PropertyValues.TryGetValue(VariablePropertyName.Source, out var prop) || IsIntermediateVariable(props))
            {
                return null;
            }

            // Defaults to primitive when the flag is absent, which makes an empty address an error
            // further down.
            bool isPrimitiveTypeVariable = true;
            if (props.PropertyValues.TryGetValue("IsPrimitiveType", out var propIsPrimitiveTypeVariable))
            {
                PrimitiveValueConverter.TryConvert((propIsPrimitiveTypeVariable).Value, out isPrimitiveTypeVariable);
            }

            bool isSymbolVariable = false;
            if (props.PropertyValues.TryGetValue(VariablePropertyName.IsSymbolVariable, out var propIsSymbolVariable))
            {
                PrimitiveValueConverter.TryConvert((propIsSymbolVariable).Value, out isSymbolVariable);
            }

            string deviceAddress = null;
            if (props.PropertyValues.TryGetValue(VariablePropertyName.DeviceAddress, out var propDeviceAddress))
            {
                deviceAddress = (propDeviceAddress)?.Value?.ToString();
            }

            // An address holding '$' or '@' is left unvalidated, as the existing comment notes for
            // the attached form.
            if (deviceAddress != null && (deviceAddress.Contains("$") || deviceAddress.Contains("@")))
            {
                //Post attach, DeviceAddress may be in '$' format  Skip validation
                return null;
            }

            (Driver driver, Equipment equipment, VariableTypes variableType) = await GetDriverEquipmentAndTypeAsync(props).ConfigureAwait(false);

            // Without a resolvable driver, only a non-empty address is an error; an empty address
            // is then accepted.
            if (driver == null)
            {
                return !string.IsNullOrEmpty(deviceAddress)
                    ? new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.MustCorrect,
                        ErrorMessageKey = LocalizationKeys.ErrorMessageInvalidDeviceAddress,
                        PropertyFullName = VariablePropertyName.DeviceAddress
                    }
                    : null;
            }

            // An empty address is judged by the address property definitions the driver exposes
            // for this equipment and type.
            if (string.IsNullOrEmpty(deviceAddress))
            {
                var propertyDefinitionCollection = GetDevicePropertiesAsync(props, driver, equipment, variableType);
                return ValidateEmptyDeviceAddress(isPrimitiveTypeVariable, propertyDefinitionCollection);
            }

            // The driver manager is only asked when the element type is known; an Unknown type
            // gives no error.
            var driverManagerInterface = props.ValidationContext.ServiceFactory.GetService<IDriverManagerInterface>();
            return variableType != VariableTypes.Unknown ? ValidateDeviceAddress(driver, equipment, driverManagerInterface, isSymbolVariable, variableType, deviceAddress) : null;
        }

        /// <summary>
        /// Identifies a variable that sits under a root parent but has no primitive DataType of its
        /// own, so it carries no device address.
        /// </summary>
        private static bool IsIntermediateVariable(FunctionParameter props)
        {
            var rootParentId = Guid.Empty;
            VariableTypes variableType = VariableTypes.Unknown;

            // RootParentId stays Guid.Empty when absent, null or not convertible.
            if (props.PropertyValues.TryGetValue(VariablePropertyName.RootParentId, out var rootParentIdProp) && rootParentIdProp.Value != null)
            {
                PrimitiveValueConverter.TryConvert(rootParentIdProp.Value, out rootParentId);
            }

            if (props.PropertyValues.TryGetValue("DataType", out var variableTypeProp))
            {
                PrimitiveValueConverter.TryConvert(variableTypeProp.Value, out variableType);
            }
            // Both conditions are needed: a non-empty root parent and a DataType whose enum value
            // is zero or below.
            return rootParentId != Guid.Empty && variableType <= 0;
        }

        /// <summary>
        /// Resolves the driver, equipment and element type for a bound variable; any missing link
        /// yields (null, null, Unknown), which callers treat as no driver.
        /// </summary>
        private static async Task<(Driver driver, Equipment equipment, VariableTypes variableType)> GetDriverEquipmentAndTypeAsync(FunctionParameter props)
        {
            if (!props.PropertyValues.TryGetValue(VariablePropertyName.Source, out var prop))
            {
                return (null, null, VariableTypes.Unknown);
            }

            // The equipment id is the ObjectId of the first binding source of the Source
            // BindingValue; a non-binding Source gives null here.
            Guid? equipmentUniqueId = (prop.Value as BindingValue)?.BindingSources.FirstOrDefault()?.ObjectId;
            if (equipmentUniqueId == null)
            {
                return (null, null, VariableTypes.Unknown);
            }

            // The equipment is loaded first because its ParentId is the key used to find the
            // driver.
            var propertyCollection = await props.ValidationContext.Cache.GetPropertiesAsync(ObjectType.Equipment, (Guid)equipmentUniqueId).ConfigureAwait(false);
            if (propertyCollection == null)
            {
                return (null, null, VariableTypes.Unknown);
            }

            var equipment = ((IPropertyObjectPropertyInfoCollection)propertyCollection).PropertyObject.Cast<Equipment>();

            var deviceCollection = await props.ValidationContext.Cache.GetPropertiesAsync(ObjectType.Driver, equipment.ParentId).ConfigureAwait(false);
            if (deviceCollection == null)
            {
                return (null, null, VariableTypes.Unknown);
            }
            var driver = ((IPropertyObjectPropertyInfoCollection)deviceCollection).PropertyObject.Cast<Driver>();

            // DataType is read after the driver is known, as a string so that non-enum type names
            // survive.
            string strVariableType = props.PropertyValues.GetPropertyValueOrDefault("DataType", string.Empty);
            // When the name is not an enum member or parses to Unknown, the cached variable types
            // supply the first primitive element type of that named type, so a user type maps to a
            // primitive the driver can check.
            if (!strVariableType.TryParseToEnum(out VariableTypes variableType) || variableType == VariableTypes.Unknown)
            {
                var varTypeCollection = await props.ValidationContext.VariableTypeCache.GetAllVariableTypesAsync().ConfigureAwait(false);

                var primitiveElementType = varTypeCollection.GetFirstPrimitiveElementType(strVariableType);
                variableType = primitiveElementType;
            }

            return (driver, equipment, variableType);
        }

        /// <summary>
        /// Returns the device address property definitions for the driver, equipment and type, or
        /// null when either object is missing; the reader is always asked in "en-US".
        /// </summary>
        private static PropertyDefinitionCollection GetDevicePropertiesAsync(
            FunctionParameter props,
            Driver driver,
            Equipment equipment,
            VariableTypes variableType)
        {
            if (driver == null || equipment == null)
            {
                return null;
            }

            // Arguments after driverModuleName are positional in the reader's order: driver id,
            // equipment id, equipment unique id, then the type name.
            PropertyDefinitionCollection propertyDefinitionCollection = props.ValidationContext.ServiceFactory.GetService<IDeviceAddressPropertyDefinitionReader>().GetDeviceAddressPropertyDefinition(
                             driverModuleName: driver.ModuleName,
                             driver.Id,
                             equipment.Id,
                             equipment.UniqueId,
                             variableType.ToString(),
                      currentLanguage: "en-US");

            return propertyDefinitionCollection;
        }

        /// <summary>
        /// Decides whether an empty device address is an error.
        /// </summary>
        private static ErrorInfo ValidateEmptyDeviceAddress(
            bool isPrimitiveTypeVariable,
            PropertyDefinitionCollection propertyDefinitionCollection)
        {
            // A non-primitive variable may leave the address empty only when the driver's
            // definitions contain "Tag"; a null collection counts as lacking it.
            if (!isPrimitiveTypeVariable)
            {
                if (CanAutoAllocateDeviceAddressDriver(propertyDefinitionCollection))
                {
                    return new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.MustCorrect,
                        ErrorMessageKey = LocalizationKeys.ErrorMessageInvalidDeviceAddress,
                        PropertyFullName = VariablePropertyName.DeviceAddress
                    };
                }
            }
            else
            {
                // A primitive variable always needs an address.
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.MustCorrect,
                    ErrorMessageKey = LocalizationKeys.ErrorMessageInvalidDeviceAddress,
                    PropertyFullName = VariablePropertyName.DeviceAddress
                };
            }

            return null;
        }

        /// <summary>
        /// True when the definitions are null or have no "Tag" entry; ValidateEmptyDeviceAddress
        /// then reports an empty address as an error.
        /// </summary>
        private static bool CanAutoAllocateDeviceAddressDriver(PropertyDefinitionCollection propertyDefinitionCollection)
        {
            if (propertyDefinitionCollection != null && propertyDefinitionCollection.Contains("Tag"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Delegates the syntax check to the driver manager and maps any result other than SUCCESS
        /// to an error on DeviceAddress.
        /// </summary>
        private static ErrorInfo ValidateDeviceAddress(
            Driver driver,
            Equipment equipment,
            IDriverManagerInterface driverManagerInterface,
            bool isSymbolVariable,
            VariableTypes variableType,
            string deviceAddress)
        {
            var resultCode = driverManagerInterface.ValidateAddress(driver, equipment, variableType, deviceAddress);

            // When the equipment has an Addressing.IecAddress property and the variable is a
            // symbol variable, a dedicated message key is used instead of the generic
            // invalid-address key.
            var iecAddress = equipment.Properties.GetProperty("Addressing.IecAddress");
            return resultCode != ResultCode.SUCCESS ? new ErrorInfo
            {
                ErrorLevel = ErrorLevel.MustCorrect,
                ErrorMessageKey = iecAddress != null && isSymbolVariable ? LocalizationKeys.ErrorMessageInvalidDeviceAddressForIecAddress : LocalizationKeys.ErrorMessageInvalidDeviceAddress,
                PropertyFullName = VariablePropertyName.DeviceAddress
            } : null;
        }

        /// <summary>
        /// Check variable has valid data type
        /// </summary>
        [Function]
        public static async Task<ErrorInfo> IsValidDataType(FunctionParameter props)
        {
            // The DataType string, defaulting to empty, is checked through ValidateDataType and
            // errors are reported against DataType.
            if (props != null)
            {
                string elementType = props.PropertyValues.GetPropertyValueOrDefault("DataType", string.Empty);
                return await ValidateDataType(props, elementType, "DataType").ConfigureAwait(false);
            }
            return null;
        }

        /// <summary>
        /// Checks if the variable has an external source value
        /// </summary>
        /// <param name="props">function parameter for validation</param>
        /// <returns>returns true if the variable has an external source; false otherwise</returns>
        [Function]
        public static object HasExternalSource(FunctionParameter props)
        {
            // Only a BindingValue counts as external; a Source holding a plain value or null
            // returns false.
            return props != null && props.PropertyValues.TryGetValue(VariablePropertyName.Source, out var prop) && prop?.Value is BindingValue;
        }


        /// <summary>
        /// ERROR if Modifier/source is not external
        /// </summary>
        [Function]
        public static ErrorInfo ValidateSourceIsExternal(FunctionParameter props)
        {
            // HasExternalSource always returns a boxed bool, so the cast here is safe to unbox.
            if ((bool)HasExternalSource(props))
            {
                return null;
            }
            else
            {
                // The error is attached to DataType, not to Source.
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.MustCorrect,
                    PropertyFullName = "DataType",
                    ErrorMessageKey = "FEEDBACKZONE_INVALID_SOURCE"
                };
            }
        }



        /// <summary>
        /// Check array variable has valid data type
        /// </summary>
        [Function]
        public static async Task<ErrorInfo> IsValidElementType(FunctionParameter props)
        {
            // Same check as IsValidDataType, but on ElementTypeName and with errors reported on
            // that property.
            if (props != null)
            {
                string elementType = props.PropertyValues.GetPropertyValueOrDefault(VariablePropertyName.ElementTypeName, string.Empty);
                return await ValidateDataType(props, elementType, VariablePropertyName.ElementTypeName).ConfigureAwait(false);
            }
            return null;
        }

        /// <summary>
        /// Checks the Dimension text of an array variable whose IsUdtArray flag is set; any other
        /// variable passes.
        /// </summary>
        [Function]
        public static ErrorInfo IsValidDimension(FunctionParameter props)
        {
            if (props != null)
            {
                if (props.PropertyValues.TryGetValue(VariablePropertyName.IsUdtArray, out var prop) && (bool)prop.Value)
                {
                    var meta = props.ValidationContext.ServiceFactory.GetService<IApplicationLimits>();
                    // Passes when Dimension is absent, or when it is non-empty and VariableHelper
                    // accepts it against MaxArrayElements; an empty Dimension fails.
                    if (!props.PropertyValues.TryGetValue(VariablePropertyName.Dimension, out prop) ||
                        (!string.IsNullOrEmpty(prop.Value?.ToString()) && VariableHelper.ValidateDimension(prop.Value?.ToString() ?? string.Empty, meta.MaxArrayElements)))
                    {
                        return null;
                    }
                    // The message parameters carry MaxArrayElements + 1; with a limit of 1000 the
                    // message shows 1001.
                    return new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.MustCorrect,
                        PropertyFullName = "DataType",
                        ErrorMessageKey = "ERROR_MESSAGE_MIN",
                        Metadata = new Dictionary<string, object>
                        {
                            {
                                "Parameters",
                                new List<object>
                                {
                                    VariablePropertyName.Dimension,
                                    "with elements",
                                    ":",
                                    meta.MaxArrayElements + 1
                                }
                            }
                        }
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the project-wide setting only for root variables; child variables and a null
        /// props yield false.
        /// </summary>
        [Function]
        public static async Task<object> IsDataSharingEnabled(FunctionParameter props)
        {
            if (props == null)
            {
                return false;
            }

            // no need to check anything if not at root level
            bool isParentNull = (bool)IsParentNull(props);
            if (!isParentNull)
            {
                return false;
            }

            // The value comes from the global ProjectLocalization properties, so it is the same
            // for every root variable.
            var settingProps = await props.ValidationContext.Cache.GetGlobalPropertiesAsync(ObjectType.ProjectLocalization).ConfigureAwait(false);
            var isEnabled = settingProps.GetPropertyValueOrDefault<bool>("OPCSettings.EnableOPCSetting");
            return isEnabled;
        }

        /// <summary>
        /// Checks if the current node is a tag node based on the device address driver support syntax.
        /// </summary>
        /// <param name="props">props of the variable</param>
        /// <returns>True if the current node is a tag node, otherwise false.</returns>
        [Function]
        public static async Task<object> IsTagNode(FunctionParameter props)
        {
            (Driver driver, Equipment equipment, VariableTypes variableType) = await GetDriverEquipmentAndTypeAsync(props).ConfigureAwait(false);

            // No driver, no equipment binding, or no definitions all mean not a tag node.
            if (driver == null)
            {
                return false;
            }

            PropertyDefinitionCollection propertyDefinitionCollection = GetDevicePropertiesAsync(props, driver, equipment, variableType);
            if (propertyDefinitionCollection == null)
            {
                return false;
            }

            // Any definition whose property name contains "Tag" as a substring makes this a tag
            // node.
            return propertyDefinitionCollection.Any(x => x.PropertyName.Contains("Tag"));
        }

        /// <summary>
        /// Decides whether the DeviceAddress field is editable; only variables with a bound Source
        /// can have one.
        /// </summary>
        [Function]
        public static async Task<object> CanEnableDeviceAddress(FunctionParameter props)
        {
            if (props.PropertyValues.TryGetValue(VariablePropertyName.Source, out var prop) && prop.Value is BindingValue)
            {
                bool isChildVariable = IsChildVariable(props);
                bool isParentVariable = HasChildVariables(props);

                // A standalone variable, neither a parent nor a child, may always edit its
                // address.
                if (!isParentVariable && !isChildVariable)
                {
                    return true;
                }

                // The BaseAddress flag must hold a boxed bool when present.
                bool isBaseVariableAddress = props.PropertyValues.TryGetValue(VariablePropertyName.BaseAddress, out var variableProp) && (bool)variableProp.Value;

                // On a tag node the base-address choice is overridden and handled as if
                // BaseAddress were off.
                if (isBaseVariableAddress)
                {
                    isBaseVariableAddress = !(bool)await IsTagNode(props).ConfigureAwait(false);
                }

                // With a base address the parent holds the address, otherwise each child holds its
                // own; a variable that is both parent and child is enabled either way.
                if (isBaseVariableAddress)
                {
                    return isParentVariable;
                }
                return isChildVariable;
            }
            return false;
        }

        /// <summary>
        /// An absent IsSymbolVariable flag or a null props yields false.
        /// </summary>
        [Function]
        public static object IsSymbolVariable(FunctionParameter props)
        {
            if (props != null && props.PropertyValues.TryGetValue(VariablePropertyName.IsSymbolVariable, out var prop))
            {
                return (bool)prop.Value;
            }
            return false;
        }

        /// <summary>
        /// Args[0] is a PropertyInfo whose value is tested and Args[1] is the boxed int divisor;
        /// returns null on success or when there is nothing convertible to check.
        /// </summary>
        [Function]
        public static object IsMultipleOf(FunctionParameter props)
        {
            if (props != null)
            {
                var value = (props.Args[0] as PropertyInfo)?.Value;
                var propertyName = props.PropertyToBeValidated.PropertyFullName;

                // A value that is null or does not convert to int is not validated.
                if (value != null && PrimitiveValueConverter.TryConvert(value, out int val))
                {
                    // For example 12 % 4 is 0 and passes, while 10 % 4 is 2 and gives an
                    // InvalidInputFormat error on the validated property.
                    if ((val % (int)props.Args[1]) == 0)
                    {
                        return null;
                    }

                    return new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.MustCorrect,
                        ErrorMessageKey = LocalizationKeys.InvalidInputFormat,
                        PropertyFullName = propertyName
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// A DataType that does not convert to a known type counts as a parent; otherwise the
        /// IsArray flag decides.
        /// </summary>
        [Function]
        public static object IsParent(FunctionParameter props)
        {
            if (props != null)
            {
                if (props.PropertyValues.TryGetValue("DataType", out var prop))
                {
                    // The Unknown test runs only after a failed conversion, so a DataType that
                    // converts cleanly never returns true here.
                    if (!PrimitiveValueConverter.TryConvert(prop.Value, out VariableTypes variableType))
                    {
                        if(variableType == VariableTypes.Unknown)
                        {
                            return true;
                        }
                    }
                }

                // Also reached when DataType is missing; without an IsArray flag the result is
                // false.
                if (props.PropertyValues.TryGetValue(VariablePropertyName.IsArray, out prop))
                {
                    return (bool)prop.Value;
                }
            }
            return false;
        }

        /// <summary>
        /// Same parent/child rule as CanEnableDeviceAddress, without the Source requirement or the
        /// tag-node override.
        /// </summary>
        [Function]
        public static object CanEnableSource(FunctionParameter props)
        {
            bool isChildVariable = IsChildVariable(props);
            bool isParentVariable = HasChildVariables(props);

            if (!isParentVariable && !isChildVariable)
            {
                return true;
            }

            // Here BaseAddress alone selects whether parents or children may set the source.
            bool isBaseVariableAddress = props.PropertyValues.TryGetValue(VariablePropertyName.BaseAddress, out var prop) && (bool)prop.Value;

            if (isBaseVariableAddress)
            {
                return isParentVariable;
            }
            return isChildVariable;
        }

        /// <summary>
        /// A variable has children when it is an array or its DataType is not a known enum type,
        /// such as a user-defined type name.
        /// </summary>
        private static bool HasChildVariables(FunctionParameter props)
        {
            // A missing DataType also makes isElement false, so such a variable counts as a
            // parent.
            var isElement = props.PropertyValues.TryGetValue("DataType", out var prop) && PrimitiveValueConverter.TryConvert(prop.Value, out VariableTypes variableType) && variableType != VariableTypes.Unknown;
            return (props.PropertyValues.TryGetValue(VariablePropertyName.IsArray, out prop) && (bool)prop.Value) || !isElement;
        }

        private static bool IsChildVariable(FunctionParameter props)
        {
            // The value must be boxed as Guid; null and Guid.Empty both mean no parent.
            return props.PropertyValues.TryGetValue(VariablePropertyName.ParentId, out var prop) && prop.Value != null && (Guid)prop.Value != Guid.Empty;
        }

        /// <summary>
        /// Primitive names and empty names pass; any other name must match at least one
        /// VariableType found by name in the cache.
        /// </summary>
        private static async Task<ErrorInfo> ValidateDataType(FunctionParameter props, string elementType, string propertyFullName)
        {
            if (!VariableType.IsPrimitiveType(elementType) && !string.IsNullOrEmpty(elementType))
            {
                // The lookup is by type name, so the check fails for a name with no defined
                // VariableType.
                var type = await props.ValidationContext.Cache.GetPropertiesByNameAsync(ObjectType.VariableType, elementType).ConfigureAwait(false);
                if (type == null || (!type.Any()))
                {
                    return new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.MustCorrect,
                        PropertyFullName = propertyFullName,
                        ErrorMessageKey = LocalizationKeys.ErrorMessageInvalidDataType,
                    };
                }
            }
            return null;
        }
        /// <summary>
        /// An absent IsSymbolType flag or a null props yields false.
        /// </summary>
        [Function]
        public static object IsSymbolType(FunctionParameter props)
        {
            if (props != null && props.PropertyValues.TryGetValue(VariablePropertyName.IsSymbolType, out var prop))
            {
                return (bool)prop.Value;
            }
            return false;
        }

        /// <summary>
        /// Checks that Min lies between the type's minimum and the current Max; non-numeric,
        /// non-date types and an empty Min or Max pass.
        /// </summary>
        [Function]
        public static object ValidateMin(FunctionParameter props)
        {
            if (props == null)
            {
                return false;
            }

            VariableTypes variableType;
            // The parse result is ignored; only the enum value left in variableType is used for
            // the type checks below.
            props.PropertyValues.GetPropertyValueOrDefault("DataType", string.Empty).TryParseToEnum(out variableType);

            if (!variableType.IsNumericVariableType() && !variableType.IsDateTimeVariableType())
            {
                return null;
            }

            string max = props.PropertyValues.GetPropertyValueOrDefault("Max", string.Empty);
            string min = props.PropertyValues.GetPropertyValueOrDefault("Min", string.Empty);

            if (string.IsNullOrEmpty(min) || string.IsNullOrEmpty(max))
            {
                return null;
            }
            object typeMaxValue = Utils.GetMaxValue(variableType.ToString());
            object typeMinValue = Utils.GetMinValue(variableType.ToString());

            // For example with min "50" and max "20" the check fails, because Min is above Max.
            if (OperatorEvaluator.Between(min, typeMinValue, max, variableType.ToPrimitiveType(), false))
            {
                return null;
            }

            // This flag tests whether Max itself is within the type range; if so Max is reported
            // as the upper bound, else the type maximum.
            var isMinValueValid = OperatorEvaluator.Between(max, typeMinValue, typeMaxValue, variableType.ToPrimitiveType(), false);

            string propertyName = props.PropertyToBeValidated.PropertyFullName;
            var parameters = new List<object>
            {
                propertyName,
                typeMinValue,
                isMinValueValid ? max : typeMaxValue,
            };
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.MustCorrect,
                ErrorMessageKey = "ERROR_MESSAGE_RANGE",
                PropertyFullName = propertyName,
                Metadata = new Dictionary<string, object>
                {
                    {
                        "Parameters",parameters
                    }
                },
            };
        }

        /// <summary>
        /// Mirror of ValidateMin: Max must lie between the current Min and the type's maximum.
        /// </summary>
        [Function]
        public static object ValidateMax(FunctionParameter props)
        {
            if (props == null)
            {
                return false;
            }

            VariableTypes variableType;
            props.PropertyValues.GetPropertyValueOrDefault("DataType", string.Empty).TryParseToEnum(out variableType);

            if (!variableType.IsNumericVariableType() && !variableType.IsDateTimeVariableType())
            {
                return null;
            }

            string max = props.PropertyValues.GetPropertyValueOrDefault("Max", string.Empty);
            string min = props.PropertyValues.GetPropertyValueOrDefault("Min", string.Empty);

            if (string.IsNullOrEmpty(min) || string.IsNullOrEmpty(max))
            {
                return null;
            }

            object typeMaxValue = Utils.GetMaxValue(variableType.ToString());
            object typeMinValue = Utils.GetMinValue(variableType.ToString());

            // For example with min "50" and max "20" the check fails, because Max is below Min.
            if (OperatorEvaluator.Between(max, min, typeMaxValue, variableType.ToPrimitiveType(), false))
            {
                return null;
            }

            // When Min is within the type range it is reported as the lower bound, otherwise the
            // type minimum.
            var isMinValueValid = OperatorEvaluator.Between(min, typeMinValue, typeMaxValue, variableType.ToPrimitiveType(), false);

            string propertyName = props.PropertyToBeValidated.PropertyFullName;
            var parameters = new List<object>
            {
                propertyName,
                isMinValueValid ? min : typeMinValue,
                typeMaxValue,
            };
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.MustCorrect,
                ErrorMessageKey = "ERROR_MESSAGE_RANGE",
                PropertyFullName = propertyName,
                Metadata = new Dictionary<string, object>
                {
                    {
                        "Parameters",parameters
                    }
                },
            };
        }

        /// <summary>
        /// Checks InitialValue: first its UTF-8 byte length for strings, then its place between Min
        /// and Max.
        /// </summary>
        [Function]
        public static object ValidateInitialValue(FunctionParameter props)
        {
            if (props == null)
            {
                return false;
            }

            string max = props.PropertyValues.GetPropertyValueOrDefault("Max", string.Empty);
            string min = props.PropertyValues.GetPropertyValueOrDefault("Min", string.Empty);
            string initialValue = props.PropertyValues.GetPropertyValueOrDefault(VariablePropertyName.InitialValue, string.Empty);


            VariableTypes variableType;
            props.PropertyValues.GetPropertyValueOrDefault("DataType", string.Empty).TryParseToEnum(out variableType);


            // Only String variables get the length check; it is skipped when the resulting size is
            // outside 1 to 512.
            if (variableType == VariableTypes.String)
            {
                bool enableStringLength = props.PropertyValues.GetPropertyValueOrDefault(VariablePropertyName.EnableVariableLength, false);

                // With variable length enabled the limit is 512 bytes; otherwise Size is used, and
                // a missing Size of 0 skips the check.
                int size = enableStringLength ? 512 : props.PropertyValues.GetPropertyValueOrDefault(VariablePropertyName.Size, 0);
                if (size <= 512 && size >= 1)
                {
                    // Byte count, not character count: with size 3, "abé" is 4 UTF-8 bytes and is
                    // out of range.
                    if (initialValue != null && Encoding.UTF8.GetByteCount(initialValue) > size)
                    {
                        return new ErrorInfo
                        {
                            ErrorLevel = ErrorLevel.MustCorrect,
                            PropertyFullName = VariablePropertyName.InitialValue,
                            ErrorMessageKey = "ERROR_OUTOFRANGE"
                        };
                    }
                }
            }

            // Without both Min and Max the range check is skipped, so a string that passed its
            // length check is accepted.
            if (string.IsNullOrEmpty(min) || string.IsNullOrEmpty(max))
            {
                return null;
            }

            // Parsed doubles are used only to compare Min with Max below; a failed parse leaves
            // the default value.
            min.TryParseToDouble(out double minimumValue);
            max.TryParseToDouble(out double maximumValue);

            object typeMaxValue = Utils.GetMaxValue(variableType.ToString());
            object typeMinValue = Utils.GetMinValue(variableType.ToString());

            var isMaxValid = OperatorEvaluator.Between(max, typeMinValue, typeMaxValue, variableType.ToPrimitiveType(), false);
            var isMinValid = OperatorEvaluator.Between(min, typeMinValue, typeMaxValue, variableType.ToPrimitiveType(), false);

            // Each bound falls back to the type limit when it is outside the type range or when
            // Max is below Min; for example min "10" and max "5" makes the type limits apply to
            // both ends.
            if (OperatorEvaluator.Between(initialValue, isMinValid && maximumValue >= minimumValue ? min : typeMinValue, isMaxValid && maximumValue >= minimumValue ? max : typeMaxValue, variableType.ToPrimitiveType(), false))
            {
                return null;
            }

            string propertyName = props.PropertyToBeValidated.PropertyFullName;
            var parameters = new List<object>
            {
                propertyName,
                isMinValid && maximumValue >= minimumValue ? min : typeMinValue,
                isMaxValid && maximumValue >= minimumValue ? max : typeMaxValue,
            };
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.MustCorrect,
                ErrorMessageKey = "ERROR_MESSAGE_RANGE",
                PropertyFullName = propertyName,
                Metadata = new Dictionary<string, object>
                {
                    {
                        "Parameters",parameters
                    }
                },
            };
        }

        /// <summary>
        /// Compares NoOfElements, defaulting to 0, with the application's MaxArrayElements limit.
        /// </summary>
        [Function]
        public static object ValidateMaxNoOfElements(FunctionParameter props)
        {
            if (props == null)
            {
                return null;
            }

            var meta = props.ValidationContext.ServiceFactory.GetService<IApplicationLimits>();

            if (props.PropertyValues.GetPropertyValueOrDefault(VariablePropertyName.NoOfElements, 0) <= meta.MaxArrayElements)
            {
                return null;
            }

            string propertyName = props.PropertyToBeValidated.PropertyFullName;
            // The limit itself is passed as the single message parameter, and the error is
            // reported on the validated property.
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.MustCorrect,
                ErrorMessageKey = "ERROR_MAX_VARIABLECHILDCOUNT",
                Metadata = new Dictionary<string, object>(1)
                        {
                            { "Parameters", new object[] { meta.MaxArrayElements } }
        },
                PropertyFullName = propertyName
            };
        }
    }
}
