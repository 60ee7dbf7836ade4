/*
 * Cleans the stored Name value in every equipment table of the legacy driver database. It first
 * collects the names of tables matching '%_Equipment_%' from sqlite_master, checking each one with
 * SqlHelper.CheckForSqlInjectionLegacy. It then reads, for each table, the Value of the row named
 * 'Name', passes it through CompatibilityHelper.RemoveInvalidCharacters and writes it back with a
 * parameterised UPDATE. Both phases share one migrator, which is disposed after the updates.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Domain.Core.Internals;

namespace Domain.Core.Common.Compatibility.VersionMigration
{
    internal class DriverEquipmentMigrator_To_3_0_0_0 : LegacyMigrationItemBase
    {
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_DRIVER";

        public DriverEquipmentMigrator_To_3_0_0_0(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
        }

        protected override Task MigrateAsync()
        {
            RemoveInvalidCharactersFromEquipmentNames();

            return Task.CompletedTask;
        }

        public override ObjectType ObjectType => ObjectType.Driver;

        private void RemoveInvalidCharactersFromEquipmentNames()
        {
            // All names are collected before any update runs, so the sqlite_master results are
            // fully read first.
            var equipmentNames = new List<string>();
            using (var driverDbMigrator = GeLegacyDbMigrator())
            {
                var equipmentTableNames =
                    driverDbMigrator.ExecuteReader("SELECT name FROM sqlite_master WHERE type='table' and name like '%_Equipment_%'");
                foreach (IDataRecord tables in equipmentTableNames)
                {
                    var tableName = tables["name"].ToString();
                    SqlHelper.CheckForSqlInjectionLegacy(tableName);
                    equipmentNames.Add(tableName);
                }

                UpdateEquipmentName(driverDbMigrator, equipmentNames);
            }
        }

        private static void UpdateEquipmentName(ILegacyDbMigrator driveDbMigrator, List<string> equipmentNames)
        {
            foreach (var tableName in equipmentNames)
            {
                var tableValue = string.Empty;
                // The name is checked again before it is spliced into SQL text, even though it was
                // checked when collected.
                SqlHelper.CheckForSqlInjectionLegacy(tableName);
                var equipmentReader = driveDbMigrator.ExecuteReader("SELECT * from [" + tableName + "] where name='Name'");
                // If several rows match, the last Value read is kept. If none match, tableValue
                // stays empty and the table is skipped.
                foreach (IDataRecord data in equipmentReader)
                {
                    tableValue = data["Value"].ToString();
                }

                // An empty or whitespace-only Name is left unchanged.
                if (!string.IsNullOrWhiteSpace(tableValue))
                {
                    tableValue = CompatibilityHelper.RemoveInvalidCharacters(tableValue);
                    // A table name cannot be a SQL parameter, so the checked name is
                    // bracket-quoted into the text while the cleaned value is bound as @Value.
                    var query = "Update  [" + tableName + "] set Value =  @Value  WHERE name = 'Name' ";
                    driveDbMigrator.ExecuteNonQuery(query, new
                    {
                        Value = tableValue
                    });
                }
            }
        }
    }
}
