/*
 * Assembles the generators that a screen-design generation run executes and keeps the Screens and
 * Contents output folders in step with the current screen hierarchy. GetGeneratorsAsync creates
 * both output folders first and adds four fixed generators. It then loads the hierarchy once and
 * turns its screens, root-level master screens and content items into generators. Screen and
 * content generators are kept only when a relevant change is tracked or their panel file is
 * missing. Panel files whose numeric id is no longer in the hierarchy are deleted, so calling
 * GetGeneratorsAsync already changes the output folders before any generator runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.CodeGeneration
{
    internal class ScreenDesignCodeGeneratorAggregator : CodeGeneratorAggregatorBase
    {
        private readonly IScreenDesignService _screenDesignService;
        private readonly IPropertyObjectFactory _propertyObjectFactory;

        private const String Screens = "Screens";
        private const String Contents = "Contents";

        /// <summary>
        /// Both services are resolved once and shared by every generator built here; a missing
        /// service fails construction with an InvalidOperation exception instead of failing later
        /// during generation.
        /// </summary>
        internal ScreenDesignCodeGeneratorAggregator(IServiceFactory serviceFactory, CodeGenerationContext context) : base(serviceFactory, context)
        {
            _screenDesignService = serviceFactory.GetService<IScreenDesignService>()
                                      ?? throw InvalidOperation("ScreenService is not initialized");
            _propertyObjectFactory = serviceFactory.GetService<IPropertyObjectFactory>()
                                                     ?? throw InvalidOperation("PropertyObjectFactory is not initialized");
        }

        /// <summary>
        /// The returned list has a fixed order: the panel-zero, screen-list, system-keypad and
        /// resource generators, then the kept screen generators with the master-screens generator
        /// last, then the kept content generators.
        /// </summary>
        internal async Task<IList<IComponentCodeGenerator>> GetGeneratorsAsync(CancellationToken token)
        {
            (string screensOutputPath, string contentsOutputPath) = PrepareOutputPath(CodeGenerationContext.OutputPath);

            var allGenerators = new List<IComponentCodeGenerator> {
                                                                       new PanelZeroGenerator(ServiceFactory, CodeGenerationContext, screensOutputPath),
                                                                       new ScreenListGenerator(ServiceFactory, CodeGenerationContext),
                                                                       new SystemKeypadGenerator(ServiceFactory, CodeGenerationContext),
                                                                       new ResourceGenerator(ServiceFactory, CodeGenerationContext)
                                                                   };

            // The screen sequence is lazy and is only built when PrepareAndGetScreensAndContents
            // enumerates it.
            var (screenGenerators, contentGenerator)
                = await GetGeneratorsForScreensAndContentsAsync(screensOutputPath, contentsOutputPath, token).ConfigureAwait(false);

            var generators = PrepareAndGetScreensAndContents(screenGenerators, contentGenerator, screensOutputPath, contentsOutputPath);
            allGenerators.AddRange(generators);

            return allGenerators;
        }

        /// <summary>
        /// Every screen id from the hierarchy is recorded whether or not its generator is kept. A
        /// screen skipped as unchanged therefore keeps its existing panel file, and only ids
        /// missing from the hierarchy lose their files.
        /// </summary>
        private IEnumerable<IComponentCodeGenerator> PrepareAndGetScreensAndContents(IEnumerable<ComponentCodeGenerator> screenGenerators,
                                                                                     IEnumerable<ComponentCodeGenerator> contentGenerator,
                                                                                     string screensOutputPath, string contentsOutputPath)

        {
            var outData = new List<IComponentCodeGenerator>();
            var generatedScreenIds = new HashSet<Int32>();
            var generatedContentIds = new HashSet<Int32>();

            foreach (var generator in screenGenerators)
            {
                // A generator that is not a ScreenGenerator skips the change check and is always
                // kept.
                if (generator is ScreenGenerator screenGenerator)
                {
                    generatedScreenIds.Add(screenGenerator.ScreenId);

                    if (CanGenerateScreen(screensOutputPath, screenGenerator))
                    {
                        outData.Add(screenGenerator);
                    }
                }
                else
                {
                    outData.Add(generator);
                }
            }

            // The content sequence is null when the Contents folder has no children. Its id set
            // then stays empty, so every numbered non-zero panel file in the Contents folder is
            // deleted below.
            if (contentGenerator != null)
            {
                foreach (var cgs in contentGenerator.OfType<ScreenGenerator>())
                {
                    if (CanGenerateScreen(contentsOutputPath, cgs))
                    {
                        outData.Add(cgs);
                    }

                    generatedContentIds.Add(cgs.ScreenId);
                }
            }

            // Deletion runs only after both id sets are complete, so a file is removed only when
            // its id appears nowhere in the matching hierarchy.
            RemoveDeletedPanelFiles(screensOutputPath, generatedScreenIds);
            RemoveDeletedPanelFiles(contentsOutputPath, generatedContentIds);

            return outData;
        }

        /// <summary>
        /// For a file named Panel12 with any extension, removing the Panel prefix and taking the
        /// text before the first dot gives 12. That file is deleted unless 12 is in panelIds. Names
        /// that do not parse to a number, and id 0, are never deleted, and a missing folder means
        /// nothing is done.
        /// </summary>
        private static void RemoveDeletedPanelFiles(string outputPath, ICollection<int> panelIds)
        {
            if (!Directory.Exists(outputPath))
            {
                return;
            }

            var directoryInfo = new DirectoryInfo(outputPath);
            var files = directoryInfo.EnumerateFiles();

            // The listing is copied first, so the loop runs over a fixed snapshot while files are
            // being deleted.
            foreach (var file in files.ToList())
            {
                if (!file.Name.RemoveIfStartsWith("Panel", StringComparison.InvariantCultureIgnoreCase).Split('.')[0].TryParseToInt32(out var panelId) ||
                    panelId == 0 || panelIds.Contains(panelId))
                {
                    continue;
                }

                File.Delete(file.FullName);
            }
        }

        /// <summary>
        /// Content items become ScreenGenerator instances that write to the Contents folder. When
        /// the Contents folder has no children, null is returned instead of an empty sequence.
        /// </summary>
        private async Task<(IEnumerable<ComponentCodeGenerator> screenGenerators, IEnumerable<ComponentCodeGenerator> contentGenerator)>
            GetGeneratorsForScreensAndContentsAsync(string screensOutputPath, string contentsOutputPath, CancellationToken token)
        {
            var screenDesignHierarchyInfo = await _screenDesignService.GetScreenDesignHierarchyInfoAsync(token).ConfigureAwait(false);
            var screenGenerators = GetScreenGenerators(screenDesignHierarchyInfo, screensOutputPath);
            var viewChildren = screenDesignHierarchyInfo?.ContentsFolderInfo?.Children;

            // Content folders are walked recursively, and only ContentInfo leaves become
            // generators.
            IEnumerable<ScreenGenerator> contentsOutputCreators = viewChildren != null &&
                                                                  viewChildren.Count > 0
                                                                      ? viewChildren.EnumerateHierarchy(c => (c as ContentFolderInfo)?.Children)
                                                                                    .OfType<ContentInfo>()
                                                                                    .Select(x => new ScreenGenerator(x.UniqueId, x.Id, contentsOutputPath, ServiceFactory, CodeGenerationContext))
                                                                      : null;

            return (screenGenerators, contentsOutputCreators);
        }

        /// <summary>
        /// Lazily yields one ScreenGenerator for each ordinary screen anywhere under the Screens
        /// folder. If any were found, it then yields a single MasterScreensGenerator for all master
        /// screens whose parent has no parent.
        /// </summary>
        private IEnumerable<ComponentCodeGenerator> GetScreenGenerators(ScreenDesignHierarchyInfo screenHierarchy, string screensOutputPath)
        {
            var parentMasterScreenCollection = new List<ScreenObjectInfoBase>();

            foreach (var screen in screenHierarchy.ScreensFolderInfo.Children.EnumerateHierarchy(c => (c as ScreenFolderInfo)?.Children).OfType<ScreenInfo>())
            {
                if (screen.ObjectType == ObjectType.MasterScreen)
                {
                    if (screen.Parent?.Parent == null)
                    {
                        //Masters, where parents are root folders (like Graphicals, Navigation, Main), fall in the same screen-file
                        parentMasterScreenCollection.Add(screen);
                        continue;
                    }
                }

                // Master screens nested deeper, and any other object type, reach this point and
                // yield nothing.
                if (screen.ObjectType == ObjectType.Screen)
                {
                    yield return new ScreenGenerator(screen.UniqueId, screen.Id, screensOutputPath, ServiceFactory, CodeGenerationContext);
                }
            }

            if (parentMasterScreenCollection.Count > 0)
            {
                yield return new MasterScreensGenerator(parentMasterScreenCollection, screensOutputPath, _screenDesignService, _propertyObjectFactory,
                                                        ServiceFactory, CodeGenerationContext);
            }
        }

        /// <summary>
        /// Any tracked change to the window screen, an added or deleted event, or an updated
        /// show-at-start action makes every screen regenerate. Otherwise a screen regenerates only
        /// when it changed itself or its output file is missing.
        /// </summary>
        private Boolean CanGenerateScreen(String outputPath, ScreenGenerator screenGenerator)
        {
            // System-script runs check script changes and every other run checks property changes,
            // and all checks below use that one category.
            var isSystemScripts = CodeGenerationContext.GenerationType == GenerationType.SystemScripts;
            var changeType = isSystemScripts ? ChangeTrackingType.ScreenScriptChanges : ChangeTrackingType.ScreenPropertyChanges;

            if (CodeGenerationContext.ChangeTracker.IsObjectTypeChanged(ObjectType.WindowScreen, CodeGenerationContext.StoreInfo, changeType))
            {
                return true;
            }

            if (CodeGenerationContext.ChangeTracker.IsObjectTypeChanged(ObjectType.Event, ChangeType.Added, CodeGenerationContext.StoreInfo, changeType))
            {
                return true;
            }

            if (CodeGenerationContext.ChangeTracker.IsObjectTypeChanged(ObjectType.Event, ChangeType.Deleted, CodeGenerationContext.StoreInfo, changeType))
            {
                return true;
            }

            if (CodeGenerationContext.ChangeTracker.IsObjectTypeChanged(ObjectType.ActionShowAtStart, ChangeType.Updated, CodeGenerationContext.StoreInfo, changeType))
            {
                return true;
            }

            if (CodeGenerationContext.ChangeTracker.IsScreenChanged(screenGenerator.ScreenUniqueId, CodeGenerationContext.StoreInfo, changeType))
            {
                return true;
            }

            // The same GetScreenOutputFileName helper names the written file, so this existence
            // check matches what the generator writes.
            return !File.Exists(Path.Combine(outputPath, ScreenGeneratorBase.GetScreenOutputFileName(screenGenerator.ScreenId)));
        }

        /// <summary>
        /// Path.Combine adds the application folder, and the interpolation then appends /Screens
        /// and /Contents with a forward slash on every platform. Both folders are created before
        /// any generator is built.
        /// </summary>
        private static (String screensOutputPath, String contentsOutputPath) PrepareOutputPath(String outputPath)
        {
            var applicationPath = Path.Combine(outputPath, "application");
            var screensOutputPath = FormattableString.Invariant($"{applicationPath}/{Screens}");
            var contentsOutputPath = FormattableString.Invariant($"{applicationPath}/{Contents}");
            CreateOutputDirectories(new[] { screensOutputPath, contentsOutputPath });

            return (screensOutputPath, contentsOutputPath);
        }

        private static void CreateOutputDirectories(IEnumerable<String> screenOutPaths)
        {
            foreach (var screeOutPath in screenOutPaths)
            {
                if (!Directory.Exists(screeOutPath))
                {
                    Directory.CreateDirectory(screeOutPath);
                }
            }
        }
    }
}
