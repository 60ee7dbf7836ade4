/*
 * Upgrades the user database in two steps. First the Version row in db_information is set to
 * 1.0.3. Then the user_group table gains an access_right integer column defaulting to 0 if it
 * lacks one. Both steps share one migrator, which is disposed when MigrateAsync returns, and each
 * step is skipped when its table is missing.
 */
using System;
using System.Data;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_1_100_241
{
    internal class UserManagementMigrator_3_1_100_241 : LegacyMigrationItemBase
    {
        public const string DbVersion = "1.0.3";
        public const string UsersGroupTableName = "user_group";
        public const string RemoteAccessRightDbName = "access_right";

        public override ObjectType ObjectType => ObjectType.Security;
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_USER";

        public UserManagementMigrator_3_1_100_241(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
        }

        protected override System.Threading.Tasks.Task MigrateAsync()
        {
            using var userOperatingTableMigrator = GeLegacyDbMigrator();
            UpdateDbVersion(userOperatingTableMigrator);
            AddRemoteAccessRightColumn(userOperatingTableMigrator);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private static void AddRemoteAccessRightColumn(ILegacyDbMigrator userGroupMigrator)
        {
            if (CompatibilityHelper.TableExists(userGroupMigrator, UsersGroupTableName))
            {
                var isExists = false;
                foreach (IDataRecord dr in userGroupMigrator.ExecuteReader("PRAGMA table_info(" + UsersGroupTableName + ");"))
                {
                    var columnName = dr["name"].ToString();
                    if (columnName == RemoteAccessRightDbName)
                    {
                        isExists = true;
                        break;
                    }
                }

                if (!isExists)
                {
                    userGroupMigrator.ExecuteNonQuery(@"ALTER TABLE user_group ADD COLUMN access_right INTEGER DEFAULT ( 0 );");
                }
            }
        }

        private void UpdateDbVersion(ILegacyDbMigrator dbMigrator)
        {
            if (CompatibilityHelper.TableExists(dbMigrator, "db_information"))
            {
                // The UPDATE only changes an existing Version row; if none exists, no row is
                // inserted.
                dbMigrator.ExecuteNonQuery($"UPDATE db_information SET Value='{DbVersion}' WHERE key='Version'");
            }
        }
    }
}
