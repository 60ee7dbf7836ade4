/*
 * Carries state for creating, patching and updating entities: a name generator, an id generator
 * and counters for existing entities, a map from Guid to paired model and entity with names in
 * use, and a map from Guid to entity. The classes share no state and neither reference nor call
 * one another; each only stores what its caller passes in or sets.
 */
using System;
using System.Collections.Generic;

namespace Domain.Core.Common
{
    internal class ExistingEntityInfo
    {
        public Bellero.Shared.UniqueNameGenerator NameGenerator { get; } = new();

        public Bellero.Shared.UniqueLongGenerator IdGenerator { get; } = new(1);

        public int ExistingCount { get; set; }

        public long MaxOrder { get; set; }
    }

    internal class PatchEntityInfo<TEntity, TModel>
        where TEntity : class
        where TModel : class
    {
        /// <summary>
        /// Starts with no names in use; callers may add the names that a rename must avoid.
        /// </summary>
        public PatchEntityInfo(IDictionary<Guid, ModelPair<TModel, TEntity>> models)
            : this(models, new HashSet<string>())
        {
        }

        public PatchEntityInfo(IDictionary<Guid, ModelPair<TModel, TEntity>> models, ICollection<string> existingNames)
        {
            // A null name collection falls back to a shared, fixed-size empty array, so no names
            // count as in use.
            ExistingNames = existingNames ?? Array.Empty<string>();
            // Unlike the names, the model map is required and null throws.
            Models = models ?? throw new ArgumentNullException(nameof(models));
        }

        public ICollection<string> ExistingNames { get; }

        public IDictionary<Guid, ModelPair<TModel, TEntity>> Models { get; }

        public int ExistingCount { get; set; }
    }

    public class ModelPair<TModel, TEntity>
        where TModel : class
        where TEntity : class
    {
        /// <summary>
        /// Neither argument is null-checked, so Model or Entity may be null.
        /// </summary>
        public ModelPair(TModel model, TEntity entity)
        {
            Model = model;
            Entity = entity;
        }

        public TModel Model
        {
            get;
        }

        public TEntity Entity
        {
            get;
        }
    }

    public class UpdateEntityInfo<TEntity>
        where TEntity : class
    {
        public IDictionary<Guid, TEntity> Entities { get; }

        public UpdateEntityInfo(IDictionary<Guid, TEntity> entities)
        {
            // Null throws here, so Entities is never null afterwards.
            Entities = entities ?? throw new ArgumentNullException(nameof(entities));
        }
    }
}
