/*
 * Provides only a reference for input-variable value triggers. GetScriptInfoAsync emits no script
 * entry. GetActionInfoAsync resolves the block's "Variable" link through the generator for that
 * variable's script type and wraps the result, tagged "InputVariableValue", with an object path
 * and the property names.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Builds the reference to a linked input variable, with no script entry of its own.
    /// </summary>
    internal class InputVariableValueTriggerGenerator : IScriptGenerator
    {
        private readonly IScriptService _scriptService;
        private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
        internal InputVariableValueTriggerGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory)
        {
            _scriptService = scriptService ?? throw new ArgumentNullException(nameof(scriptService));
            _scriptGeneratorFactory = scriptGeneratorFactory ?? throw new ArgumentNullException(nameof(scriptGeneratorFactory));
        }

        /// <summary>
        /// The arguments are still validated, but the result is always null: this trigger adds
        /// nothing to the script section.
        /// </summary>
        public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock is null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput is null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            return Task.FromResult<object>(null);
        }

        public async Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock is null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput is null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // The call cannot be cancelled, because CancellationToken.None is passed. An unset
            // Variable link throws below.
            var variableObject = await _scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, "Variable", CancellationToken.None).ConfigureAwait(false);

            if (variableObject == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("variableObject cannot be null", scriptBlock, screenOutput);
            }

            // A variable type with no registered generator throws instead of returning a partial
            // reference.
            var variableObjectScriptGenerator = _scriptGeneratorFactory.GetScriptGenerator(variableObject.ScriptTypeName);

            if (variableObjectScriptGenerator == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("ScriptObjectType not supported", scriptBlock, screenOutput);
            }
            var result = await GetActionInfoInternalAsync(scriptName, screenOutput, variableObjectScriptGenerator, variableObject).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Static, so it depends only on the generator it is given. The linked action info must be
        /// a ValueBlockActionItem, otherwise it throws, naming the variable block and not the
        /// trigger.
        /// </summary>
        private static async Task<object> GetActionInfoInternalAsync(string scriptName, ScreenOutput screenOutput, IScriptGenerator variableObjectScriptGenerator, ScriptBlock variableObject)
        {
            if (!(await variableObjectScriptGenerator.GetActionInfoAsync(variableObject, scriptName, screenOutput).ConfigureAwait(false) is ValueBlockActionItem sourceObjectActionInfo))
            {
                throw CodeGenerationExceptionHelper.CreateException("sourceObjectActionInfo is not of the expected type", variableObject, screenOutput);
            }

            // The path is the object type alone when there is no object name, and the type
            // followed by the name otherwise. PropertyNames keeps its own member name in the
            // anonymous object.
            if (sourceObjectActionInfo.ObjectName == null)
            {
                return new
                {
                    Type = "InputVariableValue",
                    Object = new[] { sourceObjectActionInfo.ObjectType },
                    sourceObjectActionInfo.PropertyNames
                };
            }

            return new
            {
                Type = "InputVariableValue",
                Object = new[] { sourceObjectActionInfo.ObjectType, sourceObjectActionInfo.ObjectName },
                sourceObjectActionInfo.PropertyNames
            };
        }
    }
}
