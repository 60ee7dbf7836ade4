/*
 * Builds formula expressions for logic blocks and registers them on the screen output. The logic
 * type given at construction decides the shape: Not takes one operand, and every other type takes
 * a left and a right operand. Each path resolves its operands through CodeGeneratorHelper and
 * reads the Operator, then reserves an expression name and collects the operand values. It then
 * fetches the raw attached blocks again so their types can be looked up through the property
 * cache, and marks string operands before building the step. The result is a reference to the new
 * expression's result value; GetScriptInfoAsync adds no script.
 */
namespace Domain.Core.CodeGeneration
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Domain.Core.Common;
    using Domain.Core.Scripting;
    using Domain.Core.ValidationSystem;
    using Bellero.Shared;

    /// <summary>
    /// Logic block generator to support generation of logic block expressions.
    /// </summary>
    class LogicBlockGenerator : IScriptGenerator
    {
        /// <summary>
        /// Resolves operand blocks and also fetches the raw attached blocks used for type lookup.
        /// </summary>
        private readonly IScriptService _scriptService;
        private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
        /// <summary>
        /// Taken from the construction context and used to look up the type of each operand block.
        /// </summary>
        private readonly IPropertyValueCache _propertyValueCache;
        /// <summary>
        /// Only an exact match with the Not constant selects the single-operand path; any other
        /// value, including an unknown one, takes the two-operand path.
        /// </summary>
        private readonly string _logicBlockType;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicBlockGenerator"/> class.
        /// </summary>
        /// <param name="scriptService">Script service instance.</param>
        /// <param name="scriptGeneratorFactory">ScriptGeneratorFactory instance.</param>
        /// <param name="codeGenerationContext">codeGenerationContext instance.</param>
        /// <param name="logicBlockType">And/Or/Not.</param>
        public LogicBlockGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory, CodeGenerationContext codeGenerationContext, string logicBlockType)
        {
            // Dependencies are checked before the context so a missing service is reported first.
            _scriptService = scriptService ?? throw new ArgumentNullException(nameof(scriptService));
            _scriptGeneratorFactory = scriptGeneratorFactory ?? throw new ArgumentNullException(nameof(scriptGeneratorFactory));
            // The context is checked before its cache is read, to avoid a NullReferenceException.
            if (codeGenerationContext == null)
            {
                throw Exceptions.ArgumentNull(nameof(codeGenerationContext));
            }

            // A context without a property cache is rejected at construction.
            _propertyValueCache = codeGenerationContext.PropertyValueCache ?? throw Exceptions.ArgumentNull(nameof(codeGenerationContext.PropertyValueCache));
            _logicBlockType = logicBlockType;
        }

        /// <summary>
        /// Gets Script Info Asynchronously for Logic blocks.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>Task.</returns>
        public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // The arguments are validated, although no script is ever produced.
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // Returns null so callers add no script entry for a logic block.
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Gets Action Info Asynchronously for Logic blocks.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>Task.</returns>
        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // Not async, so these argument errors throw at the call site.
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            return GetActionInfoInternalAsync(scriptBlock, scriptName, screenOutput);
        }

        /// <summary>
        /// Gets Action Info Asynchronously for Logic blocks.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>operatorName.</returns>
        private async Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // There are two types of logic block. One is single operand logic block and another is double operand logic block.
            return (_logicBlockType == ScriptSchemaConstants.Logic.Not) ? await GetSingleOperandActionInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false)
                                                                        : await GetDoubleOperandActionInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets Single Operand Action Info Asynchronously for Logic blocks.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>operatorName.</returns>
        private async Task<object> GetSingleOperandActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // In case of NOT block,get the operand to be perform input operand.
            var operandObject = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory, scriptBlock, scriptName, ScriptSchemaConstants.Logic.Operand, screenOutput).ConfigureAwait(false);
            // The operator is checked only after the operand has been resolved, so operand work is
            // done even when the operator is missing.
            if (!scriptBlock.TryGetValue(ScriptSchemaConstants.Logic.Operator, out string logicOperator))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, ScriptSchemaConstants.Logic.Operator, screenOutput);
            }

            // If the reserved key is "5", the handle becomes "Expression5".
            var key = screenOutput.GetNextExpressionName();
            var expressionName = "Expression" + key;
            // Filled by GetExpressionInfo and published as Operands, so both must use the same
            // list.
            var values = new List<object>(1);
            var expressionInfo = CodeGeneratorHelper.GetExpressionInfo(operandObject, values);
            // The operand block is fetched again here, separately from the generated operand info,
            // because the type lookup needs the block itself.
            var attachedBlock = await _scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, ScriptSchemaConstants.Logic.Operand).ConfigureAwait(false);
            if (attachedBlock == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("attachedBlock cannot be null", scriptBlock, screenOutput);
            }

            // The type comes back as a string and is compared with the name of
            // PrimitiveType.String.
            var attachedBlockType = await CodeGeneratorHelper.GetScriptBlockTypeAsync(_scriptService, attachedBlock, _propertyValueCache, screenOutput).ConfigureAwait(false);
            // Only an exact "String" match marks the operand as a string; every other type, or a
            // null type, leaves it false.
            expressionInfo.IsStringOperand = attachedBlockType == PrimitiveType.String.ToString();
            // A Not step passes null as the second expression info because it has no second
            // operand.
            var expressionStep = CodeGeneratorHelper.GetExpressionStringFromLogicOperator(logicOperator, expressionInfo, null);
            // Single-operand expressions never carry a FormulaType.
            screenOutput.AddExpression(new { Type = "Formula", ExpressionStep = expressionStep, Operands = values, Handle = expressionName });
            return new ValueBlockActionItem() { ObjectType = ActionSchemaConstants.Expressions, ObjectName = expressionName, PropertyNames = { ActionSchemaConstants.ResultValue } };
        }

        /// <summary>
        /// Gets Dual Operand Action Info Asynchronously for Logic blocks.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>operatorName.</returns>
        private async Task<object> GetDoubleOperandActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // In case of AND/OR block,get the RightOperand and LeftOperand to be perform input operand.
            var leftOperandObject = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory, scriptBlock, scriptName, ScriptSchemaConstants.Logic.LeftOperand, screenOutput).ConfigureAwait(false);
            // The left operand is generated before the right one.
            var rightOperandObject = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory, scriptBlock, scriptName, ScriptSchemaConstants.Logic.RightOperand, screenOutput).ConfigureAwait(false);
            // As in the Not path, a missing operator is detected only after both operands have
            // been resolved.
            if (!scriptBlock.TryGetValue(ScriptSchemaConstants.Logic.Operator, out string logicOperator))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, ScriptSchemaConstants.Logic.Operator, screenOutput);
            }

            var key = screenOutput.GetNextExpressionName();
            var expressionName = "Expression" + key;
            // One list receives the values of both operands.
            var values = new List<object>(2);
            // Right is collected before left, so Operands lists the right operand's values first;
            // code that reads operands by position depends on this order.
            var rightExpressionInfo = CodeGeneratorHelper.GetExpressionInfo(rightOperandObject, values);
            var leftExpressionInfo = CodeGeneratorHelper.GetExpressionInfo(leftOperandObject, values);
            // Both raw operand blocks are fetched again so each can be typed; either one missing
            // throws.
            var leftScriptBlock = await _scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, ScriptSchemaConstants.Logic.LeftOperand).ConfigureAwait(false);
            if (leftScriptBlock == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("leftScriptBlock cannot be null", scriptBlock, screenOutput);
            }

            var rightScriptBlock = await _scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, ScriptSchemaConstants.Logic.RightOperand).ConfigureAwait(false);
            if (rightScriptBlock == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("rightScriptBlock cannot be null", scriptBlock, screenOutput);
            }

            // The two types are looked up on their own, so each side can be string or non-string
            // independently.
            var leftOperandType = await CodeGeneratorHelper.GetScriptBlockTypeAsync(_scriptService, leftScriptBlock, _propertyValueCache, screenOutput).ConfigureAwait(false);
            var rightOperandType = await CodeGeneratorHelper.GetScriptBlockTypeAsync(_scriptService, rightScriptBlock, _propertyValueCache, screenOutput).ConfigureAwait(false);
            // Each side is flagged as a string only on an exact "String" type name.
            leftExpressionInfo.IsStringOperand = leftOperandType == PrimitiveType.String.ToString();
            rightExpressionInfo.IsStringOperand = rightOperandType == PrimitiveType.String.ToString();
            // The right info is passed first and the left second, matching the order in which
            // operands were collected.
            var expressionStep = CodeGeneratorHelper.GetExpressionStringFromLogicOperator(logicOperator, rightExpressionInfo, leftExpressionInfo);
            // The formula type depends only on the operator.
            var formulaType = CodeGeneratorHelper.GetFormulaTypeForLogicalBinaryOperators(logicOperator);
            // When the helper gives no formula type, the expression object omits the FormulaType
            // member entirely instead of carrying a null.
            if (formulaType == null)
            {
                screenOutput.AddExpression(new { Type = "Formula", ExpressionStep = expressionStep, Operands = values, Handle = expressionName });
            }
            else
            {
                // Same entry as above plus FormulaType, for operators where the helper returns
                // one.
                screenOutput.AddExpression(new { Type = "Formula", ExpressionStep = expressionStep, FormulaType = formulaType, Operands = values, Handle = expressionName });
            }

            // The caller receives a reference to this expression's ResultValue, as in the Not
            // path.
            return new ValueBlockActionItem() { ObjectType = ActionSchemaConstants.Expressions, ObjectName = expressionName, PropertyNames = { ActionSchemaConstants.ResultValue } };
        }
    }
}
