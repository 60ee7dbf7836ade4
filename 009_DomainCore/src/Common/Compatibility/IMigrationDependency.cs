/*
 * Bundles what a migration draws on: the project cache path, service dependencies, legacy database
 * and file migrators, the project Version and a progress reporter, all read-only.
 */
using System;
using Domain.Core.ScreenDesign.Internals;

namespace Domain.Core.Common.Compatibility
{
    internal interface IMigrationDependency
    {
        string CurrentProjectCachePath { get; }

        IServiceDependencies ServiceDependencies { get; }

        ILegacyDbMigratorFactory LegacyDbMigratorFactory { get; }

        ILegacyFileMigrator LegacyFileMigrator { get; }

        Version ProjectVersion { get; }

        ProgressReporter ProgressReporter { get; }
    }
}
