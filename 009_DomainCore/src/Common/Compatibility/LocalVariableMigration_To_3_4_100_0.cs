/*
 * Searches the project cache path and all its subfolders for files named LocalVariables.db and
 * replaces VariablePaginationView in each one. Unlike the other items, it builds a
 * LegacyDbMigrator directly on each file path instead of using the migrator factory. The new view
 * formats DATE_AND_TIME values with FormatDateTime, shows Min and Max only when InputRange is
 * true, and counts child elements for each variable.
 */
using System.IO;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    internal class LocalVariableMigration_To_3_4_100_0 : IMigrationItem
    {
        private readonly IMigrationDependency _migrationDependency;

        public LocalVariableMigration_To_3_4_100_0(IMigrationDependency migrationDependency)
        {
            _migrationDependency = migrationDependency ?? throw new System.ArgumentNullException(nameof(migrationDependency));
        }

        public ObjectType ObjectType => ObjectType.LocalVariable;

        public Task PerformMigrationAsync()
        {
            // If no file matches, the loop body never runs and the returned task still completes.
            foreach (var filePath in Directory.EnumerateFiles(_migrationDependency.CurrentProjectCachePath, "LocalVariables.db", SearchOption.AllDirectories))
            {
                var dbMigrator = new LegacyDbMigrator(new LegacyDbContext(filePath));
                var query = "DROP VIEW IF EXISTS VariablePaginationView";
                dbMigrator.ExecuteNonQuery(query);
                // NoOfElements counts rows whose ParentId is this variable and whose Type is above
                // zero. For example, an array with three element rows of Type 1 gets 3, and a
                // plain variable gets 0. Min and Max become NULL whenever InputRange is not true.
                query = @"CREATE VIEW VariablePaginationView AS
            SELECT [UniqueId],[Name],[DataType],[Type],[IsArray],[Dimension],[EnableVariableLength],[Size],[ParentId],
	        CASE WHEN (DataType='DATE_AND_TIME' AND InitialValue IS NOT NULL) THEN 
					FormatDateTime(InitialValue) ELSE InitialValue END [InitialValue],
            InputRange,
            CASE InputRange WHEN TRUE THEN 
				 (CASE WHEN (DataType='DATE_AND_TIME' AND [Min] IS NOT NULL) THEN 
					FormatDateTime([Min]) ELSE [Min] END)
			ELSE NULL END[Min],
            CASE InputRange WHEN TRUE THEN 
				 (CASE WHEN (DataType='DATE_AND_TIME' AND [Max] IS NOT NULL) THEN 
					FormatDateTime([Max]) ELSE [Max] END)
			ELSE NULL END[Max],
            (SELECT COUNT(*) FROM LocalVariables WHERE ParentId = LV.UniqueId AND Type > 0) AS NoOfElements,
            [Comments],[Value],[Order]
            FROM LocalVariables LV;";
                dbMigrator.ExecuteNonQuery(query);
            }

            return Task.CompletedTask;
        }
    }
}
