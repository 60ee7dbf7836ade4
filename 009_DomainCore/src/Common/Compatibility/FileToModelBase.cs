/*
 * Reads a legacy serialized file and yields one typed model per dictionary record, paired with
 * that record's legacy id. ReadDataAsync deserializes the whole file at once and accepts either a
 * list or a single dictionary. CreateModelAsync stamps the object type into each record and
 * converts it with services resolved from the migration context. Once every record has been
 * yielded, the schema converter's legacy bindings are added to the migration context. A caller
 * that stops enumerating early therefore never registers them.
 */
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    internal abstract class FileToModelBase<TModel> where TModel : PropertyObject
    {
        private readonly string _srcFilePath;

        protected FileToModelBase(string srcFilePath, MigrationContext migrationContext,
            ConventionalModelSchemaConverter conventionalModelSchemaConverter)
        {
            // All three constructor arguments are required; a null throws ArgumentNullException
            // before any state is set.
            _srcFilePath = srcFilePath ?? throw new ArgumentNullException(nameof(srcFilePath));
            ConventionalModelSchemaConverter = conventionalModelSchemaConverter ??
                                               throw new ArgumentNullException(nameof(conventionalModelSchemaConverter));
            MigrationContext = migrationContext ?? throw new ArgumentNullException(nameof(migrationContext));
        }

        protected MigrationContext MigrationContext { get; }
        protected ConventionalModelSchemaConverter ConventionalModelSchemaConverter;

        protected abstract ObjectType GetObjectType();
        protected abstract LegacyId GetLegacyId(IDictionary<string, object> properties);

        protected virtual async IAsyncEnumerable<(TModel Model, LegacyId LegacyId)> ConvertFileToModel()
        {
            await foreach (var properties in ReadDataAsync().ConfigureAwait(false))
            {
                var model = await CreateModelAsync(properties).ConfigureAwait(false);
                yield return model;
            }

            // Reached only after the last record has been yielded and the loop resumes, not when
            // enumeration is abandoned.
            MigrationContext.AddBindings(ConventionalModelSchemaConverter.LegacyBindingConversionResult.Bindings);
        }

        protected async IAsyncEnumerable<IDictionary<string, object>> ReadDataAsync()
        {
            await Task.CompletedTask.ConfigureAwait(false);
            // Deserialization is synchronous, so the whole file is loaded before the first record
            // is yielded.
            var obj = LegacyPropertyObjectDeserializer.Deserialize(_srcFilePath);
            // Non-dictionary list entries are silently dropped: a list of two dictionaries and one
            // string yields two records. Any other root shape throws NotSupportedException naming
            // the file.
            var items = obj is IList list
                ? list.OfType<IDictionary<string, object>>().ToList()
                : obj switch
                {
                    IDictionary<string, object> dict => new List<IDictionary<string, object>> { dict },
                    _ => throw new NotSupportedException("Expecting list of dictionary or a Dictionary object File: " + _srcFilePath)
                };
            foreach (var dictionary in items)
            {
                yield return dictionary;
            }
        }

        protected virtual Task<(TModel, LegacyId)> CreateModelAsync(IDictionary<string, object> properties)
        {
            // Overwrites any type entry already in the record and mutates the caller's dictionary,
            // so GetLegacyId below sees the stamped value.
            properties[Constants.Type] = GetObjectType().ToString();
            // GetService returns null when the service is not registered; the null is passed on to
            // the converter unchecked.
            var factory = MigrationContext.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();
            var enumDefinitionStore = MigrationContext.ServiceDependencies.ServiceProvider.GetService<IEnumDefinitionStore>();
            var conv = new LegacyDictionaryToPropertyObjectConverter(factory, enumDefinitionStore,
                ConventionalModelSchemaConverter);
            // The cast throws InvalidCastException if the converter builds an object that is not a
            // TModel.
            return Task.FromResult(((TModel)conv.CreatePropertyObject(properties), GetLegacyId(properties)));
        }
    }
}
