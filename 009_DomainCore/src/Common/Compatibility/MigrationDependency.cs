/*
 * Holds the shared context that the migration items read: cache path, service dependencies, legacy
 * database and file migrators, project version and progress reporter. Each value is set once in
 * the constructor and exposed through a get-only property. Unlike the items, this class checks no
 * argument for null.
 */
using System;

namespace Domain.Core.Common.Compatibility
{
    internal class MigrationDependency : IMigrationDependency
    {
        public MigrationDependency(string projectCachePath, IServiceDependencies serviceDependencies,
            ILegacyDbMigratorFactory legacyDbMigratorFactory, ILegacyFileMigrator fileMigrator, Version projectVersion, ProgressReporter progressReporter)
        {
            CurrentProjectCachePath = projectCachePath;
            ServiceDependencies = serviceDependencies;
            LegacyDbMigratorFactory = legacyDbMigratorFactory;
            LegacyFileMigrator = fileMigrator;
            ProjectVersion = projectVersion;
            ProgressReporter = progressReporter;
        }

        /// <summary>
        /// This is the root that LocalVariableMigration_To_3_4_100_0 searches recursively for
        /// LocalVariables.db files.
        /// </summary>
        public string CurrentProjectCachePath { get; }
        public IServiceDependencies ServiceDependencies { get; }
        public ILegacyDbMigratorFactory LegacyDbMigratorFactory { get; }
        public ILegacyFileMigrator LegacyFileMigrator { get; }
        public Version ProjectVersion { get; }
        public ProgressReporter ProgressReporter { get; }
    }
}
