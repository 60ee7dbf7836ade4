/*
 * Exports recipe data as CSV by plugging into CsvExporterBase. The constructor stores the recipe
 * and variable services. EnumerateData passes them, with the base class's progress reporter, to
 * RecipeExportDataGenerator, which produces the rows asynchronously.
 */
using System.Collections.Generic;
using System.Threading;
using Bellero.Shared;
using Domain.Core.ImportExport;
using Domain.Core.VariableManagement;

namespace Domain.Core.RecipeManagement;

internal partial class RecipeExporter : CsvExporterBase
{
    private readonly IRecipeService _recipeService;
    private readonly IVariableService _variableService;

    protected override string FileVersion { get; set; } = "2.0";

    internal RecipeExporter(IRecipeService recipeService, IVariableService variableService)
    {
        // A null service throws at construction rather than failing later during enumeration.
        _recipeService = recipeService ?? throw Exceptions.ArgumentNull(nameof(recipeService));
        _variableService = variableService ?? throw Exceptions.ArgumentNull(nameof(variableService));
        IncludeSeparatorKeyword = false;
    }

    protected override IAsyncEnumerable<RawData> EnumerateData(ExportParams exportParams, CancellationToken cancellationToken)
    {
        // The export parameters and cancellation token are passed on unchanged.
        return RecipeExportDataGenerator.EnumerateData(exportParams, _recipeService, ProgressReporter, _variableService, cancellationToken);
    }
}
