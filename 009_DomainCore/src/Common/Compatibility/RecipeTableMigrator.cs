/*
 * Converts rows of the legacy recipes table into RecipeEntity objects, giving each a new GUID, its
 * recipe group's GUID and a running display order. Each row is also yielded with its (family,
 * group, recipe) legacy key, which RecipeDataTableMigrator later uses to find the recipe. Family,
 * group and group-name details from the current row are kept in fields, and CreateResultItem reads
 * them to report the migrated item's full name and parent IDs.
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
    internal class RecipeTableMigrator : DbToDbMigratorBase<RecipeEntity>
    {
        /// <summary>
        /// These three hold values from the most recently converted row; CreateResultItem reads
        /// them, so they match an entity only if it is called before the next row is converted.
        /// </summary>
        private Guid _groupId;
        private Guid _familyId;
        private string _groupFullName;
        /// <summary>
        /// Starts at 1 and rises by one per row in the order the reader returns them; the query has
        /// no ORDER BY.
        /// </summary>
        private int _order = 1;

        public RecipeTableMigrator(
            string destinationDbPath,
            string sourceDbPath,
            MigrationContext migrationContext)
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

        protected override string GetSelectQuery()
        {
            return
                @"SELECT group_id,
                            recipe_id,
                            family_id,
                            label,
                            recipe_name,
                            description
                            FROM recipes";
        }

        protected override async IAsyncEnumerable<(
            RecipeEntity entity,
            LegacyId legacyId
        )> ConvertToEntitiesAsync(
            DbContextBase dbContext, DbDataReader record)
        {
            await Task.CompletedTask.ConfigureAwait(false);
            long familyId = Convert.ToInt64(record["family_id"].ToString(), CultureInfo.InvariantCulture);
            long groupId = Convert.ToInt64(record["group_id"].ToString(), CultureInfo.InvariantCulture);
            long recipeId = Convert.ToInt64(record["recipe_id"].ToString(), CultureInfo.InvariantCulture);

            // Families are cached as ObjectType.Group keyed by family ID alone, recipe groups by
            // (family, group); both results are dereferenced directly, so a missing entry throws
            // NullReferenceException here.
            var familyData = MigrationContext.Cache.GetItemById(ObjectType.Group, new LegacyId(familyId));
            var groupData = MigrationContext.Cache.GetItemById(ObjectType.RecipeGroup, new LegacyId((familyId, groupId)));

            _familyId = familyData.UniqueId;
            _groupId = groupData.UniqueId;
            _groupFullName = groupData.FullName;

            var entity = new RecipeEntity
            {
                UniqueId = Guid.NewGuid(),
                Id = recipeId,
                GroupId = GetRecipeGroupUniqueId(familyId, groupId),
                Name = PrimitiveValueConverter.ConvertToString(record["recipe_name"]),
                Description = PrimitiveValueConverter.ConvertToString(record["description"]),
                Label = PrimitiveValueConverter.ConvertToString(record["label"]),
                Order = _order++
            };

            var legacyId = new LegacyId((
                    familyId,
                    groupId,
                    recipeId));

            yield return (entity, legacyId);
        }

        private Guid GetRecipeGroupUniqueId(long familyId, long groupId)
        {
            var parentObject = MigrationContext.Cache.GetItemById(
                ObjectType.RecipeGroup,
                new LegacyId((familyId, groupId))
            );

            return parentObject?.UniqueId ?? Guid.Empty;
        }

        protected override ObjectType GetObjectType()
        {
            return ObjectType.Recipe;
        }

        protected override MigratedItem CreateResultItem(RecipeEntity entity)
        {
            return new MigratedItem(entity.UniqueId, GetFullName(entity.Name), null, GetParentIds());
        }

        private string GetFullName(string name)
        {
            // For a group full name "Main.Bread" and name "Rye" this gives "Main.Bread.Rye"; a
            // null group name leaves a leading dot.
            return _groupFullName + "." + name;
        }

        private Guid?[] GetParentIds()
        {
            // Group first, then family.
            return new Guid?[]
            {
                _groupId, _familyId
            };
        }
    }
}
