/*
 * Turns the script sections of one screen into entries in ScreenOutput. It first adds two default
 * scripts. Then, for each trigger that has a connected "Actions" chain, it adds the trigger's
 * script info and walks the chain, adding each operation's script info. Each trigger and its
 * operations' action infos are collected into one ActionItem. Generated names depend on how many
 * Scripts and Actions already exist, so the order of these additions decides every name.
 */
using Domain.Core.Common;
using Domain.Core.Scripting;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Needs one instance per screen, since the script service it resolves is tied to the screen's
    /// unique id.
    /// </summary>
    internal class ScriptGenerator
    {
        private readonly CodeGenerationContext _codeGenerationContext;
        private readonly IScriptService _scriptService;
        private readonly Common.IServiceFactory _serviceFactory;
        private readonly Guid _screenUniqueId;

        /// <summary>
        /// Resolves the screen's IScriptService from the service factory using the context's
        /// StoreInfo and the screen id, and throws InvalidOperationException when none is returned.
        /// </summary>
        public ScriptGenerator(Common.IServiceFactory serviceFactory,
            CodeGenerationContext context,
            Guid screenUniqueId)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            _codeGenerationContext = context ?? throw new ArgumentNullException(nameof(context));
            _screenUniqueId = screenUniqueId;

            _scriptService = (_serviceFactory.GetService<IScriptService>(_codeGenerationContext.StoreInfo,
                screenUniqueId)) ?? throw new InvalidOperationException("ScriptService is not initialized");
        }

        /// <summary>
        /// Appends to the given ScreenOutput and returns the same instance; screenOutput is used
        /// without a null check.
        /// </summary>
        public async Task<ScreenOutput> GenerateAsync(ScreenOutput screenOutput)
        {
            var scriptSections = await _scriptService.GetSectionsAsync().ConfigureAwait(false);

            // These two defaults come first, so trigger numbering starts at 3: with no other
            // scripts, the first "Periodic" trigger is named "Periodic3".
            screenOutput.Scripts.Add(CreateDefaultScreenChangeScript());
            screenOutput.Scripts.Add(CreateDefaultContentChangeScript());

            // Sections without a trigger contribute nothing.
            foreach (var trigger in scriptSections
                .Where(s => s.Trigger != null)
                .Select(x => x.Trigger))
            {
                var connectedOperationObject = await _scriptService
                    .GetScriptObjectPropertyValueAsync(trigger, "Actions")
                    .ConfigureAwait(false);

                // A trigger with nothing connected to "Actions" is skipped entirely: no script and
                // no ActionItem.
                if (connectedOperationObject != null)
                {
                    // A fresh factory is built for each trigger but shares this screen's script
                    // service and context.
                    var scriptGeneratorFactory = new ScriptGeneratorFactory(_serviceFactory, _scriptService, _codeGenerationContext, _screenUniqueId);

                    var scriptGenerator = scriptGeneratorFactory.GetScriptGenerator(trigger.ScriptTypeName);
                    if (scriptGenerator == null)
                    {
                        throw CodeGenerationExceptionHelper.CreateException("ScriptObjectType is not supported", trigger, screenOutput);
                    }

                    // The count includes scripts added by earlier triggers and their operations.
                    // For example, if "Periodic3" and one delay operation each added a script, the
                    // next "Touch" trigger becomes "Touch5".
                    var scriptName = trigger.ScriptTypeName + (screenOutput.Scripts.Count + 1).ToString();

                    var scriptInfo = await scriptGenerator.GetScriptInfoAsync(trigger, scriptName, screenOutput).ConfigureAwait(false);
                    // A generator may return no script info; its action info is still collected
                    // below.
                    if (scriptInfo != null)
                    {
                        screenOutput.Scripts.Add(scriptInfo);
                    }

                    var actionItem = new ActionItem
                    {
                        Trigger = await scriptGenerator.GetActionInfoAsync(trigger, scriptName, screenOutput).ConfigureAwait(false)
                    };

                    // Follows each operation's own "Actions" property until it is null, so a chain
                    // is a singly linked list of blocks.
                    while (connectedOperationObject != null)
                    {
                        // Operation names count actions, not scripts, plus the operation's position
                        // in its chain, e.g. "Delay1_1" and "Delay1_2" for two delays in the first chain.
                        scriptName = connectedOperationObject.ScriptTypeName + (screenOutput.Actions.Count + 1) + "_" + (actionItem.Operations.Count + 1);
                        scriptGenerator = scriptGeneratorFactory.GetScriptGenerator(connectedOperationObject.ScriptTypeName);

                        if (scriptGenerator == null)
                        {
                            // The unsupported-type error is raised against the trigger block, not
                            // the failing operation.
                            throw CodeGenerationExceptionHelper.CreateException("ScriptObjectType is not supported", trigger, screenOutput);
                        }
                        var operationInfo = await scriptGenerator.GetScriptInfoAsync(connectedOperationObject, scriptName, screenOutput).ConfigureAwait(false);
                        if (operationInfo != null)
                        {
                            screenOutput.Scripts.Add(operationInfo);
                        }
                        // Operations are stored in chain order; their count feeds the "_n" suffix
                        // of the next operation's name.
                        actionItem.Operations.Add(await scriptGenerator.GetActionInfoAsync(connectedOperationObject, scriptName, screenOutput).ConfigureAwait(false));

                        connectedOperationObject = await _scriptService
                            .GetScriptObjectPropertyValueAsync(connectedOperationObject, "Actions")
                            .ConfigureAwait(false);
                    }
                    // Added only after the chain is complete, so Actions.Count stays fixed while
                    // the chain's operations are named.
                    screenOutput.Actions.Add(actionItem);
                }
            }

            return screenOutput;
        }

        /// <summary>
        /// Always the first entry in Scripts.
        /// </summary>
        private static object CreateDefaultScreenChangeScript()
        {
            return new
            {
                Name = "ScreenChange",
                Type = "ScreenChange"
            };
        }

        /// <summary>
        /// Always the second entry in Scripts.
        /// </summary>
        private static object CreateDefaultContentChangeScript()
        {
            return new
            {
                Name = "ContentChange",
                Type = "ContentChange"
            };
        }
    }
}
