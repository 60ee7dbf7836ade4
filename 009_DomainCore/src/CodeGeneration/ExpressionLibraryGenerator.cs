/*
 * Turns expression-library blocks, such as constant, one-argument, two-argument and cast
 * functions, into formula expressions registered on the screen output. The block type given at
 * construction selects the path in GetActionInfoInternalAsync. Each path resolves the inputs it
 * needs, reserves a new expression name from screenOutput, adds an expression object under that
 * name, and returns a ValueBlockActionItem pointing at that expression's result value. In the
 * cast, single-input and double-input paths, the inputs are resolved before the name is reserved.
 * GetScriptInfoAsync only validates its arguments and contributes no script.
 */
namespace Domain.Core.CodeGeneration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading.Tasks;
    using Domain.Core.Common;
    using Domain.Core.Scripting;
    using Bellero.Shared.Extensions;

    /// <summary>
    /// Expression library generator to support generation of expression library functions like 
    /// PI(), random(), E(), IEEEremainder() .etc.
    /// </summary>
    class ExpressionLibraryGenerator : IScriptGenerator
    {
        /// <summary>
        /// Used with the factory to resolve blocks attached to the Input, Input1 and Input2
        /// properties.
        /// </summary>
        private readonly IScriptService _scriptService;
        private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
        /// <summary>
        /// Chooses the branch in GetActionInfoInternalAsync and supplies the function name to the
        /// expression helpers.
        /// </summary>
        private readonly string _expressionBlockType;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionLibraryGenerator"/> class.
        /// </summary>
        /// <param name="scriptService">Script service instance.</param>
        /// <param name="scriptGeneratorFactory">ScriptGeneratorFactory instance.</param>
        /// <param name="expressionBlockType">ExpressionBlockType to the processed.</param>
        public ExpressionLibraryGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory, string expressionBlockType)
        {
            // Both services are checked at construction so the resolving paths can use them
            // without checks.
            _scriptService = scriptService ?? throw new ArgumentNullException(nameof(scriptService));
            _scriptGeneratorFactory = scriptGeneratorFactory ?? throw new ArgumentNullException(nameof(scriptGeneratorFactory));
            // The block type is not checked; a null value matches no case label and so takes the
            // default single-input path.
            _expressionBlockType = expressionBlockType;
        }

        /// <summary>
        /// Gets Script Info Asynchronously for expression library.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>Task.</returns>
        public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // Arguments are still checked even though the result is always null.
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // A null result tells callers there is no script to add; IfBlockGenerator's loop adds
            // script info only when it is non-null.
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Gets Action Info Asynchronously for expression library.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>Task.</returns>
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

            // Not async, so the argument errors above throw at the call itself rather than inside
            // the task.
            return GetActionInfoInternalAsync(scriptBlock, scriptName, screenOutput);
        }

        /// <summary>
        /// Gets Action Info Asynchronously for expression library.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>ValueBlockActionItem.</returns>
        private async Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // A string switch matches exactly and is case-sensitive, so "pi" or "Max" would fall
            // to the default single-input path.
            switch (_expressionBlockType)
            {
                // PI, random and E take no inputs, so nothing attached is resolved for them.
                case "PI":
                    {
                        return GetZeroInputActionInfo(screenOutput);
                    }

                case "random":
                    {
                        return GetZeroInputActionInfo(screenOutput);
                    }

                case "E":
                    {
                        return GetZeroInputActionInfo(screenOutput);
                    }

                // IEEEremainder, atan2, max, min and pow read two inputs, Input1 and Input2.
                case "IEEEremainder":
                    {
                        return await GetDoubleInputActionInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
                    }

                case "atan2":
                    {
                        return await GetDoubleInputActionInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
                    }

                case "max":
                    {
                        return await GetDoubleInputActionInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
                    }

                case "min":
                    {
                        return await GetDoubleInputActionInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
                    }

                case "pow":
                    {
                        return await GetDoubleInputActionInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
                    }

                // Cast also needs the target type from the block, so it has its own path.
                case "cast":
                    {
                        return await GetCastInputActionInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
                    }

                // Any other block type is treated as a function of one Input.
                default:
                    {
                        return await GetSingleInputActionInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
                    }
            }
        }

        /// <summary>
        /// Gets Cast Input Action Info Asynchronously for expression library.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>ValueBlockActionItem.</returns>
        private async Task<object> GetCastInputActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // The input is resolved before CastDataType is checked, so a missing cast type is
            // reported only after the input has been generated.
            var valueObject = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory, scriptBlock, scriptName, ScriptSchemaConstants.Properties.Input, screenOutput).ConfigureAwait(false);

            if (!scriptBlock.TryGetValue(ScriptSchemaConstants.DataTypeProperties.CastDataType, out string castDataType))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, ScriptSchemaConstants.DataTypeProperties.CastDataType, screenOutput);
            }

            // The reserved key becomes part of the handle; if the key is "3", the handle is
            // "Expression3".
            var key = screenOutput.GetNextExpressionName();
            var expressionName = "Expression" + key;
            // GetExpressionInfo receives this list, and the same list is published as the
            // expression's Operands.
            var values = new List<object>(1);
            var expressionInfo = CodeGeneratorHelper.GetExpressionInfo(valueObject, values);
            // The operand is marked as not a string whatever the input block's type, unlike the
            // logic generator, which checks the type.
            expressionInfo.IsStringOperand = false;
            // The step has the form castFormula(inputExpression), built with the invariant culture
            // so number formatting does not depend on the machine locale.
            screenOutput.AddExpression(new { Type = "Formula", ExpressionStep = string.Format(CultureInfo.InvariantCulture, "{0}({1})", CodeGeneratorHelper.GetCastExpressionFormula(castDataType), expressionInfo.Expression), Operands = values, Handle = expressionName });
            // Callers receive a reference to the new expression's result value instead of the
            // formula itself.
            return new ValueBlockActionItem() { ObjectType = ActionSchemaConstants.Expressions, ObjectName = expressionName, PropertyNames = { ActionSchemaConstants.ResultValue } };
        }

        /// <summary>
        /// Gets zero input Action Info for expression library.
        /// </summary>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>ValueBlockActionItem.</returns>
        private object GetZeroInputActionInfo(ScreenOutput screenOutput)
        {
            // The name is reserved even though there are no inputs, so each constant block gets
            // its own expression.
            var key = screenOutput.GetNextExpressionName();
            var expressionName = "Expression" + key;
            // The step is the helper's expression for the block type alone, with an empty operand
            // array.
            screenOutput.AddExpression(new { Type = "Formula", ExpressionStep = CodeGeneratorHelper.GetExpressionFromBlockType(_expressionBlockType), Operands = Array.Empty<string>(), Handle = expressionName });
            return new ValueBlockActionItem() { ObjectType = ActionSchemaConstants.Expressions, ObjectName = expressionName, PropertyNames = { ActionSchemaConstants.ResultValue } };
        }

        /// <summary>
        /// Gets Single Input Action Info Asynchronously for expression library.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>ValueBlockActionItem.</returns>
        private async Task<object> GetSingleInputActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // Only the Input property is read; a block that needs more inputs must go through
            // another case.
            var valueObject = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory, scriptBlock, scriptName, ScriptSchemaConstants.Properties.Input, screenOutput).ConfigureAwait(false);
            var key = screenOutput.GetNextExpressionName();
            var expressionName = "Expression" + key;
            var values = new List<object>(1);
            var expressionInfo = CodeGeneratorHelper.GetExpressionInfo(valueObject, values);
            // As in the cast path, the operand is always marked as not a string.
            expressionInfo.IsStringOperand = false;

            // Language-text blocks produce a converter entry instead of a formula, so no
            // ExpressionStep is built for them.
            if (_expressionBlockType == ScriptSchemaConstants.JTokenType.LanguageTextId)
            {
                // The first collected operand is preferred. When GetExpressionInfo added none, the
                // expression text is parsed with TryParseToInt32OrDefault. Boxing to object lets
                // both branches share one type.
                object languageId = values.Count > 0 ? values[0] : (object)expressionInfo.Expression.TryParseToInt32OrDefault();
                screenOutput.AddExpression(new { Type = "LanguageTextIdConverter", LanguageTextId = languageId, Handle = expressionName });
            }
            else
            {
                // The step has the form function(inputExpression); for a block type whose helper
                // expression is F and an input expression X, this yields "F(X)".
                screenOutput.AddExpression(new { Type = "Formula", ExpressionStep = string.Format(CultureInfo.InvariantCulture, "{0}({1})", CodeGeneratorHelper.GetExpressionFromBlockType(_expressionBlockType), expressionInfo.Expression), Operands = values, Handle = expressionName });
            }

            // Both branches return the same kind of reference to the new expression's result.
            return new ValueBlockActionItem() { ObjectType = ActionSchemaConstants.Expressions, ObjectName = expressionName, PropertyNames = { ActionSchemaConstants.ResultValue } };
        }

        /// <summary>
        /// Gets Double Input Action Info Asynchronously for expression library.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>ValueBlockActionItem.</returns>
        private async Task<object> GetDoubleInputActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // Input1 is resolved before Input2; this order also decides the order of entries in
            // the shared operand list.
            var firstInputObject = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory, scriptBlock, scriptName, ScriptSchemaConstants.Properties.Input1, screenOutput).ConfigureAwait(false);
            var secondInputObject = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory, scriptBlock, scriptName, ScriptSchemaConstants.Properties.Input2, screenOutput).ConfigureAwait(false);
            var key = screenOutput.GetNextExpressionName();
            var expressionName = "Expression" + key;
            // One list collects the operands of both inputs, first input first.
            var values = new List<object>(2);
            var firstExpressionInfo = CodeGeneratorHelper.GetExpressionInfo(firstInputObject, values);
            // Both operands are marked as not strings regardless of their block types.
            firstExpressionInfo.IsStringOperand = false;
            var secondExpressionInfo = CodeGeneratorHelper.GetExpressionInfo(secondInputObject, values);
            secondExpressionInfo.IsStringOperand = false;
            // The step has the form function(first,second), with no space after the comma; for a
            // helper expression F with inputs A and B, it yields "F(A,B)".
            screenOutput.AddExpression(new { Type = "Formula", ExpressionStep = string.Format(CultureInfo.InvariantCulture, "{0}({1},{2})", CodeGeneratorHelper.GetExpressionFromBlockType(_expressionBlockType), firstExpressionInfo.Expression, secondExpressionInfo.Expression), Operands = values, Handle = expressionName });
            // The caller sees only the expression handle and its ResultValue property.
            return new ValueBlockActionItem() { ObjectType = ActionSchemaConstants.Expressions, ObjectName = expressionName, PropertyNames = { ActionSchemaConstants.ResultValue } };
        }
    }
}
