/*
 * Opens a legacy database file through DbContextBase, adding nothing further.
 */
using Domain.Core.Internals;

namespace Domain.Core.Common.Compatibility;

internal class LegacyDbContext : DbContextBase
{
    public LegacyDbContext(string dbFullPath)
        : base(dbFullPath)
    {
    }
}
