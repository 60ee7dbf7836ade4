/*
 * Rebuilds ConvertersView in the converter database so that each row also carries a display name
 * computed by LocalizeConverter from its converter type. PerformMigrationAsync gets a migrator for
 * the Converter type, passes it to CreateConverterView and disposes it once the view is rebuilt.
 */
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    internal class ConverterMigration_To_3_4_100_0 : IMigrationItem
    {
        private readonly IMigrationDependency _migrationDependency;

        public ConverterMigration_To_3_4_100_0(IMigrationDependency migrationDependency)
        {
            _migrationDependency = migrationDependency ?? throw new System.ArgumentNullException(nameof(migrationDependency));
        }

        public ObjectType ObjectType => ObjectType.Converter;

        public Task PerformMigrationAsync()
        {
            using (var dbMigrator = _migrationDependency.LegacyDbMigratorFactory.GetDbMigrator(ObjectType))
            {
                CreateConverterView(dbMigrator);
                return Task.CompletedTask;
            }
        }

        private static void CreateConverterView(ILegacyDbMigrator dbMigrator)
        {
            // Dropping first is what makes the CREATE VIEW IF NOT EXISTS below replace an older
            // view definition; without the drop, an existing view would be kept unchanged.
            dbMigrator.ExecuteNonQuery(@"DROP VIEW IF EXISTS ConvertersView");
            dbMigrator.ExecuteNonQuery(
                @"CREATE VIEW IF NOT EXISTS ConvertersView([UniqueId], [Name], [Order], [ConverterType], [ConverterTypeDisplayName], [Description], [Data])
 AS 
SELECT [UniqueId], [Name], [Order], [ConverterType], LocalizeConverter([ConverterType]) [ConverterTypeDisplayName], [Description], [Data]
FROM [Converters]");
        }
    }
}
