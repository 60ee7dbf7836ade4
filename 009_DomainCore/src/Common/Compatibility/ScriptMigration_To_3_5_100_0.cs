/*
 * After the project has loaded, and only when ScriptModeConfiguration reports text script mode,
 * finds script sections flagged with an error whose text calls importRecipe with the All option,
 * and passes them to the legacy text-script converter. PerformMigrationAsync, which runs before
 * load, does nothing. Screen and content ids are gathered by walking the screen design hierarchy,
 * and the global script id is appended. Each id's sections are then scanned, and the matching
 * positions are grouped per id in a TextScriptToBlockConversionInfo that is converted in one call.
 */
using Domain.Core.ScreenDesign;
using Domain.Core.Scripting;

namespace Domain.Core.Common.Compatibility;

internal class ScriptMigration_To_3_5_100_0 : IMigrationItem, IAfterLoadMigrationItem
{
    private readonly IMigrationDependency _migrationDependency;
    private readonly ILegacyTextScriptCodeMigrator _legacyTextScriptCodeMigrator;
    private readonly IScreenDesignService _screenDesignService;
    private readonly IServiceFactory _serviceFactory;
    /// <summary>
    /// Matched as a plain substring, so the call must appear with exactly this spelling and spacing
    /// to be picked up.
    /// </summary>
    private const string ImportRecipeScript = "importRecipe($Enums.RecipeExportImport.All)";

    public ScriptMigration_To_3_5_100_0(IMigrationDependency migrationDependency)
    {
        _migrationDependency = migrationDependency ?? throw new ArgumentNullException(nameof(migrationDependency));
        _legacyTextScriptCodeMigrator = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<ILegacyTextScriptCodeMigrator>();
        _screenDesignService = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IScreenDesignService>();
        _serviceFactory = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IServiceFactory>();
    }

    public Task PerformMigrationAsync()
    {
        return Task.CompletedTask;
    }

    public ObjectType ObjectType => ObjectType.Block;

    public async Task PerformAfterLoadMigrationAsync()
    {
        if (ScriptModeConfiguration.IsTextScriptMode)
        {
            var storeInfo = _migrationDependency.ServiceDependencies.ProjectStoreInfo;
            var screenIds = await GetAllScreenIdsAsync().ConfigureAwait(false);
            var textScriptConversionInfo = new TextScriptToBlockConversionInfo();
            foreach (var screenId in screenIds)
            {
                var scriptService = _serviceFactory.GetService<IScriptService>(storeInfo, screenId);
                var scriptSections = await scriptService.GetSectionsAsync().ConfigureAwait(false);

                var sectionsToUpdate = GetSectionIdsToUpdate(scriptSections);
                // Empty lists are never added, so screens without a matching section stay out of
                // the conversion info.
                if (sectionsToUpdate.Count != 0)
                {
                    textScriptConversionInfo.AddRange(screenId, sectionsToUpdate);
                }
            }

            // If no screen produced a match, the converter is not called at all.
            if (textScriptConversionInfo.Count > 0)
            {
                await _legacyTextScriptCodeMigrator.ConvertTextScriptCodeToBlock(textScriptConversionInfo, storeInfo).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Returns zero-based positions in enumeration order, not section identifiers, because the
    /// counter advances for every section, matched or not. Example: sections with no error, with an
    /// error and importRecipe text, and with an error but no such text yield 1. The property
    /// pattern also skips sections whose ExtraInfo is null.
    /// </summary>
    private static List<int> GetSectionIdsToUpdate(IScriptSectionCollection scriptSections)
    {
        var sectionIndex = 0;
        var sectionIdsToUpdate = new List<int>();
        foreach (var scriptSection in scriptSections)
        {
            var scriptExtraInfo = scriptSection.ExtraInfo;
            if (scriptExtraInfo is { HasError: true, TextScript: not null } &&
                scriptSection.ExtraInfo.TextScript.Contains(ImportRecipeScript))
            {
                sectionIdsToUpdate.Add(sectionIndex);
            }
            sectionIndex++;
        }
        return sectionIdsToUpdate;
    }

    /// <summary>
    /// The result lists all screens depth first, then all contents, then the global script id, so
    /// the global script is scanned last.
    /// </summary>
    private async Task<IList<Guid>> GetAllScreenIdsAsync(CancellationToken cancellationToken = default)
    {
        var screenDesignHierarchyInfo = await _screenDesignService.GetScreenDesignHierarchyInfoAsync(cancellationToken).ConfigureAwait(false);
        var screenIds = new List<Guid>();
        GetScreenOrContentIds(screenDesignHierarchyInfo.ScreensFolderInfo.Children, screenIds);
        GetScreenOrContentIds(screenDesignHierarchyInfo.ContentsFolderInfo.Children, screenIds);
        screenIds.Add(ScriptBlockHelper.GlobalScriptId);

        return screenIds;
    }

    private static void GetScreenOrContentIds(IEnumerable<UniqueObjectInfoBase> screens, IList<Guid> screenIds)
    {
        // Folder entries are recursed into, and only ScreenInfo and ContentInfo entries add ids;
        // entries of any other type are skipped.
        foreach (var screen in screens)
        {
            if (screen is ScreenFolderInfo folderInfo)
            {
                GetScreenOrContentIds(folderInfo.Children, screenIds);
            }

            if (screen is ContentFolderInfo contentFolderInfo)
            {
                GetScreenOrContentIds(contentFolderInfo.Children, screenIds);
            }

            if (screen is ScreenInfo screenInfo)
            {
                screenIds.Add(screenInfo.UniqueId);
            }

            if (screen is ContentInfo contentInfo)
            {
                screenIds.Add(contentInfo.UniqueId);
            }
        }
    }
}
