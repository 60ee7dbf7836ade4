/*
 * Copies rows of the legacy data table into RecipeDataEntity objects, linking each value to its
 * ingredient and recipe by looking up their new unique IDs in the migration cache. Those lookups
 * use (family, group, id) keys, so the ingredient and recipe table migrators must have filled the
 * cache first; RecipeDbMigrator lists them ahead of this one.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using Domain.Core.Internals;
using Domain.Core.RecipeManagement;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;

namespace Domain.Core.Common.Compatibility
{
    internal class RecipeDataTableMigrator : DbToDbMigratorBase<RecipeDataEntity>
    {
        public RecipeDataTableMigrator(
            string destinationDbPath,
            string sourceDbPath,
            MigrationContext migrationContext
        )
            : base(destinationDbPath, sourceDbPath, migrationContext)
        {
        }

        protected override DbContextBase GetDbContext(bool isOldDb = false)
        {
            return new RecipeDbContext(isOldDb ? SourceDbPath : DestinationDbPath)
            {
                StoreInfo = MigrationContext?.StoreInfo
            };
        }

        protected override ObjectType GetObjectType()
        {
            return ObjectType.Recipe;
        }

        protected override string GetSelectQuery()
        {
            return
                @"SELECT ingredient_id,
                            recipe_id,
                            group_id,
                            family_id,
                            data
                            FROM data";
        }

        protected override async IAsyncEnumerable<(
            RecipeDataEntity entity,
            LegacyId legacyId
        )> ConvertToEntitiesAsync(
            DbContextBase dbContext,
            DbDataReader record)
        {
            // Completes at once; it only gives the async iterator an await.
            await Task.CompletedTask.ConfigureAwait(false);
            // Each column goes through its string form, so a stored 7 becomes "7" and then 7L; a
            // NULL column gives an empty string, which Convert.ToInt64 rejects with
            // FormatException.
            long familyId = Convert.ToInt64(record["family_id"].ToString(), CultureInfo.InvariantCulture);
            long groupId = Convert.ToInt64(record["group_id"].ToString(), CultureInfo.InvariantCulture);
            long recipeId = Convert.ToInt64(record["recipe_id"].ToString(), CultureInfo.InvariantCulture);
            long ingredientId = Convert.ToInt64(record["ingredient_id"].ToString(), CultureInfo.InvariantCulture);

            var newEntity = new RecipeDataEntity
            {
                IngredientId = GetRecipeIngredientUniqueId(
                    familyId,
                    groupId,
                    ingredientId),
                RecipeId = GetRecipeUniqueId(
                    familyId,
                    groupId,
                    recipeId),
                Value = PrimitiveValueConverter.ConvertToString(record["data"])
            };

            // Data rows are paired with a null legacy ID, unlike recipe rows, which are yielded
            // with their (family, group, recipe) key.
            var legacyId = (LegacyId)null;

            yield return (newEntity, legacyId);
        }

        /// <summary>
        /// Resolves the ingredient keyed by (family, group, ingredient); when the cache has no such
        /// item the entity gets Guid.Empty instead of the conversion failing.
        /// </summary>
        private Guid GetRecipeIngredientUniqueId(long familyId, long groupId, long ingredientId)
        {
            var parentObject = MigrationContext.Cache.GetItemById(
                ObjectType.Ingredient,
                new LegacyId((familyId, groupId, ingredientId))
            );

            return parentObject?.UniqueId ?? Guid.Empty;
        }

        /// <summary>
        /// Uses the same key shape that RecipeTableMigrator yields for recipes, so (1, 2, 5)
        /// matches the recipe row with family_id 1, group_id 2 and recipe_id 5.
        /// </summary>
        private Guid GetRecipeUniqueId(long familyId, long groupId, long recipeId)
        {
            var parentObject = MigrationContext.Cache.GetItemById(
                ObjectType.Recipe,
                new LegacyId((familyId, groupId, recipeId))
            );

            return parentObject?.UniqueId ?? Guid.Empty;
        }
    }
}
