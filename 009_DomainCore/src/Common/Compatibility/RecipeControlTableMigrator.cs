using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.RecipeManagement;
using Microsoft.EntityFrameworkCore;
using Bellero.Shared.Extensions;
using EfCore.Extensions;
using Domain.Core.PropertySystem;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Represents the table migrator that is responsible to convert the old recipe control <see xref="File"/> and save it to  new database.
    /// </summary>
    /// <seealso cref="FileToDbMigratorBase{ModelType,EntityType}" />
    internal class RecipeControlTableMigrator : FileToDbMigratorBase<RecipeControl, RecipeControlEntity>
    {
        /// <summary>
        /// The recipe control is written to this database as soon as its model is created,
        /// separately from the base class bulk path.
        /// </summary>
        private readonly string _destinationDbPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecipeControlTableMigrator"/> class.
        /// </summary>
        /// <param name="srcFilePath">The source xml file path.</param>
        /// <param name="destinationDbPath">The destination database path.</param>
        /// <param name="migrationContext">The migration context.</param>
        /// <exception cref="ArgumentNullException">destinationDbPath</exception>
        public RecipeControlTableMigrator(string srcFilePath, string destinationDbPath, MigrationContext migrationContext)
            : base(srcFilePath, migrationContext, new ConventionalModelSchemaConverter(migrationContext))
        {
            _destinationDbPath = destinationDbPath ?? throw new ArgumentNullException(nameof(destinationDbPath));
        }

        /// <summary>
        /// Gets the type of the object.
        /// </summary>
        /// <returns></returns>
        protected override ObjectType GetObjectType()
        {
            return ObjectType.RecipeControl;
        }

        /// <summary>
        /// Creates model from the given property info.
        /// </summary>
        /// <param name="properties">The properties of the given type.</param>
        /// <returns>
        /// The recipe control model.
        /// </returns>
        protected override async Task<(RecipeControl, LegacyId)> CreateModelAsync(IDictionary<string, object> properties)
        {
            // Recipe control
            IDictionary<String, Object> recipeControl;
            // The settings must sit under a "RecipeControls" object. Any other shape throws below.
            if (properties.TryGetValue("RecipeControls", out var json) && (recipeControl = json as IDictionary<string, object>) != null)
            {
                // The type entry is set so that the base model creation builds a RecipeControl.
                recipeControl[Constants.Type] = "RecipeControl";

                var (model, oldId) = await base.CreateModelAsync(recipeControl)
                                   .ConfigureAwait(false);

                // Properties are copied after the base conversion so that every key matching a
                // model property overrides what the base conversion set.
                UpdateProperties(model, recipeControl);
                // Runs after UpdateProperties, so the DataLocation value that was just copied from
                // the file is the one checked.
                UpdateEncryptionValue(model);
                // A fresh id is assigned before saving, so the saved entity and the returned model
                // share this id.
                model.UniqueId = Guid.NewGuid();

                var dbContext = GetDbContext();
                // The context is disposed once the single recipe control has been saved.
                await using (dbContext.ConfigureAwait(false))
                {
                    await dbContext.Set<RecipeControlEntity>()
                                   .AddAsync(RecipeModelFactory.ConvertToEntity(model))
                                   .ConfigureAwait(false);
                    await dbContext.SaveChangesAsync()
                                   .ConfigureAwait(false);
                }

                return (model, oldId);
            }

            throw new InvalidOperationException("Recipe control data is not as expected format");
        }

        private static void UpdateProperties(RecipeControl propertyObject, IDictionary<String, Object> properties)
        {
            if (propertyObject == null)
                throw new ArgumentNullException(nameof(propertyObject));

            properties.ForEach(propertyInfo =>
            {
                var property = propertyObject.Properties.GetProperty(propertyInfo.Key);
                // Keys without a matching model property are silently ignored.
                if (property != null)
                    propertyObject.SetValue(property.FullName, propertyInfo.Value);
            });
        }

        // In v3.5 there is no option for data location and hence database is always encrypted.
        // The data location value in old recipe is set when user created recipe in v3.4, 
        // this will ensure that all previous recipe data are  preserved as they are in first location. 
        private static void UpdateEncryptionValue(PropertyObject recipeControl)
        {
            // Only D1 forces encryption. Any other location, or a missing value, leaves
            // EncryptDatabase as it came from the file.
            if (recipeControl.TryGetValue<DataLocation>("DataLocation", out var dataLocationValue) 
                   && dataLocationValue == DataLocation.D1)
            {
                recipeControl.SetValue("EncryptDatabase", true);
            }
        }

        protected override LegacyId GetLegacyId(IDictionary<string, object> properties)
        {
            // Throws KeyNotFoundException if the settings have no "ID" entry.
            return new LegacyId(Convert.ToInt64(properties["ID"].ToString(), CultureInfo.InvariantCulture));
        }

        protected override DbContextBase GetDbContext()
        {
            return new RecipeDbContext(_destinationDbPath) { StoreInfo = MigrationContext?.StoreInfo };
        }

        protected override RecipeControlEntity ConvertModelToEntity(RecipeControl model)
        {
            return RecipeModelFactory.ConvertToEntity(model);
        }

        // NOTE: Since recipe control contains custom properties which does not have option to save via EF
        // (due to complex Collection<T>), so, we had to perform an additional bulk update operation
        protected override EfCore.Extensions.InsertOperation<RecipeControlEntity> InsertBulkOverride(DbContextBase dbContext, IList<RecipeControlEntity> entities)
        {
            var operationParams = new EfCore.Extensions.InsertOperationParams
            {
                UpdateByProperties = new List<String> { "Id" },
                PropertiesToExclude = new List<String>() { "UniqueId" }
            };
            
            return dbContext.UpdateBulk(entities, operationParams);
        }
    }
}
