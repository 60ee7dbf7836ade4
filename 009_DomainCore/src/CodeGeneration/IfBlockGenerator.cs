namespace Domain.Core.CodeGeneration
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Domain.Core.Scripting;

    /// <summary>
    /// If block generator to generate If-Else blocks.
    /// </summary>
    class IfBlockGenerator : IScriptGenerator
    {
        private readonly IScriptService _scriptService;
        private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
        /// <summary>
        /// Compared case-insensitively against "If"; any other value, including "If-Else", also
        /// reads ElseActions.
        /// </summary>
        private readonly string _ifBlockType;  // If / If-Else

        /// <summary>
        /// Initializes a new instance of the <see cref="IfBlockGenerator"/> class.
        /// </summary>
        /// <param name="scriptService">Script service instance.</param>
        /// <param name="scriptGeneratorFactory">ScriptGeneratorFactory instance.</param>
        /// <param name="ifBlockType">If/If-Else.</param>
        public IfBlockGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory, string ifBlockType)
        {
            _scriptService = scriptService ?? throw new ArgumentNullException(nameof(scriptService));
            _scriptGeneratorFactory = scriptGeneratorFactory ?? throw new ArgumentNullException(nameof(scriptGeneratorFactory));
            // Not null-checked; a null value throws a NullReferenceException when
            // GetActionInfoInternalAsync calls Equals on it.
            _ifBlockType = ifBlockType;
        }

        /// <summary>
        /// Gets Script Info Asynchronously for if else blocks.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>Task.</returns>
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

            // If blocks add no script entry; their branches register their own scripts while the
            // actions are collected.
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Gets Action Info Asynchronously for if else blocks.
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

            return GetActionInfoInternalAsync(scriptBlock, scriptName, screenOutput);
        }

        /// <summary>
        /// Gets Action Info Asynchronously for if else blocks.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>If or If-Else action object.</returns>
        private async Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // The condition must resolve to an object; a missing condition is a generation error
            // rather than an always-true branch.
            var conditionObject = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory, scriptBlock, scriptName, ScriptSchemaConstants.Properties.Condition, screenOutput).ConfigureAwait(false);
            if (conditionObject == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("conditionObject cannot be null", scriptBlock, screenOutput);
            }

            var conditionValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(conditionObject);
            // IfActions must be present, so an empty if-branch fails in
            // GetAttachedOperationsAsync.
            var ifOperations = await GetAttachedOperationsAsync(scriptBlock, scriptName, screenOutput, "IfActions").ConfigureAwait(false);
            if (_ifBlockType.Equals("If", StringComparison.OrdinalIgnoreCase))
            {
                // A plain If yields a single conditional entry with no else entry.
                return new { Value = new[] { new { Condition = conditionValueInfo, Actions = ifOperations } } };
            }

            // For If-Else, ElseActions is required as well, and the else entry has no Condition,
            // so it acts as the fallback.
            var elseOperations = await GetAttachedOperationsAsync(scriptBlock, scriptName, screenOutput, "ElseActions").ConfigureAwait(false);
            return new { Value = new List<object>() { new { Condition = conditionValueInfo, Actions = ifOperations }, new { Actions = elseOperations } } };
        }

        /// <summary>
        /// Gets Action Info Asynchronously for if else blocks.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="blockScriptName">The if block's own script name.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <param name="propertyName">propertyName instance.</param>
        /// <returns>list of object.</returns>
        private async Task<List<object>> GetAttachedOperationsAsync(ScriptBlock scriptBlock, string blockScriptName, ScreenOutput screenOutput, string propertyName)
        {
            // The first linked block is required, so a branch must hold at least one action.
            var attachedOperationObject = await _scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, propertyName).ConfigureAwait(false);
            if (attachedOperationObject == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("attachedOperationObject cannot be null", scriptBlock, screenOutput);
            }

            var operations = new List<object>();
            // Walks the chain of actions, each linked to the next through its "Actions" property,
            // until a block has no successor.
            while (attachedOperationObject != null)
            {
                // The name is the if block's own name, the branch and the action's position in it;
                // for example, the second action of "IfBlock1_2"'s if branch becomes
                // "IfBlock1_2_IfActions_Delay2".
                var scriptName = blockScriptName + "_" + propertyName + "_" + attachedOperationObject.ScriptTypeName + (operations.Count + 1).ToString();
                var scriptGenerator = _scriptGeneratorFactory.GetScriptGenerator(attachedOperationObject.ScriptTypeName);
                if (scriptGenerator == null)
                {
                    // An action type with no registered generator stops generation for the whole
                    // block.
                    throw CodeGenerationExceptionHelper.CreateException($"ScriptObjectType not supported", scriptBlock, screenOutput);
                }

                // The script info is added before the action info is requested, so the script is
                // in place first; generators that return null add nothing.
                var scriptInfo = await scriptGenerator.GetScriptInfoAsync(attachedOperationObject, scriptName, screenOutput).ConfigureAwait(false);
                if (scriptInfo != null)
                {
                    screenOutput.Scripts.Add(scriptInfo);
                }

                operations.Add(await scriptGenerator.GetActionInfoAsync(attachedOperationObject, scriptName, screenOutput).ConfigureAwait(false));
                attachedOperationObject = await _scriptService.GetScriptObjectPropertyValueAsync(attachedOperationObject, "Actions").ConfigureAwait(false);
            }

            return operations;
        }
    }
}
