/*
 * Provides named functions for the property and validation system. Each is registered under this
 * class name and its method name, and takes a FunctionParameter holding the property under check,
 * sibling property values and optional arguments. Two validators check an IP address and a numeric
 * password range, and IsValidSerialType checks a serial type against the current target's per-port
 * list. The GetAllowed methods read a per-port table from a TargetInfo argument and pick the list
 * for the selected PortName, and for flow also the selected SioType. They keep only names found in
 * the property's enum definition and return an empty array whenever a step finds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.TargetManagement;
using Domain.Core.ValidationSystem;

namespace Domain.Core.SystemArchitecture;

[CustomFunctionProvider(false)]
internal static class DriverFunctions
{
    [Function(nameof(DriverFunctions), nameof(IsValidSerialType))]
    public static async Task<ErrorInfo?> IsValidSerialType(FunctionParameter props)
    {
        ErrorInfo? errorInfo = null;

        // The target service is resolved for the store in the validation context, so the serial
        // types come from that store's current target.
        var currentTarget =
            await props.ValidationContext.ServiceFactory
                .GetService<ITargetService>(props.ValidationContext.StoreInfo)
                .GetCurrentTargetAsync()
                .ConfigureAwait(false);

        if (currentTarget == null)
        {
            return null;
        }

        //If no target is present then validation is not required 

        object driverPort = props.PropertyToBeValidated.Value;
        // An error is only possible when PortName exists, is not null and is a key in the target's
        // SioTypes; a missing port or a port absent from that table passes without error.
        if (props.PropertyValues.TryGetPropertyValue<string>("PortName", out var selectedPortName)
            && selectedPortName != null
            && currentTarget.TargetDeviceInfo.SioTypes.TryGetValue(selectedPortName, out var serialTypeList))
        {
            // Each allowed entry is compared with the property value through the entry's Equals,
            // and FirstOrDefault yields null when nothing matches; value "C" against list ["A",
            // "B"] finds nothing and produces the error.
            var condition = serialTypeList.FirstOrDefault(x =>
                x.Equals(driverPort));

            if (condition == null)
            {
                errorInfo = props.ValidationContext.CreateError("ERROR_ALLOWED_SERIAL_TYPES_EMPTY",
                    ErrorLevel.Error,
                    props.PropertyToBeValidated);
            }
        }

        return errorInfo;
    }

    [Function(nameof(DriverFunctions), nameof(ValidateIpAddress))]
    public static ErrorInfo? ValidateIpAddress(FunctionParameter props)
    {
        var ipAddressPropInfo = props.PropertyToBeValidated;
        // The value's ToString text is what the helper checks; a null property or value passes
        // null to it.
        if (!IpAddressHelper.IsAddressValid(ipAddressPropInfo?.Value?.ToString()))
        {
            return new ErrorInfo
                {ErrorLevel = ErrorLevel.Error, ErrorMessageKey = "ERROR_INVALID_IPADDRESS",
                    PropertyFullName = ipAddressPropInfo?.PropertyFullName!};
        }
        return null;
    }

    [Function(nameof(DriverFunctions), nameof(GetAllowedSerialTypes))]
    public static object GetAllowedSerialTypes(FunctionParameter props)
    {
#pragma warning disable IDE0019 // Use pattern matching
        // Serial types per port, read from the "TargetInfo.SioTypes" argument.
        Dictionary<string, List<string>> serialTypesByPort =
            props.Args?.OfType<PropertyInfo>()
                .FirstOrDefault(p => p.PropertyFullName == "TargetInfo.SioTypes")?.Value as
                Dictionary<string, List<string>>;
#pragma warning restore IDE0019 // Use pattern matching

        // The as-cast needs the argument value to be exactly Dictionary<string, List<string>>; any
        // other type, a missing argument or null Args leaves this null and yields an empty array.
        if (serialTypesByPort is null)
        {
            return Array.Empty<string>();
        }

        // The SioType property is needed for its Type, which names the enum definition whose value
        // names bound the result.
        if (!props.PropertyValues.TryGetValue("SioType", out var serialProperty))
        {
            return Array.Empty<string>();
        }
        var selectedPortName = props.PropertyValues.TryGetPropertyValue<string>("PortName", out var portNameText)
            ? portNameText
            : null;
        if (selectedPortName is null || !serialTypesByPort.TryGetValue(selectedPortName, out var allowedSerialTypes))
        {
            return Array.Empty<string>();
        }

        var allSerialTypeNames = PropertyHelper.EnumDefinitionStore
            .GetEnumDefinition(serialProperty.Type)
            .ValueDefinitions.Select(x => x.Name);

        // Intersect keeps the order of the target's allowed list, drops duplicates and compares
        // case-sensitively, so allowed ["A", "B", "C"] against enum names ["B", "C", "D"] gives
        // ["B", "C"].
        return allowedSerialTypes?.Intersect(allSerialTypeNames).ToArray() ?? Array.Empty<string>();
    }

    [Function(nameof(DriverFunctions), nameof(GetAllowedSpeedTypes))]
    public static object GetAllowedSpeedTypes(FunctionParameter props)
    {
#pragma warning disable IDE0019 // Use pattern matching
        // Unlike the serial table, this cast expects IList<string> values, and since generic
        // dictionaries are invariant, a dictionary built with List<string> values would not match
        // and would give an empty array.
        Dictionary<string, IList<string>> speedTypes = 
                props.Args?.OfType<PropertyInfo>()
                        .FirstOrDefault(p => p.PropertyFullName == "TargetInfo.SpeedTypes")?.Value as
                        Dictionary<string, IList<string>>;
#pragma warning restore IDE0019 // Use pattern matching

        if (speedTypes is null)
        {
            return Array.Empty<string>();
        }

        // Speed must be present because its Type picks the enum definition that filters the
        // allowed speeds.
        if (!props.PropertyValues.TryGetValue("Speed", out var speedProperty))
        {
            return Array.Empty<string>();
        }
        var selectedPortName = props.PropertyValues.TryGetPropertyValue<string>("PortName", out var portNameText)
            ? portNameText
            : null;
        if (selectedPortName is null || !speedTypes.TryGetValue(selectedPortName, out var allowedSpeedTypes))
        {
            return Array.Empty<string>();
        }
        
        var allSpeedTypeNames = PropertyHelper.EnumDefinitionStore
            .GetEnumDefinition(speedProperty.Type)
            .ValueDefinitions.Select(x => x.Name);

        return allowedSpeedTypes?.Intersect(allSpeedTypeNames).ToArray() ?? Array.Empty<string>();
    }
    
    [Function(nameof(DriverFunctions), nameof(GetAllowedFlowTypes))]
    public static object GetAllowedFlowTypes(FunctionParameter props)
    {
#pragma warning disable IDE0019 // Use pattern matching
        // The table nests two levels: port name, then serial type, then the allowed flow names.
        Dictionary<string, IDictionary<string, IList<string>>> flowTypes = 
            props.Args?.OfType<PropertyInfo>()
                .FirstOrDefault(p => p.PropertyFullName == "TargetInfo.FlowTypes")?.Value as
                Dictionary<string, IDictionary<string, IList<string>>>;
#pragma warning restore IDE0019 // Use pattern matching

        if (flowTypes is null)
        {
            return Array.Empty<string>();
        }

        if (!props.PropertyValues.TryGetPropertyValue<string>("PortName", out var portName) 
            || portName is null
            || !flowTypes.TryGetValue(portName, out var flowTypeData))
        {
            return Array.Empty<string>();
        }

        // The selected SioType picks the inner list, so flow options depend on both the port and
        // the serial type chosen for it.
        if (!props.PropertyValues.TryGetPropertyValue<string>("SioType", out var sioType)
            || !flowTypeData.TryGetValue(sioType, out var allowedFlowTypes))
        {
            return Array.Empty<string>();
        }
        
        if (!props.PropertyValues.TryGetValue("Flow", out var flowProperty))
        {
            return Array.Empty<string>();
        }

        // allows Flow property type to be set from the function
        var propType = props.Args!.Length > 1 && props.Args[1] != null ? props.Args[1].ToString() : flowProperty.Type;

        var allFlowTypeNames = PropertyHelper.EnumDefinitionStore
            .GetEnumDefinition(propType)
            .ValueDefinitions.Select(x => x.Name);
        return allowedFlowTypes?.Intersect(allFlowTypeNames).ToArray() ?? Array.Empty<string>();
    }
    
    [Function(nameof(DriverFunctions), nameof(ValidatePassword))]
    public static ErrorInfo? ValidatePassword(FunctionParameter props)
    {
        // Check for null, non-integer, or negative values, and assign to boolean
        bool invalidPassword = !PrimitiveValueConverter.TryConvert(props.PropertyToBeValidated.Value, out int result) || result < 0 || result > 9999;

        if (invalidPassword)
        {
            // The bounds 0 and 9999 are inclusive, so 9999 passes while 10000 or -1 fails. The
            // error carries them as Parameters metadata alongside a shared range message key.
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = "ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT",
                PropertyFullName = props.PropertyToBeValidated.PropertyFullName,
                Metadata = new Dictionary<string, object>
                {
                    { "Parameters", new List<string> { "0", "9999" } }
                },
            };
        }

        return null;
    }
}
