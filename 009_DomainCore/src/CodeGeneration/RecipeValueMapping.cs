/*
 * One recipe's ingredient values, identified by group and recipe Guids, plus the name of the table
 * that receives them.
 */
namespace Domain.Core.CodeGeneration
{
    internal class RecipeValueMapping
    {
        public RecipeValueMapping(Guid groupId, string tableName, Guid recipeId)
        {
            GroupId = groupId;
            TableName = tableName;
            RecipeId = recipeId;
        }

        public IList<RecipeValueGenEntity> RecipeValues { get; } = new List<RecipeValueGenEntity>();

        public Guid GroupId { get; }
        public Guid RecipeId { get; }

        public string TableName { get; }
    }
}
