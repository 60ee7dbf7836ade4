/*
 * Inserts the default system-error definitions with ids 148 and 149 into the syserr_definition
 * table of the legacy alarm database when they are missing. MigrateAsync opens one legacy database
 * migrator, runs both inserts against it in order and disposes it, then returns a completed task
 * because all work is synchronous. Each row's values come from the matching entry in
 * SystemError.Defaults, and nothing is written for an id that has no such entry. The two helpers
 * handle an existing row differently: 148 counts matching rows first, while 149 uses INSERT OR
 * IGNORE.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Domain.Core.AlarmManagement;

using Domain.Core.Internals;

namespace Domain.Core.Common.Compatibility.VersionMigration
{
    internal class AlarmMigrator_To_3_0_0_0 : LegacyMigrationItemBase
    {
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_ALARM";

        public AlarmMigrator_To_3_0_0_0(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
        }

        protected override Task MigrateAsync()
        {
            // The migrator is disposed when this block ends, so both inserts must run inside it.
            using (var dbMigrator = GeLegacyDbMigrator())
            {
                AddSystemError148(dbMigrator);
                AddSystemError149(dbMigrator);
            }

            return Task.CompletedTask;
        }

        public override ObjectType ObjectType => ObjectType.Alarm;

        private static void AddSystemError148(ILegacyDbMigrator alarmDbMigrator)
        {
            // FirstOrDefault yields null when Defaults has no entry with id 148, and the method
            // then writes nothing.
            var systemError = SystemError.Defaults.FirstOrDefault(x => x.Id == 148);
            if (systemError is null)
            {
                return;
            }

            // A non-zero count means a definition with msg_id 148 is already stored, so the insert
            // is skipped and a repeated run adds no second row.
            if (alarmDbMigrator.ExecuteScalar<int>("SELECT COUNT(*) FROM syserr_definition WHERE msg_id= " + systemError.Id) != 0)
            {
                return;
            }

            // The enum values are stored as their integer values in type_id and level_id.
            var type = (int)systemError.SystemErrorType;
            var level = (int)systemError.Level;

            // Each @-parameter is bound from the anonymous object property with the same name.
            alarmDbMigrator.ExecuteNonQuery(@"INSERT INTO syserr_definition(msg_id, error_code, type_id, level_id, detail_msg, simple_msg, solution) VALUES(
                        @SystemErrorId , @SystemErrorErrorCode, @SystemErrorType, @SystemErrorLevel, @SystemErrorDetailMessage, @SystemErrorSimpleMessage, @SystemErrorSolution)", new
            {
                SystemErrorId = systemError.Id,
                SystemErrorErrorCode = systemError.ErrorCode,
                SystemErrorType = type,
                SystemErrorLevel = level,
                SystemErrorDetailMessage = systemError.DetailMessage,
                SystemErrorSimpleMessage = systemError.SimpleMessage,
                SystemErrorSolution = systemError.Solution
            });
        }

        private static void AddSystemError149(ILegacyDbMigrator alarmDbMigrator)
        {
            var systemError = SystemError.Defaults.FirstOrDefault(x => x.Id == 149);

            if (systemError is not null)
            {
                // INSERT OR IGNORE skips a row that conflicts with a table constraint instead of
                // raising an error, so no count query is needed here.
                alarmDbMigrator
                    .ExecuteNonQuery(@"INSERT OR IGNORE INTO syserr_definition(msg_id, error_code, type_id, level_id, detail_msg, simple_msg, solution) VALUES(
                        @SystemErrorId , @SystemErrorErrorCode, @SystemErrorType, @SystemErrorLevel, @SystemErrorDetailMessage, @SystemErrorSimpleMessage, @SystemErrorSolution)", new
                        {
                            SystemErrorId = systemError.Id,
                            SystemErrorErrorCode = systemError.ErrorCode,
                            SystemErrorType = (int)systemError.SystemErrorType,
                            SystemErrorLevel = (int)systemError.Level,
                            SystemErrorDetailMessage = systemError.DetailMessage,
                            SystemErrorSimpleMessage = systemError.SimpleMessage,
                            SystemErrorSolution = systemError.Solution
                        });
            }
        }
    }
}
