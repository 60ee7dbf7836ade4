/*
 * Clears binding values nested inside the Value property of variable bindings in the cached
 * Variable.Binding.dat file. The file is read as a list of dictionaries. For each entry whose
 * Properties list has a property named "Source", the property named "Value" is inspected. When its
 * Value.Value dictionary has Type "Binding", the outer Value is replaced by an empty string. The
 * file is written back only when at least one entry changed.
 */
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System;
using BindingDictionary = System.Collections.Generic.IDictionary<string, object>;
using BindingList = System.Collections.Generic.IList<object>;

namespace Domain.Core.Common.Compatibility.VersionMigration
{
    internal class VariableMigrator_To_3_1_100_27 : LegacyMigrationItemBase
    {
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_VARIABLE";
        private readonly string _currentProjectCachePath;

        public VariableMigrator_To_3_1_100_27(IMigrationDependency migrationDependency)
            : base(migrationDependency)
        {
            _currentProjectCachePath = migrationDependency.CurrentProjectCachePath;
        }

        public override ObjectType ObjectType { get => ObjectType.Variable; }

        protected override Task MigrateAsync()
        {
            this.ClearNestedBindingValues();
            return Task.CompletedTask;
        }

        private void ClearNestedBindingValues()
        {
            // The file lives under the project cache path taken from the migration dependency at
            // construction.
            var bindingFile = Path.Combine(_currentProjectCachePath, "Variable.Binding.dat");
            var bindings = this.LegacyFileMigrator.Read(bindingFile) as IList<object>;
            // A result that is not a list leaves the file untouched.
            if (bindings == null)
            {
                return;
            }

            var hasChanges = false;

            // Entries that are not dictionaries, or whose Properties value is not a list, are
            // skipped.
            foreach (var dictionary in bindings.OfType<BindingDictionary>())
            {
                object properties;
                if (dictionary.TryGetValue("Properties", out properties))
                {
                    BindingList bindingProperties = properties as BindingList;
                    if (bindingProperties == null)
                    {
                        continue;
                    }

                    foreach (var bindingProperty in bindingProperties.OfType<BindingDictionary>())
                    {
                        object propertyName;
                        if ((bindingProperty.TryGetValue("Name", out propertyName) && propertyName.Equals("Source")))
                        {
                            // The Value property is searched across the whole Properties list, so
                            // its position relative to Source does not matter.
                            BindingDictionary value = bindingProperties.OfType<BindingDictionary>().FirstOrDefault(x => x.TryGetValue("Name", out var nameObj) && nameObj.Equals("Value"));
                            object Text;
                            if (value != null && value.TryGetValue("Value", out Text))
                            {
                                BindingDictionary binding = Text as BindingDictionary;
                                if (binding != null && binding.TryGetValue("Value", out Text))
                                {
                                    BindingDictionary value1 = Text as BindingDictionary;
                                    object type;
                                    if (value1 != null && value1.TryGetValue("Type", out type) && type.Equals("Binding"))
                                    {
                                        // Only the outer Value is blanked. After that it is a
                                        // string, so a later Source in the same list finds nothing
                                        // more to clear.
                                        value["Value"] = "";
                                        hasChanges = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (hasChanges)
            {
                this.LegacyFileMigrator.Write(bindingFile, bindings, IsLastStep);
            }
        }
    }
}
