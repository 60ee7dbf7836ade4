/*
 * Writes RecipeControls.lua from the recipe settings. GenerateAsync reports progress, prepares the
 * output file path and hands off to GenerateAsyncInternal. GenerateLuaDataAsync builds the data
 * from the first RecipeControl item, and the result holds one control entry, the export settings
 * and an Enable flag. Enable depends on whether any RecipeFamily exists. Property values that are
 * bindings are reduced to their fallback value, and every numeric field must convert to int, or
 * generation throws.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.RecipeManagement;

namespace Domain.Core.CodeGeneration
{
    internal class RecipeLuaCodeGenerator : LuaCodeGenerator
    {
        private const string RecipeControlLuaFileName = "RecipeControls.lua";

        public RecipeLuaCodeGenerator(IServiceFactory serviceFactory, CodeGenerationContext context) : base(serviceFactory, context)
        {

        }

        /// <summary>
        /// Uses the same status key as the recipe database generator; it returns Success whenever
        /// no exception escapes.
        /// </summary>
        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            
            CodeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_RECIPES"));
            var output = CreateDirectoryAndGetOutputFilePath(RecipeControlLuaFileName);
            await GenerateAsyncInternal(output).ConfigureAwait(false);
            return GenerationOutput.Success;
        }

        protected override async Task<LuaData> GenerateLuaDataAsync()
        {
            return LuaData.Create(await GetAndCreateRecipesControlOutputAsync().ConfigureAwait(false)).IncludeDefaults();
        }

        /// <summary>
        /// Without a RecipeControl item, this returns null and builds no output.
        /// </summary>
        private async Task<RecipesControlOutput> GetAndCreateRecipesControlOutputAsync()
        {
            var recipeService = GetRecipeService();

            var recipeControlItem = await GetRecipeControlItemAsync(recipeService).ConfigureAwait(false);
            if(recipeControlItem is null)
            {
                return null!;
            }

            // FamilyID, GroupID and RecipeID may hold bindings; for those, the fallback value is
            // used before converting to int.
            var recipeControlInfo = new RecipeControlInfoOutput
            {
                Name = recipeControlItem.Name,
                ID = recipeControlItem.Id,
                FamilyID = TryConvertValueToInteger(GetFallbackValue(recipeControlItem.FamilyID)),
                GroupID = TryConvertValueToInteger(GetFallbackValue(recipeControlItem.GroupID)),
                RecipeID = TryConvertValueToInteger(GetFallbackValue(recipeControlItem.RecipeID))
            };
            // Enable is true only when at least one family exists; with zero families it is false,
            // but the control entry is still emitted.
            var isFamilyDataAvailable = await recipeService!.GetAllCountAsync<RecipeFamily>().ConfigureAwait(false) > 0;

            // Location and direction are read through GetValue by property name and converted to
            // int; a value that fails conversion aborts generation.
            var recipeExportOutput = new RecipeExportOutput
            {
                ExportImportDataLocation = TryConvertValueToInteger(recipeControlItem.GetValue(nameof(recipeControlItem.ExportImportDataLocation))),
                ExportImportFolderName = recipeControlItem.ExportImportFolderName!,
                RecipeDataDirection = TryConvertValueToInteger(recipeControlItem.GetValue(nameof(recipeControlItem.RecipeDataDirection)))
            };


            var recipesControlOutput = new RecipesControlOutput()
            {
                Enable = isFamilyDataAvailable,
                RecipeControls = { recipeControlInfo },
                Export = recipeExportOutput

            };

            return recipesControlOutput;
        }

        private static async Task<RecipeControl?> GetRecipeControlItemAsync(IRecipeService recipeService)
        {
            return await recipeService.GetByFilterAsync<RecipeControl>().FirstOrDefaultAsync().ConfigureAwait(false);
        }

        private IRecipeService GetRecipeService()
        {
            return ServiceFactory.GetService<IRecipeService>() ??
                   throw  Exceptions.InvalidOperation("RecipeService is not initialized");
        }

        /// <summary>
        /// Throws instead of returning 0, so an unconvertible setting is never written as a
        /// default.
        /// </summary>
        private static int TryConvertValueToInteger(object propertyValue)
        {
            if (!propertyValue.TryConvert(out int result))
            {
                throw Exceptions.InvalidOperation("Invalid value");
            }

            return result;
        }

        /// <summary>
        /// A BindingValue is replaced by its FallbackValue; any other value, including null, is
        /// returned unchanged.
        /// </summary>
        internal static object GetFallbackValue(object propertyValue)
        {
            if (propertyValue is not BindingValue bindingValue)
            {
                return propertyValue;
            }

            return bindingValue.FallbackValue;
        }
    }

    /// <summary>
    /// Data object passed to LuaData.Create to form the Lua output.
    /// </summary>
    public class RecipesControlOutput
    { 
        public bool Enable { get; set; }
        public RecipeExportOutput Export { get; set; } = null!;
        public IList<RecipeControlInfoOutput> RecipeControls { get; } = new List<RecipeControlInfoOutput>();
    }

    public sealed class RecipeControlInfoOutput
    {
        public string Name { get; set; } = null!;
        public long ID { get; set; }
        public int FamilyID { get; set; }
        public int GroupID { get; set; }
        public int RecipeID { get; set; }


    }

    public class RecipeExportOutput
    {
        public int ExportImportDataLocation { get; set; }
        public string ExportImportFolderName { get; set; } = null!;
        public int RecipeDataDirection { get; set; }
    }
}
