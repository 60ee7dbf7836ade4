/*
 * Tests the screen service of a project set up by the base class. Helpers locate a folder's master
 * screen and read the NavigationId of each switch on its switch panel, sorted, and list the screen
 * ids directly under a folder. Most tests change the navigation tree and then check the root
 * children, a folder's children or the switch targets. The rectangle test follows the editor's
 * steps, binds, validates, saves and reopens, then runs code generation and checks the written Lua
 * of each screen with all whitespace removed. The last test uses the theme service alone.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Start.Views;
using Domain.Core.BindingSystem;
using Domain.Core.CodeGeneration;
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Screen design: screens and contents under their roots, navigation folders with the master screen whose switches
    /// follow the screens, renames, content folders, backup and restore, persistence with the project, the graphic objects
    /// the editor adds (bound to a variable, validated, kept with the project and generated into the screen's code), a
    /// screen of each layout (generated with its layout as the container), and the themes.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class ScreenDesignJobTests : ScreenJobTestBase
    {
        /// <summary>
        /// Dotted child path into the master screen's children, used with Children[...], leading to
        /// the panel whose children are the switches.
        /// </summary>
        private const string SwitchPanel = "_MainScreen._LeftGrid._StackPanel";

        public ScreenDesignJobTests(DomainFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Adding a navigation folder returns several objects; the first ScreenFolderInfo among
        /// them is the folder, and it carries the MasterScreenId that SwitchTargetsAsync reads.
        /// </summary>
        private async Task<ScreenFolderInfo> AddFolderAsync() =>
            (ScreenFolderInfo)(await Screens.AddNavigationFolderAsync(NavigationType.Left, -1)).First(o => o is ScreenFolderInfo);

        /// <summary>
        /// The targets are sorted so the result does not depend on switch order. A folder holding
        /// the screens numbered 1 and 5 gives [1, 5].
        /// </summary>
        private async Task<int[]> SwitchTargetsAsync(ScreenFolderInfo folder) =>
            (await Screens.GetPropertyObjectAsync(folder.MasterScreenId, ObjectType.MasterScreen)).Children[SwitchPanel].Children
            .Select(s => Convert.ToInt32(s.GetValue("NavigationId"))).OrderBy(i => i).ToArray();

        /// <summary>
        /// Only direct children of type Screen are kept; children of other types are left out.
        /// </summary>
        private Guid[] ScreensIn(Guid folderId) =>
            ((INavigationFolderObjectInfo)Screens.GetNavigationObject(folderId)).GetChildrenObjects()
            .Where(c => c.ObjectType == ObjectType.Screen).Select(c => c.UniqueId).ToArray();

        [Fact]
        public async Task AScreenAndAContentAreAddedUnderTheirRootsAndAContentMovesIntoAContentFolder()
        {
            await AddScreenAsync(1);
            var content = await AddScreenAsync(1, isContent: true);

            // The screen numbered 1 gets the name "Screen1".
            Assert.Equal(new[] { "Screen1" }, RootNames(NavigationRootFolderType.Screen));
            Assert.Single(Screens.GetRootChildren(NavigationRootFolderType.Content));

            var contentFolder = (await Screens.AddContentFolderAsync(-1)).Single();
            // After the move, the content is the folder's only child and the content folder is the
            // content root's only child.
            await Screens.MoveContentItemAsync(content, contentFolder.UniqueId);
            var folder = (INavigationFolderObjectInfo)Screens.GetNavigationObject(contentFolder.UniqueId);
            Assert.Equal(new[] { content }, folder.GetChildrenObjects().Select(c => c.UniqueId));
            Assert.Equal(new[] { contentFolder.UniqueId }, Screens.GetRootChildren(NavigationRootFolderType.Content).Select(c => c.UniqueId));
        }

        [Fact]
        public async Task TheSwitchesOfAFolderMasterScreenFollowItsScreensAddedMovedAndRemoved()
        {
            var screen1 = await AddScreenAsync(1);
            var folder = await AddFolderAsync();
            // screen1 stays at the root; only screen 5 is in the folder, so the folder's master
            // screen has one switch, targeting 5.
            await AddScreenAsync(5, folder.UniqueId);
            Assert.Equal(new[] { 5 }, await SwitchTargetsAsync(folder));

            // Moving screen1 into the folder adds a switch for 1 and leaves the folder as the
            // screen root's only child.
            await Screens.MoveScreenNavigationItemAsync(screen1, folder.UniqueId);
            Assert.Equal(new[] { 1, 5 }, await SwitchTargetsAsync(folder));
            Assert.Equal(new[] { folder.UniqueId }, Screens.GetRootChildren(NavigationRootFolderType.Screen).Select(c => c.UniqueId));

            await Screens.RemoveNavigationItemsAsync(new[] { screen1 });
            Assert.Equal(new[] { 5 }, await SwitchTargetsAsync(folder));
            // Removing the folder's master screen, or an id that exists nowhere, throws
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Screens.RemoveNavigationItemsAsync(new[] { folder.MasterScreenId }));
            await Assert.ThrowsAsync<InvalidOperationException>(() => Screens.RemoveNavigationItemsAsync(new[] { Guid.NewGuid() }));
        }

        [Fact]
        public async Task AScreenIsRenamedByPatchAndADuplicateNameIsRefused()
        {
            var screen1 = await AddScreenAsync(1);
            var screen2 = await AddScreenAsync(2);

            // The rename reaches both the navigation entry and the loaded screen object.
            await SetScreenValueAsync(screen2, "Name", "Main");
            Assert.Equal("Main", Screens.GetNavigationObject(screen2).Name);
            Assert.Equal("Main", (await Screens.GetScreenAsync(screen2)).Name);

            // screen2 already holds "Main", so renaming screen1 to it throws and screen1 keeps
            // "Screen1".
            await Assert.ThrowsAsync<InvalidNameException>(() => SetScreenValueAsync(screen1, "Name", "Main"));
            Assert.Equal("Screen1", Screens.GetNavigationObject(screen1).Name);
        }

        [Fact]
        public async Task AFolderIsBackedUpRemovedAndRestored()
        {
            var folder = await AddFolderAsync();
            var screen = await AddScreenAsync(5, folder.UniqueId);
            var backup = NewPath("backup");

            await Screens.TakeBackUpAsync(new[] { folder.UniqueId }, backup, NavigationRootFolderType.Screen);
            // Hierarchy.dat sits directly under backup/Screens; the per-object files are searched
            // recursively, since only their names are checked.
            Assert.True(File.Exists(Path.Combine(backup, "Screens", "Hierarchy.dat")));
            foreach (var file in new[] { "Folder.dat", "Screen.dat", "Metadata.dat", "LocalVariables.dat" })
            {
                Assert.NotEmpty(Directory.GetFiles(backup, file, SearchOption.AllDirectories));
            }

            // The folder's navigation info is captured before removal; it is the object handed to
            // the restore below.
            var folderInfo = Screens.GetNavigationObject(folder.UniqueId);
            await Screens.RemoveNavigationItemsAsync(new[] { folder.UniqueId });
            Assert.Empty(Screens.GetRootChildren(NavigationRootFolderType.Screen));

            var restore = new MultiValueDictionary<Guid, UniqueObjectInfoBase>();
            // The folder info is put under the key Guid.Empty. The restore then brings back the
            // folder as the screen root's only child, with its screen inside and loadable again.
            restore.Add(Guid.Empty, folderInfo);
            await Screens.RestoreDataFromBackUpAsync(restore, NavigationRootFolderType.Screen, backup, default);
            Assert.Equal(new[] { folder.UniqueId }, Screens.GetRootChildren(NavigationRootFolderType.Screen).Select(c => c.UniqueId));
            Assert.Equal(new[] { screen }, ScreensIn(folder.UniqueId));
            Assert.NotNull(await Screens.GetScreenAsync(screen));
        }

        [Fact]
        public async Task TheScreenTreeSwitchesDescriptionsAndScriptsAreKeptThroughSaveAndReopen()
        {
            var folder = await AddFolderAsync();
            var screen = await AddScreenAsync(5, folder.UniqueId);
            var content = await AddScreenAsync(1, isContent: true);
            await SetScreenValueAsync(screen, "Description", "pump start");
            // A Touch trigger is added to the screen's scripts and a description is set, so both
            // can be checked after reopening.
            await Fixture.Get<IScriptBlockServiceFactory>().GetService(screen, Store).AddAsync(Factory.CreateScriptObject(ScriptBlockType.Trigger, "Touch"));
            var projectService = Fixture.Get<IProjectService>();
            var path = NewPath("Screens" + Fixture.Get<IAppEnvService>().ProjectFileExtension);

            await projectService.SaveProjectAsync(path);
            await projectService.CloseProjectAsync();
            // Both open callbacks return fixed answers; only the resulting Status is checked.
            var result = await projectService.OpenProjectAsync(path, (ref SecureString password, ref string hint, string error) => false,
                (from, to) => true, null);

            Assert.Equal(ProjectOpenState.Opened, result.Status);
            var reopened = Assert.IsType<ScreenFolderInfo>(Screens.GetNavigationObject(folder.UniqueId));
            Assert.Equal(new[] { screen }, ScreensIn(folder.UniqueId));
            Assert.Equal(new[] { 5 }, await SwitchTargetsAsync(reopened));
            Assert.Equal("pump start", (await Screens.GetScreenAsync(screen)).GetValue("Description"));
            // The number given to AddScreenAsync for a content comes back as its ContentID, here
            // 1.
            Assert.Equal(1, (await Screens.GetScreenAsync(content)).GetValue("ContentID"));
            // The screen's scripts have exactly one section, holding exactly one block, the Touch
            // trigger.
            var section = Assert.Single(await Fixture.Get<IScriptBlockServiceFactory>().GetService(screen, Store).GetSectionsAsync());
            Assert.Equal("Trigger.Touch", Assert.Single(section).SubType);
        }

        [Fact]
        public async Task ARectangleTheEditorAddsIsBoundToAVariableValidatedKeptThroughSaveAndReopenAndGeneratedIntoTheScreensCode()
        {
            // The number 62 reappears as the generated file name Panel62.lua.
            var screenId = await AddScreenAsync(62);
            var shade = Factory.CreatePropertyObject<Variable>(ObjectType.Variable, null, "Shade");
            shade.DataType = "DINT";
            await Service<IVariableService>().AddAsync(shade);
            // An expression converter's input is written [FromData], as the expression editor offers it.
            var twice = Factory.CreatePropertyObject<Converter>(ObjectType.Converter, "Expression", "Twice");
            twice.SetValue("Expression", "[FromData] * 2");
            await Service<IConverterService>().AddAsync(twice);
            // A screen of each of the ten layouts (LayoutType's first members), Panel2 (Grid) to Panel11 (GroupObject).
            var layouts = Enum.GetValues<LayoutType>().Take(10).ToArray();
            foreach (var layout in layouts)
            {
                // Each layout's screen gets the number (int)layout + 2; the check at the end opens
                // Panel{(int)layout + 2}.lua for each.
                await Screens.AddScreenOrContentAsync(new ScreenAddOptions(false, layout, (int)layout + 2));
            }

            var projectService = Fixture.Get<IProjectService>();
            var path = NewPath("Rectangle" + Fixture.Get<IAppEnvService>().ProjectFileExtension);
            // The project is saved once before the rectangle exists and again after the bindings,
            // to the same path.
            await projectService.SaveProjectAsync(path);
            var screen = await Screens.GetScreenAsync(screenId);
            var objects = new ScreenGraphicObjects(Fixture.Services, Store, screen);
            // Created at 10, 20, which the Lua later shows as Location Left=10, Top=20.
            var rectangle = objects.Create("Rectangle", 10, 20);
            // The editor's canvas puts the object into the layout as it adds the object's visual to the layout's.
            screen.Children[0].Children.Add(rectangle);
            // The editor's added-notification runs only after the rectangle is already in the
            // layout's children.
            await objects.AddedAsync(new PropertyObject[] { rectangle });

            // Bound as the property inspector's binding editor writes a variable: its name, then its property.
            var validation = Fixture.Get<IValidationServiceFactory>().CreateValidationService(Store);
            // Local helper that sets a one-way variable binding, optionally through a named
            // converter, on one property of the rectangle, passing its parent ids and the screen
            // id.
            Task BindAsync(string property, string text, string converter = null) => Service<IBindingService>().SetBindingAsync(
                new BindingValue(BindingType.Variable, text, BindingMode.OneWay, converter)
                    .CreateBindingInfo(ObjectType.GraphicObject, "Rectangle", rectangle.UniqueId, rectangle.Name, property, rectangle.ParentIds, screenId));
            // The variable name Unknown does not exist, so validation gives exactly one
            // Error-level ERROR_MESSAGE_UNDEFINED on Fill.Color.Value.
            await BindAsync("Fill.Color.Value", "Unknown.Value");
            await validation.ValidateAsync(new ValidationOptions());
            Assert.Equal(new[] { "GraphicObject/Fill.Color.Value/ERROR_MESSAGE_UNDEFINED/" + (int)ErrorLevel.Error }, await ErrorsAsync(rectangle.UniqueId));
            // Binding the same property again replaces the unknown binding; after Border is also
            // bound to Shade through Twice, the rectangle has no errors.
            await BindAsync("Fill.Color.Value", "Shade.Value");
            await BindAsync("Border.Color.Value", "Shade.Value", "Twice");
            await validation.ValidateAsync(new ValidationOptions());
            Assert.Empty(await ErrorsAsync(rectangle.UniqueId));

            await projectService.SaveProjectAsync(path);
            await projectService.CloseProjectAsync();
            await projectService.OpenProjectAsync(path, (ref SecureString password, ref string hint, string error) => false, (from, to) => true, null);

            // After reopening, the layout holds exactly the rectangle, with its generated name
            // Rectangle1, its subtype and its id; the binding text and the converter name survive.
            var reopened = Assert.Single((await Screens.GetScreenAsync(screenId)).Children[0].Children);
            Assert.Equal(("Rectangle1", "Rectangle", rectangle.UniqueId), (reopened.Name, reopened.SubType, reopened.UniqueId));
            Assert.Equal(("Shade.Value", "Twice"), (((BindingValue)reopened.GetValue("Fill.Color.Value")).BindingText, ((BindingValue)reopened.GetValue("Border.Color.Value")).ConverterName));

            // The project's code generation writes the screen's Lua, then stops at the Lua compiler's signature check.
            var outDir = NewPath("Generate");
            // Generation is expected to throw, and the files below are read from outDir after the
            // exception, so each screen's Lua is written before it stops.
            await Assert.ThrowsAsync<SignatureValidationFailedException>(() => Fixture.Get<ICodeGeneratorFactory>().CreateGenerator(Fixture.Services, StoreType.Project)
                .GenerateAsync(GenerationType.Code, Store, outDir, new ProgressReporter(_ => { })));
            var lua = Regex.Replace(File.ReadAllText(Path.Combine(outDir, "application", "Screens", "Panel62.lua")), @"\s", "");
            Assert.Contains("Objects={{Name=\"Rectangle1\",Type=\"Rectangle\",Location={Left=10,Top=20}", lua);
            // Fill's source is the Shade variable directly. Border's source is the ResultValue of
            // the expression object Expression1, whose formula reads [FromData] as Values[1], the
            // Shade variable.
            Assert.Contains("Bindings={{Target={Object={\"Container\",\"Rectangle1\"},Property={\"Fill\",\"Color\",\"Value\"}},"
                + "Source={Object={\"Variables\",\"Shade\"},Property={\"Value\"}}},"
                + "{Target={Object={\"Container\",\"Rectangle1\"},Property={\"Border\",\"Color\",\"Value\"}},"
                + "Source={Object={\"Expressions\",\"Expression1\"},Property={\"ResultValue\"}}}}", lua);
            Assert.Contains("Expressions={{Type=\"ExpressionConverter\",Values={{Object={\"Variables\",\"Shade\"},Property={\"Value\"}}},Name=\"Expression1\","
                + "ExpressionConverter={Formula=\"Values[1]*2\"", lua);
            // Each layout's screen has its layout as the Container, with the enum member name as
            // both Name and Type.
            foreach (var layout in layouts)
            {
                Assert.Contains($"Container={{Name=\"{layout}\",Type=\"{layout}\"",
                    Regex.Replace(File.ReadAllText(Path.Combine(outDir, "application", "Screens", $"Panel{(int)layout + 2}.lua")), @"\s", ""));
            }
        }

        [Fact]
        public void TheFlatThemeIsTheCurrentAndOnlyThemeAndAnUnknownThemeIsIgnored()
        {
            var themes = Fixture.Get<IThemeService>();
            Assert.Equal(new[] { "Flat" }, themes.AvailableThemes);
            Assert.Equal("Flat", themes.CurrentTheme);

            // Dark is not among the available themes, so setting it leaves Flat current.
            themes.CurrentTheme = "Dark";
            Assert.Equal("Flat", themes.CurrentTheme);
            Assert.True(Directory.Exists(themes.GetCurrentThemeScriptPath()));
        }
    }
}
