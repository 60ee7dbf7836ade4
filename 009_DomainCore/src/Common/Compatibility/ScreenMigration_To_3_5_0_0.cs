/*
 * Runs after the project has loaded and works through the screen design repository rather than
 * files. For each root screen folder that uses slide navigation, it loads the folder's master
 * screen and each non-master child in ascending Order. It passes that child list to a
 * SlideModifier built on the master screen to update its content id lists, then marks the master
 * screen dirty. PerformMigrationAsync does nothing, so all the work happens in the after-load
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.ScreenDesign.Internals;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Migrates the screen objects with their new ContentID.
    /// </summary>
    internal class ScreenMigration_To_3_5_0_0 : IMigrationItem, IAfterLoadMigrationItem
    {
        #region Fields

        private readonly IMigrationDependency _migrationDependency;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="ScreenMigration_To_3_5_0_0"/> class. 
        /// </summary>
        /// <param name="migrationDependency">Constructor dependencies required to perform the migration.</param>
        public ScreenMigration_To_3_5_0_0(IMigrationDependency migrationDependency)
        {
            _migrationDependency = migrationDependency ?? throw new ArgumentNullException(nameof(migrationDependency));
        }

        #endregion Constructor

        #region Properties

        /// <inheritdoc/>
        public ObjectType ObjectType => ObjectType.Screen;
        #endregion Properties

        #region Methods

        /// <inheritdoc />
        public async Task PerformAfterLoadMigrationAsync()
        {
            var storeInfo = _migrationDependency.ServiceDependencies.ProjectStoreInfo;
            var screenDesignRepository = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IScreenDesignRepository>();
            var propertyObjectFactory = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();
            // Only folders with slide navigation are processed.
            var normalTypeScreenFolder =(screenDesignRepository.GetRootChildren(NavigationRootFolderType.Screen)).OfType<ScreenFolderInfo>().Where(f => f.NavigationType == NavigationType.Slide);
            foreach (var screenFolder in normalTypeScreenFolder)
            {
                var propertyObject = await screenDesignRepository.GetPropertyObjectAsync(screenFolder.MasterScreenId, ObjectType.MasterScreen).ConfigureAwait(false);
                // The cast throws InvalidCastException if the id resolves to something other than
                // a MasterScreen.
                var masterScreen = (MasterScreen)propertyObject;
                List<PropertyObject> childObjects = new List<PropertyObject>();
                // Sorting by Order makes list positions follow the children's Order values, and
                // UpdateAllContentIdList receives them in that sequence.
                foreach (var child in screenFolder.Children.OrderBy(x => x.Order))
                {
                    // The master screen can appear among the folder's children and is kept out of
                    // the list.
                    if (child.ObjectType != ObjectType.MasterScreen)
                    {
                        var childPropertyObject = await screenDesignRepository.GetPropertyObjectAsync(child.UniqueId, child.ObjectType).ConfigureAwait(false);
                        childObjects.Add(childPropertyObject);
                    }
                }

                var slideModifier = new SlideModifier(masterScreen, storeInfo, propertyObjectFactory);
                slideModifier.UpdateAllContentIdList(childObjects);
                // Nothing is saved here; marking the master screen dirty in the repository is the
                // only persistence step this migration takes.
                await screenDesignRepository.MarkObjectAsDirtyAsync(propertyObject.Type, propertyObject.UniqueId).ConfigureAwait(false);
            }
        }

        /// <inheritdoc/>
        public Task PerformMigrationAsync()
        {
            return Task.CompletedTask;
        }

        #endregion Methods
    }
}
