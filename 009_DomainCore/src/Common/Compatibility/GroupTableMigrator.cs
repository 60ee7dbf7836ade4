/*
 * Migrates rows of the groups table into GroupEntity objects and links each group to a family that
 * was migrated earlier. For each record it looks up the parent family in the migration cache by
 * the old family_id. It keeps that family's name and new id in fields, which CreateResultItem
 * later reads to build the result item's dotted full name and parent list. Families must therefore
 * already be in the cache before this migrator runs. The values in those fields always describe
 * the record converted most recently.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;
using Domain.Core.RecipeManagement;

namespace Domain.Core.Common.Compatibility;

internal class GroupTableMigrator(string destinationDbPath, string sourceDbPath, MigrationContext migrationContext)
    : DbToDbMigratorBase<GroupEntity>(destinationDbPath, sourceDbPath, migrationContext)
{
    /// <summary>
    /// These two fields are overwritten on every converted record, so CreateResultItem only reports
    /// the right parent if it runs after the conversion of the same group.
    /// </summary>
    private string _familyName;
    private Guid _familyId;
    private int _order = 1;

    protected override DbContextBase GetDbContext(bool isOldDb = false)
    {
        return new RecipeDbContext(isOldDb ? SourceDbPath : DestinationDbPath)
        {
            StoreInfo = MigrationContext?.StoreInfo
        };
    }

    protected override string GetSelectQuery()
    {
        return @"SELECT group_id,
                            family_id,
                            label,
                            group_name,
                            description,
                            access_right
                       FROM groups";
    }

    protected override async IAsyncEnumerable<(GroupEntity entity, LegacyId legacyId)> ConvertToEntitiesAsync(
        DbContextBase dbContext, DbDataReader record)
    {
        await Task.CompletedTask.ConfigureAwait(false);
        var familyId = Convert.ToInt64(record["family_id"].ToString(), CultureInfo.InvariantCulture);
        var groupId = Convert.ToInt64(record["group_id"].ToString(), CultureInfo.InvariantCulture);
        // This expects the family migrator to have cached the family under LegacyId(family_id).
        var item = MigrationContext.Cache.GetItemById(ObjectType.Family, new LegacyId(familyId));
        _familyName = item.FullName;
        _familyId = item.UniqueId;
        var entity = new GroupEntity
        {
            UniqueId = Guid.NewGuid(),
            Id = groupId,
            FamilyId = item.UniqueId,
            Name = PrimitiveValueConverter.ConvertToString(record["group_name"]),
            Description = PrimitiveValueConverter.ConvertToString(record["description"]),
            Label = PrimitiveValueConverter.ConvertToString(record["label"]),
            Order = _order++
        };

        // The composite key (family_id, group_id), e.g. (3, 7), identifies the group, so group ids
        // only need to be unique within their family.
        yield return (entity, new LegacyId(new ValueTuple<long, long>(familyId, groupId)));
    }

    protected override ObjectType GetObjectType()
    {
        return ObjectType.Group;
    }

    protected override MigratedItem CreateResultItem(GroupEntity entity)
    {
        return new MigratedItem(entity.UniqueId, GetFullName(entity.Name), null, GetParentIds());
    }

    private string GetFullName(string name)
    {
        // For example, family "Main" and group "Pumps" give "Main.Pumps".
        return $"{_familyName}.{name}";
    }

    private Guid?[] GetParentIds()
    {
        return new Guid?[] { _familyId };
    }
}
