/*
 * Builds code-generation output for string-manipulation blocks, where a constructor-supplied
 * conversion type picks one of seven call builders. Every builder emits a call in the
 * Scripts/StringManipulation module, and the script entry is the same for every type. Most
 * builders share GetTargetAndSourceBlockInfoAsync, which resolves the Target and Input attachments
 * and requires Target to be a ValueBlockActionItem. Plain block properties such as Direction,
 * Format or IntegerDigits are read with TryGetValue, and a missing one throws a missing-property
 * exception. Format names are mapped to integer constants by GetIntegerInputFormatEquivalent.
 */
#nullable disable
using System;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// StringManipulationGenerator - Generates info for the StringManipulation ScriptObject.
    /// </summary>
    internal class StringManipulationGenerator : IScriptGenerator
    {
        private readonly IScriptService _scriptService;
        private readonly ScriptGeneratorFactory _scriptGeneratorFactory;

        /// <summary>
        /// Picks the operation in GetActionInfoInternalAsync; the constructor does not check it for
        /// null, and it is matched case-sensitively.
        /// </summary>
        private readonly string _conversionType;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringManipulationGenerator"/> class.
        /// </summary>
        /// <param name="scriptService">The IScriptService.</param>
        /// <param name="scriptGeneratorFactory">ScriptGeneratorFactory.</param>
        /// <param name="conversionType">ConversionType.</param>
        public StringManipulationGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory,
            string conversionType)
        {
            _scriptService = scriptService ?? throw new System.ArgumentNullException(nameof(scriptService));

            _scriptGeneratorFactory = scriptGeneratorFactory ??
                                      throw new System.ArgumentNullException(nameof(scriptGeneratorFactory));

            _conversionType = conversionType;
        }

        /// <inheritdoc />
        public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // The script entry never varies with _conversionType: every string operation needs
            // only the StringManipulation module.
            return Task.FromResult((object)new { type = "StringManipulation", id = "StringManipulation" });
        }

        /// <inheritdoc />
        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // The null checks run before the async helper starts, so bad arguments throw at the
            // call and not from the returned task.
            return GetActionInfoInternalAsync(scriptBlock, scriptName, screenOutput);
        }

        private async Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, string scriptName,
            ScreenOutput screenOutput)
        {
            // Each case builds one module call; any other value, including null, reaches the
            // default and throws a code-generation exception that names the value.
            switch (_conversionType)
            {
                case "ConvertIntegerToStringAndSetTo":
                    return await GetIntegerToStringInfoAsync(scriptBlock, scriptName, screenOutput)
                        .ConfigureAwait(false);

                case "ConvertFloatToStringAndSetTo":
                    return await GetFloatToStringInfoAsync(scriptBlock, scriptName, screenOutput)
                        .ConfigureAwait(false);

                case "ParseNumberAndSetTo":
                    return await GetStringToNumberInfoAsync(scriptBlock, scriptName, screenOutput)
                        .ConfigureAwait(false);

                case "SetStringLengthTo":
                    return await GetStringLengthInfoAsync(scriptBlock, scriptName, screenOutput)
                        .ConfigureAwait(false);

                case "SubStringFromSideAndSetTo":
                    return await GetSubstringFromSideInfoAsync(scriptBlock, scriptName, screenOutput)
                        .ConfigureAwait(false);

                case "SubStringAndSetTo":
                    return await GetSubstringInfoAsync(scriptBlock, scriptName, screenOutput)
                        .ConfigureAwait(false);

                case "FindStringAndSetIndexTo":
                    return await GetFindStringInfoAsync(scriptBlock, scriptName, screenOutput)
                        .ConfigureAwait(false);

                default:
                    throw CodeGenerationExceptionHelper.CreateException(
                        $"{_conversionType} is not a valid String Manipulation Operation",
                        scriptBlock, screenOutput);
            }
        }

        /// <summary>
        /// Get the info for the substring Operation.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock.</param>
        /// <param name="scriptName">ScriptName.</param>
        /// <param name="screenOutput">Screen Output.</param>
        /// <returns>Task to be awaited for Object containing information for substring operation.</returns>
        private async Task<object> GetSubstringInfoAsync(ScriptBlock scriptBlock, string scriptName,
            ScreenOutput screenOutput)
        {
            // Target must resolve to a ValueBlockActionItem, otherwise the shared helper throws
            // before NoOfChars or StartPosition is read.
            var (targetValueActionItem, valueInfo) =
                await GetTargetAndSourceBlockInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);

            // NoOfChars and StartPosition are both resolved as value info and go into
            // ExtractString as numberOfChars and position.
            object numberOfCharactersValueActionInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(
                await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory,
                    scriptBlock, scriptName, "NoOfChars", screenOutput).ConfigureAwait(false));

            object startPositionValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(
                await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory,
                    scriptBlock, scriptName, "StartPosition", screenOutput).ConfigureAwait(false));

            return new
            {
                module = new[] { "Scripts", "StringManipulation" },
                method = new
                {
                    name = "ExtractString",
                    source = CodeGeneratorHelper.GetValueBlockInfo(targetValueActionItem),
                    input = valueInfo,
                    position = startPositionValueInfo,
                    numberOfChars = numberOfCharactersValueActionInfo
                },
                id = "Extract String (mid)"
            };
        }

        /// <summary>
        /// Gets the info for the substring Operation extracting from the side.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock.</param>
        /// <param name="scriptName">ScriptName.</param>
        /// <param name="screenOutput">Screen Output.</param>
        /// <returns>Task to be awaited for Object containing information for substring Operation.</returns>
        private async Task<object> GetSubstringFromSideInfoAsync(ScriptBlock scriptBlock, string scriptName,
            ScreenOutput screenOutput)
        {
            var (targetValueActionItem, valueInfo) =
                await GetTargetAndSourceBlockInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);

            // Direction is a plain property on the block, not an attachment; if it is absent, a
            // missing-property exception is thrown.
            if (!scriptBlock.TryGetValue("Direction", out string extractDirection))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Direction",
                    screenOutput);
            }

            object numberOfCharactersValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(
                await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory,
                    scriptBlock, scriptName, "NoOfChars", screenOutput)
                    .ConfigureAwait(false));

            // The match ignores case, so "fromleft" also takes this branch; every other direction
            // value produces ExtractStringRight.
            if (extractDirection.Equals("FromLeft", StringComparison.OrdinalIgnoreCase))
            {
                // Left extraction reuses ExtractString with a fixed position of 1 instead of a
                // StartPosition attachment.
                return new
                {
                    module = new[] { "Scripts", "StringManipulation" },
                    method = new
                    {
                        name = "ExtractString",
                        source = CodeGeneratorHelper.GetValueBlockInfo(targetValueActionItem),
                        input = valueInfo,
                        position = 1,
                        numberOfChars = numberOfCharactersValueInfo
                    },
                    id = "Extract String (L/R)"
                };
            }

            // ExtractStringRight takes only a count and no position; both branches share the id
            // "Extract String (L/R)".
            return new
            {
                module = new[] { "Scripts", "StringManipulation" },
                method = new
                {
                    name = "ExtractStringRight",
                    source = CodeGeneratorHelper.GetValueBlockInfo(targetValueActionItem),
                    input = valueInfo,
                    numberOfChars = numberOfCharactersValueInfo
                },
                id = "Extract String (L/R)"
            };
        }

        /// <summary>
        /// Gets the information for the find and replace Operation.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock.</param>
        /// <param name="scriptName">ScriptName.</param>
        /// <param name="screenOutput">Screen Output.</param>
        /// <returns>Task to be awaited for Object containing information for find and replace Operation.</returns>
        private async Task<object> GetFindStringInfoAsync(ScriptBlock scriptBlock, string scriptName,
            ScreenOutput screenOutput)
        {
            // This operation skips GetTargetAndSourceBlockInfoAsync and reads the SearchString,
            // StringArray and Result attachments instead. Result goes through
            // GetValueInfoForAttachedBlock, so it is not required to be a ValueBlockActionItem.
            object findStringInfo = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
                _scriptGeneratorFactory, scriptBlock, scriptName, "SearchString", screenOutput).ConfigureAwait(false);

            object searchStringValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(findStringInfo);

            object stringArrayInfo = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
                _scriptGeneratorFactory, scriptBlock, scriptName, "StringArray", screenOutput).ConfigureAwait(false);

            object stringArrayValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(stringArrayInfo);

            object result = CodeGeneratorHelper.GetValueInfoForAttachedBlock(
                await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory,
                    scriptBlock, scriptName, "Result", screenOutput)
                    .ConfigureAwait(false));

            // The emitted call is SearchString, with Result as target, the search text as source
            // and StringArray as array.
            return new
            {
                module = new[] { "Scripts", "StringManipulation" },
                method = new
                {
                    name = "SearchString",
                    target = result,
                    source = searchStringValueInfo,
                    array = stringArrayValueInfo
                },
                id = "Search String",
            };
        }

        /// <summary>
        /// Gets the information for the String Length Operation.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock.</param>
        /// <param name="scriptName">ScriptName.</param>
        /// <param name="screenOutput">Screen Output.</param>
        /// <returns>Task to be awaited for Object containing information for the String Length Operation
        /// </returns>
        private async Task<object> GetStringLengthInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // The length call needs only the shared target and input, with no block properties.
            var (targetValueActionItem, valueInfo) =
                await GetTargetAndSourceBlockInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);

            return new
            {
                module = new[] { "Scripts", "StringManipulation" },
                method = new
                {
                    name = "GetStringLength",
                    target = CodeGeneratorHelper.GetValueBlockInfo(targetValueActionItem),
                    input = valueInfo
                },
                id = "Get String Length"
            };
        }

        /// <summary>
        /// Gets the information for the Integer to String Operation.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock.</param>
        /// <param name="scriptName">ScriptName.</param>
        /// <param name="screenOutput">Screen Output.</param>
        /// <returns>Task to be awaited for Object containing information for the Integer to String Operation.
        /// </returns>
        private async Task<object> GetIntegerToStringInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            var (targetValueActionItem, valueInfo) =
                await GetTargetAndSourceBlockInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);

            // Format, SuppressZero and IntegerDigits are read in that order, after the attachments
            // resolve; only the first missing one is reported, because each missing check throws.
            if (!scriptBlock.TryGetValue("Format", out string strFormat))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Format",
                    screenOutput);
            }

            if (!scriptBlock.TryGetValue("SuppressZero", out bool strSupressZero))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "SuppressZero",
                    screenOutput);
            }

            if (!scriptBlock.TryGetValue("IntegerDigits", out int strIntDigits))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "IntegerDigits",
                    screenOutput);
            }

            // Format becomes its integer constant; an unrecognised string throws
            // InvalidOperationException from GetIntegerInputFormatEquivalent instead of a
            // code-generation exception.
            return new
            {
                module = new[] { "Scripts", "StringManipulation" },
                method = new
                {
                    name = "ConvertNumericToString",
                    target = CodeGeneratorHelper.GetValueBlockInfo(targetValueActionItem),
                    input = valueInfo,
                    format = GetIntegerInputFormatEquivalent(strFormat),
                    suppressZero = strSupressZero,
                    integerDigits = strIntDigits
                },
                id = "Convert Num to Str"
            };
        }

        /// <summary>
        /// Gets the Target and value information for being used in a code block.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock.</param>
        /// <param name="scriptName">ScriptName.</param>
        /// <param name="screenOutput">Screen Output.</param>
        /// <returns>Task to be awaited for (ValueBlockActionItem, object) containing the target object type
        /// and the input value information.</returns>
        private async Task<(ValueBlockActionItem, object)> GetTargetAndSourceBlockInfoAsync(ScriptBlock scriptBlock,
            string scriptName, ScreenOutput screenOutput)
        {
            // Target is kept as raw action info, not value info, because callers pass the
            // ValueBlockActionItem itself to GetValueBlockInfo.
            object targetActionInfo = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
                _scriptGeneratorFactory, scriptBlock, scriptName, "Target", screenOutput).ConfigureAwait(false);

            if (!(targetActionInfo is ValueBlockActionItem targetValueActionItem))
            {
                throw CodeGenerationExceptionHelper.CreateException("targetObjectActionInfo is not of the expected type",
                    scriptBlock,
                    screenOutput);
            }

            // Input goes through GetValueInfoForAttachedBlock and carries no type requirement,
            // unlike Target.
            object valueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(
                await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory,
                    scriptBlock, scriptName, "Input", screenOutput).ConfigureAwait(false));

            // The tuple order is target first, then input; every caller deconstructs it in that
            // order.
            return (targetValueActionItem, valueInfo);
        }

        /// <summary>
        /// Gets the info for the Float to String Operation.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock.</param>
        /// <param name="scriptName">ScriptName.</param>
        /// <param name="screenOutput">Screen Output.</param>
        /// <returns> Task to be awaited for Object containing information for the Float to String operation.</returns>
        private async Task<object> GetFloatToStringInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            var (targetValueActionItem, valueInfo) =
                await GetTargetAndSourceBlockInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);

            // DecimalPlaces takes the place of Format from the integer case; the three properties
            // are checked in order and the first missing one throws.
            if (!scriptBlock.TryGetValue("DecimalPlaces", out int strDecimalPlaces))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "DecimalPlaces",
                    screenOutput);
            }

            if (!scriptBlock.TryGetValue("SuppressZero", out bool strSupressZero))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "SuppressZero",
                    screenOutput);
            }

            if (!scriptBlock.TryGetValue("IntegerDigits", out int strIntDigits))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "IntegerDigits",
                    screenOutput);
            }

            return new
            {
                module = new[] { "Scripts", "StringManipulation" },
                method = new
                {
                    name = "ConvertFloatToString",
                    target = CodeGeneratorHelper.GetValueBlockInfo(targetValueActionItem),
                    input = valueInfo,
                    decimalPlaces = strDecimalPlaces,
                    suppressZero = strSupressZero,
                    integerDigits = strIntDigits
                },
                id = "Convert Float to Str"
            };
        }

        /// <summary>
        /// Gets the info for the String to Number Operation.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock.</param>
        /// <param name="scriptName">ScriptName.</param>
        /// <param name="screenOutput">Screen Output.</param>
        /// <returns> Task to be awaited for Object containing information for the String to Number Operation.
        /// </returns>
        private async Task<object> GetStringToNumberInfoAsync(ScriptBlock scriptBlock, string scriptName,
            ScreenOutput screenOutput)
        {
            var (targetValueActionItem, valueInfo) =
                await GetTargetAndSourceBlockInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);

            // InputFormat uses the same mapping as the integer Format property, so Decimal, Hex
            // and Float are accepted.
            if (!scriptBlock.TryGetValue("InputFormat", out string strInputFormat))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "InputFormat",
                    screenOutput);
            }

            return new
            {
                module = new[] { "Scripts", "StringManipulation" },
                method = new
                {
                    name = "ConvertStringToNumeric",
                    target = CodeGeneratorHelper.GetValueBlockInfo(targetValueActionItem),
                    input = valueInfo,
                    format = GetIntegerInputFormatEquivalent(strInputFormat)
                },
                id = "Convert Str to Num"
            };
        }

        /// <summary>
        /// Gets the integer equivalent of the input array format.
        /// </summary>
        /// <param name="formatType">Type of the format.</param>
        /// <returns>Integer value - equivalent of the input format in the autogenerated script.</returns>
        private static int GetIntegerInputFormatEquivalent(string formatType)
        {
            // Matching is exact and case-sensitive: "Hex" maps to IntHex, while "hex" or null
            // reaches the default and throws.
            switch (formatType)
            {
                case "Decimal":
                    return ScriptBlockConstants.StringManipulationOperation.IntDecimal;
                case "Hex":
                    return ScriptBlockConstants.StringManipulationOperation.IntHex;
                case "Float":
                    return ScriptBlockConstants.StringManipulationOperation.IntFloat;
                default:
                    throw new System.InvalidOperationException("Not a valid format type");
            }
        }
    }
}
