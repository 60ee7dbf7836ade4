/*
 * Builds code-generation output for script-function blocks, where a constructor-supplied type
 * string selects the operation: Delay, DebugPrint or SetOperationResult. GetScriptInfoAsync
 * returns the module entry a screen needs, and GetActionInfoAsync returns the call description.
 * Delay builds a multiply formula, registers it as an expression on the ScreenOutput, and points
 * the sleep duration at that expression's result. SetOperationResult looks up the generator for
 * its connected Operation block through the factory and registers that block's script entry on the
 * screen. It then returns the block's action as a dictionary with an added Return value.
 */
#nullable disable
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    ///     ScriptFunctionGenerator.
    /// </summary>
    internal class ScriptFunctionGenerator : IScriptGenerator
    {
        private readonly IScriptService _scriptService;
        private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
        /// <summary>
        /// Selects the operation in both GetScriptInfoAsync and GetActionInfoAsync; it is matched
        /// case-sensitively against "Delay", "DebugPrint" and "SetOperationResult", and the
        /// constructor accepts null for it.
        /// </summary>
        private readonly string _scriptFunctionType;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ScriptFunctionGenerator"></see> class.
        /// </summary>
        /// <param name="scriptService">The IScriptService.</param>
        /// <param name="scriptGeneratorFactory">ScriptGeneratorFactory.</param>
        /// <param name="scriptFunctionType">ScriptFunctionType.</param>
        public ScriptFunctionGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory,
            string scriptFunctionType)
        {
            _scriptService = scriptService ?? throw new System.ArgumentNullException(nameof(scriptService));

            _scriptGeneratorFactory = scriptGeneratorFactory ??
                                      throw new System.ArgumentNullException(nameof(scriptGeneratorFactory));

            _scriptFunctionType = scriptFunctionType;
        }

        /// <inheritdoc />
        public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new System.ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new System.ArgumentNullException(nameof(screenOutput));
            }

            Task<object> scriptInfoTask;

            // Only Delay and DebugPrint get a module entry; SetOperationResult and unknown types
            // fall to the default and yield a completed task holding null, which
            // GetOperationResultInfoAsync treats as nothing to register.
            switch (_scriptFunctionType)
            {
                case "Delay":
                    // Delay maps to the Thread module and DebugPrint to Debug, the same module
                    // names the matching action builders below put in their module arrays.
                    scriptInfoTask = Task.FromResult(GetScriptInfoBasedOnHmiFunctionType("Thread"));
                    break;

                case "DebugPrint":
                    scriptInfoTask = Task.FromResult(GetScriptInfoBasedOnHmiFunctionType("Debug"));
                    break;

                default:
                    scriptInfoTask = Task.FromResult<object>(null);
                    break;
            }

            return scriptInfoTask;
        }

        /// <summary>
        /// The entry's id equals its type, so "Thread" gives { type = "Thread", id = "Thread" }.
        /// </summary>
        private static object GetScriptInfoBasedOnHmiFunctionType(string name)
        {
            string id = name;
            return new { type = name, id = id };
        }

        /// <inheritdoc />
        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new System.ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new System.ArgumentNullException(nameof(screenOutput));
            }

            // The arguments are checked before the async helper starts, so null input throws at
            // the call instead of surfacing later from the returned task.
            return GetActionInfoInternalAsync(scriptBlock, scriptName, screenOutput);
        }

        private async Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, string scriptName,
            ScreenOutput screenOutput)
        {
            // Unlike GetScriptInfoAsync, an unknown type is an error here: the default branch
            // throws a code-generation exception tied to the block and screen.
            switch (_scriptFunctionType)
            {
                case "Delay":
                    return await GetDelayOperationInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
                case "DebugPrint":
                    return await GetDebugPrintOperationInfoAsync(scriptBlock, scriptName, screenOutput)
                        .ConfigureAwait(false);
                case "SetOperationResult":
                    return await GetOperationResultInfoAsync(scriptBlock, scriptName, screenOutput)
                        .ConfigureAwait(false);
                default:
                    throw CodeGenerationExceptionHelper.CreateException(
                        $"{_scriptFunctionType} is not a valid Script Function Operation",
                        scriptBlock, screenOutput);
            }
        }

        /// <summary>
        /// Get the OperationResult information asynchronous.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock.</param>
        /// <param name="scriptName">ScriptName.</param>
        /// <param name="screenOutput">Screen Output.</param>
        /// <returns>Task to be awaited for information about the script and screen.</returns>
        private async Task<object> GetOperationResultInfoAsync(ScriptBlock scriptBlock, string scriptName,
            ScreenOutput screenOutput)
        {
            // The Target attachment supplies the value that is attached as Return to the wrapped
            // operation's action.
            object operationInfo = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
                _scriptGeneratorFactory, scriptBlock, scriptName, "Target", screenOutput).ConfigureAwait(false);

            object setResultValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(operationInfo);

            // The Operation property holds the block whose action is wrapped; its generator is
            // looked up by ScriptTypeName, so any type the factory supports can be nested.
            ScriptBlock connectedOperationObject = await _scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, "Operation").ConfigureAwait(false);

            if (connectedOperationObject == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("Operation Result Operation Block does not have a valid connected operation block", scriptBlock, screenOutput);

            }

            IScriptGenerator scriptGenerator =
                _scriptGeneratorFactory.GetScriptGenerator(connectedOperationObject.ScriptTypeName);

            if (scriptGenerator == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("ScriptObjectType not supported", scriptBlock, screenOutput);
            }

            // The nested block's script entry is added to the screen's Scripts before its action
            // is built; a null entry, as this class returns for SetOperationResult, is skipped.
            object scriptInfo = await scriptGenerator.GetScriptInfoAsync(connectedOperationObject, scriptName, screenOutput).ConfigureAwait(false);

            if (scriptInfo != null)
            {
                screenOutput.Scripts.Add(scriptInfo);
            }

            // The nested action is flattened by reflection, with each public property of its
            // runtime type becoming a key, so { module, method, id } yields those three keys plus
            // Return. Dictionary.Add throws if the action already has a property named Return.
            object actionInfo =
                await scriptGenerator.GetActionInfoAsync(connectedOperationObject, scriptName, screenOutput)
                    .ConfigureAwait(false);

            // create the object dictionary
            Dictionary<string, object> opData = actionInfo.GetType().GetProperties()
                .ToDictionary(x => x.Name, x => x.GetValue(actionInfo, null));

            // add in the operation result to the dictionary
            opData.Add("Return", setResultValueInfo);
            // A dictionary is returned instead of an anonymous object so the extra Return key can
            // sit beside the nested action's own keys.
            return opData;
        }

        /// <summary>
        /// Get the DebugPrint operation information.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock.</param>
        /// <param name="scriptName">ScriptName.</param>
        /// <param name="screenOutput">Screen Output.</param>
        /// <returns>Task to be awaited for information about the script and screen.</returns>
        private async Task<object> GetDebugPrintOperationInfoAsync(ScriptBlock scriptBlock, string scriptName,
            ScreenOutput screenOutput)
        {
            // The Input attachment becomes the message passed to appendMessage in the Debug
            // module.
            object debugMessageInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(
                await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory,
                    scriptBlock, scriptName, "Input", screenOutput).ConfigureAwait(false));

            return new
            {
                module = new[] { "Scripts", "Debug" },
                method = new
                {
                    name = "appendMessage",
                    message = debugMessageInfo
                }
            };
        }

        /// <summary>
        /// Get the Delay operation information.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock.</param>
        /// <param name="scriptName">ScriptName.</param>
        /// <param name="screenOutput">Screen Output.</param>
        /// <returns>Task to be awaited for information about the script and screen.</returns>
        private async Task<object> GetDelayOperationInfoAsync(ScriptBlock scriptBlock, string scriptName,
            ScreenOutput screenOutput)
        {
            // The Delay attachment gives the raw delay value, which reaches sleep only through a
            // generated formula expression and is not passed directly.
            object delayValueActionInfo = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
                _scriptGeneratorFactory, scriptBlock, scriptName, "Delay", screenOutput).ConfigureAwait(false);

            // Each call takes a fresh name from the screen output, so several delays on one screen
            // get distinct expression ids; a name of 3 gives Expression3.
            string expressionNameId = screenOutput.GetNextExpressionName();
            string expressionId = $"Expression{expressionNameId}";

            // Creating the *Formula* for the delay operation - it has two inputs -> Delay detail and * 1000
            List<object> inputList = new List<object>(2);
            // Both operands are registered in the same inputList, which then becomes the
            // expression's inputs, so the formula refers to entries in that list.
            ExpressionInfo valueInfo = CodeGeneratorHelper.GetExpressionInfo(delayValueActionInfo, inputList);
            ExpressionInfo multiplierValueInfo =
                CodeGeneratorHelper.GetExpressionInfo(1000, inputList);
            // The operator * is applied with the multiplier first, giving a formula for 1000 times
            // the delay value.
            string formula =
                CodeGeneratorHelper.GetExpressionStringFromLogicOperator("*",
                    multiplierValueInfo, valueInfo);

            // The expression is added to the screen output under expressionId, the id the sleep
            // call's duration points to below.
            screenOutput.AddExpression(new
            {
                expressionType = "Formula",
                formula = formula,
                inputs = inputList,
                id = expressionId
            });

            // This references the expression's ResultValue property by id, so the sleep duration
            // is the formula's computed result.
            ValueBlockActionItem expressionItem = new ValueBlockActionItem()
            {
                ObjectType = "Expressions",
                ObjectName = expressionId
            };
            expressionItem.PropertyNames.Add("ResultValue");

            var sleepInfo = new
            {
                module = new[] { "Scripts", "Thread" },
                method = new
                {
                    name = "sleep",
                    duration = CodeGeneratorHelper.GetValueBlockInfo(expressionItem)
                },
                id = "Delay",
            };

            return sleepInfo;
        }
    }
}
