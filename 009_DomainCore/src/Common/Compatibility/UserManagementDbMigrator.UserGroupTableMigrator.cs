/*
 * Turns each row of the source user_group table into a new UserGroupEntity with a fresh Guid,
 * keeping the old group_id as its LegacyId so the old id can later be mapped to the new entity.
 */
using System.Data.Common;
using Bellero.Shared.Extensions;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;
using Domain.Core.UserManagement;

namespace Domain.Core.Common.Compatibility;

internal class UserGroupTableMigrator : DbToDbMigratorBase<UserGroupEntity>
{
    /// <summary>
    /// Counter held by each instance that sets Order in the sequence rows are read: the first row
    /// gets 1, the second 2, and so on.
    /// </summary>
    private int _order = 1;

    public UserGroupTableMigrator(string destinationDbPath, string sourceDbPath,
        MigrationContext migrationContext) : base(destinationDbPath, sourceDbPath, migrationContext) { }

    protected override DbContextBase GetDbContext(bool isOldDb = false)
    {
        return new UserManagementDbContext(isOldDb ? SourceDbPath : DestinationDbPath)
        {
            StoreInfo = MigrationContext?.StoreInfo
        };
    }

    protected override string GetSelectQuery()
    {
        return $"select group_id,name, security_level,access_right from user_group";
    }

    /// <summary>
    /// Yields exactly one entity per record, and the column indexes 0 to 3 follow the order of the
    /// select list.
    /// </summary>
    protected override async IAsyncEnumerable<(UserGroupEntity entity, LegacyId legacyId)> ConvertToEntitiesAsync(DbContextBase dbContext, DbDataReader record)
    {
        await Task.CompletedTask.ConfigureAwait(false);
        
        var groupId = record.GetInt64(0);
        UserGroupEntity entity = new UserGroupEntity
        {
            UniqueId = Guid.NewGuid(),
            Name = record.GetString(1),
            Level = record.GetInt32(2),
            RemoteAccessRight = record.GetInt32(3),
            Order =  _order++
        };
        yield return (entity, new(groupId));
    }

    protected override ObjectType GetObjectType()
    {
        return ObjectType.UserGroup;
    }
}
