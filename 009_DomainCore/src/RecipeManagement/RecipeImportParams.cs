/*
 * Carries the settings for one recipe import: the file, file type, store and progress reporter
 * passed on to ImportParams, plus the chosen import operation option and the Guid of the target it
 * acts on.
 */
using System;
using Domain.Core.Common;
using Domain.Core.ImportExport;

namespace Domain.Core.RecipeManagement
{
    public class RecipeImportParams : ImportParams
    {
        public RecipeImportParams(
            string filePath,
            ImportFileType fileType,
            RecipeImportOperationOption recipeImportOperationOption,
            Guid targetId,
            StoreInfo storeInfo,
            ProgressReporter progressReporter)
            : base(filePath, fileType, storeInfo, progressReporter)
        {
            RecipeImportOperationOption = recipeImportOperationOption;
            TargetId = targetId;
        }

        public RecipeImportOperationOption RecipeImportOperationOption { get; }
        public Guid TargetId { get; }
    }
}
