/*
 * Exports recipes as several CSV files through MultiCsvExporterBase. The constructor takes the
 * recipe and variable services, and EnumerateData passes them, together with the base's
 * ProgressReporter, to RecipeExportDataGenerator, whose RawData stream becomes the data to export.
 */
using System.Collections.Generic;
using System.Threading;
using Bellero.Shared;
using Domain.Core.ImportExport;
using Domain.Core.RecipeManagement;
using Domain.Core.VariableManagement;

namespace Domain.Core.RecipeManagement
{
    internal partial class RecipeMultiExporter : MultiCsvExporterBase
    {
        private readonly IRecipeService _recipeService;
        private readonly IVariableService _variableService;

        public RecipeMultiExporter(IRecipeService recipeService, IVariableService variableService)
        {
            IncludeSeparatorKeyword = false;

            // Null services fail here at construction rather than later during enumeration.
            _recipeService = recipeService ?? throw Exceptions.ArgumentNull(nameof(recipeService));
            _variableService = variableService ?? throw Exceptions.ArgumentNull(nameof(variableService));
        }

        protected override string FileVersion { get; set; } = "2.0";

        protected override IAsyncEnumerable<RawData> EnumerateData(ExportParams exportParams, CancellationToken cancellationToken)
        {
            return RecipeExportDataGenerator.EnumerateData(exportParams, _recipeService, ProgressReporter, _variableService, cancellationToken);
        }

    }
}
