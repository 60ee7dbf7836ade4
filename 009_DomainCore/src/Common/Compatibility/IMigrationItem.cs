/*
 * A single migration step, tagged with its ObjectType, that runs asynchronously.
 */
namespace Domain.Core.Common.Compatibility
{
    public interface IMigrationItem
    {
        Task PerformMigrationAsync();

        ObjectType ObjectType { get; }
    }
}
