/*
 * Migrates the source bt_users table into UserEntity rows, giving each user a new Guid and finding
 * the new Guid of the user's old group_id through the migration cache, by legacy id. When a
 * connection opens, the source table gets a description column if it lacks one, because the select
 * names that column. Each result item records the user's group as its parent.
 */
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;
using Domain.Core.UserManagement;

namespace Domain.Core.Common.Compatibility;

internal class UserTableMigrator : DbToDbMigratorBase<UserEntity>
{
    /// <summary>
    /// Starts at 1 and grows by one for each converted row, so the Order values follow the sequence
    /// in which rows are read.
    /// </summary>
    private int _order = 1;

    public UserTableMigrator(string destinationDbPath, string sourceDbPath,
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
        return $"select user_id,name,group_id,description,password, last_update, passwordhashed from bt_users";
    }

    protected override async IAsyncEnumerable<(UserEntity entity, LegacyId legacyId)> ConvertToEntitiesAsync(DbContextBase dbContext, DbDataReader record)
    {
        await Task.CompletedTask.ConfigureAwait(false);

        var userId = record.GetInt64(0);
        var groupId = record.GetInt64(2);

        // Password and description are read with GetValue and as string, so a DBNull in either
        // becomes null. GroupId needs the group's entry to be in the cache already.
        UserEntity entity = new UserEntity
        {
            UniqueId = Guid.NewGuid(),
            Name = record.GetString(1),
            Password = record.GetValue(4) as string,
            Description = record.GetValue(3) as string,
            LastUpdate = record.GetFieldValue<uint>(5),
            HasHashedPassword = record.GetBoolean(6),
            GroupId = GetUserGroupUniqueId(groupId),
            Order =  _order++
        };

        yield return (entity, new(userId));
    }

    /// <summary>
    /// If the cache holds no item for this legacy group id, reading UniqueId throws a
    /// NullReferenceException.
    /// </summary>
    private Guid GetUserGroupUniqueId(long groupId)
    {
        return MigrationContext.Cache.GetItemById(ObjectType.UserGroup, new LegacyId(groupId))!.UniqueId;
    }

    protected override void OnConnectionOpened(DbConnection connection)
    {
        AddDescriptionColumnIfNotExists(connection);
    }

    private static void AddDescriptionColumnIfNotExists(DbConnection connection)
    {
        var columnExists = false;

        using (var checkCommand = connection.CreateCommand())
        {
            checkCommand.CommandText = "PRAGMA table_info(bt_users);";

            using (var reader = checkCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    if(reader["name"].ToString().Equals("description", StringComparison.OrdinalIgnoreCase))
                    {
                        columnExists = true;
                        break;
                    }
                }

                if (!columnExists)
                {
                    using var alterCommand = connection.CreateCommand();
                    alterCommand.CommandText = "ALTER TABLE bt_users ADD COLUMN description TEXT;";
                    alterCommand.ExecuteNonQuery();
                }
            }
        }
    }

    protected override ObjectType GetObjectType()
    {
        return ObjectType.User;
    }

    /// <summary>
    /// The group's Guid is the only parent id.
    /// </summary>
    protected override MigratedItem CreateResultItem(UserEntity entity)
    {
        return new(entity.UniqueId, entity.Name,
            parentIds: [entity.GroupId]);
    }
}
