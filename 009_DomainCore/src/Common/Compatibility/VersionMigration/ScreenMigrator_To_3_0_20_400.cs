/*
 * Updates the screen and content files in the project cache to a newer screen format in three
 * passes, which MigrateAsync runs in order. First, master screen panel files are passed as raw
 * text to the nested Editor and written back when it reports success. Next, ClickTrigger
 * converters in each *.binding.dat file under Screens and Contents are set to null. Last,
 * PictureDisplay controls in the Screens folder that lack an OperationSettings property receive
 * one with OperateOnImage set to true. All passes use the cache path captured at construction and
 * run synchronously. The first pass uses text streams, while the others read and write through
 * LegacyFileMigrator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility.VersionMigration
{
    internal class ScreenMigrator_To_3_0_20_400 : LegacyMigrationItemBase
    {
        private readonly string _currentProjectCachePath;

        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_SCREEN";

        public ScreenMigrator_To_3_0_20_400(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
            _currentProjectCachePath = migrationDependency.CurrentProjectCachePath;
        }

        public override ObjectType ObjectType => ObjectType.Screens;

        protected override Task MigrateAsync()
        {
            EditMasterScreenFiles();

            ClearClickTriggerConverters();

            AddPictureDisplayOperationSettings();

            return Task.CompletedTask;
        }

        private void EditMasterScreenFiles()
        {
            var path = GetScreenPath();

            if (!Directory.Exists(path))
            {
                return;
            }

            // The files are enumerated lazily and wrapped in FileInfo so that TryReadFile can test
            // the bare file name.
            var files = Directory
                        .EnumerateFiles(path, "*.dat")
                        .Select(x => new FileInfo(x));

            foreach (var fileInfo in files)
            {
                var original = string.Empty;
                // TryReadFile returns false for names not matching the panel pattern and for empty
                // or unreadable files, and those files are skipped.
                var read = TryReadFile(fileInfo, out original);

                if (!read)
                {
                    continue;
                }

                var editor = new Editor(original);

                editor.Edit();

                // The file is overwritten only when the Editor produced non-empty output;
                // otherwise the original text stays on disk.
                if (editor.Success)
                {
                    using (var writer = new StreamWriter(fileInfo.FullName))
                    {
                        // An exception from Write is caught and discarded, so the loop goes on to
                        // the next file.
                        try
                        {
                            writer.Write(editor.Json);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        private void ClearClickTriggerConverters()
        {
            ClearClickTriggerConvertersInFolder(GetScreenPath());

            // Both folders are handled the same way, and a missing folder is skipped inside the
            // helper.
            ClearClickTriggerConvertersInFolder(GetContentsPath());
        }

        private void AddPictureDisplayOperationSettings()
        {
            var path = GetScreenPath();

            if (!Directory.Exists(path))
            {
                return;
            }

            // Unlike the first pass, this takes every file name in the folder that lacks
            // "binding", with no extension filter; a null document from Read is skipped.
            var items = Directory.EnumerateFiles(path).Where(x => !x.Contains("binding"));

            foreach (var screen in items)
            {
                bool isMigrated = false;
                var document = LegacyFileMigrator.Read(screen);
                if (document is not null &&
                    document.TryGetValue("GraphicalObjects", out var graphic) &&
                    graphic is IDictionary<string, object> graphicObjects &&
                    graphicObjects.TryGetValue("Children", out var children) &&
                    children is List<object> childenList)
                {
                    // Only the top-level children of GraphicalObjects are checked, so nested
                    // PictureDisplay controls are not reached.
                    foreach (IDictionary<string, object> control in childenList)
                    {
                        // propertyList stays null unless the control is a PictureDisplay with a
                        // Properties entry, and that null keeps other controls from being given
                        // the property.
                        bool hasOperationSettings = false;
                        List<object> propertyList = null;
                        var isPictureDisplay = control.TryGetValue("Type", out var controlType);

                        if (isPictureDisplay &&
                            string.Equals(controlType.ToString(), "PictureDisplay") &&
                            control.TryGetValue("Properties", out var properties))
                        {
                            propertyList = properties as List<object>;
                            // Any property dictionary named OperationSettings counts as present,
                            // whatever its contents.
                            if (propertyList.OfType<IDictionary<string, object>>().Any(property => property["Name"].ToString() == "OperationSettings"))
                            {
                                hasOperationSettings = true;
                            }
                        }

                        if (!hasOperationSettings && propertyList != null)
                        {
                            propertyList.Add(GetOperationSettingsProperty());
                            isMigrated = true;
                        }
                    }
                }

                // A screen is written back only if at least one control received the new property.
                if (isMigrated)
                {
                    LegacyFileMigrator.Write(screen, document, IsLastStep);
                }
            }
        }

        private string GetScreenPath()
        {
            return Path.Combine(_currentProjectCachePath, "Screens");
        }

        private string GetContentsPath()
        {
            return Path.Combine(_currentProjectCachePath, "Contents");
        }

        private static bool TryReadFile(FileInfo fileInfo, out string output)
        {
            output = string.Empty;
            // The pattern can match anywhere in the name and ignores case, so "Panel12.dat"
            // qualifies; the unescaped '.' in the pattern matches any character.
            if (Regex.Match(fileInfo.Name, @"panel\d+.dat", RegexOptions.IgnoreCase).Success)
            {
                // A read failure resets the output to empty, which the return value reports as
                // false.
                try
                {
                    using (var reader = new StreamReader(fileInfo.FullName))
                    {
                        output = reader.ReadToEnd();
                    }
                }
                catch
                {
                    output = string.Empty;
                }
            }

            return !string.IsNullOrEmpty(output);
        }

        /// <summary>
        /// Every *.binding.dat file in the folder is visited, whatever its name.
        /// </summary>
        private void ClearClickTriggerConvertersInFolder(string screenPath)
        {
            if (!Directory.Exists(screenPath))
            {
                return;
            }

            // The pattern narrows the folder listing to the binding companion files.
            string[] bindingFiles = Directory.GetFiles(screenPath, "*.binding.dat");

            foreach (string path in bindingFiles)
            {
                var document = LegacyFileMigrator.Read(path);

                // A missing or unreadable file is skipped; later panels in this folder are still migrated.
                if (document is null)
                {
                    continue;
                }

                bool migrated = false;
                // The expected shape is Screen, then a Bindings list whose items carry Properties
                // lists; a file with any other shape is neither changed nor written.
                if (document.TryGetValue("Screen", out var screenDocument) &&
                    screenDocument is IDictionary<string, object> screenDictionary &&
                    screenDictionary.TryGetValue("Bindings", out var bindings) &&
                    bindings is List<object> bindingsDictionary)
                {
                    foreach (var binding in bindingsDictionary)
                    {
                        if (binding is IDictionary<string, object> item &&
                            item.TryGetValue("Properties", out var properties))
                        {
                            foreach (var property in properties as IList<object>)
                            {
                                // Only properties named ClickTrigger that have a Value list are
                                // searched for converters.
                                if (property is IDictionary<string, object> control &&
                                    control.TryGetValue("Name", out var name) &&
                                    name.ToString() == "ClickTrigger" &&
                                    control.TryGetValue("Value", out var value))
                                {
                                    foreach (var entry in value as IList<object>)
                                    {
                                        // Only entries whose Value dictionary already has a
                                        // Converter key are changed, and the key is kept with a
                                        // null value rather than removed.
                                        if (entry is IDictionary<string, object> obj &&
                                            obj.TryGetValue("Value", out var converter) &&
                                            converter is IDictionary<string, object> converterDictionary &&
                                            converterDictionary.ContainsKey("Converter"))
                                        {
                                            converterDictionary["Converter"] = null;
                                            migrated = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // A file is saved only when at least one converter was cleared.
                    if (migrated)
                    {
                        LegacyFileMigrator.Write(path, document, IsLastStep);
                    }
                }
            }
        }

        /// <summary>
        /// A new dictionary is built on each call, so controls do not share one instance. Its shape
        /// is: Name OperationSettings, Type Struct, and a Value list holding one Bool property
        /// OperateOnImage set to true.
        /// </summary>
        private static Dictionary<string, object> GetOperationSettingsProperty()
        {
            var concretePropertyValues = new List<object>
                                         {
                                             new Dictionary<string, object>
                                             {
                                                 { "Name", "OperateOnImage" },
                                                 { "Type", "Bool" },
                                                 { "Value", true }
                                             }
                                         };

            return new Dictionary<string, object>
                   {
                       { "Name", "OperationSettings" },
                       { "Type", "Struct" },
                       {
                           "Value", concretePropertyValues
                       }
                   };
        }

        /// <summary>
        /// Holds the raw text of one panel file. Json gives the edited output when there is one and
        /// otherwise the input unchanged, and Success is true only when the output is non-empty.
        /// </summary>
        private sealed class Editor
        {
            private readonly string _input;

            private readonly string _output;

            public Editor(System.String input)
            {
                _input = input;
            }

            public string Json => _output ?? _input;

            public bool Success => !string.IsNullOrEmpty(_output);

            public void Edit()
            {
            }

            /// <summary>
            /// Each extract step returns null when the data lacks the expected shape;
            /// TryGetTargetObject relies on this to stop its chain.
            /// </summary>
            private object ExtractBlank1(object data)
            {
                object result = null;

                if (data is IList<object> collection)
                {
                    // The name is compared through ToString with case-sensitive Equals, and the
                    // first dictionary that matches wins.
                    result = collection
                              .OfType<System.Collections.Generic.IDictionary<string, object>>()
                              .FirstOrDefault(x => x.ContainsKey("Name") && x["Name"].ToString().Equals("Blank1"));
                }

                return result;
            }

            private object ExtractBlank1Children(object data)
            {
                if (data is IDictionary<string, object> dictionary &&
                    dictionary.TryGetValue("Children", out object result) &&
                    result is IList<object>)
                {
                    return result;
                }

                return null;
            }

            private object ExtractContentViewBox(object data)
            {
                object result = null;

                if (data is IList<object> collection)
                {
                    result = collection
                             .OfType<System.Collections.Generic.IDictionary<string, object>>()
                             .FirstOrDefault(x => x.ContainsKey("Name") && x["Name"].ToString().Equals("_ContentViewBox"));
                }

                return result;
            }

            private object ExtractGraphicalObjects(object data)
            {
                if (data is IDictionary<System.String, object> dictionary &&
                    dictionary.TryGetValue("GraphicalObjects", out object result) && result is IDictionary<string, object>)
                {
                    return result;
                }

                return null;
            }

            private object ExtractGraphicalObjectsChildren(object data)
            {
                if (data is IDictionary<System.String, object> dictionary &&
                    dictionary.TryGetValue("Children", out object result) && result is IList<object>)
                {
                    return result;
                }

                return null;
            }

            /// <summary>
            /// Returns the dictionary itself rather than a bool, so the next step in the chain can
            /// use it; Type must be the string "MasterScreen".
            /// </summary>
            private object IsMasterScreen(object data)
            {
                if (data is IDictionary<System.String, object> dictionary &&
                    dictionary.TryGetValue("Type", out object result) && result is String && result.ToString().Equals("MasterScreen"))
                {
                    return dictionary;
                }

                return null;
            }

            /// <summary>
            /// Passes the data through six steps in order, each receiving the previous result. The
            /// path runs from the MasterScreen document to GraphicalObjects, its Children list, the
            /// child named Blank1, Blank1's Children, and finally the child named _ContentViewBox.
            /// A null from any step ends the walk, and the method returns false with result set to
            /// null. On success, result holds the _ContentViewBox dictionary.
            /// </summary>
            private bool TryGetTargetObject(object data, out object result)
            {
                result = null;
                var chainOfRepsonsability = new List<Func<object, object>>();

                chainOfRepsonsability.Add(IsMasterScreen);
                chainOfRepsonsability.Add(ExtractGraphicalObjects);
                chainOfRepsonsability.Add(ExtractGraphicalObjectsChildren);
                chainOfRepsonsability.Add(ExtractBlank1);
                chainOfRepsonsability.Add(ExtractBlank1Children);
                chainOfRepsonsability.Add(ExtractContentViewBox);

                // next starts as the whole document and is replaced by each step's result before
                // the following step runs.
                object next = data;

                foreach (var func in chainOfRepsonsability)
                {
                    result = func(next);
                    if (result is null)
                    {
                        break;
                    }

                    next = result;
                }

                return result != null;
            }
        }
    }
}
