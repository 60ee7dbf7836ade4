/*
 * Converts a legacy project settings file into a ProjectSettings model and writes it to a
 * destination file. A conventional schema converter handles the generic mapping. CreateModelAsync
 * first marks the property bag as a Project/ProjectSettings object and lets the base class build
 * the model. It then copies values the base class does not map: the unique id, presentation colour
 * set and theme, password dialog flags, and script entries. Last, it pushes the theme and colour
 * set into the application's services and gives the model a default name when it has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.Common.Compatibility;

internal class ProjectSettingMigrator : FileToFileMigratorBase<ProjectSettings>
{
    public ProjectSettingMigrator(string srcFilePath, string destinationFilePath,
        MigrationContext migrationContext) : base(srcFilePath, destinationFilePath, migrationContext,
        new ConventionalModelSchemaConverter(migrationContext))
    {
    }
        
    protected override async Task<(ProjectSettings, LegacyId)> CreateModelAsync(IDictionary<string, object> properties)
    {
        // The type and subtype are written into the dictionary before the base call, which
        // receives that same dictionary.
        properties[Constants.Type] = ObjectType.Project.ToString();
        properties[Constants.SubType] = nameof(ProjectSettings);
        var (model, id) = await base.CreateModelAsync(properties).ConfigureAwait(false);
        // The unique id is replaced only when a "Guid" entry exists and parses; otherwise the
        // model keeps the id the base call assigned.
        if (properties.TryGetValue("Guid", out string guid) && Guid.TryParse(guid, out var uniqueId))
        {
            model.UniqueId = uniqueId;
        }

        if (properties.TryGetValue("Presentation", out List<object> presentations))
        {
            // Entries that are not dictionaries are skipped. When several entries carry ColorSet
            // or Theme, the last one wins.
            foreach (var presentation in presentations.OfType<Dictionary<string, object>>())
            {
                if (presentation.TryGetValue("ColorSet", out Dictionary<string, object> colorSet))
                {
                    model.ColorSet = Convert.ToInt32(colorSet[Constants.Id], CultureInfo.InvariantCulture);
                }

                if (presentation.TryGetValue("Theme", out Dictionary<string, object> theme))
                {
                    model.Theme = theme[Constants.Name].ToString();
                }
            }
        }

        if (properties.TryGetValue("ProjectSettings", out Dictionary<string, object> value))
        {
            // These four keys are read with the dictionary indexer, so a ProjectSettings section
            // that lacks any of them throws KeyNotFoundException.
            model.ShowMissingPasswordDialogOnSave = Convert.ToBoolean(value["CanShowOnSave"], CultureInfo.InvariantCulture);
            model.ShowMissingPasswordDialogOnDownload = Convert.ToBoolean(value["CanShowOnDownload"], CultureInfo.InvariantCulture);
            // The two password switches are set by property name through SetValue instead of by
            // direct assignment.
            model.SetValue(nameof(ProjectSettings.EnablePassword), Convert.ToBoolean(value["Enable"], CultureInfo.InvariantCulture));
            model.SetValue(nameof(ProjectSettings.EnableComplexPassword), Convert.ToBoolean(value["ComplexPasswordEnable"], CultureInfo.InvariantCulture));
                
            if (value.TryGetValue("Scripts", out var scripts) && scripts is IDictionary<string, object> scriptsDictionary)
            {
                SetScriptProperties(model, scriptsDictionary);
            }
        }
            
        // This side effect changes the current theme and the selected colour set in shared
        // services, not only the model.
        ApplySettings(model);
        
        if (string.IsNullOrEmpty(model.Name))
        {
            model.Name = "Settings";
        }

        return (model, id);
    }

    private void ApplySettings(ProjectSettings settings)
    {
        // Both services must be resolvable from the migration context's provider, because their
        // results are used without a null check.
        var themeService= MigrationContext.ServiceDependencies.ServiceProvider.GetService<IThemeService>();
        var colorSetService= MigrationContext.ServiceDependencies.ServiceProvider.GetService<IColorSetService>();
        themeService.CurrentTheme = settings.Theme;
        colorSetService.SelectedColorSetNumber = settings.ColorSet;
    }

    protected override MigratedItem CreateMigratedItem(ProjectSettings model)
    {
        return new ProjectSettingsMigratedItem(model);
    }

    private static void SetScriptProperties(PropertyObject model, IDictionary<string, object> value)
    {
        foreach (var property in value)
        {
            // Each script entry becomes a dotted property path, e.g. key "OnLoad" sets
            // "Scripts.OnLoad".
            model.SetValue($"{nameof(ProjectSettings.Scripts)}.{property.Key}", property.Value);
        }
    }

    protected override ObjectType GetObjectType()
    {
        return ObjectType.Project;
    }

    protected override LegacyId GetLegacyId(IDictionary<string, object> properties)
    {
        // The properties are ignored: the project settings always map to LegacyId(1), one settings
        // object per project.
        return new LegacyId(1);
    }
}
