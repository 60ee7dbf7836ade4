/*
 * Copies rows of the families table from the source database into FamilyEntity objects for the
 * destination database, working as one table step of a database-to-database migration. The base
 * class is expected to run the select query against the source context and pass each record to
 * ConvertToEntitiesAsync. Each record becomes one entity, paired with a LegacyId built from its
 * old numeric family_id. The group migrator later uses that LegacyId to find the migrated family.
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

internal class FamilyTableMigrator(string destinationDbPath, string sourceDbPath, MigrationContext migrationContext)
    : DbToDbMigratorBase<FamilyEntity>(destinationDbPath, sourceDbPath, migrationContext)
{
    /// <summary>
    /// Counter shared across every converted row: the first row read gets Order 1, the next gets 2,
    /// and so on, in the order the reader returns them.
    /// </summary>
    private int _order = 1;

    protected override DbContextBase GetDbContext(bool isOldDb = false)
    {
        // isOldDb selects the source file for reading, and otherwise the destination file for
        // writing.
        return new RecipeDbContext(isOldDb ? SourceDbPath : DestinationDbPath)
        {
            StoreInfo = MigrationContext?.StoreInfo
        };
    }

    protected override string GetSelectQuery()
    {
        return @"SELECT family_id,
                            label,
                            family_name,
                            description,
                            access_right
                            from families";
    }

    protected override async IAsyncEnumerable<(FamilyEntity entity, LegacyId legacyId)> ConvertToEntitiesAsync(
        DbContextBase dbContext, DbDataReader record)
    {
        // Completes at once; the method has no real asynchronous work and yields exactly one
        // entity per record.
        await Task.CompletedTask.ConfigureAwait(false);
        var entity = new FamilyEntity
        {
            UniqueId = GetUniqueId(),
            Id = Convert.ToInt64(record["family_id"].ToString(), CultureInfo.InvariantCulture),
            Name = PrimitiveValueConverter.ConvertToString(record["family_name"]),
            Description = PrimitiveValueConverter.ConvertToString(record["description"]),
            Label = PrimitiveValueConverter.ConvertToString(record["label"]),
            Order = _order++
        };

        // The legacy key is the old family_id on its own, e.g. LegacyId(5), which the group
        // migrator looks up in the migration cache.
        yield return (entity, new LegacyId(entity.Id));
    }

    protected override ObjectType GetObjectType()
    {
        return ObjectType.Family;
    }
}
