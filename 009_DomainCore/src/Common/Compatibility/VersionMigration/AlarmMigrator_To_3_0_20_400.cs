/*
 * Removes the literal text '%s:' from the detail messages of the system-error definitions with
 * error codes COM00084, COM00085 and COM00086 in the legacy alarm database. MigrateAsync opens the
 * migrator, runs one UPDATE and disposes it.
 */
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility.VersionMigration
{
    internal class AlarmMigrator_To_3_0_20_400 : LegacyMigrationItemBase
    {
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_ALARM";

        public AlarmMigrator_To_3_0_20_400(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
        }

        protected override Task MigrateAsync()
        {
            using (var dbMigrator = GeLegacyDbMigrator())
            {
                RemoveFormatPrefixFromDetailMessages(dbMigrator);
            }

            return Task.CompletedTask;
        }

        private void RemoveFormatPrefixFromDetailMessages(ILegacyDbMigrator alarmDbMigrator)
        {
            // SQL replace removes every occurrence of the text; once it is gone, running this
            // again leaves the messages as they are.
            alarmDbMigrator.ExecuteNonQuery("UPDATE syserr_definition set detail_msg= replace(detail_msg,'%s:','') where error_code in ('COM00084','COM00085','COM00086')");
        }

        public override ObjectType ObjectType => ObjectType.Alarm;
    }
}
