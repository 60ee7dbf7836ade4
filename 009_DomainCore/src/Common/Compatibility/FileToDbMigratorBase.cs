/*
 * Migrates one legacy file into the database by reading it into models through the base class and
 * converting each model to an entity. For each entity it also stores a migrated item in the
 * migration context cache under its legacy id. All entities are then bulk-inserted through a
 * single database context, and the result holds one item with the entity count. Subclasses supply
 * the object type, legacy id, database context and model-to-entity conversion, and can override
 * the insert and the cached item.
 */
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using EfCore.Extensions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    internal abstract class FileToDbMigratorBase<TModel, TEntity> : FileToModelBase<TModel>, IMigrator
        where TModel : PropertyObject
        where TEntity : class, IEntity
    {
        protected FileToDbMigratorBase(string srcFilePath, MigrationContext migrationContext,
            ConventionalModelSchemaConverter conventionalModelSchemaConverter) :
            base(srcFilePath, migrationContext, conventionalModelSchemaConverter)
        {
        }

        /// <summary>
        /// All conversion (including cache entries and bindings) completes before any insert, and
        /// the single result item counts the converted entities.
        /// </summary>
        public async Task<MigrationResultCollection> MigrateAsync()
        {
            var entities = await ConvertFileToEntities().ConfigureAwait(false);
            await SaveDataAsync(entities).ConfigureAwait(false);
            var result = new MigrationResultCollection();
            var resultItem = new MigrationResultItem(GetObjectType(), entities.Count);
            result.Add(resultItem);
            return result;
        }

        protected virtual async Task<IList<TEntity>> ConvertFileToEntities()
        {
            var entities = new List<TEntity>();
            // Enumerating to the end matters: the base enumerator adds the schema bindings to the
            // migration context only after its last record.
            await foreach (var item in ConvertFileToModel().ConfigureAwait(false))
            {
                var model = item.Model;
                var legacyId = item.LegacyId;
                var entity = ConvertModelToEntity(model);
                entities.Add(entity);
                // Keyed by object type and legacy id, so later migrations can look up the new
                // entity's unique id and name from an old reference.
                MigrationContext.Cache.AddItem(GetObjectType(), legacyId, CreateMigratedItem(model, entity));
            }

            return entities;
        }

        protected abstract DbContextBase GetDbContext();
        protected abstract TEntity ConvertModelToEntity(TModel model);

        protected virtual async Task SaveDataAsync(IList<TEntity> entities)
        {
            // An empty or null list returns without creating a database context.
            if (entities != null && entities.Count > 0)
            {
                var dbContext = GetDbContext();
                // The context is disposed once the bulk insert finishes, whether or not it
                // succeeds.
                await using (dbContext.ConfigureAwait(false))
                {
                    await InsertBulkOverride(dbContext, entities).ExecuteAsync().ConfigureAwait(false);
                }
            }
        }

        protected virtual InsertOperation<TEntity> InsertBulkOverride(DbContextBase dbContext, IList<TEntity> entities)
        {
            return dbContext.InsertBulk(entities);
        }

        /// <summary>
        /// Name stays null for entities that do not implement INamedEntity.
        /// </summary>
        protected virtual MigratedItem CreateMigratedItem(PropertyObject model, TEntity entity) => new MigratedItem(entity.UniqueId, (entity as INamedEntity)?.Name);
    }
}
