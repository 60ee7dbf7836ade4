/*
 * Creates SystemErrorGroup.dat in the current project cache folder when it does not yet exist. The
 * file holds two properties: SystemError set to "SystemErrorGroup" and Enable set to false. The
 * cache path is captured from the migration dependency at construction, and MigrateAsync does the
 * file work synchronously before returning a completed task.
 */
using System.IO;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility.VersionMigration
{
    internal class AlarmMigrator_To_3_1_100_27 : LegacyMigrationItemBase
    {
        private readonly string _currentProjectCachePath;
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_ALARM";

        public AlarmMigrator_To_3_1_100_27(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
            _currentProjectCachePath = migrationDependency.CurrentProjectCachePath;
        }

        public override ObjectType ObjectType => ObjectType.Alarm;

        protected override Task MigrateAsync()
        {
            CreateSystemErrorGroupFile();

            return Task.CompletedTask;
        }

        private void CreateSystemErrorGroupFile()
        {
            var systemErrorGroupPath = Path.Combine(_currentProjectCachePath, "SystemErrorGroup.dat");

            // No action required if the file already exists
            if (File.Exists(systemErrorGroupPath))
            {
                return;
            }

            // Create empty file
            File.Create(systemErrorGroupPath).Close();

            var properties = new System.Collections.Generic.Dictionary<string, object>
                             {
                                 { "SystemError", "SystemErrorGroup" },
                                 { "Enable", false }
                             };

            // The handle from File.Create is closed before this call; IsLastStep is passed through
            // from the base class unchanged.
            LegacyFileMigrator.Write(systemErrorGroupPath, properties, IsLastStep);
        }
    }
}
