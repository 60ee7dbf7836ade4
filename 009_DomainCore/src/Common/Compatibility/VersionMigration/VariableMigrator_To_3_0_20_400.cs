/*
 * Turns off BaseAddressEnabled for top-level variables whose type is not named in
 * BT_SPECIFIC_VARIABLETYPES, using one migrator that is disposed afterwards, and does nothing when
 * BT_SPECIFIC_TABLE_VARIABLES is missing.
 */
using System.Threading.Tasks;
using Domain.Core.Internals;

namespace Domain.Core.Common.Compatibility.VersionMigration
{
    internal class VariableMigrator_To_3_0_20_400 : LegacyMigrationItemBase
    {
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_VARIABLE";
        public VariableMigrator_To_3_0_20_400(IMigrationDependency migrationDependency)
            : base(migrationDependency)
        {
        }

        public override ObjectType ObjectType { get => ObjectType.Variable; }

        protected override Task MigrateAsync()
        {
            using (var variableDbMigrator = GeLegacyDbMigrator())
            {
                DisableBaseAddressForTopLevelVariables(variableDbMigrator);
                return Task.CompletedTask;
            }
        }

        private static void DisableBaseAddressForTopLevelVariables(ILegacyDbMigrator variableDbMigrator)
        {
            if (CompatibilityHelper.TableExists(variableDbMigrator, "BT_SPECIFIC_TABLE_VARIABLES"))
            {
                // A variable is top level when its Parent in variable_root is NULL. A row whose
                // TypeName matches any Name in BT_SPECIFIC_VARIABLETYPES keeps its current value.
                variableDbMigrator.ExecuteNonQuery(@"UPDATE BT_SPECIFIC_TABLE_VARIABLES SET BaseAddressEnabled=0
                        where id in (select id from variable_root where Parent is NULL and TypeName not in (select Name from BT_SPECIFIC_VARIABLETYPES))");
            }
        }
    }
}
