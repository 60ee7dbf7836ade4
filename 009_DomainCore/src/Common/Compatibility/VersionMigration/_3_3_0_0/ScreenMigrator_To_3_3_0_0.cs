/*
 * For projects older than MigrateVersion_To_3_3_0_0.VersionNo, gives script-related items fresh
 * GUID UniqueIDs and points bindings at them. It works on the panel files of the Screens, Contents
 * and Scripts cache folders. For each panel file with a ListOperations list, the recursive
 * UpdateListItems and UpdateDictionaryItems stamp a new UniqueID on every nested dictionary that
 * carries a TokenId or ValidationID. At the same time they fill two per-file maps from validation
 * id and from token id to the new GUID. The panel is saved, and then the maps drive
 * UpdateBindingNames, which renames matching entries in the panel's companion binding file; that
 * file is saved only when a name changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Serialization;
using Domain.Core.Serialization;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_3_0_0
{
    [SuppressMessage(
        "StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Internal type just for migration.")]
    internal class ScreenMigrator_To_3_3_0_0 : LegacyMigrationItemBase
    {
        private readonly string _currentProjectCachePath;

        public ScreenMigrator_To_3_3_0_0(IMigrationDependency migrationDependency)
            : base(migrationDependency)
        {
            this._currentProjectCachePath = migrationDependency.CurrentProjectCachePath;
        }

        public override ObjectType ObjectType => ObjectType.Screen;

        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_SCREEN";

        protected override Task MigrateAsync()
        {
            // Only older projects are migrated; a project already at or past this version keeps
            // its files untouched.
            if (this.MigrationDependency.ProjectVersion < MigrateVersion_To_3_3_0_0.VersionNo)
            {
                this.AssignScriptUniqueIds();
            }

            return Task.CompletedTask;
        }

        private void AssignScriptUniqueIds()
        {
            this.AssignUniqueIdToTokenAndUpdateBindingName(GetScreenPath(this._currentProjectCachePath));
            this.AssignUniqueIdToTokenAndUpdateBindingName(GetContentsPath(this._currentProjectCachePath));
            this.AssignUniqueIdToTokenAndUpdateBindingName(GetScriptsPath(this._currentProjectCachePath));
        }

        private void AssignUniqueIdToTokenAndUpdateBindingName(string directory)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }

            var screenFiles = Directory.GetFiles(directory, "*.dat").Where(f => !f.Contains("binding")).ToArray();
            foreach (var screenFileName in screenFiles)
            {
                var deserializeDataSourceFile =
                    LegacyPropertyObjectDeserializer.Deserialize(screenFileName) as IDictionary<string, object>;
                // Derives the binding file name from the panel number. For example,
                // ...\Screens\panel12.dat gives panel12, and the case-insensitive search for panel
                // gives index 0. Adding its length 5 gives 5, Substring yields 12, and the binding
                // file becomes ...\Screens\panel12.binding.dat. The text after panel must parse as
                // an integer.
                var fileNameWithoutExtension = GetFileNameWithoutMultipleExtension(screenFileName);
                var panelPrefixIndex = fileNameWithoutExtension.IndexOf(
                    OutputNameDefinitions.Panel, StringComparison.OrdinalIgnoreCase) + OutputNameDefinitions.Panel.Length;
                var panelId = Convert.ToInt32(
                    fileNameWithoutExtension.Substring(panelPrefixIndex), CultureInfo.InvariantCulture);
                var bindingFileName
                    = $"{directory}\\{OutputNameDefinitions.Panel}{panelId}.binding.dat";
                // Panel files without a ListOperations list are neither changed nor saved, and
                // their binding files are not read.
                if (!deserializeDataSourceFile.TryGetValue(
                          BindingKey.ListOperations, out List<object> listOperations))
                {
                    continue;
                }

                // Fresh maps for each panel file keep ids found in one panel from renaming the
                // bindings of another.
                IDictionary<string, string> validationIdAndUniqueIdMapper = new Dictionary<string, string>();
                IDictionary<int, string> tokenIdAndUniqueIdMapper = new Dictionary<int, string>();

                this.UpdateListItems(listOperations, ref validationIdAndUniqueIdMapper, ref tokenIdAndUniqueIdMapper);
                // The panel is written whenever ListOperations exists, even if no item received a
                // UniqueID.
                Serializer.SerializeToFile(deserializeDataSourceFile, screenFileName);

                if (!File.Exists(bindingFileName))
                {
                    continue;
                }

                // With both maps empty no binding name can change, so the binding file is not
                // read.
                if (!validationIdAndUniqueIdMapper.Any() && !tokenIdAndUniqueIdMapper.Any())
                {
                    continue;
                }

                var deserializeBindingFile = LegacyPropertyObjectDeserializer.Deserialize(bindingFileName)
                                             as IDictionary<string, object>;
                if (deserializeBindingFile is null)
                {
                    continue;
                }

                if (this.UpdateBindingNames(
                    deserializeBindingFile, validationIdAndUniqueIdMapper, tokenIdAndUniqueIdMapper))
                {
                    Serializer.SerializeToFile(deserializeBindingFile, bindingFileName);
                }
            }
        }

        /// <summary>
        /// Handles two binding layouts. A Screen section with a Bindings list is updated from both
        /// maps, and a Scripts section with a Children list from the validation id map only. When
        /// the Screen key is present the Scripts section is not looked at. The return value says
        /// whether any name was replaced.
        /// </summary>
        private bool UpdateBindingNames(
            IDictionary<string, object> deserializeBindingFile, IDictionary<string, string> validationAndUniqueIdMapper,
            IDictionary<int, string> tokenIdUniqueIdMapper)
        {
            var isUpdated = false;
            if (deserializeBindingFile.TryGetValue("Screen", out IDictionary<string, object> screenInfo))
            {
                if (screenInfo.TryGetValue(BindingKey.Bindings, out List<object> bindings))
                {
                    isUpdated = UpdateBindingData(validationAndUniqueIdMapper, tokenIdUniqueIdMapper, bindings);
                }
            }
            else if (deserializeBindingFile.TryGetValue("Scripts", out IDictionary<string, object> scriptInfo)
                     && scriptInfo.TryGetValue(OutputNameDefinitions.Children, out List<object> bindings))
            {
                isUpdated = UpdateBindingData_V30(validationAndUniqueIdMapper, bindings);
            }

            return isUpdated;
        }

        /// <summary>
        /// Every path through the inner loop ends in break, so only the first entry of each
        /// binding's Properties is looked at; unless it is a dictionary with a Script key, the
        /// binding is left alone. A binding Name that is a known validation id wins over the
        /// TokenId. With V5 mapped to a GUID, a binding named V5 is renamed even if its TokenId is
        /// also mapped.
        /// </summary>
        private static bool UpdateBindingData(
            IDictionary<string, string> validationAndUniqueIdMapper, IDictionary<int, string> tokenIdUniqueIdMapper,
            IList<object> bindings)
        {
            var isMapped = false;
            foreach (var binding in bindings)
            {
                if (!(binding is IDictionary<string, object> bindingInfo))
                {
                    continue;
                }

                if (!(bindingInfo.TryGetValue(BindingKey.Name, out string bindingName)
                      && bindingInfo.TryGetValue(
                          BindingKey.Properties, out List<object> bindingProperties)))
                {
                    continue;
                }

                foreach (var bindingProperty in bindingProperties)
                {
                    if (!(bindingProperty is IDictionary<string, object> eachBindingProperty)
                        || !eachBindingProperty.ContainsKey(BindingKey.Script))
                    {
                        break;
                    }

                    // First check 'ValidationId' property of binding
                    if (validationAndUniqueIdMapper.TryGetValue(bindingName, out var uniqueID))
                    {
                        bindingInfo[BindingKey.Name] = uniqueID;
                        isMapped = true;
                        break;
                    }

                    var isUpdated = UpdateBindingIdByTokenId(tokenIdUniqueIdMapper, bindingInfo);

                    if (!isUpdated)
                    {
                        break;
                    }

                    isMapped = true;
                    break;
                }
            }

            return isMapped;
        }

        /// <summary>
        /// Every binding whose non-empty Name is a key of the validation id map is renamed to its
        /// GUID; token ids are not used in this layout.
        /// </summary>
        private static bool UpdateBindingData_V30(
            IDictionary<string, string> validationAndUniqueIdMapper, IList<object> bindings)
        {
            var isUpdated = false;
            foreach (var binding in bindings)
            {
                if (!(binding is IDictionary<string, object> bindingInfo))
                {
                    continue;
                }

                if (!(bindingInfo.TryGetValue(BindingKey.Name, out string bindingName) 
                      && !string.IsNullOrEmpty(bindingName)))
                {
                    continue;
                }
                
                // Only if binding name is 'ValidationId' then only proceed with updating uniqueId, because newer ids will be aligned
                if (validationAndUniqueIdMapper.TryGetValue(bindingName, out var uniqueID))
                {
                    bindingInfo[BindingKey.Name] = uniqueID;
                    isUpdated = true;
                }
            }
            
            return isUpdated;
        }

        /// <summary>
        /// Only a TokenId that converts to an integer above zero is looked up, the same rule
        /// UpdateDictionaryItems uses when filling the map. So a TokenId of 0 leaves the binding
        /// unchanged.
        /// </summary>
        private static bool UpdateBindingIdByTokenId(
            IDictionary<int, string> tokenIdUniqueIdMapper, IDictionary<string, object> bindingInfo)
        {
            // Updating tokens with TokenId
            if (bindingInfo.TryGetValue(
                    TOAProperty.TokenId, out var tokenIdValue)
                && PrimitiveValueConverter.TryConvert(tokenIdValue, out int tokenId) && tokenId > 0
                && tokenIdUniqueIdMapper.TryGetValue(tokenId, out var uniqueID))
            {
                bindingInfo[BindingKey.Name] = uniqueID;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Together with UpdateDictionaryItems this visits every dictionary at any depth of nested
        /// lists and dictionaries. Other values, such as strings and numbers, are ignored.
        /// </summary>
        private void UpdateListItems(
            List<object> items, ref IDictionary<string, string> validationIdAndUniqueIdMapper,
            ref IDictionary<int, string> tokenIdAndUniqueIdMapper)
        {
            foreach (var item in items)
            {
                if (item is IDictionary<string, object> dictionaryItem)
                {
                    this.UpdateDictionaryItems(dictionaryItem, ref validationIdAndUniqueIdMapper, ref tokenIdAndUniqueIdMapper);
                }
                else if (item is List<object> lisItem)
                {
                    this.UpdateListItems(lisItem, ref validationIdAndUniqueIdMapper, ref tokenIdAndUniqueIdMapper);
                }
            }
        }

        [SuppressMessage(
            "StyleCop.CSharp.SpacingRules", "SA1011:ClosingSquareBracketsMustBeSpacedCorrectly",
            Justification = "Reviewed. Suppression is OK here.")]
        private void UpdateDictionaryItems(
            IDictionary<string, object> items, ref IDictionary<string, string> validationIdAndUniqueIdMapper,
            ref IDictionary<int, string> tokenIdAndUniqueIdMapper)
        {
            var hasTokenId = items.TryGetValue(TOAProperty.TokenId, out var tokenIdValue);
            var hasValidationId = items.TryGetValue(TOAProperty.ValidationID, out var validationIdValue);
            // Each dictionary with either key gets a new GUID, replacing any UniqueID it already
            // had. The same GUID is used for whichever of its ids get recorded.
            if (hasTokenId || hasValidationId)
            {
                var newUniqueID = Guid.NewGuid().ToString();
                items["UniqueID"] = newUniqueID;
                if (hasValidationId)
                {
                    var valId = PrimitiveValueConverter.ConvertToString(validationIdValue);
                    // The first occurrence of an id wins the map. If two items share ValidationID
                    // A, both get their own new GUIDs, but bindings named A point at the first
                    // one's.
                    if (!string.IsNullOrEmpty(valId) && !validationIdAndUniqueIdMapper.ContainsKey(valId))
                    {
                        validationIdAndUniqueIdMapper.Add(valId, newUniqueID);
                    }
                }

                // Token ids follow the same first-wins rule, and zero, negative or non-numeric
                // TokenIds are not recorded.
                if (hasTokenId && PrimitiveValueConverter.TryConvert(tokenIdValue, out int tokenId)
                               && tokenId > 0 && !tokenIdAndUniqueIdMapper.ContainsKey(tokenId))
                {
                    tokenIdAndUniqueIdMapper.Add(tokenId, newUniqueID);
                }
            }

            // Children are walked after this dictionary is stamped, so items nested inside a
            // stamped item are stamped and mapped as well.
            foreach (var keyValue in items)
            {
                if (keyValue.Value is IDictionary<string, object> childDictionaryItem)
                {
                    this.UpdateDictionaryItems(
                        childDictionaryItem, ref validationIdAndUniqueIdMapper, ref tokenIdAndUniqueIdMapper);
                }
                else if (keyValue.Value is List<object> childlistItem)
                {
                    this.UpdateListItems(childlistItem, ref validationIdAndUniqueIdMapper, ref tokenIdAndUniqueIdMapper);
                }
            }
        }

        private static string GetScreenPath(string currentProjectCachePath)
        {
            return Path.Combine(currentProjectCachePath, "Screens");
        }

        private static string GetContentsPath(string currentProjectCachePath)
        {
            return Path.Combine(currentProjectCachePath, "Contents");
        }

        private static string GetScriptsPath(string currentProjectCachePath)
        {
            return Path.Combine(currentProjectCachePath, OutputNameDefinitions.Scripts);
        }

        /// <summary>
        /// Strips every extension, not just the last. For ...\Scripts\panel3.binding.dat the loop
        /// removes .dat, then .binding, then sees an empty extension and returns panel3.
        /// GetFileNameWithoutExtension also drops the directory on the first pass.
        /// </summary>
        private static string GetFileNameWithoutMultipleExtension(string path)
        {
            string extension;
            var fileName = Path.GetFullPath(path);
            do
            {
                extension = Path.GetExtension(fileName);
                fileName = Path.GetFileNameWithoutExtension(fileName);
            }
            while (extension.Length != 0);

            return fileName;
        }

        private static class OutputNameDefinitions
        {
            public const string Children = "Children";

            /// <summary>
            /// Used both to find the panel number in a file name and to build the binding file
            /// name, so both steps rely on the same prefix.
            /// </summary>
            public const string Panel = "panel";

            public const string Scripts = "Scripts";
        }

        private static class TOAProperty
        {
            public const string TokenId = "TokenId";
            public const string ValidationID = "ValidationID";
        }

        private static class BindingKey
        {
            public const string Bindings = "Bindings";

            public const string ListOperations = "ListOperations";

            public const string Name = "Name";

            public const string Properties = "Properties";

            public const string Script = "Script";
        }
    }
}
