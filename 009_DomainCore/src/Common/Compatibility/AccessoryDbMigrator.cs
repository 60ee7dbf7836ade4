/*
 * Prepares the destination accessory database and supplies the table migrators that copy data into
 * it from a source database path. InitializeDbAsync opens a context on the destination path and
 * runs one query against it. GetTableMigrators returns a single accessory table migrator bound to
 * both paths and the shared migration context.
 */
using Domain.Core.AccessoryManagement;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Bellero.Shared.Extensions.AsyncEnumerableExtensions;

namespace Domain.Core.Common.Compatibility
{
  /// <summary>
  /// 附件库迁移器，负责从旧版数据库迁移到新版数据库
  /// </summary>
  class AccessoryDbMigrator : DbMigratorBase
  {
    /// <summary>
    /// 构造函数
    /// </summary>
    public AccessoryDbMigrator(string destinationDbPath, MigrationContext migrationContext) : base(destinationDbPath,
      migrationContext)
    {
    }

    protected override async Task InitializeDbAsync()
    {
      // StoreInfo is taken from the migration context when there is one; a null context leaves
      // StoreInfo null.
      var accessoryDbContext = new AccessoryDbContext(DestinationDbPath) {StoreInfo = MigrationContext?.StoreInfo};
      await using (accessoryDbContext.ConfigureAwait(false))
      {
        // The query's result is discarded; the call makes the context open and query the
        // destination database through the Accessories set.
        await accessoryDbContext.Accessories.AnyAsync().ConfigureAwait(false);
      }
    }

    protected override IEnumerable<IMigrator> GetTableMigrators(string sourceDbPath) => new List<IMigrator>
    {
      new AccessoryTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext)
    };
  }
}
