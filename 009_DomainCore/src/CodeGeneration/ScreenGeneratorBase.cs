/*
 * Shared generation for one screen or content panel, written as a Lua file named after the numeric
 * screen id. GenerateAsync creates the folder when needed and writes the file through the
 * inherited GenerateAsyncInternal. GenerateLuaDataAsync wraps the ScreenOutput that
 * GenerateOutputAsync builds. Subclasses supply the screen object through GetScreenAsync and may
 * add data through AddSystemDataInScreenOutput.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    internal abstract class ScreenGeneratorBase : LuaCodeGenerator
    {
        protected abstract Task<PropertyObject> GetScreenAsync();

        private readonly String _outputPath;

        internal const String Panel = "Panel";

        internal Int32 ScreenId { get; }
        internal Guid ScreenUniqueId { get; }

        protected ScreenGeneratorBase(Guid screenUniqueId, Int32 screenId, String outputPath, IServiceFactory serviceFactory, CodeGenerationContext context)
            : base(serviceFactory, context)
        {
            ScreenId = screenId;
            ScreenUniqueId = screenUniqueId;

            // An empty output path is rejected here, so GenerateAsync never combines an empty
            // folder with the file name.
            if (String.IsNullOrEmpty(outputPath))
            {
                throw Exceptions.ArgumentNull(nameof(outputPath));
            }

            _outputPath = outputPath;
        }

        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            EnsureOutputPathPresent(_outputPath);

            var file = Path.Combine(_outputPath, GetScreenOutputFileName(ScreenId));

            await GenerateAsyncInternal(file).ConfigureAwait(false);
            return GenerationOutput.Success;
        }

        /// <summary>
        /// CreateDirectory has no effect when the folder already exists.
        /// </summary>
        protected static void EnsureOutputPathPresent(string outputPath)
        {
            Directory.CreateDirectory(outputPath);
        }

        protected override async Task<LuaData> GenerateLuaDataAsync()
        {
            var result = await GenerateOutputAsync().ConfigureAwait(false);
            return LuaData.Create(result);
        }

        protected virtual async Task<Object> GenerateOutputAsync()
        {
            PropertyObject po = await GetScreenAsync().ConfigureAwait(false);

            // Framework objects are reported as content and everything else as a screen. The
            // argument reads [12] Main for screen 12 named Main.
            String generationMsg = po.Type == ObjectType.Framework ? "MSG_GENERATE_CONTENT_ARG" : "MSG_GENERATE_SCREEN_ARG";
            CodeGenerationContext.ProgressReporter.ReportProgress(
                ProgressEventArgs.CreateFromParameters(generationMsg, new object[] { $"[{ScreenId}] {po.Name}" }));

            var screenOutput = new ScreenOutput
                               {
                                   Name = po.Name,
                                   Id = ScreenId
                               };

            ActionGenerator atctionGenerator = ScreenGeneratorFactory.CreateActionGenerator(screenOutput, CodeGenerationContext, ScreenUniqueId);

            // The first child of the screen object is the root container, so the screen must have
            // at least one child.
            PropertyOutput container = await ScreenGeneratorFactory.CreatePropertyObjectGenerator(po.Children[0],
                                                                                                  ServiceFactory, CodeGenerationContext,
                                                                                                  atctionGenerator, ScreenUniqueId)
                                                                   .GenerateAsync(screenOutput).ConfigureAwait(false);

            screenOutput.Container = container;
            // Actions gathered while the container was generated are set aside, and the list is
            // cleared before the script generator runs. They are appended again afterwards, which
            // puts any actions the script step adds ahead of them.
            var objectActions = screenOutput.Actions.ToList();
            screenOutput.Actions.Clear();

            // Screen 0 uses the global script block and also generates the master-screen bindings.
            // Every other screen uses its own unique id as its script id.
            if (ScreenId == 0)
            {
                await ScreenGeneratorFactory.CreateScriptGenerator(ServiceFactory, CodeGenerationContext, ScriptBlockHelper.GlobalScriptId).GenerateAsync(screenOutput).ConfigureAwait(false);
                await CodeGenerationContext.BindingGenerator.GenerateMasterScreenAsync(screenOutput).ConfigureAwait(false);
            }
            else
            {
                await ScreenGeneratorFactory.CreateScriptGenerator(ServiceFactory, CodeGenerationContext, ScreenUniqueId).GenerateAsync(screenOutput).ConfigureAwait(false);
            }

            screenOutput.Actions.AddRange(objectActions);
            AddSystemDataInScreenOutput(screenOutput);

            return screenOutput;
        }

        /// <summary>
        /// The aggregator also uses this to check for an existing file, so both must agree. Id 7
        /// gives Panel7 followed by Extension.
        /// </summary>
        internal static String GetScreenOutputFileName(Int32 screenId) => $"{Panel}{screenId}{Extension}";

        /// <summary>
        /// Empty hook, called last, after the object actions have been restored.
        /// </summary>
        protected virtual void AddSystemDataInScreenOutput(ScreenOutput screenOutput)
        {
        }
    }
}
