using System;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.ValidationSystem;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Migrates the Binding tables by adding new Array Indirect Variable Binding Sources
    /// </summary>
    internal class BindingMigrator_To_3_4_1 : IMigrationItem, IAfterLoadMigrationItem
    {
        #region Fields

        private readonly IMigrationDependency _migrationDependency;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="BindingMigrator_To_3_4_1"/> class. 
        /// </summary>
        /// <param name="migrationDependency">Constructor dependencies required to perform the migration.</param>
        public BindingMigrator_To_3_4_1(IMigrationDependency migrationDependency)
        {
            // Unlike the 3.4.100 migrations, a null dependency is not rejected here and only fails
            // when the migration first uses it.
            _migrationDependency = migrationDependency;
        }

        #endregion

        #region Properties

        /// <inheritdoc/>
        public ObjectType ObjectType => ObjectType.Screen;

        #endregion Properties

        /// <inheritdoc/>
        public async Task PerformAfterLoadMigrationAsync()
        {
            var storeInfo = _migrationDependency.ServiceDependencies.ProjectStoreInfo;
            var bindingService = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IBindingServiceFactory>().CreateBindingService(storeInfo) as IBindingServiceInternal;
            // Bindings are selected only when they are container or external-view data sources,
            // have more than one source, use indirect array text and include a variable source.
            // Each one is copied into a BindingInfo so it can be set again.
            var arrayContainerItems = (await bindingService.GetByFilterAsync<Binding>(informationBinding => informationBinding.Type == BindingType.ExternalViewDataSource || informationBinding.Type == BindingType.ContainerDataSource).ConfigureAwait(false)).Where(HasArrayIndirectVariableBindingSources).Select(binding => new BindingInfo() { Type = binding.Type, TargetPropertyFullName = binding.BindingTarget.PropertyFullName, ObjectType = binding.BindingTarget.ObjectType, SubType = binding.BindingTarget.SubType, Mode = binding.Mode, BindingText = binding.BindingText, ConverterId = binding.ConverterId, ConverterName = binding.ConverterName, 
                TargetId = binding.BindingTarget.ObjectId, TargetObjectFullName = binding.BindingTarget.ObjectFullName, TargetParentIds = binding.BindingTarget.ParentIds, ScreenId = binding.BindingTarget.ScreenId }).ToList();
            // Returns early when nothing matches, so the validation context is never requested.
            if (arrayContainerItems.Count == 0)
            {
                return;
            }

            var validationContext = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IValidationContextFactory>().GetShared(storeInfo);
            // Publication and validation are skipped because the project is still being migrated
            // after load.
            await bindingService.SetBindingsAsync(arrayContainerItems, validationContext, new SetBindingOptions { SkipPublication = true, SkipValidation = true }).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public Task PerformMigrationAsync()
        {
            // All the work happens after load, once the binding service can reach the project
            // store.
            return Task.CompletedTask;

        }

        private static bool HasArrayIndirectVariableBindingSources(Binding binding)
        {
            // Count is checked first, which rules out single-source bindings before the binding
            // text is parsed.
            return binding.BindingSources.Count > 1 && BindingHelper.IsArrayIndirect(binding.BindingText) && binding.BindingSources.Any(x => x.ObjectType == ObjectType.Variable);
        }

    }

    /// <summary>
    /// Contains all the migration classes specific to version 3.4.1.0.
    /// The names of the migration class it should follow is following
    /// [MigrationObjectName]_To_[VersionWithUnderscoreWithFinalVersion] eg .Table_To_3_4_100_0
    /// </summary>
    internal class MigrateVersion_To_3_4_1_0 : VersionMigrationBase
    {
        #region Fields

        /// <summary>
        /// Version number this migration class represents.
        /// </summary>
        public static readonly Version VersionNo = new Version("3.4.1.0");

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="MigrateVersion_To_3_4_1_0"/> class. 
        /// </summary>
        /// <param name="migrationDependency">Constructor dependencies required to perform the migration.</param>
        public MigrateVersion_To_3_4_1_0(IMigrationDependency migrationDependency)
        {
            // Runs in the order added, so bindings are handled before variables within this
            // version.
            AddMigration(new BindingMigrator_To_3_4_1(migrationDependency));
            AddMigration(new VariableMigrator_To_3_4_1(migrationDependency));
        }

        #endregion Constructor

        #region Properties

        /// <inheritdoc/>
        public override Version CompatibilityVersion => VersionNo;
        #endregion Properties
    }
}
