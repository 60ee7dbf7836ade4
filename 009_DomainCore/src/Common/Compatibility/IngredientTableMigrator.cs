/*
 * Reads ingredient rows from a source database and converts each into an ingredient entity for the
 * destination recipe database, resolving the row's family and group through the migration cache by
 * their legacy ids. Converting a row also overwrites the fields holding the group id, family id
 * and group full name. The binding builder, CreateResultItem and GetFullName read those fields
 * afterwards, so their results reflect the row converted last. When a row refers to a variable, a
 * one-way value binding is queued on the migration context rather than written here.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Domain.Core.BindingSystem;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.RecipeManagement;
using Domain.Core.Internals;

namespace Domain.Core.Common.Compatibility
{
    internal class IngredientTableMigrator : DbToDbMigratorBase<IngredientEntity>
    { 
        /// <summary>
        /// Together with the two Guid fields below, this is per-row state overwritten by each call
        /// to ConvertToEntitiesAsync.
        /// </summary>
        private string _groupFullName;
        
        private Guid _groupId;
        
        private Guid _familyId;
        
        /// <summary>
        /// Starts at 1 and is never reset, so order counts across every ingredient this instance
        /// converts, not per group: the third row read gets 3.
        /// </summary>
        private int _order = 1;

        public IngredientTableMigrator(string destinationDbPath, string sourceDbPath, MigrationContext migrationContext)
            : base(destinationDbPath, sourceDbPath, migrationContext)
        {
        }

        protected override string GetSelectQuery()
        {
            return $@"SELECT ingredient_id,
                            group_id,
                            family_id,
                            label,
                            ingredient_name,
                            input_min,
                            input_max,
                            input_mode,
                            description,
                            overwrite_input_range,
                            variable_name,
                            variable_id
                       FROM ingredients";
        }

        protected override async IAsyncEnumerable<(IngredientEntity, LegacyId)> ConvertToEntitiesAsync(DbContextBase dbContext, DbDataReader record)
        {
            // Awaiting a completed task lets this iterator be async while doing no asynchronous
            // work.
            await Task.CompletedTask.ConfigureAwait(false);

            // Values are parsed from their text form, so a null column yields an empty string,
            // which Convert.ToInt64 rejects with a FormatException.
            var groupId = Convert.ToInt64(record["group_id"].ToString(), CultureInfo.InvariantCulture);
            var familyId = Convert.ToInt64(record["family_id"].ToString(), CultureInfo.InvariantCulture);
            var ingredientId = Convert.ToInt64(record["ingredient_id"].ToString(), CultureInfo.InvariantCulture);

            var familyItem = MigrationContext.Cache.GetItemById(ObjectType.RecipeFamily, new LegacyId(familyId));
            // Groups are keyed by the (family, group) pair, so equal group ids under different
            // families resolve to different cached groups.
            var groupItem = MigrationContext.Cache.GetItemById(ObjectType.RecipeGroup, new LegacyId((familyId, groupId)));

            _familyId = familyItem.UniqueId;
            _groupId = groupItem.UniqueId;
            _groupFullName = groupItem.FullName;

            var entity = new IngredientEntity
            {
                UniqueId = Guid.NewGuid(),
                GroupId = GetRecipeGroupUniqueId(familyId, groupId),

                Name = PrimitiveValueConverter.ConvertToString(record["ingredient_name"]),
                Description = PrimitiveValueConverter.ConvertToString(record["description"]),
                Label = PrimitiveValueConverter.ConvertToString(record["label"]),
                InputMode = Convert.ToBoolean(record["input_mode"], CultureInfo.InvariantCulture),
                InputMin = PrimitiveValueConverter.ConvertToString(record["input_min"]),
                InputMax = PrimitiveValueConverter.ConvertToString(record["input_max"]),
                OverwriteInputRange = Convert.ToBoolean(record["overwrite_input_range"], CultureInfo.InvariantCulture),
                Order = _order++
            };

            AddIngredientValueBinding(entity, record);
          
            // The legacy id is the triple (family, group, ingredient), matching the nesting of the
            // cache keys.
            yield return (entity, new LegacyId((familyId, groupId, ingredientId)));
        }

        private void AddIngredientValueBinding(IngredientEntity entity, DbDataReader record)
        {
            var boundVariableName = Convert.ToString(record["variable_name"], CultureInfo.InvariantCulture);
            
            // A stored variable name takes precedence; only when it is empty is variable_id looked
            // up among cached variables and its full name used.
            if (string.IsNullOrEmpty(boundVariableName))
            {
                var boundVariableId = Convert.ToInt64(record["variable_id"], CultureInfo.InvariantCulture);
                boundVariableName = MigrationContext.Cache.GetItemById(ObjectType.Variable, new LegacyId(boundVariableId))?.FullName;
            }

            if (string.IsNullOrEmpty(boundVariableName))
            {
                // Rows whose variable resolves to neither a name nor a cached item get no binding.
                return; // exit if variable does not exist
            }

            var legacyOwnerId = Convert.ToInt64(record["variable_id"].ToString(), CultureInfo.InvariantCulture);

            var binding = new BindingEntity
            {
                Id = Guid.NewGuid(),
                ObjectType = ObjectType.Ingredient,
                BindingText = boundVariableName,
                BindingMode = BindingMode.OneWay,
                BindingType = BindingType.Default,
                ObjectFullName = GetFullName(entity.Name),
                ObjectId = entity.UniqueId,
                PropertyFullName = Constants.Value,
                ParentIds = Utils.ToDbString(_groupId) + "," + Utils.ToDbString(_familyId)
            };

            // NOTE: We will save value binding in post migration and resolve the remaining variable bindings 
            MigrationContext.AddBinding(binding, ObjectType.Variable, new LegacyId(legacyOwnerId), boundVariableName);
        }

        protected override ObjectType GetObjectType()
        {
            return ObjectType.Ingredient;
        }

        private Guid GetRecipeGroupUniqueId(long familyId, long groupId)
        {
            var item = MigrationContext.Cache.GetItemById(ObjectType.RecipeGroup, new LegacyId((familyId, groupId)));
            // Returns Guid.Empty when the group is not in the cache.
            return item?.UniqueId ?? Guid.Empty;
        }

        protected override DbContextBase GetDbContext(bool isOldDb = false)
        {
            // isOldDb selects the source database; the default opens the destination.
            var dbPath = isOldDb ? SourceDbPath : DestinationDbPath;
            return new RecipeDbContext(dbPath) {StoreInfo = MigrationContext?.StoreInfo};
        }

        protected override MigratedItem CreateResultItem(IngredientEntity entity)
        {
            return new MigratedItem(entity.UniqueId, GetFullName(entity.Name), null,GetParentIds());
        }

        private string GetFullName(string name)
        {
            // With group full name "G" and name "Salt" this gives "G.Salt", using the group of the
            // row converted last.
            return $"{_groupFullName}.{name}";
        }

        private Guid?[] GetParentIds()
        {
            return new Guid?[] {_groupId, _familyId };
        }
    }
}
