/*
 * Turns script-block data into Lua expression text, value descriptors and type names for code
 * generation. GetExpressionInfo routes each operand by its runtime type. Value blocks and
 * non-constant dictionaries are appended to a caller-supplied values list and written as
 * Values[n], where n is the list count after the append. Constants are rendered inline as literal
 * text. Constant strings are parsed per constant type into longs, doubles, bools or Unix-time
 * uints. The async helpers work out a block's result type by fetching attached operand blocks
 * through IScriptService and reading variable properties from IPropertyValueCache, and variable
 * metadata is recorded into ScreenOutput with a type code taken from VariableTypeHexValueMapper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Bellero.Shared.Helpers;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;
using Newtonsoft.Json.Linq;
using System.Collections;
using JetBrains.Annotations;


namespace Domain.Core.CodeGeneration
{
    public static partial class CodeGeneratorHelper
    {
        #region Variables

        /// <summary>
        /// Keys are VariableTypes names plus ARRAY and STRUCTURE, the strings
        /// GetVariableTypeInHexValue looks up; several types share one code, for example BYTE and
        /// INT both map to 0x4.
        /// </summary>
        internal static readonly Dictionary<string, uint> VariableTypeHexValueMapper = new Dictionary<string, uint>
        {
            {VariableTypes.BOOL.ToString(), 0x0},
            {VariableTypes.SINT.ToString(), 0x1},
            {VariableTypes.USINT.ToString(), 0x2},
            {VariableTypes.BYTE.ToString(), 0x4},
            {VariableTypes.INT.ToString(), 0x4},
            {VariableTypes.UINT.ToString(), 0x8},
            {VariableTypes.WORD.ToString(), 0x10},
            {VariableTypes.WVariableMax.ToString(), 0x10},
            {VariableTypes.DINT.ToString(), 0x20},
            {VariableTypes.UDINT.ToString(), 0x40},
            {VariableTypes.DVariableMax.ToString(), 0x40},
            {VariableTypes.DWORD.ToString(), 0x80},
            {VariableTypes.LINT.ToString(), 0x100},
            {VariableTypes.ULINT.ToString(), 0x100},
            {VariableTypes.LWORD.ToString(), 0x200},
            {VariableTypes.REAL.ToString(), 0x400},
            {VariableTypes.LREAL.ToString(), 0x800},
            {VariableTypes.STRING.ToString(), 0x1000},
            {VariableTypes.DATE.ToString(), 0x2000},
            {VariableTypes.TIME_OF_DAY.ToString(), 0x4000},
            {VariableTypes.DATE_AND_TIME.ToString(), 0x8000},
            {VariableTypes.TIME.ToString(), 0x10000},
            {"ARRAY", 0x80000001},
            {"STRUCTURE", 0x80000002}
        };

        #endregion Variables

        /// <summary>
        /// Maps a value-change operation type to the name of the function the generated script
        /// calls. Unknown types return null rather than throwing, so every caller has to test for
        /// null before using the name.
        /// </summary>
        internal static string GetOperatorName(string valueChangeOperationType)
        {
            switch (valueChangeOperationType)
            {
                // These four operation types all share SetValueFunctionName, so a plain set, a
                // bool set, a reset and a string set emit the same function call.
                case ExpressionConstants.SetValue:
                case ExpressionConstants.BoolSetValue:
                case ExpressionConstants.ResetValue:
                case ExpressionConstants.StringSet:
                    return ExpressionConstants.SetValueFunctionName;
                // SetToValue is the only case that returns a literal instead of an
                // ExpressionConstants name.
                case ExpressionConstants.SetToValue:
                    return "Set";
                case ExpressionConstants.CopyToValue:
                    return ExpressionConstants.CopyFunctionName;
                // A numeric add and a string add share AddValueFunctionName; any difference
                // between them has to be handled by whatever is called at runtime.
                case ExpressionConstants.AddToValue:
                case ExpressionConstants.Stringadd:
                    return ExpressionConstants.AddValueFunctionName;
                case ExpressionConstants.SubToValue:
                    return ExpressionConstants.SubValueFunctionName;
                case ExpressionConstants.MulToValue:
                    return ExpressionConstants.MulValueFunctionName;
                case ExpressionConstants.DivToValue:
                    return ExpressionConstants.DivValueFunctionName;
                case ExpressionConstants.AndToValue:
                    return ExpressionConstants.AndValueFunctionName;
                case ExpressionConstants.OrToValue:
                    return ExpressionConstants.OrValueFunctionName;
                case ExpressionConstants.XorToValue:
                    return ExpressionConstants.XorValueFunctionName;
                case ExpressionConstants.NandToValue:
                    return ExpressionConstants.NandValueFunctionName;
                case ExpressionConstants.NorToValue:
                    return ExpressionConstants.NorValueFunctionName;
                case ExpressionConstants.ToggleValue:
                    return ExpressionConstants.BitToggleFunctionName;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a script object type to the name of the Lua object table used to reach it. Several
        /// types share a table: AlarmGroup, SystemErrorGroup and AllAlarm use AlarmObject, and
        /// Recipe and RecipeControl use RecipesObject. An unmatched type returns null.
        /// </summary>
        internal static string GetLuaObjectTypeFromSourceObjectType(string scriptTypeName)
        {
            switch (scriptTypeName)
            {
                case ScriptTypes.Variable:
                    return ExpressionConstants.VariablesObject;
                case ScriptTypes.ScreenObject:
                    return ExpressionConstants.ContainerObject;
                case ScriptTypes.Target:
                    return ExpressionConstants.TargetConfigurationsObject;
                case ScriptTypes.AlarmGroup:
                case ScriptTypes.SystemErrorGroup:
                    return ExpressionConstants.AlarmObject;
                // Alarm, as written, resolves to VariablesObject and not to AlarmObject.
                case ScriptTypes.Alarm:
                    return ExpressionConstants.VariablesObject;
                case ScriptTypes.AllAlarm:
                    return ExpressionConstants.AlarmObject;
                case ScriptTypes.DataLogging:
                    return ExpressionConstants.LoggingObject;
                case ScriptTypes.Recipe:
                case ScriptTypes.RecipeControl:
                    return ExpressionConstants.RecipesObject;
                case ScriptTypes.OperationLog:
                    return ExpressionConstants.OperationLogObject;
                case ScriptTypes.LocalVariable:
                    return ExpressionConstants.LocalVariablesObject;
                case ScriptTypes.Equipment:
                    return ExpressionConstants.EquipmentsObject;
                default: return null;
            }
        }

        /// <summary>
        /// Converting variable context(object type, object name)
        /// </summary>
        /// <param name="sourceObjectActionInfo"></param>
        /// <returns></returns>
        internal static object GetValueInfoForAttachedBlock(object sourceObjectActionInfo)
        {
            // Value blocks become an anonymous Object/Property descriptor, and constant items
            // become a typed constant through GetConstantValue. Any other input, including null
            // (both "as" casts fail on null), falls through to the NotSupportedException.
            var valueBlockActionItem = sourceObjectActionInfo as ValueBlockActionItem;
            if (valueBlockActionItem != null)
            {
                return GetValueBlockInfo(valueBlockActionItem);
            }

            var constantValueItem = sourceObjectActionInfo as ConstantValueItem;
            if (constantValueItem != null)
            {
                return GetConstantValue(constantValueItem.Value, constantValueItem.ConstantType);
            }

            throw new NotSupportedException("sourceObjectActionInfo is not of the expected type");
        }

        /// <summary>
        /// Builds the Object/Property descriptor the generated script uses to address a value.
        /// Object holds just the type when ObjectName is null, or the type followed by the name
        /// otherwise. Property is the block's PropertyNames list passed by reference, so later
        /// changes to that list show up in the descriptor.
        /// </summary>
        internal static object GetValueBlockInfo(ValueBlockActionItem valueBlockItem)
        {
            IList<object> propertyNames = valueBlockItem.PropertyNames;
            if (valueBlockItem.ObjectName == null)
            {
                return new
                {
                    Object = new[]
                    {
                        valueBlockItem.ObjectType
                    },
                    Property = propertyNames
                };
            }

            return new
            {
                Object = new[]
                {
                    valueBlockItem.ObjectType, valueBlockItem.ObjectName
                },
                Property = propertyNames
            };
        }

        /// <summary>
        /// Maps a cast target type to the conversion function name. Some source types share a
        /// function: USInt and Byte both give ToUint8, and Uint and Word both give ToUint16. Any
        /// type without a case, including wider or floating types, throws NotSupportedException.
        /// </summary>
        internal static string GetCastExpressionFormula(string castDataType)
        {
            switch (castDataType)
            {
                case ExpressionConstants.CastDataTypeSInt:
                    return ExpressionConstants.ToInt8;
                case ExpressionConstants.CastDataTypeUSInt:
                    return ExpressionConstants.ToUint8;
                case ExpressionConstants.CastDataTypeByte:
                    return ExpressionConstants.ToUint8;
                case ExpressionConstants.CastDataTypeInt:
                    return ExpressionConstants.ToInt16;
                case ExpressionConstants.CastDataTypeUint:
                    return ExpressionConstants.ToUint16;
                case ExpressionConstants.CastDataTypeWord:
                    return ExpressionConstants.ToUint16;
                case ExpressionConstants.CastDataTypeDint:
                    return ExpressionConstants.ToInt32;
                default:
                    throw new NotSupportedException("cast data type is not of the expected type");
            }
        }

        /// <summary>
        /// One-to-one map from a math expression block type to its function or constant name.
        /// Unlike GetOperatorName, an unknown block type throws instead of returning null.
        /// </summary>
        internal static string GetExpressionFromBlockType(string expressionBlockType)
        {
            switch (expressionBlockType)
            {
                case ExpressionConstants.ExpressionBlockCast: return (ExpressionConstants.Cast);
                case ExpressionConstants.ExpressionBlockAbs: return (ExpressionConstants.Abs);
                case ExpressionConstants.ExpressionBlockAcos: return (ExpressionConstants.Acos);
                case ExpressionConstants.ExpressionBlockAsin: return (ExpressionConstants.Asin);
                case ExpressionConstants.ExpressionBlockAtan: return (ExpressionConstants.Atan);
                case ExpressionConstants.ExpressionBlockAtan2: return (ExpressionConstants.Atan2);
                case ExpressionConstants.ExpressionBlockCeil: return (ExpressionConstants.Ceil);
                case ExpressionConstants.ExpressionBlockCos: return (ExpressionConstants.Cos);
                case ExpressionConstants.ExpressionBlockE: return (ExpressionConstants.E);
                case ExpressionConstants.ExpressionBlockExp: return (ExpressionConstants.Exp);
                case ExpressionConstants.ExpressionBlockFloor: return (ExpressionConstants.Floor);
                case ExpressionConstants.ExpressionBlockIEEEremainder: return (ExpressionConstants.IEEEremainder);
                case ExpressionConstants.ExpressionBlockLog: return (ExpressionConstants.Log);
                case ExpressionConstants.ExpressionBlockMax: return (ExpressionConstants.Max);
                case ExpressionConstants.ExpressionBlockMin: return (ExpressionConstants.Min);
                case ExpressionConstants.ExpressionBlockPI: return (ExpressionConstants.PI);
                case ExpressionConstants.ExpressionBlockPow: return (ExpressionConstants.Pow);
                case ExpressionConstants.ExpressionBlockRandom: return (ExpressionConstants.Random);
                case ExpressionConstants.ExpressionBlockRint: return (ExpressionConstants.Rint);
                case ExpressionConstants.ExpressionBlockRound: return (ExpressionConstants.Round);
                case ExpressionConstants.ExpressionBlockSin: return (ExpressionConstants.Sin);
                case ExpressionConstants.ExpressionBlockSqrt: return (ExpressionConstants.Sqrt);
                case ExpressionConstants.ExpressionBlockTan: return (ExpressionConstants.Tan);
                default: throw new NotSupportedException("expression block type is not of the expected type");
            }
        }

        /// <summary>
        /// Builds the Lua text for an operator applied to operands that are already rendered.
        /// Whether the operator is unary or binary depends only on whether leftExpression is null.
        /// For example, LogicalAnd with left "Values[1]" and right "true" gives "Values[1]
        /// &lt;And&gt; true", where &lt;And&gt; is the text of ExpressionConstants.And.
        /// </summary>
        internal static string GetExpressionStringFromLogicOperator(string logicOperator, ExpressionInfo rightExpression, ExpressionInfo leftExpression = null)
        {
            // Invariant culture keeps the composed text independent of the machine's locale.
            var formatProvider = CultureInfo.InvariantCulture;

            // A null left operand selects the unary table. A binary operator passed without a left
            // operand ends up in this switch's default branch and throws NotSupportedException.
            if (leftExpression == null)
            {
                switch (logicOperator)
                {
                    case ExpressionConstants.LogicalNot:
                        return string.Format(formatProvider, "{0} {1}", ExpressionConstants.Not, rightExpression.Expression);
                    case ExpressionConstants.OneComplement:
                        return string.Format(formatProvider, "{0}({1})", ExpressionConstants.BNot, rightExpression.Expression);
                    // Both pre and post forms emit only the arithmetic result, e.g. "x - 1". The
                    // text stores nothing back, and pre and post produce identical output.
                    case ExpressionConstants.PreDecrement:
                        return string.Format(formatProvider, "{0} - 1", rightExpression.Expression);
                    case ExpressionConstants.PreIncrement:
                        return string.Format(formatProvider, "{0} + 1", rightExpression.Expression);
                    case ExpressionConstants.PostDecrement:
                        return string.Format(formatProvider, "{0} - 1", rightExpression.Expression);
                    case ExpressionConstants.PostIncrement:
                        return string.Format(formatProvider, "{0} + 1", rightExpression.Expression);
                    default:
                        throw new NotSupportedException("Logic Operator is not supported");
                }
            }

            // From here on both operands are present. Logical operators stay infix, bitwise and
            // shift operators become function calls, and comparisons are routed through
            // CompareFunction.
            switch (logicOperator)
            {
                case ExpressionConstants.LogicalAnd:
                    return string.Format(formatProvider, "{0} {1} {2}", leftExpression.Expression, ExpressionConstants.And, rightExpression.Expression);
                case ExpressionConstants.LogicalOr:
                    return string.Format(formatProvider, "{0} {1} {2}", leftExpression.Expression, ExpressionConstants.Or, rightExpression.Expression);
                case ExpressionConstants.BitwiseAnd:
                    return string.Format(formatProvider, "{0}({1}, {2})", ExpressionConstants.Band, leftExpression.Expression, rightExpression.Expression);
                case ExpressionConstants.BitwiseOr:
                    return string.Format(formatProvider, "{0}({1}, {2})", ExpressionConstants.Bor, leftExpression.Expression, rightExpression.Expression);
                case ExpressionConstants.BitwiseXor:
                    return string.Format(formatProvider, "{0}({1}, {2})", ExpressionConstants.Bxor, leftExpression.Expression, rightExpression.Expression);
                // All six comparisons pass the operator string itself, in single quotes, as the
                // middle argument, e.g. CompareFunction(a, '<op>', b), where <op> is the raw
                // logicOperator text.
                case ExpressionConstants.NotEquals:
                case ExpressionConstants.Equals:
                case ExpressionConstants.GreaterThanOrEqualTo:
                case ExpressionConstants.LessThanOrEqualTo:
                case ExpressionConstants.LessThan:
                case ExpressionConstants.GreaterThan:
                    return string.Format(formatProvider, "{0}({1}, '{2}', {3})", ExpressionConstants.CompareFunction, leftExpression.Expression, logicOperator, rightExpression.Expression);
                case ExpressionConstants.LeftShift:
                    return string.Format(formatProvider, "{0}({1}, {2})", ExpressionConstants.BLeftShift, leftExpression.Expression, rightExpression.Expression);
                case ExpressionConstants.RightShift:
                    return string.Format(formatProvider, "{0}({1}, {2})", ExpressionConstants.BRightShift, leftExpression.Expression, rightExpression.Expression);
                case ExpressionConstants.Unsigned32BitRightShift:
                    return string.Format(formatProvider, "{0}({1}, {2})", ExpressionConstants.BUnsignedRShift, leftExpression.Expression, rightExpression.Expression);
                default:
                    // An Add with at least one string operand becomes concatenation, joined with
                    // DotDot and no spaces. For example, left 'ab' (IsStringOperand set) and right
                    // Values[2] give 'ab'<DotDot>Values[2]. Any other operator text is copied
                    // verbatim between the operands.
                    if (logicOperator != null && logicOperator.Equals(ExpressionConstants.Add, StringComparison.Ordinal) &&
                        (rightExpression.IsStringOperand || leftExpression.IsStringOperand))
                        return string.Format(formatProvider, "{0}{1}{2}", leftExpression.Expression, ExpressionConstants.DotDot, rightExpression.Expression);
                    return string.Format(formatProvider, "{0} {1} {2}", leftExpression.Expression, logicOperator, rightExpression.Expression);
            }
        }

        /// <summary>
        /// Parses a constant's stored text according to its constant type. Int and Time both become
        /// long, Float becomes double, and Date, DateandTime, TimeofDay and Address become uint.
        /// String is returned unchanged and an unknown type gives null. Any parse failure inside
        /// the helpers throws NotSupportedException.
        /// </summary>
        internal static object GetConstantValue(string constantValueItem, string constantType)
        {
            switch (constantType)
            {
                case ExpressionConstants.IntConstantType:
                    return GetLongValue(constantValueItem);
                case ExpressionConstants.BoolConstantType:
                    return GetBoolValue(constantValueItem);
                case ExpressionConstants.StringConstantType:
                    return constantValueItem;
                case ExpressionConstants.FloatConstantType:
                    return GetFloatValue(constantValueItem);
                case ExpressionConstants.DateConstantType:
                    return GetDateValue(constantValueItem);
                case ExpressionConstants.TimeConstantType:
                    return GetLongValue(constantValueItem);
                case ExpressionConstants.DateandTimeConstantType:
                    return GetDateTimeValue(constantValueItem);
                case ExpressionConstants.TimeofDayConstantType:
                    return GetTimeValue(constantValueItem);
                case ExpressionConstants.AddressConstantType:
                    return GetAddressValue(constantValueItem);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Renders one operand and returns its expression text, appending to values when the
        /// operand has to be looked up at runtime. The checks run in order: value block, constant
        /// item, dictionary, and anything else is treated as a raw constant. The same values list
        /// must be used for every operand of one expression so that the Values[n] indexes line up.
        /// </summary>
        internal static ExpressionInfo GetExpressionInfo(object operandObject, IList<object> values)
        {
            ExpressionInfo expressionInfo;
            var valueBlockActionItem = operandObject as ValueBlockActionItem;
            if (valueBlockActionItem != null)
            {
                expressionInfo = GetExpressionInfoFromValueBlockActionItem(valueBlockActionItem, values);
            }
            else if (operandObject is ConstantValueItem constantValue)
            {
                expressionInfo = GetExpressionInfoFromConstantValueItem(constantValue);
            }
            else if (operandObject is IDictionary<string, object> operandDictionary)
            {
                expressionInfo = GetExpressionInfoFromDictionary(operandDictionary, values);
            }
            else
            {
                expressionInfo = GetExpressionInfoForConstant(operandObject);
            }

            return expressionInfo;
        }

        /// <summary>
        /// A dictionary holding only a constant value is inlined as a literal. Any other dictionary
        /// is stored in values and referenced by index. For example, with two entries already
        /// present it is added as the third and rendered as "Values[3]", a one-based index.
        /// </summary>
        private static ExpressionInfo GetExpressionInfoFromDictionary(IDictionary<string, object> operandDictionary, IList<object> values)
        {
            if (IsSingleConstantOperand(operandDictionary, out var result))
            {
                return result;
            }

            // This check has to run before values.Add because it removes the unary-minus flag from
            // the dictionary, so the stored entry no longer carries that key. A true flag prefixes
            // the reference with a minus, as in "-Values[3]".
            var isNumberUnaryMinusExpression = IsUnaryMinusExpressionNode(operandDictionary);
            // This expression will return a dictionary containing an Object and a Property field
            values.Add(operandDictionary);
            var formatProvider = CultureInfo.InvariantCulture;
            var expressionArray = isNumberUnaryMinusExpression ? "-Values[{0}]" : "Values[{0}]";
            return new ExpressionInfo() { Expression = string.Format(formatProvider, expressionArray, values.Count) };
        }

        /// <summary>
        /// The expression translation requires a way to identify single constant operands and generate
        /// standalone lua code for them, rather than wrapping it inside a lua expression. This function
        /// helps identify such cases and returns the Expression(dictionary consisting of the "object" and "type")
        /// to the caller.
        /// </summary>
        /// <param name="operandDictionary">Operand dictionary</param>
        /// <param name="expressionInfoForConstant">Expression info if it is a constant property</param>
        /// <returns><c>true</c> if the operand is a constant</returns>
        private static bool IsSingleConstantOperand([NotNull] IDictionary<string, object> operandDictionary, out ExpressionInfo expressionInfoForConstant)
        {
            expressionInfoForConstant = null;
            const string constantKey = ExpressionConstants.TargetPropertyValue;
            // The count must be exactly one, so a dictionary that also carries object or property
            // keys is treated as a reference even if it has a value key.
            if (operandDictionary.Count == 1 && operandDictionary.TryGetValue(constantKey, out var constantValue))
            {
                expressionInfoForConstant = GetExpressionInfoForConstant(constantValue);
            }

            // GetExpressionInfoForConstant always returns a new instance, so this is true whenever
            // the single key matched.
            return expressionInfoForConstant != null;
        }

        /// <summary>
        /// Null or empty input gives an empty string. Otherwise the text goes through
        /// RemoveIfStartsWith with the @" prefix, then RemoveIfEndsWith with DoubleQuoteString,
        /// both case-insensitive. Finally every doubled quote pair "" is collapsed to a single ".
        /// </summary>
        internal static string ReplaceQuotesInString(string source)
        {
            if (string.IsNullOrEmpty(source))
                return string.Empty;

            return source.RemoveIfStartsWith("@\"", StringComparison.OrdinalIgnoreCase).RemoveIfEndsWith
                (ExpressionConstants.DoubleQuoteString, StringComparison.OrdinalIgnoreCase).Replace("\"\"","\"");
        }

        /// <summary>
        /// Negates the constant value in place. A long or double flips sign, e.g. 5L becomes -5L
        /// and 2.5 becomes -2.5. Any other type is written back unchanged. The value key must be
        /// present, since the read uses the indexer rather than TryGetValue.
        /// </summary>
        internal static void SetConstantValueWithUnaryMinusPrefix(IDictionary<string, object> expressionDictionary)
        {
            var value = expressionDictionary[ExpressionConstants.TargetPropertyValue];
            expressionDictionary[ExpressionConstants.TargetPropertyValue] = value switch
            {
                long l => -l,
                double d => -d,
                _ => expressionDictionary[ExpressionConstants.TargetPropertyValue],
            };
        }

        #region DataTypeHelpers

        /// <summary>
        /// Escapes a string for a single-quoted literal and returns non-strings untouched.
        /// Backslashes are doubled before quotes are escaped; in the other order the backslash
        /// added for each quote would be doubled too. For example, a'b\c becomes a\'b\\c.
        /// </summary>
        internal static object GetReplacedStringObject(object str)
        {
            return str is string sourceString ? sourceString.Replace("\\", @"\\").Replace("'", @"\'") : str;
        }

        /// <summary>
        /// Trims every leading and trailing double quote first, then every single quote. "'x'"
        /// becomes x, but '"x"' keeps its double quotes because they sit inside the single ones. A
        /// null argument throws.
        /// </summary>
        internal static string TrimStringLiteral(string stringToBeTrimmed)
        {
            return stringToBeTrimmed.Trim('\"').Trim('\'');
        }

        /// <summary>
        /// Loads the variable's properties from the cache and reads its ObjectId and type code. It
        /// then registers a VariableInfo under objectFullName in screenOutput and returns the id.
        /// Each call adds a new entry; nothing here checks whether the variable was already
        /// registered.
        /// </summary>
        internal static async Task<long> PopulateVariableSectionAndGetVariableIdAsync(ScreenOutput screenOutput, IPropertyValueCache propertyValueCache, Guid bindingSourceObjectId, string objectFullName)
        {
            var propertyValues = await propertyValueCache.GetPropertiesAsync(Common.ObjectType.Variable, bindingSourceObjectId).ConfigureAwait(false);

            if (propertyValues == null)
            {
                throw new ObjectNotFoundException(bindingSourceObjectId, Common.ObjectType.Variable);
            }

            // The ObjectId property must be present and convertible to long, otherwise a
            // code-generation exception tied to this screen output is thrown.
            if (!propertyValues.TryGetPropertyValue(ContainerConstants.PropertyNameObjectId, out long variableId))
            {
                throw CodeGenerationExceptionHelper.CreateException($"{ContainerConstants.PropertyNameObjectId} key is not found", screenOutput);
            }

            var finalType = GetVariableTypeInHexValue(propertyValues);

            screenOutput.AddVariable(new VariableInfo(objectFullName, variableId, finalType));
            return variableId;
        }

        /// <summary>
        /// Resolves a variable's type code from its DataType and IsArray properties, both required.
        /// Arrays always get the ARRAY code whatever their element type. For example, DataType
        /// "int" that is not an array upper-cases to INT and maps to 0x4, while a name that is not
        /// a VariableTypes member and not an array maps to the STRUCTURE code 0x80000002.
        /// </summary>
        internal static uint GetVariableTypeInHexValue(PropertyInfoCollection propertyValues)
        {
            string dataType;
            if (!propertyValues.TryGetPropertyValue(ContainerConstants.PropertyNameDataType, out dataType))
            {
                throw new KeyNotFoundException(ContainerConstants.PropertyNameDataType);
            }

            if (!propertyValues.TryGetPropertyValue(ContainerConstants.PropertyNameIsArray, out bool isVariableArray))
            {
                throw new InvalidOperationException($"{ContainerConstants.PropertyNameIsArray} property is not present or is not of the required type");
            }

            // Datatype is string for the UDT. It will throw exception while parsing to the enum.
            // In this case, variable type will calculated based on the boolean flag isVariableArray
            string variableType;
            if (!dataType.ToUpper(CultureInfo.InvariantCulture).TryParseToEnum(out VariableTypes parsedVariableType))
            {
                variableType = isVariableArray
                    ? ExpressionConstants.ArrayVariableType
                    : ExpressionConstants.StructureVariableType;
            }
            else
            {
                // When IsArray is set, the array code wins even for a recognised element type.
                variableType = isVariableArray
                    ? ExpressionConstants.ArrayVariableType
                    : parsedVariableType.ToString();
            }

            // An enum member with no mapper entry throws KeyNotFoundException instead of
            // defaulting.
            if (!VariableTypeHexValueMapper.TryGetValue(variableType, out var variableTypeValue))
            {
                throw new KeyNotFoundException(ExpressionConstants.VariableTypeNotFoundInMapperError);
            }

            return variableTypeValue;
        }

        /// <summary>
        /// Normalises a binding target into the value the generated script uses. A dictionary
        /// carrying TargetPropertyValue yields that constant. A dictionary that already has
        /// ObjectKeyName is returned as is. Any other dictionary is rebuilt into a new
        /// Object/Property dictionary, and a null source gives null.
        /// </summary>
        internal static object GetTargetData(IDictionary<string, object> source)
        {
            object properietySource;
            if (source == null)
            {
                return null;
            }

            if (source.ContainsKey(ExpressionConstants.TargetPropertyValue))
            {
                properietySource = source[ExpressionConstants.TargetPropertyValue];
            }
            else
            {
                if (source.ContainsKey(ExpressionConstants.ObjectKeyName))
                {
                    return source;
                }

                // Property names and element-access entries both default to empty lists when
                // missing or not enumerable. The element-access entries are appended after the
                // property names.
                var properties = source.GetValueOrDefault(ExpressionConstants.TargetPropertyKeyword) as IEnumerable<object>;
                var targetProperties = properties != null ? properties.ToList() : new List<object>();

                var elementAccess = source.GetValueOrDefault(ExpressionConstants.TargetElementAccess) as IEnumerable<object>;
                var targetElementAccess = elementAccess != null ? elementAccess.ToList() : new List<object>();
                targetProperties.AddRange(targetElementAccess);

                // An empty list becomes ["Value"], and a single null or empty name is replaced by
                // "Value". Lists of two or more are left as they are, even if they contain empty
                // names.
                switch (targetProperties.Count)
                {
                    case 0:
                        targetProperties.Add(@"Value");
                        break;
                    case 1:
                        if (string.IsNullOrEmpty(targetProperties[0]?.ToString()))
                        {
                            targetProperties[0] = "Value";
                        }
                        break;
                }

                // Without an object name, Object holds only the type. A type equal to
                // ParentKeyWord also sends the property list through GetScreenProperties, which
                // needs at least two entries.
                var objectName= PrimitiveValueConverter.ConvertToString(source.GetValueOrDefault(ExpressionConstants.TargetObjectName));
                if (string.IsNullOrEmpty(objectName))
                {
                    var objectType = PrimitiveValueConverter.ConvertToString(source.GetValueOrDefault(ExpressionConstants.TargetObjectType));
                    properietySource =  new Dictionary<string, object> { { ExpressionConstants.ObjectKeyName, new List<object>() { objectType } }, { ExpressionConstants.TargetPropertyKeyword, objectType == ExpressionConstants.ParentKeyWord ? GetScreenProperties(targetProperties) : targetProperties } };

                }
                else
                {
                    // With a name, Object holds the type text followed by the name. A missing type
                    // gives a null first element, not an exception.
                    properietySource = new Dictionary<string, object> { { ExpressionConstants.ObjectKeyName, new List<object>() { source.GetValueOrDefault(ExpressionConstants.TargetObjectType)?.ToString(), objectName } }, { ExpressionConstants.TargetPropertyKeyword, targetProperties } };
                }
            }
            return properietySource;
        }

        /// <summary>
        /// Splits a dotted property path into Object/Property segments. A plain path is split on
        /// dots, e.g. "Font.Size" gives ["Font","Size"], and an empty path gives an empty list.
        /// List-item paths go through SplitPropertyNames, and their numeric segments are turned
        /// into ints.
        /// </summary>
        internal static IList<object> GetObjectProperties(string propertyFullName)
        {
            if (!propertyFullName.IsListItemProperty())
            {
                return string.IsNullOrEmpty(propertyFullName) ? new List<object>() : propertyFullName.Split('.').ToList<object>();
            }

            var propertyNames = propertyFullName.SplitPropertyNames();
            var finalPropertyNames = new object[propertyNames.Length];
            for (var index = 0; index < propertyNames.Length; index++)
            {
                // A numeric segment is incremented unless it is the first segment or follows
                // "Channels". For example, ["Items","0","Text"] becomes ["Items",1,"Text"], while
                // ["Channels","2"] keeps 2.
                if (propertyNames[index].TryParseToInt32(out int parsedIndex))
                {
                    /* The Index in LogViewer DataGrid is different from the Index in Json
                     * ie. Index value 0 in DataGrid is 1 in Json. 
                     * Hence the Index present in the property full name has to be incremented by 1 for PC runtime
                     * but should not be incremented for VC runtime, since the TrendGridWidgetCustomizableView used in VC is with zero based index.
                     */
                     if (index > 0 && propertyNames[index - 1] != "Channels")
                        finalPropertyNames[index] = parsedIndex + 1;
                    else
                        finalPropertyNames[index] = parsedIndex;
                }
                else
                {
                    finalPropertyNames[index] = propertyNames[index];
                }
            }

            return finalPropertyNames;
        }

        /// <summary>
        /// Needs at least two entries, because index 1 is read unguarded. "ScreenID" in second
        /// place is renamed to "ScreenId". Then every entry whose text equals the first entry's
        /// text is dropped, later duplicates included. For example, ["Screen","ScreenID","Width"]
        /// gives ["ScreenId","Width"]. A null entry throws when it is converted to text.
        /// </summary>
        private static IList<object> GetScreenProperties(IList<object> propertyNames)
        {
            if (propertyNames[1] is string screenIdPropertyName && screenIdPropertyName == "ScreenID")
            {
                propertyNames[1] = "ScreenId";
            }

            return propertyNames.Where(p => p.ToString() != propertyNames[0].ToString()).ToList();
        }

        /// <summary>
        /// Maps logical and/or operators to their block types. Every other operator returns null.
        /// </summary>
        internal static string GetFormulaTypeForLogicalBinaryOperators(string binaryOperatorType)
        {
            switch (binaryOperatorType)
            {
                case ExpressionConstants.LogicalAnd:
                    return ExpressionConstants.ExpressionBlockLogicAnd;
                case ExpressionConstants.LogicalOr:
                    return ExpressionConstants.ExpressionBlockLogicOr;
                default:
                    return null;
            }
        }

        #endregion DataTypeHelpers

        #region LuaExpressionHelpers

        /// <summary>
        /// Reads and consumes the unary-minus flag. The key is removed only when it is present and
        /// converts to bool, so a second call on the same dictionary returns false. A null
        /// dictionary, a missing key or an unconvertible value all return false, and in the last
        /// case the key is left in place.
        /// </summary>
        public static bool IsUnaryMinusExpressionNode(IDictionary<string, object> sourceDictionary)
        {
            if (sourceDictionary == null
                || !sourceDictionary.ContainsKey(ExpressionConstants.IsNumberWithUnaryMinusOperator)
                || !PrimitiveValueConverter.TryConvert(sourceDictionary[ExpressionConstants.IsNumberWithUnaryMinusOperator], out bool isMinusNumber))
                return false;

            sourceDictionary.Remove(ExpressionConstants.IsNumberWithUnaryMinusOperator);
            return isMinusNumber;
        }

        private static ExpressionInfo GetExpressionInfoFromConstantValueItem(ConstantValueItem operandConstantValue)
        {
            return GetExpressionInfoForConstant(GetConstantValue(operandConstantValue.Value, operandConstantValue.ConstantType));
        }

        /// <summary>
        /// Renders a constant as literal text. Bools are lower-cased to match Lua's true and false.
        /// Strings are escaped, wrapped in single quotes and flagged IsStringOperand, which
        /// GetExpressionStringFromLogicOperator reads to turn Add into concatenation. Numbers and
        /// the uint date and time values fall through to their plain text.
        /// </summary>
        private static ExpressionInfo GetExpressionInfoForConstant(object constantValue)
        {
            var expresionInfo = new ExpressionInfo();
            switch (constantValue)
            {
                case bool _:
                    expresionInfo.Expression = PrimitiveValueConverter.ConvertToString(constantValue).ToLowerInvariant();
                    break;
                case string _:
                    var convert = PrimitiveValueConverter.ConvertToString(constantValue);
                    // Backslashes are escaped before quotes, in the same order as
                    // GetReplacedStringObject and for the same reason.
                    convert = convert.Replace(@"\", @"\\").Replace("'", @"\'");
                    expresionInfo.Expression = "\'" + convert + "\'";

                    expresionInfo.IsStringOperand = true;
                    break;
                default:
                    expresionInfo.Expression = PrimitiveValueConverter.ConvertToString(constantValue);
                    break;
            }

            return expresionInfo;
        }

        /// <summary>
        /// Appends the same Object/Property descriptor that GetValueBlockInfo builds and references
        /// it as Values[count] after the append. Unlike the dictionary path, there is no
        /// unary-minus handling here.
        /// </summary>
        private static ExpressionInfo GetExpressionInfoFromValueBlockActionItem(ValueBlockActionItem operandActionItem, IList<object> values)
        {
            // This expression will return a dictionary containing an Object and a Property field
            values.Add(operandActionItem.ObjectName == null
                ? new
                {
                    Object = new[]
                    {
                        operandActionItem.ObjectType
                    },
                    Property = operandActionItem.PropertyNames
                }
                : new
                {
                    Object = new[]
                    {
                        operandActionItem.ObjectType, operandActionItem.ObjectName
                    },
                    Property = operandActionItem.PropertyNames
                });

            var formatProvider = CultureInfo.InvariantCulture;
            return new ExpressionInfo() { Expression = string.Format(formatProvider, "Values[{0}]", values.Count) };
        }
        #endregion LuaExpressionHelpers

        #region ConstantValueTypeHelpers
        /// <summary>
        /// Any value PrimitiveValueConverter cannot turn into a long throws NotSupportedException.
        /// Int and Time constants both come through here.
        /// </summary>
        private static long GetLongValue(object constantValueItem)
        {
            if (!PrimitiveValueConverter.TryConvert<long>(constantValueItem, out long longValue))
                throw new NotSupportedException("constantValueItem is not of long type");

            return longValue;
        }

        private static bool GetBoolValue(object constantValueItem)
        {
            if (!PrimitiveValueConverter.TryConvert(constantValueItem, out bool boolValue))
                throw new NotSupportedException("constantValueItem is not of boolean type");

            return boolValue;
        }

        /// <summary>
        /// Parses with the fixed en-US culture so a period is always the decimal separator.
        /// NumberStyles.Float allows a sign, surrounding spaces and an exponent but not group
        /// separators, so "1.5e3" parses while "1,5" and "1,000" throw.
        /// </summary>
        private static double GetFloatValue(object constantValueItem)
        {
            var cultureInfo = new CultureInfo("en-US");

            if (!double.TryParse(PrimitiveValueConverter.ConvertToString(constantValueItem), NumberStyles.Float,
                cultureInfo, out var floatValue))
                throw new NotSupportedException("constantValueItem is not of double type");

            return floatValue;
        }

        /// <summary>
        /// Only the year, month and day are kept, so any time of day on a date gives the same value
        /// as its midnight.
        /// </summary>
        private static uint GetDateValue(object constantValueItem)
        {
            var t = PrimitiveValueConverter.TryConvertToDate(constantValueItem) ??
                    throw new NotSupportedException("constantValueItem is not of date type");
            return new DateTime(t.Year, t.Month, t.Day).ToUnixTime();
        }

        private static uint GetDateTimeValue(object constantValueItem)
        {
            var t = PrimitiveValueConverter.TryConvertToDateTime(constantValueItem) ??
                    throw new NotSupportedException("constantValueItem is not of date type");
            // The value is converted to UTC before ToUnixTime. ToUniversalTime treats a DateTime
            // of unspecified kind as local time, so the result depends on the machine's time zone.
            return (t.ToUniversalTime()).ToUnixTime();
        }

        /// <summary>
        /// Places the hour, minute and second on 1970-01-01 and drops milliseconds. A result below
        /// TimeOfDayMax is returned as is, one at or above twice TimeOfDayMax is clamped to
        /// TimeOfDayMax - 1, and anything in between gives 0.
        /// </summary>
        private static uint GetTimeValue(object constantValueItem)
        {
            var t = PrimitiveValueConverter.TryConvertToDateTime(constantValueItem) ??
                    throw new NotSupportedException("constantValueItem is not of time type");
            var time = new DateTime(1970, 1, 1, t.Hour, t.Minute, t.Second).ToUnixTime();
            if (time >= UnixTime.TimeOfDayMax * 2)
                return (UnixTime.TimeOfDayMax - 1);
            if (time < UnixTime.TimeOfDayMax)
                return time;
            return 0;
        }

        /// <summary>
        /// Only a string is accepted; any other type, or null, throws NotSupportedException before
        /// the address conversion.
        /// </summary>
        private static uint GetAddressValue(object constantValueItem)
        {
            var addressInString = constantValueItem as string;
            if (addressInString == null)
                throw new NotSupportedException("constantValueItem is not of string type");

            return IpAddressHelper.ConvertAddressToInteger(addressInString);
        }

        #endregion ConstantValueTypeHelpers

        #region Script Block Attached Object Helpers

        /// <summary>
        /// The null check is kept outside the async method so ArgumentNullException is thrown at
        /// the call instead of being stored in the returned task.
        /// </summary>
        internal static Task<string> GetScriptBlockTypeAsync(IScriptService scriptService, ScriptBlock scriptBlock, IPropertyValueCache propertyValueCache, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException("scriptBlock");
            }

            return GetScriptBlockTypeAsyncImplementation(scriptService, scriptBlock, propertyValueCache, screenOutput);
        }

        /// <summary>
        /// Dispatches on the block's object type. Value and logic blocks are resolved further,
        /// expression blocks are always Number, and any other kind returns null.
        /// </summary>
        internal static async Task<string> GetScriptBlockTypeAsyncImplementation(IScriptService scriptService, ScriptBlock scriptBlock, IPropertyValueCache propertyValueCache, ScreenOutput screenOutput)
        {
            switch (scriptBlock.ScriptObjectType)
            {
                case ScriptBlockType.ValueBlock:
                    return await GetValueBlockType(scriptBlock, propertyValueCache, screenOutput).ConfigureAwait(false);
                case ScriptBlockType.LogicBlock:
                    return await GetLogicBlockTypeAsync(scriptService, scriptBlock, propertyValueCache, screenOutput).ConfigureAwait(false);
                case ScriptBlockType.ExpressionBlock:
                    return PrimitiveType.Number.ToString();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Fetches the block attached under propertyName, picks a generator by that block's script
        /// type name and delegates to its GetActionInfoAsync. A missing attached block or an
        /// unsupported type throws a code-generation exception tied to this screen output.
        /// </summary>
        internal static async Task<object> GetAttachedObjectInfoAsync(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory, ScriptBlock scriptBlock, string scriptName, string propertyName, ScreenOutput screenOutput)
        {
            var targetObject = await scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, propertyName).ConfigureAwait(false);
            if (targetObject == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("targetObject cannot be null. Property Name: " + propertyName, scriptBlock, screenOutput);
            }

            var generator = scriptGeneratorFactory.GetScriptGenerator(targetObject.ScriptTypeName);
            if (generator == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("ScriptObjectType not supported", scriptBlock, screenOutput);
            }

            return await generator.GetActionInfoAsync(targetObject, scriptName, screenOutput).ConfigureAwait(false);
        }

        /// <summary>
        /// Works out a value block's type by its script type name. Constants use their declared
        /// DataType. Variables and local variables read DataType from the cache, while recipes read
        /// VariableType instead. Language text ids are always String, and all other kinds go
        /// through their property definition.
        /// </summary>
        private static async Task<string> GetValueBlockType(ScriptBlock scriptBlock, IPropertyValueCache propertyValueCache, ScreenOutput screenOutput)
        {
            switch (scriptBlock.ScriptTypeName)
            {
                case ScriptBlockPropertyNames.ConstantValueBlockName:
                    return GetConstantPropertyType(scriptBlock, screenOutput);
                case ScriptBlockPropertyNames.VariableValueBlockName:
                    return await GetVariableTypeAsync(scriptBlock, propertyValueCache, ContainerConstants.PropertyNameDataType, screenOutput).ConfigureAwait(false);
                case ScriptBlockPropertyNames.LocalVariableValueBlockName:
                    return await GetVariableTypeAsync(scriptBlock, propertyValueCache, ContainerConstants.PropertyNameDataType, screenOutput).ConfigureAwait(false);
                case ScriptBlockPropertyNames.RecipeValueBlockName:
                    return await GetVariableTypeAsync(scriptBlock, propertyValueCache, ContainerConstants.PropertyNameVariableType, screenOutput).ConfigureAwait(false);
                case ScriptBlockPropertyNames.LanguageTextIdBlockName:
                    return PrimitiveType.String.ToString();
                default:
                    return GetBindingSourcePropertyType(scriptBlock, screenOutput);
            }
        }

        /// <summary>
        /// Returns the constant block's declared DataType text exactly as stored. A missing value
        /// throws a missing-property exception.
        /// </summary>
        private static string GetConstantPropertyType(PropertyObject scriptBlock, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue(ScriptBlockPropertyNames.DataTypeName, out string propertyType))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, ScriptBlockPropertyNames.DataTypeName, screenOutput);
            }
            return propertyType;
        }

        /// <summary>
        /// Maps a value block name to the property that holds its binding. Variable and Container
        /// share one source property, and Logging and OperationLog share another. There is no case
        /// for constant blocks, so any name without a case, constants included, throws
        /// InvalidOperationException.
        /// </summary>
        internal static string GetValueBlockSourcePropertyName(string scriptBlockScriptTypeName)
        {
            switch (scriptBlockScriptTypeName)
            {
                case ScriptBlockPropertyNames.VariableValueBlockName:
                    return ScriptBlockPropertyNames.VariableSourcePropertyName;

                case ScriptBlockPropertyNames.ContainerValueBlockName:
                    return ScriptBlockPropertyNames.VariableSourcePropertyName;

                case ScriptBlockPropertyNames.TargetValueBlockName:
                    return ScriptBlockPropertyNames.TargetSourcePropertyName;

                case ScriptBlockPropertyNames.AlarmGroupValueBlockName:
                    return ScriptBlockPropertyNames.AlarmSourcePropertyName;

                case ScriptBlockPropertyNames.AlarmValueBlockName:
                    return ScriptBlockPropertyNames.AlarmVariableSourcePropertyName;

                case ScriptBlockPropertyNames.LoggingValueBlockName:
                    return ScriptBlockPropertyNames.LoggingSourcePropertyName;

                case ScriptBlockPropertyNames.RecipeValueBlockName:
                    return ScriptBlockPropertyNames.RecipeSourcePropertyName;

                case ScriptBlockPropertyNames.RecipeControlValueBlockName:
                    return ScriptBlockPropertyNames.RecipeControlSourcePropertyName;

                case ScriptBlockPropertyNames.OperationLogValueBlockName:
                    return ScriptBlockPropertyNames.LoggingSourcePropertyName;

                case ScriptBlockPropertyNames.LocalVariableValueBlockName:
                    return ScriptBlockPropertyNames.LocalVariableSourcePropertyName;

                case ScriptBlockPropertyNames.EquipmentValueBlockName:
                    return ScriptBlockPropertyNames.EquipmentSourcePropertyName;

                case ScriptBlockPropertyNames.LanguageTextIdBlockName:
                    return ScriptBlockPropertyNames.LanguageTextIdSourcePropertyName;

                default:
                    throw new InvalidOperationException($"Not a valid scriptBlock type");
            }
        }

        /// <summary>
        /// Only the first binding source is examined. Its property type is looked up in the shared
        /// PropertyDefinitionStore by object type, subtype and full property path.
        /// </summary>
        private static string GetBindingSourcePropertyType(ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            var propertyName = GetValueBlockSourcePropertyName(scriptBlock.ScriptTypeName);
            if (!scriptBlock.TryGetValue(propertyName, out BindingValue sourceProperty))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, propertyName, screenOutput);
            }

            var bindingSources = sourceProperty.BindingSources;
            if (bindingSources == null || bindingSources.Count == 0)
            {
                throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock, screenOutput);
            }

            var variableSource = bindingSources.First();
            var propertyDefinition = PropertyHelper.PropertyDefinitionStore.GetPropertyDefinition(variableSource.ObjectType, variableSource.SubType, variableSource.PropertyFullName, null);
            if (propertyDefinition == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("propertyDefinition cannot be null", scriptBlock, screenOutput);
            }
            return propertyDefinition.PropertyType;
        }

        /// <summary>
        /// Resolves a bound variable's type through the cache. The first binding source must have
        /// an ObjectId, and its ScreenId is passed along with it. The property selected by
        /// objectPropertyName is held in isDataTypeArrayPropertyToken, and its text is converted
        /// into a PrimitiveType name.
        /// </summary>
        private static async Task<string> GetVariableTypeAsync(ScriptBlock scriptBlock, IPropertyValueCache propertyValueCache, string objectPropertyName, ScreenOutput screenOutput)
        {
            var propertyName = GetValueBlockSourcePropertyName(scriptBlock.ScriptTypeName);
            if (!scriptBlock.TryGetValue(propertyName, out BindingValue sourceProperty))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, propertyName, screenOutput);
            }
            var bindingSources = sourceProperty.BindingSources;
            if (bindingSources == null || bindingSources.Count == 0)
            {
                throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock, screenOutput);
            }
            var bindingSource = bindingSources.First();
            if (bindingSource.ObjectId == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("Binding source object ID cannot be null in code generation", scriptBlock, screenOutput);
            }

            // A null result means the object is not in the cache, which throws
            // ObjectNotFoundException with the binding's id and type.
            var propertyValues = await propertyValueCache.GetPropertiesAsync(bindingSource.ObjectType, bindingSource.ObjectId.Value, bindingSource.ScreenId).ConfigureAwait(false);
            if (propertyValues == null)
            {
                throw new ObjectNotFoundException(bindingSource.ObjectId.Value, bindingSource.ObjectType);
            }
            if (!propertyValues.TryGetValue(objectPropertyName, out PropertyInfo isDataTypeArrayPropertyToken))
            {
                throw CodeGenerationExceptionHelper.CreateException(objectPropertyName + " key is not found", scriptBlock, screenOutput);
            }
            return PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(isDataTypeArrayPropertyToken.Value?.ToString()).ToString();
        }

        /// <summary>
        /// Comparison and logical conditions are always Bool. Math blocks take their type from both
        /// operands and Not blocks from their single operand. Any other logic block name throws.
        /// </summary>
        private static async Task<string> GetLogicBlockTypeAsync(IScriptService scriptService, ScriptBlock scriptBlock, IPropertyValueCache propertyValueCache, ScreenOutput screenOutput)
        {
            switch (scriptBlock.ScriptTypeName)
            {
                case ScriptBlockPropertyNames.ComparisonConditionName:
                    return PrimitiveType.Bool.ToString();
                case ScriptBlockPropertyNames.LogicalConditionName:
                    return PrimitiveType.Bool.ToString();
                case ScriptBlockPropertyNames.MathName:
                    return await GetBinaryOperatorBlockTypeAsync(scriptService, scriptBlock, propertyValueCache, ScriptBlockPropertyNames.LeftOperandPropertyName, ScriptBlockPropertyNames.RightOperandPropertyName, screenOutput).ConfigureAwait(false);
                case ScriptBlockPropertyNames.NotName:
                    return await GetNotBlockTypeAsync(scriptService, scriptBlock, propertyValueCache, ScriptBlockPropertyNames.OperandPropertyName, screenOutput).ConfigureAwait(false);
                default:
                    throw CodeGenerationExceptionHelper.CreateException("ScriptBlock " + scriptBlock.ScriptTypeName + " is not a valid logic block", scriptBlock, screenOutput);
            }
        }

        /// <summary>
        /// A Not block reports its operand's type, so a Not over a number block gives Number, not
        /// Bool. The recursion continues through nested blocks.
        /// </summary>
        private static async Task<string> GetNotBlockTypeAsync(IScriptService scriptService, ScriptBlock scriptBlock, IPropertyValueCache propertyValueCache, string operandProperty, ScreenOutput screenOutput)
        {
            var operand = await GetAttachedScriptBlockAsync(scriptService, scriptBlock, operandProperty).ConfigureAwait(false);
            return await GetScriptBlockTypeAsync(scriptService, operand, propertyValueCache, screenOutput).ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves both operand blocks and their types one after the other, left first. The result
        /// is String only when both sides parse as String; any mix, e.g. String and Number, gives
        /// Number.
        /// </summary>
        private static async Task<string> GetBinaryOperatorBlockTypeAsync(IScriptService scriptService, ScriptBlock scriptBlock, IPropertyValueCache propertyValueCache, string leftOperandProperty, string rightOperandProperty, ScreenOutput screenOutput)
        {
            var leftOperand = await GetAttachedScriptBlockAsync(scriptService, scriptBlock, leftOperandProperty).ConfigureAwait(false);
            var rightOperand = await GetAttachedScriptBlockAsync(scriptService, scriptBlock, rightOperandProperty).ConfigureAwait(false);

            var leftOperandType = await GetScriptBlockTypeAsync(scriptService, leftOperand, propertyValueCache, screenOutput).ConfigureAwait(false);
            var rightOperandType = await GetScriptBlockTypeAsync(scriptService, rightOperand, propertyValueCache, screenOutput).ConfigureAwait(false);

            if (leftOperandType.TryParseToEnum(out PrimitiveType result) && rightOperandType.TryParseToEnum(out PrimitiveType result2) && result == PrimitiveType.String && result2 == PrimitiveType.String)
            {
                return PrimitiveType.String.ToString();
            }

            return PrimitiveType.Number.ToString();
        }

        private static Task<ScriptBlock> GetAttachedScriptBlockAsync(IScriptService scriptService, ScriptBlock scriptBlock, string propertyName)
        {
            return scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, propertyName);
        }
        #endregion Script Block Attached Object Helpers

        #region Format Screen Properties

        /// <summary>
        /// Renames "ScreenID" at index 1 to "ScreenId", which changes the caller's list, then
        /// returns every entry except those equal to the first. The != here compares object
        /// references, unlike GetScreenProperties, which compares text. Both branches filter the
        /// same way, and at least two entries are required.
        /// </summary>
        internal static object[] GetUpdatedScreenPropertyNames(IList<object> propertyNames)
        {
            if (propertyNames[1] is string screenIdPropertyName && screenIdPropertyName == "ScreenID")
            {
                propertyNames[1] = "ScreenId";
                return propertyNames.Where(p => p != propertyNames[0]).ToArray();
            }
            return propertyNames.Where(p => p != propertyNames[0]).ToArray();
        }
        #endregion


        #region CreateValue

        /// <summary>
        /// Both scriptBlock and screenOutput must be non-null. The result is an already-completed
        /// task wrapping a descriptor whose Object is the scripts table plus scriptName and whose
        /// Property is actionEvent.
        /// </summary>
        public static Task<object> GetBlockActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput, string actionEvent)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            return Task.FromResult((object)new
            {
                Object = new[]
                {
                    ExpressionConstants.ScriptsObject, scriptName
                },
                Property = actionEvent
            });
        }

        /// <summary>
        /// Returns propertyNames unchanged unless the path starts with
        /// "Animation.FillLevel.BackColor" (ignoring case) and subType is null or listed in
        /// PrimitivePropertyObjects. In that case "Color" is inserted in place right after the
        /// PropertyNameBackColor entry. If that entry is absent, IndexOf gives -1 and "Color" is
        /// inserted at position 0.
        /// </summary>
        public static IList<object> GetFormattedProperties(string subType, string propertyFullName, IList<object> propertyNames)
        {
            if (propertyFullName == null)
                throw new ArgumentNullException(nameof(propertyFullName));
            if (propertyNames == null)
                throw new ArgumentNullException(nameof(propertyNames));

            if ((subType != null && !ContainerConstants.PrimitivePropertyObjects.Contains(subType)) ||
                !propertyFullName.StartsWith("Animation.FillLevel.BackColor",
                    StringComparison.OrdinalIgnoreCase))
                return propertyNames;
            propertyNames.Insert(propertyNames.IndexOf(ContainerConstants.PropertyNameBackColor) + 1,
                "Color");

            return propertyNames;
        }
        #endregion
    }
}
