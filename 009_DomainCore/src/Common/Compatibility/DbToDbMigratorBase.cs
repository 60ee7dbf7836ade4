/*
 * Base for migrators that copy one entity type from a source database into a destination database.
 * MigrateAsync runs a fixed sequence. ReadDataAsync streams source rows through the subclass's
 * ConvertToEntitiesAsync, and each entity is collected and may be cached by legacy id.
 * UpdateCacheAsync then sees the whole list, SaveDataAsync bulk-inserts it, and one result item
 * reports the count. Reading and writing each get their own context from GetDbContext, reading
 * with true and writing with the default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Bellero.Shared.Extensions;

using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;

using EfCore.Extensions;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Domain.Core.Common.Compatibility;
internal abstract class DbToDbMigratorBase<TEntity> : IMigrator where TEntity : class
{
    /// <summary>
    /// If set to true, result items will be added to cache during reading of entites
    /// otherwise, add them during <see cref="UpdateCacheAsync(IList{ValueTuple{TEntity, LegacyId}})"/> method.
    /// </summary>
    protected bool AddResultItemsToCacheOnRead = true;

    protected DbToDbMigratorBase(string destinationDbPath, string sourceDbPath, MigrationContext migrationContext)
    {
        // All three arguments are required, so a null value fails here instead of partway through
        // a migration.
        DestinationDbPath = destinationDbPath ?? throw new ArgumentNullException(nameof(destinationDbPath));
        SourceDbPath = sourceDbPath ?? throw new ArgumentNullException(nameof(sourceDbPath));

        MigrationContext = migrationContext ?? throw new ArgumentNullException(nameof(migrationContext));
    }

    protected string DestinationDbPath { get; }
    public MigrationContext MigrationContext { get; }
    protected string SourceDbPath { get; }

    /// <summary>
    /// The context used for writing is created here and disposed once the insert has run, separate
    /// from the one ReadDataAsync uses.
    /// </summary>
    protected async Task BulkInsertData(IList<TEntity> entities)
    {
        var dbContext = GetDbContext();
        await using (dbContext
            .ConfigureAwait(false))
        {
            await InsertBulkOverride(dbContext, entities)
                .ExecuteAsync()
                .ConfigureAwait(false);
        }
    }

    protected virtual InsertOperation<TEntity> InsertBulkOverride(DbContextBase dbContext, IList<TEntity> entities)
    {
        return dbContext.InsertBulk(entities);
    }

    public async Task<MigrationResultCollection> MigrateAsync()
    {
        // The pairs feed UpdateCacheAsync, while the bare entities are what gets saved and
        // counted.
        var entitiesWithLegacyIds = new List<(TEntity entity, LegacyId? legacyId)>();
        var entities = new List<TEntity>();

        await ReadDataAsync()
            .ForEachAsync(x =>
            {
                entitiesWithLegacyIds.Add((x.entity, x.legacyId));
                entities.Add(x.entity);
                // With the default true, each entity that has a legacy id is cached as it is read,
                // and entities without one are not cached here. When the flag is false, caching is
                // left to UpdateCacheAsync.
                if (AddResultItemsToCacheOnRead &&
                    x.legacyId is not null)
                {
                    MigrationContext.Cache.AddItem(GetObjectType(),
                        x.legacyId,
                        CreateResultItem(x.entity),
                        null);
                }
            })
            .ConfigureAwait(false);

        // This runs synchronously after every row is read and before anything is saved.
        UpdateCacheAsync(entitiesWithLegacyIds);

        await SaveDataAsync(entities).ConfigureAwait(false);

        var res = new MigrationResultCollection();

        // The count is entities produced, not source rows, since one row may convert to several
        // entities or none.
        var migrationResultItem = new MigrationResultItem(GetObjectType(), entities.Count);

        res.Add(migrationResultItem);

        return res;
    }

    /// <summary>
    /// Entities that do not implement IEntity throw here, and with caching on read that stops the
    /// migration mid-read. An entity without INamedEntity gets a null name.
    /// </summary>
    protected virtual MigratedItem CreateResultItem(TEntity entity)
    {
        if (entity is IEntity e)
        {
            return new MigratedItem(e.UniqueId,
                (entity as INamedEntity)?.Name!,
                subType: null);
        }

        throw new NotSupportedException("Cannot create result Item as Entity not supports IEntity");
    }

    protected abstract DbContextBase GetDbContext(bool isOldDb = default);

    protected abstract string GetSelectQuery();

    protected abstract ObjectType GetObjectType();

    /// <summary>
    /// The reader stays open while entities are yielded, so the connection is held until the caller
    /// finishes enumerating. The using blocks then dispose reader, command, connection and context,
    /// in that order.
    /// </summary>
    protected virtual async IAsyncEnumerable<(TEntity entity, LegacyId? legacyId)> ReadDataAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        //use old dbcontext instance to prevent sqlite specific exceptions
        var dbContext = GetDbContext(true);
        await using (dbContext
            .ConfigureAwait(false))
        {
            var database = dbContext.Database;

            using (DbConnection connection = database.GetDbConnection())
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = GetSelectQuery();

                    await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                    // This runs after the connection opens but before the select executes, so
                    // overrides can use the same open connection.
                    OnConnectionOpened(connection);

                    using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            await foreach ((TEntity entity, LegacyId? legacyId) in ConvertToEntitiesAsync(dbContext, reader).WithCancellation(cancellationToken).ConfigureAwait(false))
                            {
                                yield return (entity, legacyId);
                            }
                        }
                    }
                }
            }
        }
    }

    protected abstract IAsyncEnumerable<(TEntity entity, LegacyId? legacyId)> ConvertToEntitiesAsync(DbContextBase dbContext, DbDataReader record);

    /// <summary>
    /// Should override to run actions when ReadData DbConnection is opened.
    /// examples: Load foreign keys etc.
    /// </summary>
    protected virtual void OnConnectionOpened(DbConnection connection)
    { }

    protected virtual void UpdateCacheAsync(IList<(TEntity entity, LegacyId? legacyId)> entitiesWithLegacyId)
    { }

    protected virtual async Task SaveDataAsync(IList<TEntity> entities)
    {
        // An empty list skips the insert, so no destination context is created.
        if (entities.Count > 0)
        {
            await BulkInsertData(entities).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// When the identifier cannot be converted, a new random Guid is returned, so the id is not
    /// stable across runs for that input.
    /// </summary>
    protected virtual Guid GetUniqueId(string? guidIdentifier = null)
    {
        if (!PrimitiveValueConverter.TryConvert(guidIdentifier, out Guid value))
        {
            return Guid.NewGuid();
        }
        else
        {
            return value;
        }
    }
}
