using Domain.Core.BindingSystem;
using Domain.Core.CodeGeneration;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.Scripting
{
    public static partial class ScriptBlockFunctions
    {
        /// <summary>
        /// Match the source property values with the data type of Array operator block
        /// 1. when the data type of the source property is null - return 
        /// 2. When the data types don't match - WARNING
        /// 3. When data types match, but the source property value is not null, and the UDT names don't match - WARNING
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        private static async Task<object> ValidateArrayOperatorSourcePropertyInternalAsync(FunctionParameter props)
        {

            // Same lookups as the shared target/source type check; the array-operator rules listed
            // above are applied by the UDT-aware struct type check.
            return await ScriptBlockFunctions.ValidateUdtTypeMismatchInternalAsync(props).ConfigureAwait(false);
        }

        /// <summary>
        /// Given two scriptBlocks target and source, validate if the underlying data type of both the blocks is the same or not
        /// Return warning or error info depending on mismatch
        /// Returns null if blocks are same and source is not null
        /// Special rules for array operator blocks'
        /// </summary>
        /// <param name="FunctionParameter"></param>
        /// <param name="scriptBlock"></param>
        /// <param name="targetScriptBlock"></param>
        /// <param name="screenId"></param>
        /// <returns></returns>
        private static async Task<ErrorInfo> ValidateStructTypeMismatchAsync(FunctionParameter props, ScriptBlock scriptBlock
                     , PropertyObject targetScriptBlock, Guid screenId)
        {
            // sourcePrimitiveType starts at zero so that it has a value on the path where the
            // source is a plain variable and the target is not a UDT array, although that path
            // returns before the value is read.
            PrimitiveType sourcePrimitiveType = 0, targetPrimitiveType;
            string sourceDataType;
            // Both sides are resolved through their binding source. Only the property collection
            // (Item2) is used here, and either side may come back null when no binding source can
            // be built.
            PropertyInfoCollection sourceProperties = (await GetPropertyInfoCollection(scriptBlock, props).ConfigureAwait(false)).Item2,
                        destProperties = (await GetPropertyInfoCollection(targetScriptBlock, props).ConfigureAwait(false)).Item2;

            // Without target properties there is nothing to compare against, so no error is
            // reported.
            if (destProperties == null)
                return null;

            // isPrimitiveSource starts false and is set to true only when the source type comes
            // from a non-variable block, which is how the implicit numeric cast rule below is
            // limited to those blocks.
            bool isPrimitiveSource = false, isPrimitiveTarget = destProperties.GetPropertyValueOrDefault<bool>(TypeConstants.IsPrimitiveType, false);

            //If the source and the target are both primitives, we don't throw error, irrespective of the data type
            if (isPrimitiveTarget && sourceProperties != null && sourceProperties.GetPropertyValueOrDefault<bool>(TypeConstants.IsPrimitiveType, false))
                return null;

            // The TryGet results are ignored. A missing DataType leaves targetDataType null, and a
            // missing IsUdtArray leaves the flag false.
            destProperties.TryGetPropertyValue<string>(PropertyNames.DataType, out string targetDataType);
            destProperties.TryGetPropertyValue<bool>(TypeConstants.IsUdtArray, out bool isTargetUdtArray);
            // The type cache is loaded once and used for both the target and the source array
            // element lookups. CancellationToken.None means this lookup cannot be cancelled.
            var allTypes = await props.ValidationContext.VariableTypeCache.GetAllVariableTypesAsync(CancellationToken.None).ConfigureAwait(false);
            // For a UDT array target, the comparison uses the element type and not the array type.
            // For example, an array of a UDT is checked against that UDT.
            if (isTargetUdtArray)
                targetDataType = allTypes.GetArrayElementType(targetDataType);

            // The source is treated as a block and not as a variable when it has no properties or
            // when it is neither a Variable nor a LocalVariable.
            if (sourceProperties == null
                || (sourceProperties.ObjectMetadata.ObjectType != ObjectType.Variable
                    && sourceProperties.ObjectMetadata.ObjectType != ObjectType.LocalVariable))
            {
                // For block sources the type comes from the block's evaluated return type.
                TypeValidationResult typeResult = await GetScriptBlockTypeWithErrorInfoAsync(scriptBlock, props, screenId)
                                                                    .ConfigureAwait(false);
                // When the block type cannot be resolved to a display name, validation is skipped
                // instead of reporting a mismatch.
                if (typeResult?.DisplayName == null)
                    return null;
                else
                {
                    sourcePrimitiveType = typeResult.PrimitiveType;
                    isPrimitiveSource = true;
                    sourceDataType = typeResult.DisplayName;
                }
            }

            else
            {
                // A variable source reads its DataType and IsUdtArray from its properties. When
                // the keys are missing, the values default to null and false.
                sourceProperties.TryGetPropertyValue<string>(PropertyNames.DataType, out sourceDataType);
                sourceProperties.TryGetPropertyValue<bool>(TypeConstants.IsUdtArray, out bool isSourceUdtArray);

                //IsVected property is what is in the property browser of the block. It is specifically valid for local variable and is false for string variables. 
                //So we use the udtarray property of the variable
                if (!isSourceUdtArray)
                {
                    // A non-array variable source is only checked when the target is a UDT array.
                    // In every other case it is accepted.
                    if (!isTargetUdtArray)
                        return null;
                    else
                    {
                        // The source is compared as a scalar against the target's element type.
                        sourcePrimitiveType = PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(sourceDataType);
                    }
                }
                else
                {
                    // An array source is reduced to its element type, so an element-to-element
                    // comparison is done against the target's element type.
                    string sourceElementType = allTypes.GetArrayElementType(sourceDataType);
                    sourcePrimitiveType = PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(sourceElementType);
                    sourceDataType = sourceElementType;
                }
            }

            // The target primitive type is worked out here, after any UDT array unwrapping, so it
            // reflects the element type.
            targetPrimitiveType = PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(targetDataType);

            //Non variable/LV sources can be implicitly converted to int
            if (isPrimitiveSource && CompareNonVariableBlockType(sourcePrimitiveType, targetPrimitiveType))
                return null;

            else if (sourcePrimitiveType == targetPrimitiveType)
                return GetUdtErrorInfo(sourceDataType, targetDataType);
            else
                return GetErrorInfoPostMatching(sourcePrimitiveType, targetPrimitiveType, sourceDataType, targetDataType);
        }

        /// <summary>
        /// Returns true when the source can be implicitly converted to the target. Integer to
        /// integer, decimal to decimal and integer to decimal are allowed. Decimal to integer is
        /// not allowed, and neither is any pair involving other types.
        /// </summary>
        private static bool CompareNonVariableBlockType(PrimitiveType sourcePrimitiveType, PrimitiveType targetPrimitiveType)
        {
            //Cast to int can be done implicitly. For example , cast an integer to an integer
            if (PropertyTypeMapper.IsIntegerType(sourcePrimitiveType) && PropertyTypeMapper.IsIntegerType(targetPrimitiveType))
                return true;

            //Cast to decimal can be done implicitly. For example , cast a fraction to an fraction
            if (PropertyTypeMapper.IsDecimalType(sourcePrimitiveType) && PropertyTypeMapper.IsDecimalType(targetPrimitiveType))
                return true;

            //Decimal to int conversion need explicit conversion
            if (PropertyTypeMapper.IsDecimalType(sourcePrimitiveType) && PropertyTypeMapper.IsIntegerType(targetPrimitiveType))
                return false;

            //Cast to decimal can be done implicitly. For example int to fraction
            if (PropertyTypeMapper.IsIntegerType(sourcePrimitiveType) && PropertyTypeMapper.IsDecimalType(targetPrimitiveType))
                return true;

            // Any pair that is not numeric falls through to false, so the caller goes on to the
            // UDT or mismatch handling.
            return false;
        }

        /// <summary>
        /// This is only reached when both primitive types are equal. A difference in the type name
        /// alone then produces a warning and not an error. Parameters are ordered target first,
        /// then source.
        /// </summary>
        private static ErrorInfo GetUdtErrorInfo(string sourceDataType, string targetDataType)
        {
            //If two UDTs have been applied to the target and source blocks, they have to match
            //Else , the user is in trouble!
            return sourceDataType != targetDataType ? new ErrorInfo() {
                ErrorLevel = ErrorLevel.WARNING,
                ErrorMessageKey = WarningMessageConstants.BUILD_WARNING_MESSAGE_TYPEMISMATCH,
                Metadata = new() { ["Parameters"] = new List<string>() { targetDataType, sourceDataType } }
            } : null;
        }

        /// <summary>
        /// Used when the primitive types differ. When both are known (not None): if either side is
        /// InvalidUserType the result is an ERROR, otherwise a WARNING. When both are None, the
        /// result is null if the names match and a WARNING if they do not. When exactly one side is
        /// None, the result is an ERROR.
        /// </summary>
        private static ErrorInfo GetErrorInfoPostMatching(PrimitiveType sourcePrimitiveType, PrimitiveType targetPrimitiveType
                                                                        , string sourceDataType, string targetDataType)
        {
            // The names are compared with ordinal, case-sensitive string equality.
            bool udtMatch = sourceDataType == targetDataType;

            return (sourcePrimitiveType != PrimitiveType.None
                && targetPrimitiveType != PrimitiveType.None) ? sourcePrimitiveType == PrimitiveType.InvalidUserType
                || targetPrimitiveType == PrimitiveType.InvalidUserType ? new ErrorInfo() {
                    ErrorLevel = ErrorLevel.ERROR,
                    ErrorMessageKey = ErrorMessageConstants.BUILD_ERROR_MESSAGE_TYPEMISMATCH,
                    Metadata = new() { ["Parameters"] = new List<string>() { targetDataType, sourceDataType } }
                } : new ErrorInfo() {
                    ErrorLevel = ErrorLevel.WARNING,
                    ErrorMessageKey = WarningMessageConstants.BUILD_WARNING_MESSAGE_TYPEMISMATCH,
                    Metadata = new() { ["Parameters"] = new List<string>() { targetDataType, sourceDataType } }
                } : (sourcePrimitiveType == PrimitiveType.None && targetPrimitiveType == PrimitiveType.None) ? udtMatch ? null : new ErrorInfo() {
                    ErrorLevel = ErrorLevel.WARNING,
                    ErrorMessageKey = WarningMessageConstants.BUILD_WARNING_MESSAGE_TYPEMISMATCH,
                    Metadata = new() { ["Parameters"] = new List<string>() { targetDataType, sourceDataType } }
                } : new ErrorInfo() {
                    ErrorLevel = ErrorLevel.ERROR,
                    ErrorMessageKey = ErrorMessageConstants.BUILD_ERROR_MESSAGE_TYPEMISMATCH,
                    Metadata = new() { ["Parameters"] = new List<string>() { targetDataType, sourceDataType } }
                };
        }

        /// <summary>
        /// If the object to which Color/Color property is applied is GUIObject of PropertyObject, they can be validated here.
        /// If this is a binding scriptblock, dynamic type referenced should determine validation
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        private static async Task<object> ValidateColorPropertyInColorBlinkInternalAsync(FunctionParameter props)
        {
            //Sanity check
            string propertyName = props.PropertyToBeValidated.PropertyFullName;
            // A missing property or a null value skips validation. Only a present, non-null value
            // is type-checked.
            return props.PropertyValues.TryGetPropertyValue(propertyName, out string sourceValue)
                ? sourceValue == null ? null : await ValidateTypeMismatchInternalAsync(props).ConfigureAwait(false) : null;
        }

        /// <summary>
        /// The Condition Block has a subtype such as ComparisonCondition, LogicalCondition etc. 
        /// Each will have a ConditionObject as a child and sometimes a OperandBlock, but will not have selfblock. 
        /// The Conditionobject is analogous to the source block and the operand block is analogous to target block in other blocks such as math block and comparison blocks. 
        /// There may be object level warnings or properties warnings
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        private static async Task<object> ValidateConditionBlockInternalAsync(FunctionParameter props)
        {
            // All of the following lookups return null (no error) when a required property is
            // missing, so partially configured blocks are not flagged.
            if (!props.PropertyValues.TryGetValue("Operator", out var operatorProperty))
                return null;

            // A null operator becomes a null string, and the operator checks below treat it as not
            // being == or !=.
            var operatorString = operatorProperty.Value?.ToString();
            if (!props.PropertyValues.TryGetValue("SubType", out var property) || property == null)
                return null;

            if (!props.PropertyValues.TryGetPropertyValue("SourceConditionBlock", out ScriptBlock sourceConditionScriptBlock))
                return null;
            if (!props.PropertyValues.TryGetPropertyValue("TargetConditionBlock", out ScriptBlock targetConditionScriptBlock))
                return null;
            //Check if the screen id resolved at runtime
            if (!props.PropertyValues.TryGetPropertyValue(PropertyNames.ScreenId, out Guid screenId))
                return null;

            TypeValidationResult sourceConditionTypeValidationResult = null,
                            targetConditionTypeValidationResult = null;
            List<ErrorInfo> errors = new();
            // Only ComparisonCondition breaks out to the shared checks after the switch. Every
            // other subtype returns directly from inside the switch.
            switch (property.Value?.ToString())
            {
                case ScriptSubBlockTypes.ComparisonCondition:
                    //In comparison condition blocks, we disallow comparisons other than == and !=
                    targetConditionTypeValidationResult = await GetScriptBlockTypeWithErrorInfoAsync(targetConditionScriptBlock, props, screenId).ConfigureAwait(false);
                    // The operator is read again through the indexer here. This throws if the key
                    // is absent, although the check above has already confirmed that "Operator" is
                    // present.
                    ErrorInfo otherComparisionError = ValidateConditionOperator(targetConditionTypeValidationResult.PrimitiveType
                                                                , props.PropertyValues[PropertyNames.Operator].Value?.ToString()
                                                                , ErrorMessageConstants.BUILD_ERROR_MESSAGE_INVALIDCOMPARISON);
                    if (otherComparisionError != null)
                    {
                        return otherComparisionError;
                    }
                    break;
                case ScriptSubBlockTypes.ListOperatorCondition:
                    // List conditions only check that the source block is a suitable array
                    // variable. This call has no ConfigureAwait(false), unlike the others.
                    return await ValidateArrayOperatorArrayTypeAsync(props, sourceConditionScriptBlock);
                case ScriptSubBlockTypes.LogicalCondition:
                    targetConditionTypeValidationResult = await GetScriptBlockTypeWithErrorInfoAsync(targetConditionScriptBlock, props, screenId)
                    .ConfigureAwait(false);
                    // Logical conditions validate the source against the target's type with no
                    // operand block, so only the condition object checks run.
                    errors.AddRange(await ValidateConditionObject(props, sourceConditionScriptBlock, targetConditionTypeValidationResult, operatorString, null
                                                                    , WarningMessageConstants.BUILD_WARNING_INVALIDTYPE_PARAMETERBLOCK
                                                                    , ErrorMessageConstants.BUILD_ERROR_INVALIDTYPE_PARAMETERBLOCK, screenId).ConfigureAwait(false));
                    // Null entries stand for "no finding" and are dropped, and only the first
                    // remaining finding is reported.
                    errors = errors.Where(x => (x != null)).ToList<ErrorInfo>();
                    return errors != null && errors.Count > 0 ? errors[0] : null;
                case ScriptSubBlockTypes.SearchStringCondition:
                case ScriptSubBlockTypes.ArrayOperatorCondition:
                    // The operator is re-read as a string. If that fails, the block is not
                    // checked.
                    if (!props.PropertyValues.TryGetPropertyValue("Operator", out string arrayOperator))
                        return null;

                    ErrorInfo toReturn;
                    // Only Contains and Matches are validated. Every other operator passes.
                    switch (arrayOperator)
                    {
                        case OperatorsAndSubTypes.Contains:
                        case OperatorsAndSubTypes.Matches:
                            // The same operators are routed to string validation for search-string
                            // conditions and to array validation for array conditions.
                            if (ScriptSubBlockTypes.SearchStringCondition == property.Value?.ToString())
                            {
                                toReturn = await ValidateSearchStringArrayTypeAsync(props, sourceConditionScriptBlock).ConfigureAwait(false);
                            }
                            else
                            {
                                toReturn = await ValidateArrayOperatorArrayTypeAsync(props, sourceConditionScriptBlock).ConfigureAwait(false);
                            }
                            break;
                        default:
                            toReturn = null;
                            break;
                    }

                    return toReturn;
                default:
                    return null;
            }

            //Perform the type match between the conditionobject and operandblock(in case of comparison blocks)
            errors = await ValidateConditionObject(props, sourceConditionScriptBlock, targetConditionTypeValidationResult, operatorString
    , null, WarningMessageConstants.BUILD_WARNING_INVALIDTYPE_PARAMETERBLOCK
    , ErrorMessageConstants.BUILD_ERROR_INVALIDTYPE_PARAMETERBLOCK, screenId).ConfigureAwait(false);
            // Without a target block, only the findings from the condition object are reported.
            if (targetConditionScriptBlock == null)
            {
                errors = errors.Where(x => (x != null)).ToList<ErrorInfo>();
                return errors != null && errors.Count > 0 ? errors[0] : null;
            }

            sourceConditionTypeValidationResult = await GetScriptBlockTypeWithErrorInfoAsync(sourceConditionScriptBlock, props, screenId).ConfigureAwait(false);
            // The second pass validates OperandBlock against the source's type, and it reports
            // only errors because the warning key is null. The indexer throws if "OperandBlock" is
            // absent.
            errors.AddRange(await ValidateConditionObject(props, props.PropertyValues["OperandBlock"].Value as ScriptBlock
                                            , sourceConditionTypeValidationResult, operatorString, null, null
                                            , ErrorMessageConstants.BUILD_ERROR_INVALIDTYPE_PARAMETERBLOCK, screenId).ConfigureAwait(false));

            // Findings from both passes are combined, and the first non-null one wins, so the
            // source/target findings take priority.
            errors = errors.Where(x => (x != null)).ToList<ErrorInfo>();
            return errors != null && errors.Count > 0 ? errors[0] : null;
        }

        /// <summary>
        /// If the object to which the NotOperand/LogicalOperand property is applied is GUIObject or PropertyObject, they can be validated here.
        /// If this is a binding scriptblock, dynamic type referenced should determine validation
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        private static async Task<object> ValidateNotBlockOperandInternalAsync(FunctionParameter props)
        {
            //Sanity check
            string propertyName = props.PropertyToBeValidated.PropertyFullName;
            // Validation is skipped when the operand block is missing or null, or when no screen
            // id is available.
            if (!props.PropertyValues.TryGetPropertyValue<ScriptBlock>(propertyName, out ScriptBlock sourceBlock)
                || sourceBlock == null
                || !props.PropertyValues.TryGetPropertyValue<Guid>(PropertyNames.ScreenId, out Guid screenId))
                return null;

            // The result is dereferenced without a null check, so the type lookup is expected to
            // always return a result for a non-null block.
            TypeValidationResult typeResult = await GetScriptBlockTypeWithErrorInfoAsync(sourceBlock, props, screenId).ConfigureAwait(false);

            //Allow only relation property / block of boolean works. 
            if (typeResult.PrimitiveType != PrimitiveType.Boolean)
                return new ErrorInfo() {
                    ErrorLevel = ErrorLevel.ERROR,
                    ErrorMessageKey = ErrorMessageConstants.BUILD_ERROR_UNSUPPORTED_BLOCKREF,
                    Metadata = new() { ["Parameters"] = new List<object>() { typeResult.DisplayName } }
                };

            return null;
        }

        /// <summary>
        /// All the properties of Math Block, time duration, color , RenderPropertyBlock
        /// are addressed here(Right now, render property block right does not have a null check and so kept that way)
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        private static async Task<object> ValidateMathBlockRightOperandInternalAsync(FunctionParameter props)
        {
            //Sanity check
            string propertyName = props.PropertyToBeValidated.PropertyFullName;
            // A missing or null right operand is not validated.
            return props.PropertyValues.TryGetPropertyValue(propertyName, out ScriptBlock sourceBlock)
                ? sourceBlock != null ? await ValidateTypeMismatchInternalAsync(props).ConfigureAwait(false) : null : null;
        }

        /// <summary>
        /// This function validates the right operand of comparison block and validated only 
        /// if it's null else validating the same two things twice as in that case the comparison block acts as GUI object.
        /// The comparison block is an extended version of property object, so we write the corresponding validation function for it here
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        private static async Task<object> ValidateComparisonBlockRightOperandInternalAsync(FunctionParameter props)
        {
            //Sanity check
            string propertyName = props.PropertyToBeValidated.PropertyFullName;
            // This uses the UDT-aware mismatch check, and only when a right operand is set.
            return props.PropertyValues.TryGetPropertyValue(propertyName, out ScriptBlock sourceBlock)//here sourceBlock is the right operand
                ? sourceBlock != null ? await ValidateUdtTypeMismatchInternalAsync(props).ConfigureAwait(false) : null : null;

        }

        /// <summary>
        /// Checks the usage of properties with regard to their types. Theere are three kinds of types involved in validating type mismatches - ObjectDataType, Underlying Data type , PrimitiveType(int,boolean,decimal,string).
        /// For example DirectoryObject data type variable can be only assigned to a directory object property. 
        /// Two variables of the same datatype defined by the user may or may not be of same PrimitiveType
        /// Any variable, seval, veval, loop, udt block can return string. The data type of loop.current and seval can vary depending on the underlying expression
        /// Veval is mostly number and seval is string, but the underlying datatype can also be bool, datetime etc
        /// </summary>
        /// <param name="props"></param>
        /// <param name="scriptBlock"></param>
        /// <returns></returns>
        private static async Task<ErrorInfo> ValidateBlockTypeAsync(FunctionParameter props, ScriptBlock scriptBlock, Guid screenId)
        {
            // The indexer throws if the validated property is absent. A value that is not a
            // ScriptBlock gives a null target.
            ScriptBlock targetBlock = props.PropertyValues[props.PropertyToBeValidated.PropertyFullName].Value as ScriptBlock;
            TypeValidationResult targetScriptBlock = await GetScriptBlockTypeWithErrorInfoAsync(targetBlock
                                                                                    , props, screenId).ConfigureAwait(false);
            TypeValidationResult sourceScriptBlock = await GetScriptBlockTypeWithErrorInfoAsync(scriptBlock, props, screenId).ConfigureAwait(false);

            // The first pair passed is the target and the second is the source, matching the
            // parameter order of the called method.
            return ValidateSourceTargetTypeMatch(targetBlock, targetScriptBlock
                            , scriptBlock, sourceScriptBlock, props);

        }

        /// <summary>
        /// Checks the target and source for type mismatches - regex and arrays also get validated here
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        private static async Task<object> ValidateTypeMismatchInternalAsync(FunctionParameter props)
        {
            //Sanity check
            if (props.Args == null || props.Args.Length == 0)
                return null;

            // Args[0] names the property that holds the target block. The validated property
            // itself holds the source block, as its callers name it.
            string propName = props.Args[0].ToString(), propertyName = props.PropertyToBeValidated.PropertyFullName;
            if (!props.PropertyValues.TryGetPropertyValue(propertyName, out ScriptBlock sourceScriptBlock)
                || !props.PropertyValues.TryGetPropertyValue(propName, out ScriptBlock targetScriptBlock))
                return null;

            if (!props.PropertyValues.TryGetPropertyValue(PropertyNames.ScreenId, out Guid screenId))
                return null;

            return await ValidateTargetAndSourceTypeMismatchAsync(props, targetScriptBlock, sourceScriptBlock, screenId).ConfigureAwait(false);
        }

        /// <summary>
        /// Same lookups as ValidateTypeMismatchInternalAsync, but the validated property's block is
        /// the target of the UDT-aware check, so two differing UDTs of one primitive type are
        /// reported as well.
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        private static async Task<object> ValidateUdtTypeMismatchInternalAsync(FunctionParameter props)
        {
            if (props.Args == null || props.Args.Length == 0)
                return null;

            string propName = props.Args[0].ToString(), propertyName = props.PropertyToBeValidated.PropertyFullName;
            if (!props.PropertyValues.TryGetPropertyValue(propertyName, out ScriptBlock targetScriptBlock)
                || !props.PropertyValues.TryGetPropertyValue(propName, out ScriptBlock sourceScriptBlock))
                return null;

            if (!props.PropertyValues.TryGetPropertyValue(PropertyNames.ScreenId, out Guid screenId))
                return null;

            return await ValidateStructTypeMismatchAsync(props, sourceScriptBlock, targetScriptBlock, screenId).ConfigureAwait(false);
        }

        /// <summary>
        /// Rules are applied in order. The comparison-operator rule comes first, then an exact
        /// primitive match (no finding), then InvalidUserType on either side (error), then a
        /// variable-to-variable lookup in the map, then constant numeric widening. Anything left
        /// passes.
        /// </summary>
        private static ErrorInfo ValidateSourceTargetTypeMatch(ScriptBlock targetScriptBlock
                                , TypeValidationResult targetTypeValidationResult, ScriptBlock sourceScriptBlock
                                , TypeValidationResult sourceTypeValidationResult, FunctionParameter props)
        {
            //SourceBlock is what the user sets to the target block
            if (props.PropertyValues.TryGetValue("Operator", out PropertyInfo operands) && props.PropertyValues.TryGetValue("SubType", out PropertyInfo subType)
                && ValidationForComparisonBlock(targetTypeValidationResult, sourceTypeValidationResult, subType, operands, out ErrorInfo critiqueInfo))
            {
                // When the comparison rule fires, its error is returned before any other check
                // runs.
                return critiqueInfo;
            }
            else if (targetTypeValidationResult.PrimitiveType == sourceTypeValidationResult.PrimitiveType)
            {
                // Equal primitive types always pass here, even when the UDT names differ.
                return null;
            }
            else if (targetTypeValidationResult.PrimitiveType == PrimitiveType.InvalidUserType
                        || sourceTypeValidationResult.PrimitiveType == PrimitiveType.InvalidUserType)
            {
                //InvalidUserType will let others slide. If there is a variable udt mismatch, that would again be caught by Both Udt and error.
                return new ErrorInfo() {
                    ErrorLevel = ErrorLevel.ERROR,
                    ErrorMessageKey = ErrorMessageConstants.BUILD_ERROR_MESSAGE_TYPEMISMATCH,
                    Metadata = new() { ["Parameters"] = new List<object>() { targetTypeValidationResult.DisplayName
                                            , sourceTypeValidationResult.DisplayName } }
                };
            }
            else
            {
                //Another check goes here where the udt/primitive types need to be matched together
                if (targetScriptBlock.ScriptTypeName == PropertyNames.Variable || targetScriptBlock.ScriptTypeName == PropertyNames.LocalVariable)
                {
                    // The variable-to-variable rule only applies when both sides are Variable or
                    // LocalVariable blocks.
                    if (sourceScriptBlock.ScriptTypeName == PropertyNames.Variable || sourceScriptBlock.ScriptTypeName == PropertyNames.LocalVariable)
                    {
                        // The map key is ordered (source, target), so the lookup is one-way and
                        // A→B may be rated differently from B→A.
                        BindingTypeErrorMapKey key = new(sourceTypeValidationResult.PrimitiveType
                                                                            , targetTypeValidationResult.PrimitiveType);
                        // When the pair is not in the map, errorLevel holds its default. That is
                        // treated as NONE only if NONE is the default value of the enum.
                        BindingTypeErrorMapCollection.VariableToVariableOneWayMap.TryGetValue(key, out BindingTypeErrorMap errorLevel);
                        // NONE in the map means the pair can be converted, so no finding is
                        // reported.
                        if (errorLevel.ErrorLevel == ErrorLevel.NONE)
                            return null;

                        // The message key follows the mapped level: a warning key for WARNING and
                        // the error key for anything else.
                        return new ErrorInfo() {
                            ErrorLevel = errorLevel.ErrorLevel,
                            ErrorMessageKey = errorLevel.ErrorLevel == ErrorLevel.WARNING ? WarningMessageConstants.BUILD_WARNING_MESSAGE_TYPEMISMATCH
                                    : ErrorMessageConstants.BUILD_ERROR_MESSAGE_TYPEMISMATCH,
                            Metadata = new() { ["Parameters"] = new List<object>() { targetTypeValidationResult.DisplayName
                                                , sourceTypeValidationResult.DisplayName } }
                        };
                    }
                }
                // Constant sources in Integer, Double or Timestamp can be assigned to any of those
                // three targets without a finding. Any other target gives a warning.
                if (sourceScriptBlock.ScriptTypeName == PropertyNames.Constant)
                {
                    if (sourceTypeValidationResult.PrimitiveType == PrimitiveType.Integer
                        || sourceTypeValidationResult.PrimitiveType == PrimitiveType.Double
                        || sourceTypeValidationResult.PrimitiveType == PrimitiveType.Timestamp)
                    {
                        //Cast from int to float/double or vice versa allowed
                        return targetTypeValidationResult.PrimitiveType == PrimitiveType.Integer
                            || targetTypeValidationResult.PrimitiveType == PrimitiveType.Double
                            || targetTypeValidationResult.PrimitiveType == PrimitiveType.Timestamp ? null :
                                new ErrorInfo() {
                                    ErrorLevel = ErrorLevel.WARNING,
                                    ErrorMessageKey = WarningMessageConstants.BUILD_WARNING_MESSAGE_TYPEMISMATCH,
                                    Metadata = new() { ["Parameters"] = new List<object>() { targetTypeValidationResult.DisplayName
                                                            , sourceTypeValidationResult.DisplayName } }
                                };
                    }
                }
                // All other combinations of differing primitives pass without a finding.
                return null;
            }
        }

        /// <summary>
        /// Returns true, with an error, only for a ComparisonCondition where both sides are
        /// InvalidUserType and the operator is neither == nor !=. Subtype and operator values are
        /// compared case-insensitively.
        /// </summary>
        private static bool ValidationForComparisonBlock(TypeValidationResult targetTypeValidationResult, TypeValidationResult sourceTypeValidationResult
                                            , PropertyInfo subType, PropertyInfo operands, out ErrorInfo errorInfo)
        {
            // subType.Value and operands.Value are dereferenced directly, so a null value throws
            // here.
            if (subType.Value.ToString().Equals(ScriptSubBlockTypes.ComparisonCondition, StringComparison.OrdinalIgnoreCase)
                            && targetTypeValidationResult.PrimitiveType == PrimitiveType.InvalidUserType
                        && sourceTypeValidationResult.PrimitiveType == PrimitiveType.InvalidUserType
                        && !operands.Value.ToString().Equals(ScriptBlockConstants.Expression.EqualsOperator, StringComparison.OrdinalIgnoreCase)
                        && !operands.Value.ToString().Equals(ScriptBlockConstants.Expression.NotEqualsOperator, StringComparison.OrdinalIgnoreCase))
            {
                // The allowed operators are passed as one literal parameter so the message can
                // list them.
                errorInfo = new ErrorInfo() {
                    ErrorLevel = ErrorLevel.ERROR,
                    ErrorMessageKey = ErrorMessageConstants.BUILD_ERROR_MESSAGE_INVALIDTYPE,
                    Metadata = new() { ["Parameters"] = new List<object>() { "!= , ==" } }
                };
                return true;
            }
            // The out value is always assigned, as C# requires, even when the rule does not apply.
            errorInfo = null;
            return false;
        }

        /// <summary>
        /// If the object to which the ArrayOperatorSourceOperand and ArrayOperatorSourceIndex property is applied is GUIObject of ClassType , they can be validated here.
        /// If this is a binding scriptblock, dynamic type referenced should determine validation
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        private static async Task<ErrorInfo> ValidateArraySourceAsync(FunctionParameter props, ScriptBlock scriptBlock)
        {
            // The operator may be null when the property value is null. In that case the switch
            // falls to default.
            string arrayOperatorString;
            if (!props.PropertyValues.TryGetValue("Operator", out var operatorProperty))
                return null;
            else
                arrayOperatorString = operatorProperty.Value?.ToString();

            // A missing "All" flag skips validation.
            if (!props.PropertyValues.TryGetPropertyValue("All", out bool isAll))
                return null;

            PropertyInfoCollection variableProperties = (await GetPropertyInfoCollection(scriptBlock, props)
                                .ConfigureAwait(false)).Item2;

            if (variableProperties == null)
                return null;

            // Without an IsArray flag on the source, it cannot be classified, so it is not
            // checked.
            if (!variableProperties.TryGetPropertyValue<bool>(TypeConstants.IsArray, out bool isArray))
                return null;

            switch (arrayOperatorString)
            {
                // SetTo is rejected whenever the source is an array.
                case OperatorsAndSubTypes.SetTo:
                    //Here , we can either set a single array element using index or the entire array using
                    //the properties defined.
                    return isArray ? new ErrorInfo() { ErrorLevel = ErrorLevel.ERROR, ErrorMessageKey = ErrorMessageConstants.BUILD_ERROR_MESSAGE_ARRAYSET_RIGHTTYPE } : null;
                case OperatorsAndSubTypes.CopyTo:
                    // CopyTo needs "All" to agree with the source: All requires an array, and not
                    // All requires a non-array. Each mismatch has its own message key.
                    return isAll && !isArray ? new ErrorInfo {
                        ErrorLevel = ErrorLevel.ERROR,
                        ErrorMessageKey = ErrorMessageConstants.BUILD_ERROR_MESSAGE_ARRAYCOPY_ISALL_RIGHTTYPE
                    }
                     : !isAll && isArray
                    ? new ErrorInfo { ErrorLevel = ErrorLevel.ERROR, ErrorMessageKey = ErrorMessageConstants.BUILD_ERROR_MESSAGE_ARRAYCOPY_RIGHTTYPE }
                    : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// For conditions like list/search string, we validate appropriately
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        private static async Task<List<ErrorInfo>> ValidateConditionObject(FunctionParameter props, ScriptBlock conditionScriptBlock
                                                , TypeValidationResult conditionObjectTypeValidationResult
            , string operatorString, ScriptBlock operandBlock, string warningMessageKey, string errorMessageKey, Guid screenId)
        {
            // Each element is one finding or null. Callers filter out the nulls and keep the first
            // finding.
            List<ErrorInfo> toReturn = new();
            // Integer and InvalidUserType condition objects are accepted as operands. Every other
            // type is flagged in the else branch.
            if ((conditionObjectTypeValidationResult.PrimitiveType == PrimitiveType.Integer
                     || conditionObjectTypeValidationResult.PrimitiveType == PrimitiveType.InvalidUserType))
            {
                //for logical blocks, we give warning only for integer type[assigned by the block (true or false)]
                //which are operator agnostic
                if (conditionObjectTypeValidationResult.PrimitiveType == PrimitiveType.Integer)
                    toReturn.Add(operatorString is ScriptBlockConstants.Expression.LogicalOrOperator or ScriptBlockConstants.Expression.LogicalAndOperator ?
                                                                        new ErrorInfo() {
                                                                            ErrorLevel = ErrorLevel.WARNING,
                                                                            ErrorMessageKey = WarningMessageConstants.BUILD_WARNING_INTEGER
                                                                        }
                                                                        : null);

                // Operand comparison runs only when an operand block is passed. Current callers
                // pass null, so this branch does not run from them.
                if (operandBlock != null)
                {
                    TypeValidationResult toValidate = await GetScriptBlockTypeWithErrorInfoAsync(operandBlock, props, screenId).ConfigureAwait(false);
                    // The indexer throws if the ConditionBlock property is absent.
                    toReturn.Add(ValidateSourceTargetTypeMatch(props.PropertyValues[PropertyNames.ConditionBlock].Value as ScriptBlock
                        , conditionObjectTypeValidationResult, operandBlock, toValidate, props));
                }
            }
            else
            {
                //Custom messages for improper object types for logical operator block
                toReturn.Add(conditionObjectTypeValidationResult.PrimitiveType == PrimitiveType.Null || conditionObjectTypeValidationResult.PrimitiveType == PrimitiveType.Char
                        ? new ErrorInfo() {
                            ErrorLevel = ErrorLevel.WARNING,
                            ErrorMessageKey = warningMessageKey,
                            Metadata = new() { ["Parameters"] = new List<string>() { conditionObjectTypeValidationResult.DisplayName } }
                        }
                        : new ErrorInfo() {
                            ErrorLevel = ErrorLevel.ERROR,
                            ErrorMessageKey = errorMessageKey,
                            Metadata = new() { ["Parameters"] = new List<string>() { conditionObjectTypeValidationResult.DisplayName } }
                        });
                //Specific messages for <>== in comparison blocks
                toReturn.Add(operandBlock == null ? null : ValidateConditionOperator(conditionObjectTypeValidationResult.PrimitiveType, operatorString
                                        , ErrorMessageConstants.BUILD_ERROR_MESSAGE_INVALIDCOMPARISON));
            }

            return toReturn;
        }

        //operator, condition blocks are valid on collections, dictionary and primitive options
        private static ErrorInfo ValidateConditionOperator(PrimitiveType conditionObjectPrimitiveType, string objectType, string messageKey)
        {
            // For Dictionary and InvalidUserType objects only == and != are valid. Every other
            // primitive type accepts any operator. A null operator counts as invalid for these two
            // types.
            return (conditionObjectPrimitiveType == PrimitiveType.Dictionary || conditionObjectPrimitiveType == PrimitiveType.InvalidUserType)
                && objectType != ScriptBlockConstants.Expression.EqualsOperator && objectType != ScriptBlockConstants.Expression.NotEqualsOperator ?
                        new ErrorInfo() {
                            ErrorLevel = ErrorLevel.ERROR,
                            ErrorMessageKey = messageKey
                        } : null;
        }

        /// <summary>
        /// If the object which hosts the ListBlock is Not an array, then its an error!
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        private static async Task<ErrorInfo> ValidateArrayOperatorArrayTypeAsync(FunctionParameter props
            , ScriptBlock scriptBlock)
        {
            // Only Variable and LocalVariable blocks can host a list operation. The names are
            // compared case-insensitively.
            bool isLocalVariableBlock = scriptBlock.ScriptTypeName.Equals(PropertyNames.LocalVariable, StringComparison.OrdinalIgnoreCase);
            if (!scriptBlock.ScriptTypeName.Equals(PropertyNames.Variable, StringComparison.OrdinalIgnoreCase)
                 && !isLocalVariableBlock)
                return new ErrorInfo() {
                    ErrorLevel = ErrorLevel.ERROR,
                    ErrorMessageKey = LocalizationTexts.InvalidChildBlockMessage
                };

            // Missing All or Operator properties skip validation.
            if (!props.PropertyValues.TryGetPropertyValue(PropertyNames.All, out bool isAll))
                return null;

            if (!props.PropertyValues.TryGetPropertyValue(PropertyNames.Operator, out string arrayOperator))
                return null;

            var (bindingSource, properties) = await GetPropertyInfoCollection(scriptBlock, props).ConfigureAwait(false);
            // A block whose binding source or properties cannot be resolved is not checked.
            if (bindingSource == null || properties == null)
                return null;

            if (!properties.TryGetPropertyValue<bool>(TypeConstants.IsArray, out bool isArray))
                return null;

            // Local variables may lack IsUdtArray and are still checked, with the flag treated as
            // false. Other variables are skipped when it is missing.
            if (!properties.TryGetPropertyValue<bool>(TypeConstants.IsUdtArray, out bool isUdtArray) && !isLocalVariableBlock)
                return null;

            // ParentId must be present because the array element test reads its value.
            if (!properties.TryGetValue(TypeConstants.ParentId, out PropertyInfo parentId))
                return null;


            switch (arrayOperator)
            {
                case OperatorsAndSubTypes.SetTo:
                    //Either the entire array or a single array element can be set
                    if (!isAll && !IsArrayElement(parentId, bindingSource, isUdtArray))
                        return new ErrorInfo { ErrorLevel = ErrorLevel.ERROR, ErrorMessageKey = LocalizationTexts.EnableAllMessage };
                    // With "All", the source must be a whole array.
                    return isAll && !isArray ?
                            new ErrorInfo { ErrorLevel = ErrorLevel.ERROR, ErrorMessageKey = ErrorMessageConstants.BUILD_ERROR_MESSAGE_INVALIDTYPE, Metadata = new() { ["Parameters"] = ValidationConstants.ArrayParent } }
                            : null;
                case OperatorsAndSubTypes.CopyTo:
                    // CopyTo without "All" rejects whole arrays as well as anything that is not an
                    // array element.
                    if (!isAll && (isArray || !IsArrayElement(parentId, bindingSource, isUdtArray)))
                        return new ErrorInfo { ErrorLevel = ErrorLevel.ERROR, ErrorMessageKey = LocalizationTexts.EnableAllMessage };
                    return isAll && !isArray ?
                            new ErrorInfo { ErrorLevel = ErrorLevel.ERROR, ErrorMessageKey = ErrorMessageConstants.BUILD_ERROR_MESSAGE_INVALIDTYPE, Metadata = new() { ["Parameters"] = ValidationConstants.ArrayParent } }
                            : null;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Checks whether the binding source refers to an array element
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="bindingSource"></param>
        /// <param name="isUdtArray"></param>
        /// <returns></returns>
        private static bool IsArrayElement(PropertyInfo parentId, BindingParticipant bindingSource
            , bool isUdtArray)
        {
            //the second condition checks if the blocks refers to an array element and not the array itself
            return (parentId.Value != null && !isUdtArray && bindingSource.ObjectFullName.EndsWith(DataTypeConstants.RightBracket, StringComparison.OrdinalIgnoreCase));
        }
    }
}
