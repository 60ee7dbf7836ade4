/*
 * Produces the recipe database file. It reads the destination and encryption flag from the first
 * RecipeControl item, and it supplies the table writers that fill the file. Both writers receive
 * one shared RecipeTableWriterSupportingInfo, so the recipe value mappings stored in it are
 * visible to each of them.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.RecipeManagement;
using System.Data;
using System.Data.Common;

namespace Domain.Core.CodeGeneration
{
    internal class RecipeDbCodeGenerator : DbCodeGeneratorBase
    {
        public RecipeDbCodeGenerator(IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, string dbName) : base(serviceFactory, codeGenerationContext, dbName)
        {

        }

        protected override string CodeGeneratorStatusKey => "MSG_GENERATE_RECIPES";

        protected override bool HasDbTemplate { get; set; } = true;

        /// <summary>
        /// A new supporting-info object is made on each call and passed to both writers, so the
        /// family writer and the value writer share one mapping list for the given output path.
        /// </summary>
        protected override IEnumerable<ITableWriter> GetTableGenerators(string dbOutputPath)
        {
            var supportingInfo = new RecipeTableWriterSupportingInfo(dbOutputPath);
            return new List<ITableWriter>
            {
                new FamilyTableWriter( ServiceFactory, CodeGenerationContext, supportingInfo),
                new RecipeValueTableWriter(ServiceFactory, CodeGenerationContext,supportingInfo),
            };
        }
        /// <summary>
        /// Uses only the first RecipeControl item; with no items, First throws
        /// InvalidOperationException.
        /// </summary>
        protected override async Task<(string, bool)> GetOutputPathAndEncryptionInfoAsync(CodeGenerationContext context)
        {
            var recipeService = ServiceFactory.GetService<IRecipeService>() ?? throw Exceptions.InvalidOperation("Recipe service is not initialized");
            var recipeControlItems = await recipeService.GetByFilterAsync<RecipeControl>().ToListAsync().ConfigureAwait(false);
            var recipeControl = recipeControlItems.First();

            // The DataLocation value must read as a DataLocation, or generation stops here.
            if (!recipeControl.TryGetValue<DataLocation>("DataLocation", out var destination))
            {
                throw new InvalidOperationException("Invalid DataLocation");
            }

            // EncryptDatabase must convert to a bool; any other value throws instead of defaulting
            // to false.
            if (!recipeControl.GetValue("EncryptDatabase").TryConvert(out bool encryptDb))
            {
                throw new InvalidOperationException("Invalid encryption database property value");
            }

            // Encryption is always off when the data location is Internal, whatever EncryptDatabase
            // says.
            return (CodeGenerationUtils.GetOutputDbLocation(CodeGenerationContext, destination, OutputDbName), encryptDb && destination != DataLocation.Internal);

        }
    }
}
