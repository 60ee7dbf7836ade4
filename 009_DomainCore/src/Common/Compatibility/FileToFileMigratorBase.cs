/*
 * Migrates a single file-based model to a destination file. MigrateAsync takes the model produced
 * by the inherited ConvertFileToModel and caches it under its legacy id. It then serializes the
 * model through SaveDataAsync and reports a count of one.
 */
using System;
using System.Threading.Tasks;

using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;

using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.Common.Compatibility;
internal abstract class FileToFileMigratorBase<TModel> : FileToModelBase<TModel>, IMigrator where TModel : PropertyObject
{
    private readonly string _destinationFile;

    protected FileToFileMigratorBase(string srcFilePath, string destinationFilePath, MigrationContext migrationContext, ConventionalModelSchemaConverter conventionalModelSchemaConverter) : base(srcFilePath, migrationContext, conventionalModelSchemaConverter)
    {
        _destinationFile = destinationFilePath ?? throw new ArgumentNullException(nameof(destinationFilePath));
    }

    public async Task<MigrationResultCollection> MigrateAsync()
    {
        TModel? model = default;

        // A second model from the conversion throws, so the source must convert to at most one
        // model.
        await foreach ((TModel convertedModel, LegacyId? legacyId) in ConvertFileToModel().ConfigureAwait(false))
        {
            if (model is not null)
            {
                throw new NotSupportedException("More than one model is not supported in file to file conversion");
            }

            model = convertedModel;

            // Unlike the database migrator, this caches every model, even when legacyId is null.
            MigrationContext.Cache.AddItem(GetObjectType(),
                        legacyId,
                        CreateMigratedItem(model),
                        null);
        }

        await SaveDataAsync(model).ConfigureAwait(false);

        var res = new MigrationResultCollection();

        var migrationResultItem = new MigrationResultItem(GetObjectType(), 1);

        res.Add(migrationResultItem);

        return res;
    }

    protected virtual async Task SaveDataAsync(TModel model)
    {
        // The serializer is resolved from the migration's service provider at save time and writes
        // to the destination path given to the constructor.
        await MigrationContext.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectSerializer>().SerializeAsync(_destinationFile, model).ConfigureAwait(false);
    }

    protected virtual MigratedItem CreateMigratedItem(TModel model)
    {
        return new MigratedItem(model.UniqueId, model.Name, model.SubType);
    }
}
