/*
 * Inserts the default system error with id 160 into the legacy database's syserr_definition table,
 * but only when SystemError.Defaults holds such an entry and the table has no row with that msg_id
 * yet. MigrateAsync opens the legacy database through GeLegacyDbMigrator inside a using block, so
 * the database object is disposed right after the check and the insert. The work runs
 * synchronously before a completed task is returned.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.AlarmManagement;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_2_200_0
{
    [SuppressMessage(
        "StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Internal type just for migration.")]
    internal class AlarmMigrator_To_3_2_200_0 : LegacyMigrationItemBase
    {
        public AlarmMigrator_To_3_2_200_0(IMigrationDependency migrationDependency)
            : base(migrationDependency)
        {
        }

        public override ObjectType ObjectType => ObjectType.Alarm;

        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_ALARM";

        protected override Task MigrateAsync()
        {
            using (var legacyDb = this.GeLegacyDbMigrator())
            {
                this.AddSystemError160(legacyDb);
                return Task.CompletedTask;
            }
        }

        private void AddSystemError160(ILegacyDbMigrator alarmDbMigrator)
        {
            var systemError = SystemError.Defaults.FirstOrDefault(x => x.Id == 160);

            // The COUNT check lets the migration run again without adding a second row for msg_id
            // 160.
            if (systemError != null && alarmDbMigrator.ExecuteScalar<int>(
                "SELECT COUNT(*) FROM syserr_definition WHERE msg_id= " + systemError.Id) == 0)
            {
                int systemErrorType = (int)systemError.SystemErrorType, level = (int)systemError.Level;
                // Single quotes are doubled so each text stays inside its SQL literal, so don't
                // becomes don''t. A null ErrorCode, DetailMessage or SimpleMessage adds nothing to
                // the string and is stored as ''.
                string query = "INSERT INTO syserr_definition(msg_id, error_code, type_id, level_id, detail_msg, simple_msg,"
                    + " solution) VALUES(" + systemError.Id + ",'" + systemError.ErrorCode?.Replace("'", "''") + "'," + systemErrorType + ","
                    + level + ",'" + systemError.DetailMessage?.Replace("'", "''") + "','" + systemError.SimpleMessage?.Replace("'", "''") + "','"
                    + systemError.Solution.Replace("'", "''") + "')";
                alarmDbMigrator.ExecuteNonQuery(query);
            }
        }
    }
}
