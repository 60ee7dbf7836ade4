/*
 * Adds scan rate support to the variable database: a scanrate table seeded with a default rate, a
 * Scanrate column on every variable table, and a ScanrateName column on
 * BT_SPECIFIC_TABLE_VARIABLES. Each step checks before changing anything, so a second run alters
 * nothing.
 */
using Domain.Core.Internals;
using System.Collections.Generic;
using System.Data;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_1_100_241
{
    internal class VariableMigrator_3_1_100_241 : LegacyMigrationItemBase
    {
        public override ObjectType ObjectType => ObjectType.Tag;
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_VARIABLE";

        public VariableMigrator_3_1_100_241(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
        }

        protected override System.Threading.Tasks.Task MigrateAsync()
        {
            using var variableBatchDbMigrator = GeLegacyDbMigrator();

            variableBatchDbMigrator.ExecuteNonQuery(CreateScanRateTableQuery());

            AddScanRateColumns(variableBatchDbMigrator);

            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Creates the table if it does not exist and seeds id 0 as DefaultScanRate with Interval
        /// 100. INSERT OR IGNORE keeps an existing row 0 as it is.
        /// </summary>
        private static string CreateScanRateTableQuery()
        {
            return @"CREATE TABLE IF NOT EXISTS scanrate (
                id   INTEGER PRIMARY KEY NOT NULL,
                Name TEXT,
                Interval INTEGER
            );
            INSERT OR IGNORE INTO scanrate(id, Name, Interval) VALUES(0, 'DefaultScanRate' , 100);";
        }

        private void AddScanRateColumns(ILegacyDbMigrator dbMigrator)
        {
            foreach (var tableName in GetTableNames(dbMigrator))
            {
                SqlHelper.CheckForSqlInjectionLegacy(tableName);
                if (!HasScanRateColumn(dbMigrator, tableName))
                {
                    // Existing rows get NULL in the new column, since no default is given.
                    var updateQuery = "ALTER TABLE " + tableName + " ADD COLUMN Scanrate INTEGER;";

                    dbMigrator.ExecuteNonQuery(updateQuery);
                }
            }

            // table_info of a missing table yields no rows, so the column check is false there,
            // and TableExists then stops the ALTER.
            if (!HasScanRateNameColumn(dbMigrator) && CompatibilityHelper.TableExists(dbMigrator, "BT_SPECIFIC_TABLE_VARIABLES"))
            {
                dbMigrator.ExecuteNonQuery(@"ALTER TABLE BT_SPECIFIC_TABLE_VARIABLES ADD COLUMN ScanrateName TEXT;");
            }
        }

        private static bool HasScanRateColumn(ILegacyDbMigrator dbMigrator, string table)
        {
            foreach (IDataRecord dr in dbMigrator.ExecuteReader("PRAGMA table_info(" + table + ");"))
            {
                var columnName = dr["name"].ToString();

                if (columnName == "Scanrate")
                {
                    return true;
                }
            }
            return false;
        }

        private static bool HasScanRateNameColumn(ILegacyDbMigrator dbMigrator)
        {
            foreach (IDataRecord dr in dbMigrator.ExecuteReader("PRAGMA table_info(BT_SPECIFIC_TABLE_VARIABLES);"))
            {
                var columnName = dr["name"].ToString();

                if (columnName == "ScanrateName")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lists every TableName in variableFolderList and appends variable_root when it is not
        /// already there, so the root table is covered exactly once.
        /// </summary>
        private static IList<string> GetTableNames(ILegacyDbMigrator dbMigrator)
        {
            var tableNames = new List<string>();
            foreach (IDataRecord dr in dbMigrator.ExecuteReader("select TableName from variableFolderList;"))
            {
                tableNames.Add(dr["TableName"].ToString());
            }

            if (!tableNames.Contains("variable_root"))
            {
                tableNames.Add("variable_root");
            }
            return tableNames;
        }
    }
}
