/*
 * Supplies the ILegacyDbMigrator for an ObjectType; the migrator is IDisposable.
 */
namespace Domain.Core.Common.Compatibility
{
    internal interface ILegacyDbMigratorFactory
    {
        ILegacyDbMigrator GetDbMigrator(ObjectType type);
    }
}
