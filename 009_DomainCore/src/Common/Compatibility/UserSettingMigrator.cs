/*
 * Migrates a user-settings file into a UserSettings model through a UserSettingConverter built on
 * the same migration context. It tags the object as ObjectType.UserSetting and always uses legacy
 * id 1, whatever the properties hold.
 */
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.UserManagement;
using System.Collections.Generic;

namespace Domain.Core.Common.Compatibility
{
    internal class UserSettingMigrator : FileToFileMigratorBase<UserSettings>
    {
        public UserSettingMigrator(
            string srcFilePath,
            string destinationFilePath,
            MigrationContext migrationContext)
            : base(
                  srcFilePath,
                  destinationFilePath,
                  migrationContext,
                  new UserSettingConverter(migrationContext))
        {
        }

        protected override ObjectType GetObjectType()
        {
            return ObjectType.UserSetting;
        }

        protected override LegacyId GetLegacyId(IDictionary<string, object> properties)
        {
            return new LegacyId(1L);
        }
    }
}
