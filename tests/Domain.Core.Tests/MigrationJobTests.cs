/*
 * Tests build on-disk projects in the shapes older versions wrote, pack them with the package
 * service and open them through the project service. The password callback returns true, and the
 * migration callback records each question in _asked and answers with the test's choice.
 * OpenMigratedAsync ties this path together: Pack, OpenAsync, an assertion that the project
 * opened, the test's own check, then CloseProjectAsync in a finally, so the fixture's shared
 * container holds no open project for the next test even when a check fails. Other tests call one
 * legacy migrator or converter directly, with LegacyStepDependency supplying the working folder it
 * reads. The database helpers use raw SQLite connections, so they see the files as they lie on
 * disk rather than through the project's services.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Domain.Core.AlarmManagement;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Common.Compatibility;
using Domain.Core.Common.Compatibility.VersionMigration;
using Domain.Core.ConverterManagement;
using Domain.Core.DataLoggingManagement;
using Domain.Core.Internals;
using Domain.Core.PackageManagement;
using Domain.Core.ProjectManagement;
using Domain.Core.RecipeManagement;
using Domain.Core.ScreenDesign;
using Domain.Core.TargetManagement;
using Domain.Core.VariableManagement;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// The migration job: a project saved by an older version, built here in the shape its version wrote (its version
    /// stamp in Project.dat, its databases and files), packed and opened; OpenProjectAsync asks the migration callback,
    /// backs the project file up, converts the working copy and opens the result. A project older than 3.4 takes the
    /// legacy steps; a 3.5.0 project takes the 3.5.100 step, which rewrites values in its databases and its files. A
    /// legacy step is also run by itself on a working folder: the 3.0.20.400 screen step clears the ClickTrigger
    /// converters of every panel binding file, also when the numbering has a gap (a screen was deleted). Two legacy
    /// conversions are run by themselves as well: a slide content display's content list, one slot per legacy entry,
    /// and the legacy numbers of enum values.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class MigrationJobTests
    {
        /// <summary>
        /// Shared through the "Domain" collection, so every test here uses the same container and
        /// the same temporary folder.
        /// </summary>
        private readonly DomainFixture _fixture;

        /// <summary>
        /// Each (From, To) pair the migration callback was given, in call order. xUnit builds a new
        /// instance of this class for each test, so the list starts empty and the tests' Single()
        /// calls expect exactly one question per open.
        /// </summary>
        private readonly List<(Version From, Version To)> _asked = new List<(Version From, Version To)>();

        public MigrationJobTests(DomainFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Resolved from the fixture on each access rather than cached in a field.
        /// </summary>
        private IProjectService Projects => _fixture.Get<IProjectService>();

        /// <summary>
        /// The opened project's working copy: after migration the tests read the converted files
        /// here, not in the folder they packed.
        /// </summary>
        private string WorkingCopy => _fixture.Get<IAppEnvService>().ProjectTempPath;

        [Fact]
        public async Task ALegacyProjectIsConvertedAndOpens()
        {
            // The folder is made under the fixture's folder; the packed file lands beside it as
            // Legacy plus the project extension, and the backup is expected there too.
            var folder = NewFolder("Legacy");
            Write(folder, "Project.dat", "{'Type':'Project','Name':'Legacy','AppVersion':'3.3.120.0','Guid':'11111111-2222-3333-4444-555555555555','Presentation':[{'Theme':{'Name':'Flat'}},{'ColorSet':{'Id':2}}]}");
            Write(folder, "hierarchy.inf", "{'Hierarchy':{'Type':'ScreensFolder','Name':'Screens','Children':[]}}");
            Write(folder, "contents.inf", "{'Hierarchy':{'Type':'ContentsFolder','Name':'Contents','Children':[]}}");
            // Level has Scanrate 1, the id of the 'Fast' row with interval 500; the BT_SPECIFIC
            // row with id 1 gives Level its description and the scan rate name 'Fast'. Total has
            // Scanrate 0 and no specific row.
            Sql(Path.Combine(folder, "Variables.db"), @"
                CREATE TABLE ScanRate(id INTEGER, Name TEXT, Interval INTEGER);
                CREATE TABLE folder_root(FolderId INTEGER, FolderName TEXT);
                CREATE TABLE VariableFolderList(Id INTEGER, Name TEXT, TableName TEXT);
                CREATE TABLE datatype_structure(Name TEXT, ElementName TEXT, ElementTypeName TEXT, ElementType TEXT);
                CREATE TABLE datatype_array(Name TEXT, ElementTypeName TEXT, Dimensions TEXT);
                CREATE TABLE BT_SPECIFIC_VARIABLETYPES(Name TEXT, ID INTEGER, VarTypeName TEXT, FolderName TEXT);
                CREATE TABLE BT_SPECIFIC_TABLE_VARIABLES(id INTEGER PRIMARY KEY NOT NULL, inputRange BOOL, BaseAddressEnabled BOOL, index_variable INTEGER, Description TEXT, FolderId INTEGER, ScanrateName TEXT);
                CREATE TABLE variable_root(id INTEGER, Name TEXT, Type TEXT, Source TEXT, Address TEXT, Size INTEGER, InitialValue TEXT, Lower TEXT, Upper TEXT, VariableLength INTEGER, StringEncode INTEGER, RetentiveEnabled INTEGER, TypeName TEXT, Parent TEXT, DataSharing INTEGER, Scanrate INTEGER, FolderId INTEGER);
                INSERT INTO ScanRate VALUES (1, 'Fast', 500);
                INSERT INTO variable_root (id, Name, Type, Source, Size, InitialValue, VariableLength, StringEncode, RetentiveEnabled, TypeName, Parent, DataSharing, Scanrate, FolderId)
                    VALUES (1, 'Level', 'INT', 'Internal', 0, '5', 0, 0, 0, 'INT', '', 0, 1, 0), (2, 'Total', 'INT', 'Internal', 0, '0', 0, 0, 0, 'INT', '', 0, 0, 0);
                INSERT INTO BT_SPECIFIC_TABLE_VARIABLES (id, inputRange, BaseAddressEnabled, Description, ScanrateName) VALUES (1, 0, 0, 'tank level', 'Fast');");
            // The binding is keyed by the legacy id 2, which is Total; its expression names Level,
            // and after opening it must point at Level's new UniqueId.
            Write(folder, "Variable.Binding.dat", "[{'Id':2,'Properties':[{'Name':'Value','Value':{'Value':{'BindingType':'Expression','Source':{'Expression':'Level * 2'}}}}]}]");
            // The converter expression uses the ___FromData___ placeholder, which is expected back
            // as "[FromData] * 2".
            Write(folder, "Converters.dat", "[{'Type':'Expression','Name':'Double','Id':1,'Description':'twice the input','Properties':[{'Name':'Expression','Value':{'BindingType':'Expression','Source':{'Expression':'___FromData___ * 2'}}}]}]");
            Write(folder, "Target.dat", "{'Type':'Target','Name':'Target01','TargetId':{'Series':'ST6000','Model':'ST-6400WAD','BaseboardId':''},'Properties':[{'Name':'TargetInfo','Type':'Struct','Value':["
                + "{'Name':'RuntimeSeries','FullName':'TargetInfo.RuntimeSeries','Type':'String','Value':'ST6000'},{'Name':'RuntimeModel','FullName':'TargetInfo.RuntimeModel','Type':'String','Value':'ST-6400WAD'}]}]}");
            Write(folder, "AllAlarm.dat", "{'Type':'AllAlarm','Name':'AllAlarm','Properties':[{'Name':'MaxRecord','FullName':'MaxRecord','Type':'Int','Value':500}]}");

            await OpenMigratedAsync(folder, async () =>
            {
                Assert.Equal(new Version(3, 3, 120, 0), _asked.Single().From);
                // Opening a migrated project backs the packed file up as <name>_backup_1 with the
                // project extension in the same folder.
                Assert.True(File.Exists(Path.Combine(_fixture.Folder, "Legacy_backup_1" + Extension)));
                var settings = Projects.GetProjectSettings();
                Assert.Equal(("Legacy", Guid.Parse("11111111-2222-3333-4444-555555555555"), "Flat", 2),
                    (settings.Name, settings.UniqueId, settings.Theme, settings.ColorSet));
                // The two legacy .dat files are absent from the working copy once their contents
                // are moved into the new storage.
                Assert.False(File.Exists(Path.Combine(WorkingCopy, "Variable.Binding.dat")));
                Assert.False(File.Exists(Path.Combine(WorkingCopy, "Converters.dat")));

                // Variables, their scan rate (in tenths of a second) and the expression binding reach the new database.
                var variables = (await Service<IVariableService>().GetByFilterAsync<Variable>().ToListAsync()).ToDictionary(v => v.Name);
                Assert.Equal(new[] { "Level", "Total" }, variables.Keys.OrderBy(n => n));
                Assert.Equal("5", Convert.ToString(variables["Level"].InitialValue));
                Assert.Equal("tank level", variables["Level"].Comments);
                // The legacy interval 500 is read back as 5, queried straight from the new
                // ScanRates table.
                Assert.Equal(5L, Query(Path.Combine(WorkingCopy, "Variables.db"), "SELECT Interval FROM ScanRates WHERE Name = 'Fast'"));
                var scanRate = await Service<IBindingService>().GetBindingsByObjectIdAsync(variables["Level"].UniqueId, "ScanRate");
                // The scan rate is now a binding named "ScanRate" on the variable, whose single
                // source is the 'Fast' scan rate.
                Assert.Equal("Fast", scanRate.BindingSources.Single().ObjectFullName);
                var value = await Service<IBindingService>().GetBindingsByObjectIdAsync(variables["Total"].UniqueId, "Value");
                Assert.Equal("Level * 2", value?.BindingText);
                // The expression text is kept as written, and its source is the migrated Level
                // variable by id, so the name was resolved after both variables were created.
                Assert.Equal(variables["Level"].UniqueId, value.BindingSources.Single().ObjectId);

                var converter = (await Service<IConverterService>().GetByFilterAsync<Converter>().ToListAsync()).Single();
                Assert.Equal(("Double", "twice the input", "[FromData] * 2"), (converter.Name, converter.Description, converter.GetValue("Expression")?.ToString()));

                var target = await _fixture.Get<ITargetService>().GetCurrentTargetAsync();
                Assert.Equal(("ST6000", "ST-6400WAD"), (target.GetValue("TargetInfo.RuntimeSeries"), target.GetValue("TargetInfo.RuntimeModel")));
                var allAlarm = await Service<IAlarmService>().GetAllAlarmAsync();
                // HiLoStatusBehavior is not in the legacy AllAlarm.dat; the test expects 1 for it
                // next to the kept MaxRecord 500.
                Assert.Equal((500, 1), (Convert.ToInt32(allAlarm.GetValue("MaxRecord")), Convert.ToInt32(allAlarm.GetValue("HiLoStatusBehavior"))));
            });
        }

        [Fact]
        public async Task The3_5_100StepRewritesTheValuesOfA3_5_0ProjectsDatabases()
        {
            var folder = NewFolder("Databases");
            Write3_5_0Files(folder);
            // 3.5.0 wrote the tables of today (the step changes values only): made by the project's contexts, filled
            // with values in the old form.
            var variables = CreateDatabase(folder, "Variables.db", path => new VariableDbContext(path));
            // TIME values in the old text form: after the step they read '1 02:03:04.000', '-24
            // 20:31:23.648' and '1 00:00:00.000', as the query below checks.
            Sql(variables, "INSERT INTO Variables (UniqueId, DataType, Type, IsArray, EnableVariableLength, InitialValue, InputRange, Min, Max, [Order], Name, id, Retentive, DataSharing, StringEncode, BaseAddress, IsSymbolVariable)"
                + $" VALUES ('{Guid.NewGuid().ToString().ToUpperInvariant()}', 'TIME', 0, 0, 0, '1 02:03:04', 1, '-24 20:31:23', '1 00:00:00', 0, 'Duration', 1, 0, 0, 0, 0, 0)");
            var recipes = CreateDatabase(folder, "Recipe.db", path => new RecipeDbContext(path));
            // The recipe row is written with EncryptDatabase 0 and is expected to read 1 after the
            // step.
            Sql(recipes, "INSERT INTO controls (UniqueId, Name, Id, [Order], ExportImportDataLocation, RecipeDataDirection, DataLocation, EncryptDatabase)"
                + $" VALUES ('{Guid.NewGuid().ToString().ToUpperInvariant()}', 'Recipe1', 1, 0, 0, 0, 0, 0)");

            // This check is synchronous, so it returns a completed task instead of being async.
            await OpenMigratedAsync(folder, () =>
            {
                Assert.Equal(new Version(3, 5, 0, 0), _asked.Single().From);
                Assert.Equal("1 02:03:04.000|-24 20:31:23.648|1 00:00:00.000",
                    Query(Path.Combine(WorkingCopy, "Variables.db"), "SELECT InitialValue || '|' || Min || '|' || Max FROM Variables WHERE Name = 'Duration'"));
                Assert.Equal(1L, Query(Path.Combine(WorkingCopy, "Recipe.db"), "SELECT EncryptDatabase FROM controls WHERE Name = 'Recipe1'"));
                return Task.CompletedTask;
            });
        }

        [Fact]
        public async Task The3_5_100StepRewritesTheFilesOfA3_5_0Project()
        {
            var folder = NewFolder("Files");
            Write3_5_0Files(folder);

            await OpenMigratedAsync(folder, async () =>
            {
                Assert.Equal(new Version(3, 5, 0, 0), _asked.Single().From);
                var screens = Service<IScreenDesignService>();
                // The keypads were written under the names NumericKeypad and StringKeypad; after
                // the step each carries its type's name.
                Assert.Equal(nameof(SystemNumericKeypad), (await screens.GetSystemKeypadAsync(ObjectType.SystemNumericKeypad)).Name);
                Assert.Equal(nameof(SystemStringKeypad), (await screens.GetSystemKeypadAsync(ObjectType.SystemStringKeypad)).Name);
                // Storage that existed before the encryption flag stays unencrypted (the flag's default is true).
                Assert.Equal(false, (await Service<IAlarmService>().GetAllAlarmAsync()).GetValue("EncryptDatabase"));
                Assert.False((await Service<ILoggingService>().GetAllLoggingAsync()).EncryptDatabase);
                Assert.Equal(false, (await Service<IAlarmService>().GetOperationLogAsync()).GetValue("EncryptDatabase"));
            });
        }

        [Fact]
        public async Task DecliningTheMigrationOpensNothingAndLeavesTheFileAsItWas()
        {
            var folder = NewFolder("Declined");
            Write3_5_0Files(folder);
            // The file's bytes are taken before opening so that the final assertion can prove the
            // declined open wrote nothing into it.
            var file = Pack(folder);
            var bytes = File.ReadAllBytes(file);

            var result = await OpenAsync(file, migrate: false);

            // Declining the migration is reported with the PasswordNotGiven state, and the
            // callback was still asked once, from 3.5.0 to 3.5.100.
            Assert.Equal(ProjectOpenState.PasswordNotGiven, result.Status);
            Assert.Equal((new Version(3, 5, 0, 0), new Version(3, 5, 100, 0)), _asked.Single());
            // No project became current, so Service<T>() could not be used after this.
            Assert.Null(_fixture.Get<IAppEnvService>().CurrentProjectId);
            Assert.Equal(bytes, File.ReadAllBytes(file));
            // No backup is made when the migration is declined.
            Assert.False(File.Exists(Path.Combine(_fixture.Folder, "Declined_backup_1" + Extension)));
        }

        [Fact]
        public async Task The3_0_20_400StepClearsTheClickTriggerConvertersOfEveryPanelAfterADeletedScreen()
        {
            var project = NewFolder("Gap");
            // Only panel1 and panel3 are written, leaving panel2 missing as the gap a deleted
            // screen leaves.
            var screens = NewFolder(Path.Combine("Gap", "Screens"));
            foreach (var panel in new[] { "panel1", "panel3" })
            {
                // Each binding file holds one ClickTrigger binding whose value carries a converter
                // named Double.
                Write(screens, panel + ".binding.dat", "{'Screen':{'Bindings':[{'Properties':[{'Name':'ClickTrigger','Value':[{'Value':{'Converter':{'Name':'Double'}}}]}]}]}}");
            }

            // The step runs on the folder directly, with no project opened, through
            // LegacyStepDependency.
            await new ScreenMigrator_To_3_0_20_400(new LegacyStepDependency(project)).PerformMigrationAsync();

            foreach (var panel in new[] { "panel1", "panel3" })
            {
                // Whitespace is stripped so the check doesn't depend on how the step indents the
                // JSON it writes.
                Assert.Contains("\"Converter\":null", Regex.Replace(File.ReadAllText(Path.Combine(screens, panel + ".binding.dat")), @"\s", string.Empty));
            }
        }

        [Fact]
        public async Task The3_1_100_27StepKeepsAResolutionThatTheResolutionListDoesNotHold()
        {
            var project = NewFolder("Resolution");
            // The resolution "1024 x 768" is written with spaces; after the step it reads
            // "1024x768", and an Orientation property with value 0 is added.
            Write(project, "Target.dat", "{'Type':'Target','Name':'Target01','TargetId':{'Series':'PS5000','Model':'PS5000'},'Properties':[{'Name':'TargetInfo','Type':'Struct','Value':["
                + "{'Name':'RuntimeSeries','Type':'String','Value':'PS5000'},{'Name':'Resolution','Type':'String','Value':'1024 x 768'}]}]}");

            await new TargetMigrator_To_3_1_100_27(new LegacyStepDependency(project), new Common.Compatibility.VersionMigration._3_4.LegacyMigrationContext()).PerformMigrationAsync();

            var target = Regex.Replace(File.ReadAllText(Path.Combine(project, "Target.dat")), @"\s", string.Empty);
            Assert.Contains("\"Name\":\"Resolution\",\"Type\":\"String\",\"Value\":\"1024x768\"", target);
            Assert.Contains("\"Name\":\"Orientation\",\"Type\":\"Int\",\"Value\":0", target);
        }

        [Fact]
        public async Task ALegacyLoggingGroupWithoutAGroupIdOrChildrenIsMigrated()
        {
            // A project is created so WorkingCopy and the service dependencies refer to an open
            // project; it is closed in the finally.
            await Projects.CreateProjectAsync(Projects.GetProjectTemplates("en-US").First());
            try
            {
                var folder = NewFolder("Logging");
                // One group named Pump with empty Properties and neither a GroupId nor Children.
                Write(folder, "logging.dat", "[{'Name':'Pump','Properties':[]}]");
                var context = new Common.Compatibility.VersionMigration._3_4.MigrationContext(WorkingCopy, _fixture.Get<IServiceDependencies>(),
                    new Common.Compatibility.VersionMigration._3_4.LegacyMigrationContext(), new Version(3, 3, 0, 0));

                // The migrator reads logging.dat and writes Logging.db in the test's folder; its
                // result holds one count per object type.
                var result = await new LoggingDbMigrator(Path.Combine(folder, "logging.dat"), Path.Combine(folder, "Logging.db"), context).MigrateAsync();

                Assert.Equal(1, result.Single(r => r.ObjectType == ObjectType.LoggingGroup).Count);
            }
            finally
            {
                await Projects.CloseProjectAsync();
            }
        }

        [Fact]
        public async Task ALegacySlideContentEntryWithoutAValueKeepsTheNextContentInItsOwnSlot()
        {
            await Projects.CreateProjectAsync(Projects.GetProjectTemplates("en-US").First());
            try
            {
                // This context is given null where the logging test passes a
                // LegacyMigrationContext.
                var context = new Common.Compatibility.VersionMigration._3_4.MigrationContext(WorkingCopy, _fixture.Get<IServiceDependencies>(), null, new Version(3, 3, 0, 0));
                var slide = _fixture.Get<PropertySystem.IPropertyObjectFactory>().CreatePropertyObject(ObjectType.GraphicObject, "SlideContentDisplay", "Slide1");
                // The first legacy entry holds no content id; the second holds 7.
                var entries = new List<object>
                {
                    new Dictionary<string, object> { ["Value"] = new List<object>() },
                    new Dictionary<string, object> { ["Value"] = new List<object> { new Dictionary<string, object> { ["Name"] = "ContentId", ["Value"] = 7 } } }
                };

                // The converter receives the property as a dictionary whose Value is the legacy
                // entry list, as the legacy files hold it.
                new SlideContentDisplayConverter(context, new ScreenModelSchemaConverter(context, null))
                    .TrySetPropertyValue(slide, "ContentIdList", new Dictionary<string, object> { ["Value"] = entries });

                // Index 1 holds 7: the empty first entry still takes slot 0 instead of being
                // skipped, which would shift 7 to index 0.
                Assert.Equal(7, Convert.ToInt32(slide.GetValue("ContentIdList[1]")));
            }
            finally
            {
                await Projects.CloseProjectAsync();
            }
        }

        [Fact]
        public void ALegacyTalvizaPortNumberBecomesItsEthernetPort()
        {
            // The legacy numbers are given as long, 0 and 1, and map to Ethernet1 and Ethernet2.
            Assert.Equal(("Ethernet1", "Ethernet2"),
                (LegacyToEnumValueConverter.GetMatchingEnumNameOrDefault("PortType", 0L), LegacyToEnumValueConverter.GetMatchingEnumNameOrDefault("PortType", 1L)));
        }

        /// <summary>
        /// What a legacy step reads of a 3.0.20 project in its working folder.
        /// </summary>
        private sealed class LegacyStepDependency : IMigrationDependency
        {
            /// <summary>
            /// The given folder serves as the cache path and as the root of the legacy file
            /// migrator.
            /// </summary>
            public LegacyStepDependency(string project)
            {
                CurrentProjectCachePath = project;
                LegacyFileMigrator = new LegacyFileMigrator(project);
            }

            public string CurrentProjectCachePath { get; }

            /// <summary>
            /// Service dependencies and the database migrator factory are null; the steps run with
            /// this class here read only the folder and its files.
            /// </summary>
            public IServiceDependencies ServiceDependencies => null;

            public ILegacyDbMigratorFactory LegacyDbMigratorFactory => null;

            public ILegacyFileMigrator LegacyFileMigrator { get; }

            public Version ProjectVersion => new Version(3, 0, 20, 0);

            /// <summary>
            /// A new reporter on each get, discarding all progress.
            /// </summary>
            public ProgressReporter ProgressReporter => new ProgressReporter(_ => { });
        }

        /// <summary>
        /// The files of a 3.5.0 project that the 3.5.100 step reads: the two system keypads under their old names, the
        /// target, and the alarm, data logging and operation log settings from before their encryption flag.
        /// </summary>
        private void Write3_5_0Files(string folder)
        {
            Write(folder, "Project.dat", $"{{'UniqueId':'{Guid.NewGuid()}','Name':'Old','Brand':'{_fixture.Get<IAppEnvService>().Brand}','VersionCreated':'3.5.0.0','VersionModified':'3.5.0.0','AppVersion':'3.5.0.0','Theme':'Flat','ColorSet':0}}");
            Write(folder, "NumericKeypad.dat", $"{{'Type':'SystemNumericKeypad','UniqueId':'{Guid.NewGuid()}','Name':'NumericKeypad'}}");
            Write(folder, "StringKeypad.dat", $"{{'Type':'SystemStringKeypad','UniqueId':'{Guid.NewGuid()}','Name':'StringKeypad'}}");
            // TargetInfo is a nested object here, unlike the legacy Property list of the older
            // Target.dat shapes above.
            Write(folder, "Target.dat", $"{{'Type':'Target','SubType':'','UniqueId':'{Guid.NewGuid()}','Name':'Target01','TargetInfo':{{'RuntimeSeries':'ST6000','RuntimeModel':'ST-6500WAD','Resolution':'1280 x 800'}}}}");
            foreach (var name in new[] { "AllAlarm", "AllDataLogging", "OperationLog" })
            {
                // Each settings file holds only DataLocation, with no EncryptDatabase value, so
                // the step must decide the flag for them.
                Write(folder, name + ".dat", $"{{'Type':'{name}','UniqueId':'{Guid.NewGuid()}','Name':'{name}','DataLocation':0}}");
            }
        }

        private string Extension => _fixture.Get<IAppEnvService>().ProjectFileExtension;

        /// <summary>
        /// Uses CurrentProjectId.Value, so it works only while a project is open, inside a check or
        /// between create and close.
        /// </summary>
        private T Service<T>() where T : class => _fixture.Get<IServiceFactory>().GetService<T>(
            new StoreInfo { StoreId = _fixture.Get<IAppEnvService>().CurrentProjectId.Value, StoreType = StoreType.Project });

        /// <summary>
        /// CreateDirectory also returns an existing folder, so tests keep distinct names to keep
        /// their files apart within the run.
        /// </summary>
        private string NewFolder(string name) => Directory.CreateDirectory(Path.Combine(_fixture.Folder, name)).FullName;

        /// <summary>
        /// Writes a JSON file; the JSON is given with single quotes for readability.
        /// </summary>
        private static void Write(string folder, string name, string json) => File.WriteAllText(Path.Combine(folder, name), json.Replace('\'', '"'));

        /// <summary>
        /// Opening and closing a connection through the context makes the SQLite file with the
        /// tables the test then fills; the context is disposed before the raw SQL runs against the
        /// file.
        /// </summary>
        private static string CreateDatabase(string folder, string name, Func<string, DbContextBase> context)
        {
            var path = Path.Combine(folder, name);
            using (var db = context(path))
            {
                db.Database.OpenConnection();
                db.Database.CloseConnection();
            }

            return path;
        }

        /// <summary>
        /// The scalar result is dropped; Microsoft.Data.Sqlite runs every statement of a
        /// multi-statement text, which the legacy database setup relies on.
        /// </summary>
        private static void Sql(string db, string sql) => Query(db, sql);

        /// <summary>
        /// A new connection per call, disposed at the end; ExecuteScalar returns the first column
        /// of the first row, and SQLite integers come back as long, hence 5L and 1L in the
        /// assertions.
        /// </summary>
        private static object Query(string db, string sql)
        {
            using var connection = new SqliteConnection("Data Source=" + db);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteScalar();
        }

        private string Pack(string folder)
        {
            // The package is written beside its folder, named as the folder plus the project
            // extension.
            var file = folder + Extension;
            _fixture.Get<IPackageService>().CreatePackage(folder, file, new PackageOptions { CreateMetadataAlways = true });
            return file;
        }

        /// <summary>
        /// The password callback accepts without setting a password; the migration callback records
        /// the versions and returns migrate, which decides whether the conversion runs.
        /// </summary>
        private Task<OpenProjectResult> OpenAsync(string file, bool migrate) =>
            Projects.OpenProjectAsync(file, (ref SecureString password, ref string hint, string message) => true,
                (from, to) =>
                {
                    _asked.Add((from, to));
                    return migrate;
                }, new ProgressReporter(_ => { }));

        /// <summary>
        /// Packs the folder, opens it accepting the migration, checks the opened project and closes it.
        /// </summary>
        private async Task OpenMigratedAsync(string folder, Func<Task> check)
        {
            // Pack runs first, so the opened file holds the folder's state at this moment.
            var result = await OpenAsync(Pack(folder), migrate: true);
            try
            {
                Assert.Equal(ProjectOpenState.Opened, result.Status);
                await check();
            }
            finally
            {
                // Closing in finally releases the shared container's current project even if the
                // status or a check fails.
                await Projects.CloseProjectAsync();
            }
        }
    }
}
