/*
 * Gathers a project's bindings into one Bindings.dat file in the working directory. MigrateAsync
 * starts from the bindings the migration context reports as valid. It adds the bindings parsed
 * from the legacy Variable.Binding.dat and Recipe.Binding.dat files, each turned into a binding by
 * the service-provided IBindingFactory. All of them are loaded into an IndexedBindingCollection
 * whose serializable data is written out. Both parsers resolve legacy items through the context
 * cache and pass each item's unique id, full name and property payload to LegacyBindingParser. A
 * missing file contributes nothing, while malformed content throws InvalidOperationException.
 */
using System.IO;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bellero.Shared.Extensions;
using Bellero.Shared.Serialization;
using Domain.Core.BindingSystem;
using Domain.Core.BindingSystem.Internal;
using Domain.Core.Serialization;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_4
{
    using BindingDictionary = IDictionary<string, object>;

    internal class BindingMigrator_To_3_4 : MigrationItemBase
    {
        private readonly MigrationContext _migrationContext;
        private readonly string _projectWorkingDirectory;
        public BindingMigrator_To_3_4(MigrationContext migrationContext)
            : base(migrationContext.ServiceDependencies)
        {
            _migrationContext = migrationContext;
            _projectWorkingDirectory = migrationContext.ProjectWorkingDirectory;
        }

        public override ObjectType ObjectType => ObjectType.Binding;

        public override string ProgressKey => "MSG_CONVERTING_BINDING";

        protected override Task MigrateAsync()
        {
            var bindingFactory = _migrationContext.ServiceDependencies.ServiceProvider.GetService<IBindingFactory>();

            // Parsed bindings are appended after the context's valid bindings, and
            // AddOrUpdateRange receives the whole list in that order.
            var bindings = _migrationContext.GetValidBindings();

            bindings.AddRange(ParseVariableBindings(ObjectType.Variable, "Variable.Binding.dat").Select(bindingFactory.CreateBindingFromEntity));
            bindings.AddRange(ParseRecipeBindings(ObjectType.Recipe, "Recipe.Binding.dat").Select(bindingFactory.CreateBindingFromEntity));
            var indexedBindingCollection = new IndexedBindingCollection();

            indexedBindingCollection.AddOrUpdateRange(bindings);

            var bindingsFile = Path.Combine(_projectWorkingDirectory, "Bindings.dat");

            var serializableBindingData = indexedBindingCollection.GetSerializableData();
            // isLast is always false, so the third argument to SerializeToFile is always true.
            var isLast = false;
            Bellero.Shared.Serialization.Serializer.SerializeToFile(serializableBindingData, bindingsFile, !isLast, false);
            return Task.CompletedTask;
        }

        private IList<BindingEntity> ParseVariableBindings(ObjectType objectType, string bindingFileName)
        {
            var bindings = new List<BindingEntity>();

            var bindingSource = Path.Combine(_projectWorkingDirectory, bindingFileName);
            if (!File.Exists(bindingSource))
            {
                return bindings;
            }

            // The variable file must deserialize to a list; any other result, including null,
            // throws.
            IList<object> bindingDictionaryValue = (LegacyPropertyObjectDeserializer.Deserialize(bindingSource) as IList<object>);
            if (bindingDictionaryValue == null)
            {
                throw new InvalidOperationException("Invalid Binding file content");
            }

            var legacyBindingParser = new LegacyBindingParser(_migrationContext);

            foreach (var bindingItem in bindingDictionaryValue)
            {
                IDictionary<string, object> bindingItemDictionary = bindingItem as IDictionary<string, object>;
                if (bindingItemDictionary == null)
                {
                    throw new InvalidOperationException("Binding item should be a dictionary");
                }

                // Each entry needs Id and Properties keys; the dictionary indexer throws
                // KeyNotFoundException when either is missing.
                var id = Convert.ToInt64(bindingItemDictionary[Constants.Id], CultureInfo.InvariantCulture);

                (bindingItemDictionary[Constants.Properties] as IList<object>).ForEach(p =>
                {
                    var propertyItemDictionary = p as IDictionary<string, object>;
                    if ((p is IDictionary<string, object>) == false)
                    {
                        throw new InvalidOperationException("Property item should be a dictionary");
                    }

                    var propertyName = propertyItemDictionary[Constants.Name] as string;
                    // The payload is the dictionary two levels down, as in {Value: {Value:
                    // {...}}}; if either level is not a dictionary, null is passed on instead.
                    var bindingPropertyValue = ((propertyItemDictionary[Constants.Value] as IDictionary<string, object>)?[Constants.Value] as IDictionary<string, object>);

                    // The cache lookup runs once per property, and, unlike recipe bindings, the
                    // item's ParentIds are passed to the parser.
                    var item = _migrationContext.Cache.GetItemById(objectType, new LegacyId(id));
                    bindings.Add(legacyBindingParser.ConvertToBinding(objectType, item.UniqueId, item.FullName, propertyName, bindingPropertyValue, null, item.ParentIds));
                });
            }

            return bindings;
        }

        private IList<BindingEntity> ParseRecipeBindings(ObjectType objectType, string bindingFileName)
        {
            var bindings = new List<BindingEntity>();

            var bindingSource = Path.Combine(_projectWorkingDirectory, bindingFileName);
            if (!File.Exists(bindingSource))
            {
                return bindings;
            }

            IDictionary<string, object> bindingDictionaryValue = (LegacyPropertyObjectDeserializer.Deserialize(bindingSource) as IDictionary<string, object>);

            if (bindingDictionaryValue == null)
            {
                throw new InvalidOperationException("Invalid Binding file content");
            }

            // A file without a RecipeControl dictionary yields no recipe bindings rather than an
            // error.
            if (!(bindingDictionaryValue.TryGetValue("RecipeControl", out var control) && control as IDictionary<string, object> is IDictionary<string, object> controlDictionary))
            {
                return bindings;
            }

            var legacyBindingParser = new LegacyBindingParser(_migrationContext);

            foreach (var controlKeyValuePair in controlDictionary)
            {
                var key = controlKeyValuePair.Key;

                // Each control key serves as the property name, and its value must hold a
                // dictionary under Value, or parsing stops with an exception.
                if (!(controlKeyValuePair.Value as IDictionary<string, object> is IDictionary<string, object> valueDictionary && valueDictionary.TryGetValue("Value", out var val) && val as IDictionary<string, object> is IDictionary<string, object> bindingPropertyValue))
                {
                    throw new InvalidOperationException("Recipe control binding is not in expected format");
                }

                // Every recipe control binding is attached to the single recipe item stored under
                // legacy id 1, and no parent ids are given.
                const long UniqueRecipeId = 1;
                var item = _migrationContext.Cache.GetItemById(objectType, new LegacyId(UniqueRecipeId));
                bindings.Add(legacyBindingParser.ConvertToBinding(objectType, item.UniqueId, item.FullName, key, bindingPropertyValue, null));
            }

            return bindings;
        }
    }
}
