/*
 * Lets a migration item expose one asynchronous step that callers await.
 */
namespace Domain.Core.Common.Compatibility
{
    public interface IAfterLoadMigrationItem
    {
        Task PerformAfterLoadMigrationAsync();
    }
}
