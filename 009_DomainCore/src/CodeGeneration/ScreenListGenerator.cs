/*
 * Writes ScreenList.lua, a navigation table with one entry for every screen and folder under the
 * screen root except master screens. Each entry pairs a Screen key with a Lua expression that
 * creates that screen's content at a given level path. GenerateOutput walks the hierarchy
 * recursively, and GenerateLuaDataAsync puts a require line for ScreenContentCreator ahead of the
 * table. GenerateAsync reports progress, creates the application folder when needed and writes the
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.ScreenDesign;

namespace Domain.Core.CodeGeneration
{
    internal class ScreenListGenerator : LuaCodeGenerator
    {
        private const String ScreenListFileName = "ScreenList.lua";

        private const String ScreenContentCreatorTemplate =
            "local ScreenContentCreator = require 'core/Screens/ScreenContentCreator'";

        /// <summary>
        /// FrameName follows every level segment, so the root level is 0.F1 and each folder adds
        /// its id and another F1.
        /// </summary>
        private const String FrameName = "F1";
        private const String ScreenContentCreator = "ScreenContentCreator";
        private const String Screen0 = "Screen0";
        private const String Screen = "Screen";

        private readonly IScreenDesignService _screenDesignService;

        public ScreenListGenerator(IServiceFactory serviceFactory, CodeGenerationContext context)
            : base(serviceFactory, context)
        {
            _screenDesignService = ServiceFactory.GetService<IScreenDesignService>();
            if (_screenDesignService == null)
            {
                throw Exceptions.InvalidOperation("ScreenDesignService not Initialized");
            }
        }

        protected override async Task<LuaData> GenerateLuaDataAsync()
        {
            var result = GenerateOutput();
            var template = new LuaString(ScreenContentCreatorTemplate, wrapInQuotes: false);
            // The work is synchronous, and Task.FromResult only satisfies the async signature. The
            // template is left unquoted so it stays a Lua statement.
            return await Task.FromResult(LuaData.CreateMultiData(template, result).ExcludeReturnStatement()).ConfigureAwait(false);
        }

        private Object GenerateOutput()
        {
            // Entries are grouped by depth and emitted with depth 0 first. All top-level entries
            // therefore come before any nested ones, following the fixed Screen0 entry.
            var map = GenerateScreensList(_screenDesignService
                                         .GetRootChildren(NavigationRootFolderType.Screen)
                                         .OfType<ScreenObjectInfoBase>(), $"0.{FrameName}", 0);

            var output = new ScreenListOutput();
            foreach (var item in map.OrderBy(x => x.Key))
            {
                output.ScreenList.AddRange(item.Value);
            }

            return output;
        }

        /// <summary>
        /// Siblings are visited in ascending Order, and a folder gets its own entry before its
        /// children are added at depth + 1. For folder 5 at level 0.F1, its children get level
        /// 0.F1.5.F1.
        /// </summary>
        private static MultiValueDictionary<Int32, KeyValuePair<String, Object>> GenerateScreensList(IEnumerable<ScreenObjectInfoBase> screensInfo, String level, Int32 depth)
        {
            var result = new MultiValueDictionary<Int32, KeyValuePair<String, Object>>();
            foreach (var screenInfo in screensInfo.OrderBy(x => x.Order))
            {
                if (screenInfo.ObjectType == ObjectType.MasterScreen)
                {
                    continue;
                }

                result.Add(depth, Pair(GetScreenKey(screenInfo.Id), new ScreenListItemValueOutput(screenInfo.Name, screenInfo.Id, level)));

                if (screenInfo is ScreenFolderInfo folder)
                {
                    foreach (var childResult in GenerateScreensList(folder.Children, $"{level}.{folder.Id}.{FrameName}", depth + 1))
                    {
                        result.AddRange(childResult.Key, childResult.Value);
                    }
                }
            }

            return result;
        }

        private static KeyValuePair<String, Object> Pair(String name, Object value) => new KeyValuePair<String, Object>(name, value);

        private static String GetScreenKey(Int32 id) => $"{Screen}{id}";

        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            CodeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_NAVIGATION_INFO"));

            // The file sits directly in the application folder, next to the Screens and Contents
            // folders.
            var file = Path.Combine(CodeGenerationContext.OutputPath, "application", ScreenListFileName);
            if (String.IsNullOrEmpty(file))
            {
                return null;
            }

            var directoryName = Path.GetDirectoryName(file);
            if (!Directory.Exists(directoryName) && !String.IsNullOrEmpty(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            await GenerateAsyncInternal(file).ConfigureAwait(false);
            return GenerationOutput.Success;
        }

        #region outputTypes

        /// <summary>
        /// The list always starts with Screen0, with id 0 and an empty level, before any entry from
        /// the hierarchy.
        /// </summary>
        private sealed class ScreenListOutput
        {
            public ScreenListOutput()
            {
                ScreenList = new List<KeyValuePair<String, Object>>
                             {
                                 Pair(GetScreenKey(0), new ScreenListItemValueOutput(Screen0, 0, String.Empty))
                             };
            }

            public List<KeyValuePair<String, Object>> ScreenList { get; }
        }

        /// <summary>
        /// ScreenContent is raw Lua and not a string literal. Name Main, id 3 and level 0.F1 give
        /// ScreenContentCreator("0.F1", 3), with the level quoted and the id left as a number.
        /// </summary>
        internal class ScreenListItemValueOutput
        {
            public ScreenListItemValueOutput(String name, Int32 id, String level)
            {
                Name = name;
                ScreenContent = new LuaString($"{ScreenContentCreator}(\"{level}\", {id})", false);
            }

            public string Name { get; }
            public LuaString ScreenContent { get; }
        }

        #endregion outputTypes
    }
}
