/*
 * Adds three columns to the AlarmGroup table of the alarm legacy database, and after loading posts
 * a status saying alarms should be updated. The migration step gets a migrator for the Alarm
 * object type from the shared factory, runs the ALTER statements and disposes the migrator. The
 * after-load step only reports progress and touches no data.
 */
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    internal class AlarmMigration_To_3_4_100_0 : IMigrationItem, IAfterLoadMigrationItem
    {
        private readonly IMigrationDependency _migrationDependency;

        public AlarmMigration_To_3_4_100_0(IMigrationDependency migrationDependency)
        {
            _migrationDependency = migrationDependency ?? throw new System.ArgumentNullException(nameof(migrationDependency));
        }

        public Task PerformAfterLoadMigrationAsync()
        {
            _migrationDependency.ProgressReporter.ReportProgress(new CompatibilityStatusEventArgs(CompatibilityStatusKeys.AlarmShouldUpDate));
            return Task.CompletedTask;
        }

        public ObjectType ObjectType => ObjectType.Alarm;

        public Task PerformMigrationAsync()
        {
            using (var dbMigrator = _migrationDependency.LegacyDbMigratorFactory.GetDbMigrator(ObjectType))
            {
                // Existing rows take each column's DEFAULT, which is what lets the NOT NULL
                // columns below be added to a table that already holds rows.
                dbMigrator.ExecuteNonQuery("ALTER TABLE AlarmGroup ADD COLUMN UNACKLabel TEXT DEFAULT 'UnAck';");
                dbMigrator.ExecuteNonQuery("ALTER TABLE AlarmGroup ADD COLUMN CurrentUnAckCount INTEGER NOT NULL DEFAULT 0;");
                dbMigrator.ExecuteNonQuery("ALTER TABLE AlarmGroup ADD COLUMN AlarmBehavior INTEGER NOT NULL DEFAULT 0;");
                return Task.CompletedTask;
            }
        }
    }
}
