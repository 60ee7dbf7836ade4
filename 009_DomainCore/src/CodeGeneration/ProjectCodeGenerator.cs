/*
 * Generates a project's output by validating the stored project, building a shared code-generation
 * context, running every component code generator and then compiling and trimming the produced Lua
 * files. GenerateAsync drives the whole run: validation stops it early, and the context is created
 * only after validation passes. The context is then handed to a target-preparation step and to
 * generators obtained from the factory. Variable generators run first, then the other component
 * generators, followed by Lua compilation, optional deletion of the Lua sources and a size check
 * against the target. Progress is reported as a running count over all generators plus two extra
 * steps.
 */
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.SimulationManagement;
using Domain.Core.ValidationSystem;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
  internal class ProjectCodeGenerator : ICodeGenerator
  {
    /// <summary>
    /// Folder name joined under the application data path to form
    /// CodeGenerationContext.TemplatePath.
    /// </summary>
    private const string CodeGenTemplates = "CodeGenTemplates";

    private readonly IProjectTargetGenerator _projectTargetGenerator;

    private readonly IDataChangeTracker _changeTracker;

    private readonly ITargetLimits _targetLimits;

    private readonly IComponentCodeGeneratorFactory _componentCodeGeneratorFactory;

    protected IAppEnvService AppEnvService { get; }

    protected IDomainServiceProvider DomainServiceProvider { get; }

    public ProjectCodeGenerator(IAppEnvService appEnvService,
                                IComponentCodeGeneratorFactory componentCodeGeneratorFactory,
                                IDomainServiceProvider domainServiceProvider,
                                ITargetLimits targetLimits,
                                IProjectTargetGenerator projectTargetGenerator,
                                IDataChangeTracker changeTracker)
    {
      AppEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));

      DomainServiceProvider = domainServiceProvider ?? throw new ArgumentNullException(nameof(domainServiceProvider));

      _targetLimits = targetLimits ?? throw new ArgumentNullException(nameof(targetLimits));

      _projectTargetGenerator = projectTargetGenerator ?? throw new ArgumentNullException(nameof(projectTargetGenerator));

      _changeTracker = changeTracker;

      _componentCodeGeneratorFactory =
          componentCodeGeneratorFactory ?? throw new ArgumentNullException(nameof(componentCodeGeneratorFactory));
    }

    /// <summary>
    /// Returns a failure with an empty message when validation finds errors. Returns a failure with
    /// a size message key when the output exceeds the target limit, and success otherwise.
    /// </summary>
    public async Task<GenerationResult> GenerateAsync(GenerationType generationType,
                                                      StoreInfo storeInfo,
                                                      string outputRootDirectory,
                                                      ProgressReporter progressReporter,
                                                      CancellationToken cancellationToken = default)
    {
      progressReporter.ReportProgress(ProgressEventArgs.CreateIndeterminate("MSG_VALIDATING"));

      var validationContextFactory = DomainServiceProvider.GetService<IValidationContextFactory>();
      // The shared validation context stays alive until the method returns, because its caches are
      // handed to the generation context below.
      using var sharedContext = validationContextFactory.CreateShared(storeInfo);

      // Only Error-level findings stop generation; warnings and other levels let it continue.
      if (!await ValidateProject(storeInfo, cancellationToken).ConfigureAwait(false))
      {
        return GenerationResult.Failure(string.Empty);
      }

      var codeGenerationContext =
          new CodeGenerationContext
          {
            StoreInfo = storeInfo,
            OutputPath = outputRootDirectory,
            SourceRootPath = AppEnvService.ProjectTempPath,
            PropertyValueCache = sharedContext.Current.Cache,
            VariableTypeCache = sharedContext.Current.VariableTypeCache,
            TemplatePath = Path.Combine(AppEnvService.BelleRoDataPath, CodeGenTemplates),
            GenerationType = generationType,
            ChangeTracker = _changeTracker,
            ProgressReporter = progressReporter
          };

      // Path.GetFileName returns an empty string for a path ending in a separator, so an output
      // path like "...\Simulation\" does not take this branch.
      if (Path.GetFileName(outputRootDirectory).Equals("Simulation", StringComparison.OrdinalIgnoreCase))
      {
        await DeleteDataFolder(Path.Combine(outputRootDirectory, "data")).ConfigureAwait(false);
      }

      // Target, recipe, alarm, credential, driver, language, logging, screen and accessory
      // generators, fetched separately from the variable generators so those can run first.
      var generators = await GetComponentGenerators(codeGenerationContext, cancellationToken).ConfigureAwait(false);

      var variableGenerators = await _componentCodeGeneratorFactory
                                 .GetCodeGeneratorsAsync(ObjectType.Variable,
                                                         codeGenerationContext,
                                                         cancellationToken)
                                 .ConfigureAwait(false);

      // The two extra steps are the initial report below and the final report after compilation
      // and the size check. Example: 3 component and 2 variable generators give a total of 7. The
      // first report is 1/7, the variables report 2 and 3, the components report 4 to 6, and the
      // end reports 7/7.
      var allGeneratorsCount = generators.Count + variableGenerators.Count + 2;
      var currentProgress = 0;
      progressReporter.ReportProgress(++currentProgress, allGeneratorsCount);

      // Target data is prepared before any generator runs.
      await _projectTargetGenerator.PrepareProjectTargetDataAsync(codeGenerationContext, cancellationToken)
                                   .ConfigureAwait(false);
      // currentProgress is passed by value, so the caller advances its own copy by the variable
      // generator count afterwards.
      await GenerateAllAsync(variableGenerators, currentProgress, allGeneratorsCount, progressReporter, cancellationToken)
          .ConfigureAwait(false);
      currentProgress += variableGenerators.Count;

      await GenerateAllAsync(generators, currentProgress, allGeneratorsCount, progressReporter, cancellationToken)
          .ConfigureAwait(false);

      // Compilation reads FilesToCompile after all generators have run, so every generator has
      // finished adding to it by this point.
      CompileFiles(codeGenerationContext);
      // Runs after compilation so the compiler still sees the Lua sources.
      DeleteLuaFiles(codeGenerationContext.FilesToCompile);
      // Runs after compilation and source deletion, so it checks the output folder in its final
      // state.
      var isLimitCheckSuccessful = _targetLimits.IsGeneratedFileSizeWithinTargetLimit(codeGenerationContext.OutputPath);
      progressReporter.ReportProgress(allGeneratorsCount, allGeneratorsCount);

      return isLimitCheckSuccessful ? GenerationResult.Success() : GenerationResult.Failure("THE_DATA_SIZE_EXCEEDS_TARGET_SPACE_23920");
    }

    /// <summary>
    /// The sources are kept only when the KeepLuaFiles setting parses as true. A missing or
    /// unparsable setting deletes them. File.Delete does not throw for a file that does not exist.
    /// </summary>
    private static void DeleteLuaFiles(IEnumerable<string> files)
    {
      if (PrimitiveValueConverter.TryConvert(GetConfigValue("KeepLuaFiles"), out bool keepLuaFiles)
          && keepLuaFiles)
      {
        return;
      }

      foreach (var file in files)
      {
        File.Delete(file);
      }
    }

    /// <summary>
    /// An empty file list skips the compiler entirely. Any LuaTargetPlatform value other than X86
    /// or X64 (compared case-insensitively) falls back to X86, and so does a missing value, since
    /// string.Equals with null returns false.
    /// </summary>
    private void CompileFiles(CodeGenerationContext codeGenerationContext)
    {
      if (codeGenerationContext.FilesToCompile.Count == 0)
      {
        return;
      }

      var compilationTarget = GetConfigValue("LuaTargetPlatform");
      if (!Platforms.X86.Equals(compilationTarget, StringComparison.OrdinalIgnoreCase)
          && !Platforms.X64.Equals(compilationTarget, StringComparison.OrdinalIgnoreCase))
      {
        compilationTarget = Platforms.X86;
      }

      var compilerService = DomainServiceProvider.GetService<ILuaCompilerService>();
      var compilationOptions = new CompilationOptions(compilationTarget, codeGenerationContext.OutputPath);
      compilerService.Compile(codeGenerationContext.FilesToCompile, compilationOptions);
    }

    /// <summary>
    /// Reads appSettings from the application configuration; ConfigurationManager.AppSettings
    /// returns null for a missing key.
    /// </summary>
    private static string GetConfigValue(string key)
    {
      return ConfigurationManager.AppSettings[key];
    }

    /// <summary>
    /// Makes up to three attempts, one second apart, to delete the folder and its contents
    /// recursively. A missing folder counts as success. The IOException from the third failure is
    /// rethrown, and other exception types propagate on the first failure.
    /// </summary>
    private static async Task DeleteDataFolder(string dataFolder)
    {
      var retryCount = 0;
      while (true)
      {
        try
        {
          if (Directory.Exists(dataFolder))
          {
            Directory.Delete(dataFolder, true);
          }
          break;
        }
        catch (IOException)
        {
          ++retryCount;
          if (retryCount == 3)
          {
            throw;
          }

          await Task.Delay(1000).ConfigureAwait(false);
        }
      }
    }

    /// <summary>
    /// Each generator reports progress just before it starts, not when it finishes.
    /// Interlocked.Increment keeps the shared counter consistent if the lambdas run concurrently,
    /// so each report gets its own number from currentProgress + 1 upward.
    /// </summary>
    private static async Task GenerateAllAsync(IList<IComponentCodeGenerator> generators,
                                               int currentProgress,
                                               int totalCount,
                                               ProgressReporter progressReporter,
                                               CancellationToken cancellationToken)
    {
      await generators.ParallelForEachAsync(async x =>
                      {
                        progressReporter.ReportProgress(Interlocked.Increment(ref currentProgress), totalCount);
                        await x.GenerateAsync(cancellationToken).ConfigureAwait(false);
                      })
                      .ConfigureAwait(false);
    }

    /// <summary>
    /// Concatenates the factory results for each non-variable object type in a fixed order.
    /// </summary>
    private async Task<IList<IComponentCodeGenerator>> GetComponentGenerators(CodeGenerationContext codeGenerationContext, CancellationToken cancellationToken)
    {
      var generators = new List<IComponentCodeGenerator>();
      generators.AddRange(await _componentCodeGeneratorFactory.GetCodeGeneratorsAsync(ObjectType.Target,
                                                                                    codeGenerationContext,
                                                                                    cancellationToken)
                                                              .ConfigureAwait(false));

      generators.AddRange(await _componentCodeGeneratorFactory.GetCodeGeneratorsAsync(ObjectType.Recipe,
                                                                                    codeGenerationContext,
                                                                                    cancellationToken)
                                                              .ConfigureAwait(false));

      generators.AddRange(await _componentCodeGeneratorFactory.GetCodeGeneratorsAsync(ObjectType.Alarm,
                                                                                    codeGenerationContext,
                                                                                    cancellationToken)
                                                              .ConfigureAwait(false));
      generators.AddRange(await _componentCodeGeneratorFactory.GetCodeGeneratorsAsync(ObjectType.UserCredentials,
                                                                                    codeGenerationContext,
                                                                                    cancellationToken)
                                                              .ConfigureAwait(false));
      generators.AddRange(await _componentCodeGeneratorFactory.GetCodeGeneratorsAsync(ObjectType.Driver,
                                                                                    codeGenerationContext,
                                                                                    cancellationToken)
                                                              .ConfigureAwait(false));
      generators.AddRange(await _componentCodeGeneratorFactory.GetCodeGeneratorsAsync(ObjectType.LanguageTable,
                                                                                    codeGenerationContext,
                                                                                    cancellationToken)
                                                              .ConfigureAwait(false));
      generators.AddRange(await _componentCodeGeneratorFactory.GetCodeGeneratorsAsync(ObjectType.DataLogging,
                                                                                    codeGenerationContext,
                                                                                    cancellationToken)
                                                              .ConfigureAwait(false));
      generators.AddRange(await _componentCodeGeneratorFactory.GetCodeGeneratorsAsync(ObjectType.ScreenDesign,
                                                                                    codeGenerationContext,
                                                                                    cancellationToken)
                                                              .ConfigureAwait(false));
      generators.AddRange(await _componentCodeGeneratorFactory.GetCodeGeneratorsAsync(ObjectType.Accessory,
                                                                                    codeGenerationContext,
                                                                                    cancellationToken)
                                                              .ConfigureAwait(false));

      return generators;
    }

    /// <summary>
    /// Runs the non-inline validation pass to completion before reading the error counts, so the
    /// counts reflect that pass. Returns true when the counts have no Error entry or the Error
    /// count is zero.
    /// </summary>
    private async Task<bool> ValidateProject(StoreInfo storeInfo, CancellationToken cancellation = default)
    {
      var validationServiceFactory = DomainServiceProvider.GetService<IValidationServiceFactory>();
      var validationService = validationServiceFactory.CreateValidationService(storeInfo);
      var validationResults = validationService.PerformNonInlineValidationAsync(cancellation);
      await validationResults.ConfigureAwait(false);
      var validationDataService = DomainServiceProvider.GetService<IValidationDataProviderService>();
      var errorInformation = await validationDataService.GetCountsByErrorTypeAsync(cancellation).ConfigureAwait(false);

      return !(errorInformation.TryGetValue(ErrorLevel.Error, out var errorCount) && errorCount > 0);
    }
  }
}
