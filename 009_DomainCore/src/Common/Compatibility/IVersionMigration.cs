/*
 * Pairs a compatibility Version with the read-only migration items it supplies.
 */
using Version = System.Version;

namespace Domain.Core.Common.Compatibility
{
    public interface IVersionMigration
    {
        Version CompatibilityVersion { get; }

        IReadOnlyCollection<IMigrationItem> GetMigrationItems();
    }
}
