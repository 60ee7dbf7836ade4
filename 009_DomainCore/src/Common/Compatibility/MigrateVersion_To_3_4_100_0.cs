using System;

namespace Domain.Core.Common.Compatibility
{
    internal class MigrateVersion_To_3_4_100_0 : VersionMigrationBase
    {
        public static readonly Version VersionNo = new Version("3.4.100.0");

        public override Version CompatibilityVersion => VersionNo;

        public MigrateVersion_To_3_4_100_0(IMigrationDependency migrationDependency)
        {
            // Items run in this order, so variable folders are migrated before variables, whose
            // types look folders up in the cache.
            AddMigration(new AlarmMigration_To_3_4_100_0(migrationDependency));
            AddMigration(new VariableFolderMigration_To_3_4_100_0(migrationDependency));
            AddMigration(new TargetMigration_To_3_4_100_0(migrationDependency));
            AddMigration(new VariableMigration_To_3_4_100_0(migrationDependency));
            AddMigration(new ConverterMigration_To_3_4_100_0(migrationDependency));
            AddMigration(new LocalVariableMigration_To_3_4_100_0(migrationDependency));
            AddMigration(new ScreenMigration_To_3_4_100_0(migrationDependency));
        }
    }
}
