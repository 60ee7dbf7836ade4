using System;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.BindingSystem.Internal;
using Domain.Core.ValidationSystem;
using System.Linq;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Updates the array and indirect 1d array binding to have only 1 binding source when the indexes of indirect 1d array variable is not provided
    /// </summary>
    internal class BindingMigrator_To_3_5_0_0 : IMigrationItem, IAfterLoadMigrationItem
    {
        private readonly IMigrationDependency _migrationDependency;

        public BindingMigrator_To_3_5_0_0(IMigrationDependency migrationDependency)
        {
            _migrationDependency = migrationDependency;
        }

        /// <inheritdoc/>
        public ObjectType ObjectType => ObjectType.Screen;

        /// <inheritdoc/>
        public async Task PerformAfterLoadMigrationAsync()
        {
            var storeInfo = _migrationDependency.ServiceDependencies.ProjectStoreInfo;
            var bindingsCache = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IBindingsCache>();
            var bindingFactory = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IBindingFactory>();
            var validationContext = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IValidationContextFactory>().GetShared(storeInfo);
            IndexedBindingCollection bindingCollection = bindingsCache.GetBindingsCollection(storeInfo);
            // The Count check inside Any only applies when at least one source is a variable.
            var indirectIdBindings = bindingCollection.GetByFilter(b => BindingHelper.IsArrayIndirect(b.BindingText) && b.BindingSources.Any(bs => bs.ObjectType == ObjectType.Variable && b.BindingSources.Count > 1));
            foreach (var binding in indirectIdBindings)
            {
                // Sources are rebuilt from the binding text itself, which can reduce them to a
                // single source when no index is given.
                var newBindingSources = await bindingFactory.CreateBindingSourcesAsync(binding.BindingText, binding.Type, binding.BindingTarget.ScreenId, validationContext).ConfigureAwait(false);
                // Clear is called only after the new sources have been created, so a failure while
                // creating them leaves the old sources in place.
                binding.BindingSources.Clear();
                binding.BindingSources.AddRange(newBindingSources);
            }
            // Pushes the changed bindings back into the shared validation cache.
            validationContext.Cache.UpdateBindings(indirectIdBindings, false);
        }

        /// <inheritdoc/>
        public Task PerformMigrationAsync()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Contains all the migration classes specific to version 3.5.0.0.
    /// The names of the migration class it should follow is following
    /// [MigrationObjectName]_To_[VersionWithUnderscoreWithFinalVersion] eg .Table_To_3_4_100_0
    /// </summary>
    internal class MigrateVersion_To_3_5_0_0 : VersionMigrationBase
    {
        #region Fields

        /// <summary>
        /// Version number this migration class represents.
        /// </summary>
        public static readonly Version VersionNo = new Version("3.5.0.0");

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="MigrateVersion_To_3_5_0_0"/> class. 
        /// </summary>
        /// <param name="migrationDependency">Constructor dependencies required to perform the migration.</param>
        public MigrateVersion_To_3_5_0_0(IMigrationDependency migrationDependency)
        {
            // The screen migration is added before the binding migration in this version.
            AddMigration(new ScreenMigration_To_3_5_0_0(migrationDependency));
            AddMigration(new BindingMigrator_To_3_5_0_0(migrationDependency));
        }

        #endregion Constructor

        #region Properties

        /// <inheritdoc/>
        public override Version CompatibilityVersion => VersionNo;
        #endregion Properties
    }
}
