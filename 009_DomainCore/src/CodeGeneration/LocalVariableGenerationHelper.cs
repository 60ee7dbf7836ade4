/*
 * Turns a local variable definition into a LuaOutput-annotated output object chosen by its data
 * type: BOOL, STRING, or a shared numeric path that also covers time and date types. Text values
 * are parsed through VariableHelper and reformatted for the time and date types. A value equal to
 * the type's default is dropped unless the variable is bound. For a child variable (isChild) the
 * name and Type are left null, so only value data remains. LINT, ULINT and LWORD keep their values
 * as strings rather than parsed numbers.
 */
using System;
using System.Globalization;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.VariableManagement;

namespace Domain.Core.CodeGeneration
{
    internal static class LocalVariableGenerationHelper
    {
        internal static LocalVariableBaseInfo GetLocalVariable(LocalVariable localVariable, bool isChild = false)
        {
            LocalVariableBaseInfo localVariableInfo;
            // Any DataType not listed, including WSTRING and the time and date types, takes the
            // numeric path. A name that is not a VariableTypes value then throws in
            // GetNumericValueFromString.
            switch (localVariable.DataType)
            {
                case "BOOL":
                    localVariableInfo = GetBoolLocalVariable(localVariable, isChild);
                    break;
                case "STRING":
                    localVariableInfo = GetStringLocalVariable(localVariable, isChild);
                    break;
                case "LINT":
                    localVariableInfo = GetNumericOrTimeVariable(localVariable, true, isChild);
                    break;
                case "ULINT":
                    localVariableInfo = GetNumericOrTimeVariable(localVariable, true, isChild);
                    break;
                case "LWORD":
                    localVariableInfo = GetNumericOrTimeVariable(localVariable, true, isChild);
                    break;
                default:
                    localVariableInfo = GetNumericOrTimeVariable(localVariable, false, isChild);
                    break;
            }

            return localVariableInfo;
        }

        private static LocalVariableBaseInfo GetNumericOrTimeVariable(VariableBase localVariable, bool is64BitInteger, bool isChild)
        {
            // The initial value becomes null when it equals the type default. A bound variable
            // (Value is BindingValue) keeps its initial value even when it is the default.
            var output = new NumericVariableOutput(isChild ? null : localVariable.Name)
            {
                Value = GetNumericValueFromString(localVariable.DataType, localVariable.InitialValue, !(localVariable.Value is BindingValue)),
            };

            // Bounds are read only when InputRange is set, and they never drop a default value, so
            // a bound of "0" is kept.
            if (localVariable.InputRange)
            {
                output.Min = GetNumericValueFromString(localVariable.DataType, localVariable.Min, false);
                output.Max = GetNumericValueFromString(localVariable.DataType, localVariable.Max, false);
            }

            // A half range is discarded. For example, Min "0" with an empty Max gives Max null, so
            // both are cleared.
            if (output.Min == null || output.Max == null)
            {
                output.Min = null;
                output.Max = null;
            }

            // 64-bit values are emitted as text. An empty value maps to null instead of to a
            // string.
            if (is64BitInteger)
            {
                output.Value = ConvertToString(output.Value, null);
                output.Min = ConvertToString(output.Min, null);
                output.Max = ConvertToString(output.Max, null);
            }

            // A child output returns before Type is set, so Type keeps its null default.
            if (isChild)
            {
                return output;
            }

            output.Type = localVariable.DataType;
            return output;
        }

        private static object ConvertToString(object input, string defaultValue)
        {
            return input.IsEmpty() ? defaultValue : input.ConvertToString();
        }

        private static LocalVariableBaseInfo GetStringLocalVariable(VariableBase localVariable, bool isChild = false)
        {
            // Size stays null for variable-length strings, so only fixed-length strings carry a
            // size.
            var output = new StringVariableOutput(isChild ? null : localVariable.Name)
            {
                Value = localVariable.InitialValue.ConvertToString(),
                VariableLength = localVariable.EnableVariableLength,
                Size = localVariable.EnableVariableLength ? null : localVariable.Size,
            };

            if (isChild)
            {
                return output;
            }

            output.Type = localVariable.DataType;
            return output;
        }

        private static LocalVariableBaseInfo GetBoolLocalVariable(LocalVariable localVariable, bool isChild = false)
        {
            // The success flag is not checked. Whatever TryConvert leaves in convertedValue is
            // used.
            localVariable.InitialValue.TryConvert(out bool convertedValue);

            if (isChild)
            {
                return new BoolVariableOutput(null)
                {
                    Value = convertedValue,
                };
            }

            return new BoolVariableOutput(localVariable.Name)
                       {
                           Type = localVariable.DataType,
                           Value = convertedValue,
                       };
        }

        /// <summary>
        /// Parses a text initial value for dataType. Null or empty text gives null. Otherwise the
        /// text is converted, and when ignoreZero is set and the result matches VariableHelper's
        /// default text for the type, null is returned. In all other cases GetInitialValue picks
        /// the final form. Throws when dataType is null or not a VariableTypes name.
        /// </summary>
        private static object GetNumericValueFromString(string dataType, object value, bool ignoreZero)
        {
            if (dataType == null)
            {
                throw new ArgumentNullException(nameof(dataType));
            }

            if (!dataType.TryParseToEnum<VariableTypes>(out var variableType))
            {
                throw Exceptions.ArgumentInvalid(nameof(dataType), "type must be type of VariableTypes");
            }

            var stringValue = value.ConvertToString();
            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }

            var converted = ConvertDataFromStringFormat(variableType, stringValue);
            return converted != null && ignoreZero && IsDefaultNumericValue(variableType, converted)
                       ? null
                       : GetInitialValue(dataType, stringValue, converted);
        }

        /// <summary>
        /// Maps each type to a VariableHelper converter name: SINT to SBYTE, USINT and BYTE to
        /// BYTE, INT and DINT to INT, and UINT, WORD, UDINT and DWORD to UINT. REAL maps to Float
        /// and LREAL to DOUBLE. The 64-bit integers, the strings and any unlisted type pass through
        /// as the raw text.
        /// </summary>
        private static object ConvertDataFromStringFormat(VariableTypes variableType, string stringValue)
        {
            object value;
            switch (variableType)
            {
                case VariableTypes.BOOL:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "BOOL");
                    break;
                case VariableTypes.SINT:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "SBYTE");
                    break;
                case VariableTypes.USINT:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "BYTE");
                    break;
                case VariableTypes.BYTE:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "BYTE");
                    break;
                case VariableTypes.INT:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "INT");
                    break;
                case VariableTypes.UINT:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "UINT");
                    break;
                case VariableTypes.WORD:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "UINT");
                    break;
                case VariableTypes.DINT:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "INT");
                    break;
                case VariableTypes.UDINT:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "UINT");
                    break;
                case VariableTypes.DWORD:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "UINT");
                    break;
                case VariableTypes.LINT:
                    value = stringValue;
                    break;
                case VariableTypes.ULINT:
                    value = stringValue;
                    break;
                case VariableTypes.LWORD:
                    value = stringValue;
                    break;
                case VariableTypes.REAL:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "Float");
                    break;
                case VariableTypes.LREAL:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "DOUBLE");
                    break;
                case VariableTypes.STRING:
                    value = stringValue;
                    break;
                case VariableTypes.WSTRING:
                    value = stringValue;
                    break;
                case VariableTypes.TIME:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "TIME");
                    break;
                case VariableTypes.DATE:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "DATE");
                    break;
                case VariableTypes.TIME_OF_DAY:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "TIME_OF_DAY");
                    break;
                case VariableTypes.DATE_AND_TIME:
                    value = VariableHelper.ConvertStringValueToVariableType(stringValue, "DATE_AND_TIME");
                    break;
                default:
                    value = stringValue;
                    break;
            }

            return value;
        }

        /// <summary>
        /// For the four time and date types, the result comes from the original text, not from
        /// convertedValue. Every other type returns convertedValue unchanged.
        /// </summary>
        private static object GetInitialValue(string dataType, string initialValue, object convertedValue)
        {
            object value;
            switch (dataType)
            {
                case "TIME":
                    value = initialValue.TryConvertTimeToMilliSeconds();
                    break;
                case "DATE_AND_TIME":
                    // Unparsable text is passed on as written, whereas DATE falls back to an empty
                    // string.
                    value = initialValue.TryParseToDateTime(out DateTime dateTimeValue) ? dateTimeValue.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) : initialValue;
                    break;
                case "DATE":
                    value = initialValue.TryParseToDateTime(out DateTime dateValue) ? dateValue.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) : string.Empty;
                    break;
                case "TIME_OF_DAY":
                    // Gives milliseconds since midnight, truncated to a whole number. For example,
                    // 13:45:30.250 gives 49530250. Unparsable text gives 0.
                    value = (uint)(initialValue.TryParseToDateTime(out DateTime timeValue)
                                       ? Math.Truncate(timeValue.TimeOfDay.TotalMilliseconds)
                                       : 0);
                    break;
                default:
                    value = convertedValue;
                    break;
            }

            return value;
        }

        /// <summary>
        /// DATE and DATE_AND_TIME are never treated as default, so their initial values are always
        /// kept. TIME is compared through ConvertVariableValueToString, and every other type
        /// through ConvertToString, against the default text.
        /// </summary>
        private static bool IsDefaultNumericValue(VariableTypes variableType, object value)
        {
            return variableType switch
            {
                VariableTypes.TIME => value.ConvertVariableValueToString(variableType.ToString()) == VariableHelper.GetDefaultInitialValue(variableType.ToString()),
                VariableTypes.DATE => false,
                VariableTypes.TIME_OF_DAY => value.ConvertToString() == VariableHelper.GetDefaultInitialValue(variableType.ToString()),
                VariableTypes.DATE_AND_TIME => false,
                _ => value.ConvertToString() == VariableHelper.GetDefaultInitialValue(variableType.ToString()),
            };
        }

        /// <summary>
        /// Each property of these output shapes declares a LuaOutput default with
        /// EmitDefaultOptions.Ignore. A child variable leaves Type at its declared null default.
        /// </summary>
        private sealed class BoolVariableOutput : LocalVariableBaseInfo
        {
            public BoolVariableOutput(string variableName)
                : base(variableName)
            {
            }

            [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.Ignore)]
            public string Type { get; set; }

            [LuaOutput(DefaultValue = false, EmitDefaultOptions = EmitDefaultOptions.Ignore)]
            public bool Value { get; set; }
        }

        private sealed class StringVariableOutput : LocalVariableBaseInfo
        {
            public StringVariableOutput(string variableName)
                : base(variableName)
            {
            }

            [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.Ignore)]
            public string Type { get; set; }

            [LuaOutput(DefaultValue = "", EmitDefaultOptions = EmitDefaultOptions.Ignore)]
            public string Value { get; set; }

            [LuaOutput(DefaultValue = false, EmitDefaultOptions = EmitDefaultOptions.Ignore)]
            public bool VariableLength { get; set; }

            [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.Ignore)]
            public int? Size { get; set; }
        }

        private sealed class NumericVariableOutput : LocalVariableBaseInfo
        {
            public NumericVariableOutput(string variableName)
                : base(variableName)
            {
            }

            [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.Ignore)]
            public string Type { get; set; }

            /// <summary>
            /// Holds a parsed number, text for the 64-bit types, the TryConvertTimeToMilliSeconds
            /// result for TIME, a uint for TIME_OF_DAY, or formatted date text.
            /// </summary>
            [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.Ignore)]
            public object Value { get; set; }

            [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.Ignore)]
            public object Min { get; set; }

            [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.Ignore)]
            public object Max { get; set; }
        }

        /// <summary>
        /// Unlike the private output classes above, the properties of this array shape carry no
        /// LuaOutput attribute.
        /// </summary>
        internal class ArrayLocalVariable : LocalVariableBaseInfo
        {
            public ArrayLocalVariable(string variableName)
                : base(variableName)
            {
            }

            public string Type { get; set; }

            public string SubType { get; set; }

            public System.Collections.Generic.List<int> Dimension { get; set; }

            public object[] Value { get; set; }
        }

        internal class ArrayElementLocalVariable : LocalVariableBaseInfo
        {
            public ArrayElementLocalVariable(string variableName)
                : base(variableName)
            {
            }

            public object Target { get; set; }

            public System.Collections.Generic.IList<object> Index { get; set; }
        }
    }
}
