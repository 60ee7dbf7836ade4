/*
 * Supplies functions, marked [Function], that check alarm properties and compute values from them.
 * Each function receives a FunctionParameter carrying property values, the property under
 * validation, binding results and the validation context. The checks cover the bound variable type
 * against the alarm's record type, an analog value against its variable type's range, label
 * characters, and mandatory acknowledgement against the global HiLoStatusBehavior. A null result
 * means there is nothing to report.
 */
using System;
using Domain.Core.Common;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.ValidationSystem;
using Domain.Core.PropertySystem;

namespace Domain.Core.AlarmManagement
{
    [CustomFunctionProvider(false)]
    public static class AlarmFunctions
    {
        [Function]
        public static Task<ErrorInfo> ValidateUniqueness(FunctionParameter props)
        {
            return Task.FromResult<ErrorInfo>(null);
        }

        /// <summary>
        /// Returns null when the binding has no resolved type. An absent AlarmRecordType is treated
        /// as Boolean, which requires a Bool variable, while Analog requires a numeric one.
        /// </summary>
        [Function]
        public static ErrorInfo ValidateVariableType(FunctionParameter props)
        {
            var sourceType = props.BindingValidationResult?.SourceType;
            if (sourceType == null || sourceType == PrimitiveType.None) return null;

            var recordType = props.PropertyValues.GetPropertyValueOrDefault("AlarmRecordType",
                AlarmRecordType.Boolean);
            switch (recordType)
            {
                case AlarmRecordType.Boolean:
                    if (sourceType != PrimitiveType.Bool)
                    {
                        return props.CreateErrorWithDefaultParams(nameof(PropertySystem.Properties.Resources.ERROR_MESSAGE_TYPE_MISMATCH), ErrorLevel.Error);
                    }
                    break;
                case AlarmRecordType.Analog:
                    if (!PropertyTypes.IsNumeric(sourceType.Value))
                        return props.CreateErrorWithDefaultParams(nameof(PropertySystem.Properties.Resources.ERROR_MESSAGE_TYPE_MISMATCH), ErrorLevel.Error);
                    break;
                default:
                    // Any record type other than Boolean or Analog is reported as a type mismatch.
                    return props.CreateErrorWithDefaultParams(nameof(PropertySystem.Properties.Resources.ERROR_MESSAGE_TYPE_MISMATCH), ErrorLevel.Error);
            }

            // A matching type returns an error object at level None rather than null.
            return props.CreateErrorWithDefaultParams(nameof(PropertySystem.Properties.Resources.ERROR_MESSAGE_TYPE_MISMATCH), ErrorLevel.None);
        }

        [Function]
        public static async Task<ICollection<ErrorInfo>> ValidateValueAgainstVariableDataType(FunctionParameter props)
        {
            var dataTypeAndArrayInfos = await props.GetVariableSourceInfoAsync("VariableName").ConfigureAwait(false);
            // Skips array variables, variables of unknown data type and Boolean alarms, because
            // only analog scalar values have a numeric range to check.
            if (dataTypeAndArrayInfos == null || dataTypeAndArrayInfos.IsArray || dataTypeAndArrayInfos.DataType == null) return null;
            if (props.PropertyValues.GetPropertyValueOrDefault("AlarmRecordType", AlarmRecordType.Boolean) == AlarmRecordType.Boolean) return null;

            // A missing value defaults to "0" before the range check.
            var value = props.PropertyValues.GetPropertyValueOrDefault(props.PropertyToBeValidated.PropertyFullName, "0");

            Enum.TryParse(dataTypeAndArrayInfos.DataType, out VariableTypes variableType);
            // Range limits come from the variable's data type name, and the same limits are passed
            // into the error message.
            if (!(OperatorEvaluator.Between(value, Utils.GetMinValue(dataTypeAndArrayInfos.DataType),
                Utils.GetMaxValue(dataTypeAndArrayInfos.DataType), variableType.ToPrimitiveType(), false)))
            {
                return new List<ErrorInfo>
                {
                    props.CreateError(nameof(ValidationSystem.Properties.Resources.ERROR_INVALID_RANGE), ErrorLevel.Error,
                        Utils.GetMinValue(dataTypeAndArrayInfos.DataType),
                        Utils.GetMaxValue(dataTypeAndArrayInfos.DataType))
                };
            }

            return null;
        }

        [Function]
        public static async Task<object> GetVariableRangeMax(FunctionParameter props)
        {
            var dataTypeAndArrayInfos = await props.GetVariableSourceInfoAsync("VariableName").ConfigureAwait(false);
            // Uses the same guards as the range check, so an array or untyped variable yields no
            // maximum.
            if (dataTypeAndArrayInfos == null || dataTypeAndArrayInfos.IsArray || dataTypeAndArrayInfos.DataType == null) return null;
            return Utils.GetMaxValue(dataTypeAndArrayInfos.DataType);
        }

        [Function]
        public static ErrorInfo ValidateLabel(FunctionParameter props)
        {
            var value = props.PropertyToBeValidated.Value as string;
            // A null or non-string value passes unchecked.
            if (value == null) return null;

            if (!value.HasInvalidCharsForAlarmLabel()) return null;

            return props.CreateError(nameof(Core.ValidationSystem.Properties.Resources.ERROR_INVALIDCHARACTERS), ErrorLevel.Error);
        }
        
        [Function]
        public static async Task<object> IsOperationLogEnabled(FunctionParameter props)
        {
            var globalProps = await props.ValidationContext.Cache.GetGlobalPropertiesAsync(ObjectType.Alarm).ConfigureAwait(false);
            // Reads the global alarm properties from the validation cache; a missing key counts as
            // disabled.
            return globalProps.GetPropertyValueOrDefault("OperationLog.Enabled", false);
        }
        
        [Function]
        public static async Task<ErrorInfo> ValidateAlarmBehavior(FunctionParameter props)
        {
            // The behaviour is read from the alarm service's global AllAlarm, not from props, and
            // a null result throws.
            var hiLoStatusBehavior = (await DomainServiceProvider.Instance.GetService<IAlarmService>()
                    .GetAllAlarmAsync(CancellationToken.None).ConfigureAwait(false)) ??
                throw new ArgumentException("All Alarm should not be null");
            
            if (!(hiLoStatusBehavior.TryGetValue("HiLoStatusBehavior", out HiLoStatusBehavior hiLoStatusBehaviorValue)))
            {
                throw new InvalidOperationException("Invalid HiLoStatusBehavior value");
            }

            // A non-int value is not checked.
            if (!(props.PropertyToBeValidated.Value is int mandAck))
            {
                return null;
            }

            // Mandatory acknowledgement (value 1) is rejected unless the behaviour is Persistent;
            // for example, value 1 with a non-Persistent behaviour gives an error, and value 0
            // gives null.
            return hiLoStatusBehaviorValue != HiLoStatusBehavior.Persistent && mandAck == 1
                ? props.CreateError(nameof(PropertySystem.Properties.Resources.ERROR_MESSAGE_MANDATEACK_ERROR_FOR_KEEPACTIVE),
                    ErrorLevel.Error)
                : null;
        }
    }
}
