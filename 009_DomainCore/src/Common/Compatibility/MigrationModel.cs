/*
 * Defines the base classes for migration steps and the records they produce.
 * LegacyMigrationItemBase forms a singly linked chain: PerformMigrationAsync runs its own
 * MigrateAsync, then the successor set through SetNextMigrator, and so on down the chain.
 * MigrationItemBase runs only itself and builds a LegacyPropertyObjectDeserializer from the
 * service provider. MigratedItem and its subclasses record the new id, name, subtype and distinct
 * parent ids of a migrated object, and MigrationResultItem holds a count per object type.
 */
using Domain.Core.Common.Compatibility;
using Domain.Core.ConverterManagement;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.VariableManagement;
using Domain.Core.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.Common.Compatibility
{
    internal abstract class LegacyMigrationItemBase : IMigrationItem, IComponentProgressInfo
    {
        protected LegacyMigrationItemBase(IMigrationDependency migrationDependency)
        {
            MigrationDependency = migrationDependency;
        }

        /// <summary>
        /// Holds a single successor; calling SetNextMigrator again replaces it.
        /// </summary>
        public IMigrationItem NextMigrator { get; private set; }

        public IMigrationDependency MigrationDependency { get; }

        public bool IsLastStep => NextMigrator == null;

        public abstract string ProgressKey { get; protected set; }

        public async Task PerformMigrationAsync()
        {
            await MigrateAsync().ConfigureAwait(false);
            // The successor runs only after this step's MigrateAsync completes, and an exception
            // here skips the rest of the chain.
            if (NextMigrator != null)
            {
                await NextMigrator.PerformMigrationAsync().ConfigureAwait(false);
            }
        }

        protected abstract Task MigrateAsync();

        public abstract ObjectType ObjectType { get; }

        public ILegacyDbMigrator GeLegacyDbMigrator()
        {
            // Resolved from the factory on each call, keyed by this item's ObjectType.
            return MigrationDependency.LegacyDbMigratorFactory.GetDbMigrator(ObjectType);
        }

        public ILegacyFileMigrator LegacyFileMigrator => MigrationDependency.LegacyFileMigrator;

        public void SetNextMigrator(IMigrationItem nextMigrator)
        {
            NextMigrator = nextMigrator;
        }
    }

    internal abstract class MigrationItemBase : IMigrationItem, IComponentProgressInfo
    {
        protected MigrationItemBase(IServiceDependencies serviceDependencies)
        {
            ServiceDependencies = serviceDependencies;
            // GetService returns null when no IPropertyObjectFactory is registered, and that null
            // is passed on to the deserializer.
            LegacyPropertyObjectDeserializer = new LegacyPropertyObjectDeserializer(ServiceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>());
        }

        public IServiceDependencies ServiceDependencies { get; }

        public Task PerformMigrationAsync()
        {
            // No successor chaining here, unlike LegacyMigrationItemBase.
            return MigrateAsync();
        }

        protected abstract Task MigrateAsync();

        public abstract ObjectType ObjectType { get; }

        public LegacyPropertyObjectDeserializer LegacyPropertyObjectDeserializer { get; }

        public abstract string ProgressKey { get; }
    }

    public class MigrationResultCollection : List<MigrationResultItem>
    {
        public MigrationResultCollection()
        {
        }
    }

    public class MigratedItem
    {
        public MigratedItem(Guid newId, string objectFullName, string subType = null, params Guid?[] parentIds)
        {
            UniqueId = newId;
            FullName = objectFullName;
            SubType = subType;
            // Null parents are dropped and duplicates removed, so (A, null, A, B) gives [A, B].
            // Passing no parents gives an empty array, while an explicit null array leaves
            // ParentIds null.
            ParentIds = parentIds?.Where(x => x.HasValue).Select(x => x.Value).Distinct().ToArray();
        }

        public Guid UniqueId { get; }

        public string SubType { get; }

        public virtual string FullName { get; }

        public Guid[] ParentIds { get; }
    }

    internal class ProjectSettingsMigratedItem : MigratedItem
    {
        public ProjectSettings Settings { get; }

        /// <summary>
        /// A null settings throws NullReferenceException; the explicit null parent array leaves
        /// ParentIds null.
        /// </summary>
        public ProjectSettingsMigratedItem(ProjectSettings settings) : base(settings.UniqueId, settings.Name, settings.SubType, null)
        {
            Settings = settings;
        }
    }

    internal class EquipmentMigratedItem : MigratedItem
    {
        public EquipmentMigratedItem(Guid newId, string objectFullName, string subType, string driverName, params Guid?[] parentIds) : base(newId, objectFullName, subType, parentIds)
        {
            DriverName = driverName;
        }

        public string DriverName { get;  }
    }

    internal class LanguageTextMigratedItem : MigratedItem
    {
        public LanguageTextMigratedItem(Guid newId, string objectFullName, IList<string> languageTexts) : base(newId, objectFullName, null, null)
        {
            LanguageTexts = languageTexts;
        }

        public IList<string> LanguageTexts { get; set; }
    }

    internal class VariableFolderMigratedItem : MigratedItem
    {
        /// <summary>
        /// No name is passed to the base because FullName is read from the entity. A null entity
        /// yields a single null parent, which is filtered into an empty ParentIds.
        /// </summary>
        public VariableFolderMigratedItem(Guid newId, string tableName, VariableFolderEntity entity) : base(newId, null, null, entity?.ParentId )
        {
            TableName = tableName;
            Entity = entity;
        }

        public override string FullName => Entity?.Name;
        
        public string TableName { get; }

        public VariableFolderEntity Entity { get; }
    }

    internal class VariableTypeMigratedItem : MigratedItem
    {
        public VariableTypeMigratedItem(Guid newId, VariableTypeEntity entity) : base(newId, null, null, entity?.ParentId)
        {

            Entity = entity;
        }

        public override string FullName => GetFullName();

        private string GetFullName()
        {
            // With folder "F", parent "P" and name "N" this gives "F.P.N". Without a parent it
            // gives "F.N", without both it gives "N", and a null entity gives an empty string.
            var fullName = string.IsNullOrEmpty(Entity?.ParentName) ? Entity?.Name : Entity?.ParentName + "." + Entity?.Name;
            return string.IsNullOrEmpty(Entity?.FolderName)? fullName ?? string.Empty : Entity?.FolderName + "." + fullName;
        }

        public VariableTypeEntity Entity { get; }
    }

    internal class VariableMigratedItem : MigratedItem
    {
        public VariableMigratedItem(Guid newId, string objectFullName, string subType, long order, params Guid?[] parentIds) : base(newId, objectFullName, subType, parentIds)
        {
            Order = order;
        }

        public long Order { get; }
    }

    internal class ConverterMigratedItem : MigratedItem
    {
        public ConverterType ConverterType { get; }

        /// <summary>
        /// No parent ids are passed, so ParentIds is an empty array.
        /// </summary>
        public ConverterMigratedItem(Guid newId, string name, string subType, ConverterType converterType) : base(newId, name, subType)
        {
            ConverterType = converterType;
        }
    }

    public class MigrationResultItem
    {
        public MigrationResultItem(ObjectType objectType, int migratedItemCount)
        {
            ObjectType = objectType;
            Count = migratedItemCount;
        }

        public ObjectType ObjectType { get; }

        /// <summary>
        /// The only settable member; it stays null unless set after construction.
        /// </summary>
        public Guid? ScreenId { get; set; }

        public int Count { get; }
    }
}
