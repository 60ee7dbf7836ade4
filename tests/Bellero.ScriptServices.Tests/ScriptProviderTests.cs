/*
 * Loads Lua scripts through ScriptProvider and checks how they meet .NET objects. The tests cover
 * Lua calls into a Renderer's methods and a Visual's members, writes into a dictionary, tables
 * returned as mappings, merging of script tables, and the lookup of script files in theme folders.
 * Each test instance gets its own temp folder, made in the constructor and deleted with its
 * contents in Dispose, and Load writes each script's text there before ScriptProvider reads it.
 * The file lookup test writes under FilePaths' own theme folder instead, with a unique type name,
 * and removes its files in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bellero.ScriptServices;
using Bellero.ScriptServices.Core;
using Bellero.ScriptServices.Interfaces;
using Xunit;

namespace Bellero.ScriptServices.Tests
{
    public class ScriptProviderTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID gives each test its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ScriptProviderTests-" + Guid.NewGuid().ToString("N"));

        public ScriptProviderTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ViewScriptDrawsThroughTheNetObjectsItIsHanded()
        {
            var view = Load("View.lua", @"return function(self, g)
                g:drawRect(0, 0, self.ActualWidth, self.ActualHeight)
                g:drawPath(1.5, { Data = { 0, 10, 20, 2.5 }, MoveDx = 3 }, 1)
                g:drawRect(0, 0, 1, #self.BackColor)
            end");
            // The loaded function is stored in a table under "View" and then called by that name
            // with the Visual and the Renderer as its self and g.
            var script = NeoLuaHelper.CreateTable();
            script.SetMemberValue("View", view.ToValue());
            var renderer = new Renderer();

            // Trace of Rects: the first drawRect adds 0, 0, 120, 40 from ActualWidth and
            // ActualHeight. The last adds 0, 0, 1 and #self.BackColor, which is the length of the
            // indexer's "#FF0000", so 7.
            script.Invoke("View", new Visual(), renderer);

            // Whole numbers reach object parameters as int, so the drawing code's (int) casts hold.
            Assert.Equal(new object[] { 0, 0, 120, 40, 0, 0, 1, 7 }, renderer.Rects);
            Assert.Equal(1.5, renderer.PathX);
            Assert.Equal(1, renderer.FillRule);
            // MoveDx comes back as the int 3 inside the table handed to an object parameter. Data
            // wraps to four entries, and its last entry stays the double 2.5.
            Assert.Equal((object)3, (object)renderer.Path["MoveDx"]);
            var data = NeoLuaHelper.Wrap((object)renderer.Path["Data"]).ToList();
            Assert.Equal(4, data.Count);
            Assert.Equal(2.5, data[3].ToValue());
        }

        [Fact]
        public void ScriptWritesIntoADictionaryByNameAndReturnsTablesAsMappings()
        {
            var command = Load("Command.lua", @"return function(self, parameters)
                parameters.HandleIdToSelect = parameters.Start + 1
                return { Points = { 4, 5 }, Location = { Left = 2 } }
            end");
            var parameters = new Dictionary<string, object> { ["Start"] = 2 };

            // The Lua assignment to parameters.HandleIdToSelect lands in the dictionary under that
            // key: Start 2 plus 1 gives 3.
            var result = command.Invoke(null, new Visual(), parameters).Mapping();

            Assert.Equal(3, parameters["HandleIdToSelect"]);
            // The array table {4, 5} maps with its 1-based indices as the string keys "1" and "2".
            // The nested Location table maps to a dictionary of its own.
            Assert.Equal(new Dictionary<string, object> { ["1"] = 4, ["2"] = 5 }, result["Points"]);
            Assert.Equal(2, ((IDictionary<string, object>)result["Location"])["Left"]);
        }

        [Fact]
        public void MergeOverridesOnlyTheMembersTheMergedScriptGives()
        {
            var script = NeoLuaHelper.CreateTable();
            script.SetMemberValue("BTViewModel", Load("BTViewModel.lua", "return { Size = 7, Font = { Name = 'Arial', Size = 12 } }").GetWrappedTable());

            // Nested tables merge member by member: Size 7 and Font.Name Arial survive, Font.Size
            // changes from 12 to 14, and State is added.
            script.Merge(Load("Lamp.lua", "return { BTViewModel = { Font = { Size = 14 } }, State = 1 }"));

            var viewModel = script["BTViewModel"].Mapping();
            Assert.Equal(7, viewModel["Size"]);
            Assert.Equal(new Dictionary<string, object> { ["Name"] = "Arial", ["Size"] = 14 }, viewModel["Font"]);
            Assert.Equal(1, script["State"].ToValue());
        }

        [Fact]
        public void ScriptFilesAreFoundInTheFirstFolderAndTheDeepestBelleroLevel()
        {
            // A unique type name keeps these files apart from anything else in the real Default
            // theme folder.
            var type = "T" + Guid.NewGuid().ToString("N");
            var typeFolder = Path.Combine(FilePaths.BelleRoScriptsThemePath, "Default", type);
            var parentFile = Path.Combine(FilePaths.BelleRoScriptsThemePath, "Default", type + ".lua");
            var typeFile = Path.Combine(typeFolder, type + ".lua");
            Directory.CreateDirectory(typeFolder);
            File.WriteAllText(parentFile, "return 1");
            File.WriteAllText(typeFile, "return 2");
            try
            {
                // With the file present both in Default/type and in Default, the deepest folder's
                // file wins. Once it is deleted the Default-level file is returned, and an absent
                // name gives null.
                Assert.Equal(typeFile, FilePaths.GetBelleroScriptFilePath(type + ".lua", "Theme", "Default", type));
                File.Delete(typeFile);
                Assert.Equal(parentFile, FilePaths.GetBelleroScriptFilePath(type + ".lua", "Theme", "Default", type));
                Assert.Null(FilePaths.GetBelleroScriptFilePath("Missing.lua", "Theme", "Default", type));

                var viewFile = Path.Combine(typeFolder, "View.lua");
                File.WriteAllText(viewFile, "return {}");
                // The first folder does not exist, so the relative path is resolved under the
                // second one, the Default folder that holds the type folder.
                Assert.Equal(viewFile, FilePaths.GetAnyFilePath($"{type}\\View.lua", Path.Combine(_folder, "none"), Path.GetDirectoryName(typeFolder)));
            }
            finally
            {
                Directory.Delete(typeFolder, true);
                File.Delete(parentFile);
            }
        }

        /// <summary>
        /// Returns the table ScriptProvider makes from the file; fileName only names the file
        /// inside this test's folder.
        /// </summary>
        private IScriptTable Load(string fileName, string text)
        {
            var path = Path.Combine(_folder, fileName);
            File.WriteAllText(path, text);
            return ScriptProvider.Instance.Get(path, false, true);
        }

        /// <summary>
        /// The Lua reads ActualWidth and ActualHeight as properties, and reads BackColor, which has
        /// no property, through the string indexer. Any other name gives null.
        /// </summary>
        public class Visual
        {
            public int ActualWidth => 120;

            public int ActualHeight => 40;

            public object this[string name] => name == "BackColor" ? "#FF0000" : null;
        }

        /// <summary>
        /// The method names match the Lua calls g:drawRect and g:drawPath exactly, lowercase
        /// included.
        /// </summary>
        public class Renderer
        {
            public List<object> Rects { get; } = new List<object>();

            public double PathX { get; private set; }

            public object FillRule { get; private set; }

            public dynamic Path { get; private set; }

            /// <summary>
            /// The script passes four whole numbers, so cornerRadius keeps its default and the int
            /// parameters take the Lua numbers.
            /// </summary>
            public void drawRect(int pointX, int pointY, int width, int height, object cornerRadius = null)
            {
                Rects.AddRange(new object[] { pointX, pointY, width, height });
            }

            /// <summary>
            /// pathData takes the Lua table as it comes. Path is dynamic so that the test can index
            /// it by member name.
            /// </summary>
            public void drawPath(double pointX, object pathData, object fillRule = null)
            {
                PathX = pointX;
                Path = pathData;
                FillRule = fillRule;
            }
        }
    }
}
