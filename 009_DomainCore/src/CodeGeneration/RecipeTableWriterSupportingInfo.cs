/*
 * State shared by the recipe table writers: the database path and the collected recipe value
 * mappings.
 */
namespace Domain.Core.CodeGeneration
{
    internal class RecipeTableWriterSupportingInfo : TableWriterSupportingInfo
    {
        public IList<RecipeValueMapping> RecipeValueMappingColl { get; set; } = new List<RecipeValueMapping>();

        public RecipeTableWriterSupportingInfo(string dbFullPath) : base(dbFullPath)
        {
        }
    }
}
