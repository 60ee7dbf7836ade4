/*
 * Converts a legacy recipe database into the families, groups, recipes, ingredients and data
 * tables. Initialize creates those tables if they don't exist. MigrateDb then copies rows from the
 * old recipe_family, recipe_group, recipe, ingredient and BT_SPECIFIC tables, taking descriptions
 * and extra fields from the BT_SPECIFIC side through left outer joins, and finally drops the old
 * tables. Both steps run on one database migrator, and a SqliteException from either is logged
 * instead of rethrown.
 */
using System.Threading.Tasks;
using Domain.Core.ProjectManagement.MigrationConstants;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_1_100_241
{
    internal class RecipeMigrator_3_1_100_241 : LegacyMigrationItemBase
    {
        public override ObjectType ObjectType => ObjectType.Recipe;

        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_RECIPE";

        public RecipeMigrator_3_1_100_241(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
        }

        /// <summary>
        /// Runs synchronously and hands back a completed task; the migrator is disposed when the
        /// using block ends.
        /// </summary>
        protected override Task MigrateAsync()
        {
            using (ILegacyDbMigrator _ = this.GeLegacyDbMigrator())
            {
                this.UpdateRecipeDb(_);
            }

            return Task.CompletedTask;
        }

        private void UpdateRecipeDb(ILegacyDbMigrator recipeDbMigrator)
        {
            try
            {
                // Initialize must come first because every insert in MigrateDb targets the tables
                // it creates.
                this.Initialize(recipeDbMigrator);
                this.MigrateDb(recipeDbMigrator);
            }
            catch (Microsoft.Data.Sqlite.SqliteException ex)
            {
                // Only SqliteException reaches this log call; other exception types propagate to
                // the caller.
                CompatibilityHelper.LogError(ex);
            }
        }

        public void Initialize(ILegacyDbMigrator recipeDbMigrator)
        {
            // The if not exists clause leaves tables that are already there as they are. Each
            // composite primary key nests a row under its parents, e.g. an ingredient is keyed by
            // ingredient_id, group_id and family_id.
            const string query = @"
                        create table if not exists
                            families (
                                family_id integer,
                                family_name text,
                                label text,
                                description text,
                                access_right text,
                                primary key(family_id));

                        create table if not exists
                            groups (
                                group_id integer,
                                family_id integer,
                                group_name text,
                                label text,
                                description text,
                                access_right text,
                                primary key(group_id,family_id));

                        create table if not exists
                            ingredients (
                                ingredient_id integer,
                                group_id integer,
                                family_id integer,
                                ingredient_name text,
                                label text,
                                ingredient_order integer,
                                variable_id integer,
                                variable_name text,
                                input_mode bool,
                                overwrite_input_range bool,
                                input_min text,
                                input_max text,
                                description text,
                                primary key(ingredient_id,group_id,family_id));

                        create table if not exists
                            recipes (
                                recipe_id integer,
                                group_id integer,
                                family_id integer,
                                recipe_name text,
                                label text,
                                description text,
                                access_right text,
                                primary key(recipe_id,group_id,family_id));

                        create table if not exists
                            data (
                                family_id integer,
                                group_id integer,
                                ingredient_id integer,
                                recipe_id integer,
                                data text,
                                primary key(family_id, group_id, ingredient_id, recipe_id))";
            recipeDbMigrator.ExecuteNonQuery(query, null);
        }

        public void MigrateDb(ILegacyDbMigrator recipeDbMigrator)
        {
            // The migration runs only when BT_SPECIFIC_Table_RecipeFamily exists, and the is
            // comparison on name matches this exact spelling and case. Since this method drops
            // that table at the end, a later run returns here.
            if (recipeDbMigrator.ExecuteScalar<long>("select count(*) from sqlite_master where type is 'table' and name is 'BT_SPECIFIC_Table_RecipeFamily'") == 0)
            {
                return;
            }

            // The left outer join keeps every family, even one with no matching BT_SPECIFIC row,
            // whose description is then null. Joining with is instead of = also pairs rows whose
            // keys are both null.
            recipeDbMigrator.ExecuteNonQuery(@"insert into families (family_id, family_name, label, description, access_right)
                                    select f1.family_id, f1.family_name, f1.label, f2.description, f1.access_right from recipe_family f1
                                    left outer join bt_specific_table_recipefamily f2 on f1.family_id is f2.family_id", null);

            // Groups match their extra row on both family_id and group_id, so the same group_id
            // under two families stays distinct.
            recipeDbMigrator.ExecuteNonQuery(@"insert into groups (group_id, family_id,group_name, label, description, access_right)
                                    select g1.group_id, g1.family_id, g1.group_name, g1.label, g2.description, g1.access_right from recipe_group g1
                                    left outer join bt_specific_table_recipegroup g2 on g1.family_id is g2.family_id and g1.group_id is g2.group_id", null);

            recipeDbMigrator.ExecuteNonQuery(@"insert into recipes (recipe_id, group_id, family_id, recipe_name, label, description, access_right)
                                    select r1.recipe_id, r1.group_id, r1.family_id, r1.recipe_name, r1.label, r2.description, r1.access_right from recipe r1
                                    left outer join bt_specific_table_recipe r2 on r1.family_id is r2.family_id and r1.group_id is r2.group_id and r1.recipe_id is r2.recipe_id", null);

            // Runs while the old ingredient and BT_SPECIFIC_Table_Ingredient tables still exist;
            // all copies precede the drops below, which remove their sources.
            this.InsertIngredients(recipeDbMigrator);

            // Old values name their ingredient, while the new data table keys on a number. The
            // join to the old ingredient table turns ingredient_name into ingredient_order, the
            // same number InsertIngredients stores as ingredient_id. A value whose name has no
            // matching ingredient gets a null ingredient_id.
            recipeDbMigrator.ExecuteNonQuery(@"insert into data (family_id, group_id, ingredient_id, recipe_id, data)
                                    select i1.family_id, i1.group_id, i2.ingredient_order, i1.recipe_id, i1.value from bt_specific_table_recipevalues i1
                                    left outer join ingredient i2 on i1.family_id is i2.family_id and i1.group_id is i2.group_id and i1.ingredient_name is i2.ingredient_name", null);

            // Drops all nine old tables only after every copy above has read from them.
            recipeDbMigrator.ExecuteNonQuery("drop table bt_specific_table_recipe", null);
            recipeDbMigrator.ExecuteNonQuery("drop table bt_specific_table_recipegroup", null);
            recipeDbMigrator.ExecuteNonQuery("drop table bt_specific_table_recipefamily", null);
            recipeDbMigrator.ExecuteNonQuery("drop table bt_specific_table_ingredient", null);
            recipeDbMigrator.ExecuteNonQuery("drop table bt_specific_table_recipevalues", null);
            recipeDbMigrator.ExecuteNonQuery("drop table recipe", null);
            recipeDbMigrator.ExecuteNonQuery("drop table ingredient", null);
            recipeDbMigrator.ExecuteNonQuery("drop table recipe_group", null);
            recipeDbMigrator.ExecuteNonQuery("drop table recipe_family", null);
        }

        /// <summary>
        /// ingredient_order becomes both ingredient_id and ingredient_order, and the old variable
        /// and editable columns become variable_id and input_mode; variable_name is not filled.
        /// </summary>
        private void InsertIngredients(ILegacyDbMigrator recipeDbMigrator)
        {
            // When BT_SPECIFIC_Table_Ingredient has no overwriteInputRange column, the second
            // statement writes false instead of selecting it, since naming a missing column would
            // make the insert fail.
            if (this.IsColumnExists(recipeDbMigrator, "overwriteInputRange"))
            {
                recipeDbMigrator.ExecuteNonQuery(
                    @"insert into ingredients (ingredient_id, group_id, family_id, ingredient_name, label, ingredient_order, variable_id, input_mode, overwrite_input_range, input_min, input_max, description)
                                    select i1.ingredient_order, i1.group_id, i1.family_id, i1.ingredient_name, i1.label, i1.ingredient_order, i1.variable, i1.editable, i2.overwriteInputRange, i1.min, i1.max, i2.description from ingredient i1
                                    left outer join bt_specific_table_ingredient i2 on i1.family_id is i2.family_id and i1.group_id is i2.group_id and i1.ingredient_name is i2.ingredient_name", null);
            }
            else
            {
                recipeDbMigrator.ExecuteNonQuery(
                    @"insert into ingredients (ingredient_id, group_id, family_id, ingredient_name, label, ingredient_order, variable_id, input_mode, overwrite_input_range, input_min, input_max, description)
                                    select i1.ingredient_order, i1.group_id, i1.family_id, i1.ingredient_name, i1.label, i1.ingredient_order, i1.variable, i1.editable, false, i1.min, i1.max, i2.description from ingredient i1
                                    left outer join bt_specific_table_ingredient i2 on i1.family_id is i2.family_id and i1.group_id is i2.group_id and i1.ingredient_name is i2.ingredient_name", null);
            }
        }

        public bool IsColumnExists(ILegacyDbMigrator recipeDbMigrator, string columnName)
        {
            System.Collections.Generic.IEnumerable<System.Data.IDataRecord> records = recipeDbMigrator.ExecuteReader("PRAGMA table_info(BT_SPECIFIC_Table_Ingredient);", null);
            foreach (System.Data.IDataRecord item in records)
            {
                if (item["name"].ToString() == columnName)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
