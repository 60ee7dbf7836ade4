using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.AlarmManagement;
using Domain.Core.BindingSystem;
using Domain.Core.CodeGeneration;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.DownloadManagement;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.Scripting;
using Domain.Core.SimulationManagement;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// The build jobs on a project made from a template, with variables, a driver, screens and a visual script, alarms
    /// and data logging: code generation, the simulation build and the download build. Each generates its Lua scripts
    /// (the screens' too) and SQLite databases, then stops where the Lua compiler's signature check refuses the unsigned compiler; the
    /// compile itself is run behind that check. The download also stands behind its licence check, which no licence
    /// passes. The Lua writer writes a negative integer with the ASCII minus whatever its culture, and leaves out a default only
    /// where the property says never.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class BuildJobTests
    {
        private static readonly byte[] Lua51Header = { 0x1B, 0x4C, 0x75, 0x61, 0x51 };

        private readonly DomainFixture _fixture;

        /// <summary>
        /// The navigation folders of the project at the root; a folder's master screen's Lua is named by its id.
        /// </summary>
        private readonly Dictionary<NavigationType, ScreenFolderInfo> _folders = new();

        public BuildJobTests(DomainFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task GenerateWritesScriptsAndDatabasesAndTheCompilerBehindItsSignatureCheckMakesLua51Chunks()
        {
            RequireLuaCompiler();
            try
            {
                var store = await OpenNewProjectAsync("Generate");
                var outDir = Path.Combine(_fixture.Folder, "GenerateOut");
                var generator = _fixture.Get<ICodeGeneratorFactory>().CreateGenerator(_fixture.Services, StoreType.Project);

                await Assert.ThrowsAsync<SignatureValidationFailedException>(() =>
                    generator.GenerateAsync(GenerationType.Code, store, outDir, new ProgressReporter(_ => { })));

                Assert.Empty(Directory.GetFiles(outDir, "*.luac", SearchOption.AllDirectories));
                AssertScreensLua(outDir);
                Assert.Contains("MaxRecord = 1000", File.ReadAllText(Path.Combine(outDir, "application", "Alarm.lua")));
                Assert.Contains("Name = \"RecipeControl\"", File.ReadAllText(Path.Combine(outDir, "application", "RecipeControls.lua")));
                var data = Path.Combine(outDir, "data", "SharedBT");
                foreach (var db in new[] { "Alarm", "Recipe", "Variables", "Security", "DriverConfig" })
                {
                    Assert.True(File.Exists(Path.Combine(data, db + ".db")), db + ".db");
                }

                Assert.Equal(4L, AlarmStateRows(Path.Combine(data, "Alarm.db")));
                await AssertPlantModbusAsync(outDir);
                AssertAlarmsAndLogging(outDir);

                var scripts = Directory.GetFiles(outDir, "*.lua", SearchOption.AllDirectories);
                LuaCompilerService.PrepareCommandAndCompile(LuaCompilerService.Lua32BitCompilerPath, scripts, new CompilationOptions("X86", outDir));
                foreach (var script in scripts)
                {
                    Assert.Equal(Lua51Header, File.ReadAllBytes(Path.ChangeExtension(script, ".luac")).Take(5).ToArray());
                }

                await AssertLoggingTriggerKindsAsync(store, outDir);
            }
            finally
            {
                await _fixture.Get<IProjectService>().CloseProjectAsync();
            }
        }

        [Fact]
        public async Task SimulateGeneratesIntoTheBuildsSimulationFolder()
        {
            RequireLuaCompiler();
            try
            {
                var store = await OpenNewProjectAsync("Simulate");
                var simulation = Path.Combine(_fixture.Get<IAppEnvService>().CurrentBuildFilesPath, "Simulation");
                var service = _fixture.Get<IServiceFactory<ISimulationService>>().GetService(store);

                await Assert.ThrowsAsync<SignatureValidationFailedException>(() => service.Simulate(new ProgressReporter(_ => { })));

                Assert.Contains("MaxRecord = 1000", File.ReadAllText(Path.Combine(simulation, "application", "Alarm.lua")));
                AssertScreensLua(simulation);
                Assert.Equal(4L, AlarmStateRows(Path.Combine(simulation, "data", "SharedBT", "Alarm.db")));
            }
            finally
            {
                await _fixture.Get<IProjectService>().CloseProjectAsync();
            }
        }

        [Fact]
        public async Task DownloadIsRefusedWithoutALicenceAndBehindThatCheckTransferWritesBootDataAndOutput()
        {
            RequireLuaCompiler();
            try
            {
                await OpenNewProjectAsync("Download");
                var appEnv = _fixture.Get<IAppEnvService>();
                var download = _fixture.Get<IDownloadService>();
                var kernelFiles = Path.Combine(appEnv.ProjectCacheRootPath, _fixture.Get<IProjectService>().GetProjectSettings().Brand,
                    $"{ConfigurationManager.AppSettings["AppName"]} V{ConfigurationManager.AppSettings["AppVersion"]}", "kernelfiles");
                if (Directory.Exists(kernelFiles))
                {
                    Directory.Delete(kernelFiles, true);
                }

                Assert.False(await download.CanTransfer());

                await Assert.ThrowsAsync<SignatureValidationFailedException>(() => download.Transfer(new ProgressReporter(_ => { })));

                // The template's target is an ST-6500WAD, a Zenzai panel: its boot data takes 10324 bytes.
                Assert.Equal(10324, new FileInfo(Path.Combine(kernelFiles, "boot_data.img")).Length);
                var transfer = Path.Combine(appEnv.CurrentBuildFilesPath, "Transfer");
                Assert.Contains("MaxRecord = 1000", File.ReadAllText(Path.Combine(transfer, "application", "Alarm.lua")));
                AssertScreensLua(transfer);
            }
            finally
            {
                await _fixture.Get<IProjectService>().CloseProjectAsync();
            }
        }

        /// <summary>
        /// A logging group with two records bound to no variable: DataLoggingDB.lua is written with their value column
        /// once in the group's fields and once in its view's query.
        /// </summary>
        [Fact]
        public async Task ALoggingGroupsTwoUnboundRecordsGiveTheirColumnOnce()
        {
            var projectService = _fixture.Get<IProjectService>();
            try
            {
                await projectService.CreateProjectAsync(projectService.GetProjectTemplates("en-US").First());
                var store = new StoreInfo { StoreType = StoreType.Project, StoreId = _fixture.Get<IAppEnvService>().CurrentProjectId.Value };
                var factory = _fixture.Get<IPropertyObjectFactory>();
                var logging = _fixture.Get<IServiceFactory>().GetService<ILoggingService>(store);
                var pair = factory.CreatePropertyObject<LoggingGroup>(ObjectType.LoggingGroup, null, "Pair");
                await logging.AddAsync(pair);
                for (var i = 0; i < 2; i++)
                {
                    var record = factory.CreatePropertyObject<LoggingRecord>(ObjectType.LoggingRecord, null, null);
                    record.LoggingGroupId = pair.UniqueId;
                    await logging.AddAsync(record);
                }

                var lua = await GenerateDataLoggingLuaAsync<DataLoggingDbLuaGenerator>(store, Path.Combine(_fixture.Folder, "PairOut"), "DataLoggingDB.lua");
                // The group's table and its view share one set of fields.
                Assert.Equal(2, Regex.Matches(lua, @"\[""ID-1_value""\]").Count);
                Assert.Single(Regex.Matches(lua, @"ID-1_value,"));
            }
            finally
            {
                await projectService.CloseProjectAsync();
            }
        }

        [Fact]
        public void ANegativeIntegerIsWrittenWithTheAsciiMinusWhateverTheWritersCulture()
        {
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NegativeSign = "\u2212";
            var text = new StringWriter(culture);
            using (var writer = new LuaWriter(text))
            {
                writer.WriteObject(-5);
            }

            Assert.EndsWith("-5", text.ToString());
        }

        [Fact]
        public void ADefaultIsLeftOutWhereThePropertySaysNeverAndWrittenWhereItInheritsTheWriters()
        {
            var text = new StringWriter();
            using (var writer = new LuaWriter(text))
            {
                writer.WriteObject(new BindingInfoItem { Mode = "OneWay" });
            }

            Assert.DoesNotContain("Mode", text.ToString());
            Assert.Contains("Target = nil", text.ToString());
        }

        /// <summary>
        /// The jobs end at the Lua compiler: without it they stop before its signature check, so a missing compiler
        /// fails the test with its cause.
        /// </summary>
        private static void RequireLuaCompiler()
        {
            Assert.True(File.Exists(LuaCompilerService.Lua32BitCompilerPath),
                $"The Lua 5.1 compiler is missing at {LuaCompilerService.Lua32BitCompilerPath} (setting LuaCompiler32BitPath): install Debian's lua5.1 (apt-get install lua5.1), as .ci/run does.");
        }

        /// <summary>
        /// Creates a project from the first template with variables, a driver, two screens, the first with a visual
        /// script (Touch, ChangeValue, Constant), a Left (with a Left folder in it), an Icon and a Slide navigation folder
        /// with screens, an alarm group and a logging group, validates it whole, then saves, closes and reopens it, so it
        /// carries its brand. The target resolution an earlier project may have left is cleared first: the Icon
        /// folder lays out its rows by the new project's own.
        /// </summary>
        private async Task<StoreInfo> OpenNewProjectAsync(string name)
        {
            var projectService = _fixture.Get<IProjectService>();
            var path = Path.Combine(_fixture.Folder, name + _fixture.Get<IAppEnvService>().ProjectFileExtension);
            PropertyHelper.CurrentTargetResolution = null;
            await projectService.CreateProjectAsync(projectService.GetProjectTemplates("en-US").First());
            var store = new StoreInfo { StoreType = StoreType.Project, StoreId = _fixture.Get<IAppEnvService>().CurrentProjectId.Value };
            var factory = _fixture.Get<IPropertyObjectFactory>();
            foreach (var (variableName, dataType) in new[] { ("Speed", "INT"), ("Level", "INT"), ("TankLevel", "INT"), ("MixerOn", "BOOL") })
            {
                var variable = factory.CreatePropertyObject<Variable>(ObjectType.Variable, null, variableName);
                variable.DataType = dataType;
                await _fixture.Get<IServiceFactory>().GetService<IVariableService>(store).AddAsync(variable);
            }

            await AddPlantModbusAsync(store, factory);

            var screens = _fixture.Get<IScreenDesignService>();
            var screen = (await screens.AddScreenOrContentAsync(new ScreenAddOptions(false, LayoutType.Canvas, 1))).Single().UniqueId;
            await screens.AddScreenOrContentAsync(new ScreenAddOptions(false, LayoutType.Canvas, 2));
            foreach (var (type, ids) in new[] { (NavigationType.Left, new[] { 63, 64 }), (NavigationType.Icon, new[] { 65 }), (NavigationType.Slide, new[] { 67 }) })
            {
                var folder = (await screens.AddNavigationFolderAsync(type, -1)).OfType<ScreenFolderInfo>().Single();
                _folders[type] = folder;
                foreach (var id in ids)
                {
                    await screens.AddScreenOrContentAsync(new ScreenAddOptions(false, LayoutType.Canvas, id) { ParentId = folder.UniqueId });
                }
            }

            var nested = (await screens.AddNavigationFolderAsync(NavigationType.Left, -1, _folders[NavigationType.Left].UniqueId)).OfType<ScreenFolderInfo>().Single();
            await screens.AddScreenOrContentAsync(new ScreenAddOptions(false, LayoutType.Canvas, 66) { ParentId = nested.UniqueId });
            var scripts = _fixture.Get<IScriptBlockServiceFactory>().GetService(screen, store);
            var trigger = factory.CreateScriptObject(ScriptBlockType.Trigger, "Touch");
            var source = factory.CreateScriptObject(ScriptBlockType.Value, "ScreenObject");
            var operation = factory.CreateScriptObject(ScriptBlockType.Operation, "ChangeValue");
            var target = factory.CreateScriptObject(ScriptBlockType.Value, "Variable");
            var constant = factory.CreateScriptObject(ScriptBlockType.Value, "Constant");
            constant.SetValue("Value", 5);
            await scripts.AddAsync(trigger);
            foreach (var block in new[] { source, operation, target, constant })
            {
                await scripts.AddAsync(block, new BlockAddOptions { SectionIndex = 0 });
            }

            Assert.True(await scripts.ConnectAsync(trigger, source, new ConnectionData(0, 0, "Source", null)));
            Assert.True(await scripts.ConnectAsync(trigger, operation, new ConnectionData(0, 0, null, null)));
            Assert.True(await scripts.ConnectAsync(operation, target, new ConnectionData(0, 0, "Target", null)));
            Assert.True(await scripts.ConnectAsync(operation, constant, new ConnectionData(0, 0, "Value", null)));
            var bindings = _fixture.Get<IServiceFactory>().GetService<IBindingService>(store);
            await bindings.SetBindingAsync(new BindingValue(BindingType.Variable, "Speed", BindingMode.OneWay, null)
                .CreateBindingInfo(ObjectType.Block, target.SubType, target.UniqueId, target.GetDisplayName(), "Value", new[] { screen }, screen));
            await bindings.SetBindingAsync(new BindingValue(BindingType.GraphicObject, "$Screen.Screen1", BindingMode.OneWay, null)
                .CreateBindingInfo(ObjectType.Block, source.SubType, source.UniqueId, source.GetDisplayName(), "Value", new[] { screen }, screen));
            Assert.Equal("Speed", Assert.IsType<BindingValue>(target.GetValue("Value")).BindingText);
            await AddAlarmsAndLoggingAsync(store, factory);
            await _fixture.Get<IValidationServiceFactory>().CreateValidationService(store).ValidateAsync(new ValidationOptions());
            await projectService.SaveProjectAsync(path);
            await projectService.CloseProjectAsync();
            var result = await projectService.OpenProjectAsync(path, (ref SecureString password, ref string hint, string error) => false,
                (from, to) => true, new ProgressReporter(_ => { }));
            Assert.Equal(ProjectOpenState.Opened, result.Status);
            return new StoreInfo { StoreType = StoreType.Project, StoreId = _fixture.Get<IAppEnvService>().CurrentProjectId.Value };
        }

        /// <summary>
        /// The Modbus TCP driver PlantModbus on Ethernet1 with its equipment Press, and the INT variable Pressure it
        /// reads at HR10.
        /// </summary>
        private async Task AddPlantModbusAsync(StoreInfo store, IPropertyObjectFactory factory)
        {
            var drivers = _fixture.Get<IServiceFactory>().GetService<IDriverService>(store);
            var driver = factory.CreatePropertyObject<Driver>(ObjectType.Driver, "ModbusTCPDriver", "PlantModbus", store);
            driver.PortName = "Ethernet1";
            await drivers.AddAsync(driver);
            var equipment = factory.CreatePropertyObject<Equipment>(ObjectType.Equipment, "ModbusTCPEquipment", "Press", store);
            equipment.ParentId = driver.UniqueId;
            await drivers.AddAsync(equipment);
            var pressure = factory.CreatePropertyObject<Variable>(ObjectType.Variable, null, "Pressure");
            pressure.DataType = "INT";
            pressure.Source = new BindingValue(BindingType.Equipment, "$Device.PlantModbus.Press", BindingMode.Write, null, null, "");
            pressure.DeviceAddress = "HR10";
            await _fixture.Get<IServiceFactory>().GetService<IVariableService>(store).AddAsync(pressure);
        }

        /// <summary>
        /// An alarm group Line with a bool alarm on MixerOn and a HiHi level alarm (90) on TankLevel; a logging group Trend
        /// recording TankLevel.
        /// </summary>
        private async Task AddAlarmsAndLoggingAsync(StoreInfo store, IPropertyObjectFactory factory)
        {
            var services = _fixture.Get<IServiceFactory>();
            var alarms = services.GetService<IAlarmService>(store);
            var line = factory.CreatePropertyObject<AlarmGroup>(ObjectType.AlarmGroup, null, "Line");
            await alarms.AddAsync(line);
            var mixerOn = factory.CreatePropertyObject<AlarmObject>(ObjectType.Alarm, "BoolAlarm", null);
            mixerOn.AlarmGroupId = line.UniqueId;
            mixerOn.VariableName = new BindingValue(BindingType.Variable, "MixerOn");
            await alarms.AddAsync(mixerOn);
            var hiHi = factory.CreatePropertyObject<AlarmObject>(ObjectType.Alarm, "LevelAlarm", null);
            hiHi.AlarmGroupId = line.UniqueId;
            hiHi.AlarmType = AlarmType.HiHi;
            hiHi.Value = "90";
            hiHi.VariableName = new BindingValue(BindingType.Variable, "TankLevel");
            await alarms.AddAsync(hiHi);

            var logging = services.GetService<ILoggingService>(store);
            var trend = factory.CreatePropertyObject<LoggingGroup>(ObjectType.LoggingGroup, null, "Trend");
            await logging.AddAsync(trend);
            var record = factory.CreatePropertyObject<LoggingRecord>(ObjectType.LoggingRecord, null, null);
            record.LoggingGroupId = trend.UniqueId;
            record.VariableName = new BindingValue(BindingType.Variable, "TankLevel");
            await logging.AddAsync(record);
        }

        /// <summary>
        /// Each screen has its Lua; the first one's Touch action sets the variable Speed to the constant. Each navigation
        /// folder's master screen has its actions: the Left one's toggle switch opens and shuts the panel, its entries
        /// uncheck it and the nested Left folder's panel, merged into it, has its back switch; the Icon one's S_Home
        /// shows the icons; the Slide one's S_Next and S_Prev slide.
        /// </summary>
        private void AssertScreensLua(string outDir)
        {
            var screens = Path.Combine(outDir, "application", "Screens");
            Assert.Contains("Name = \"Screen2\"", File.ReadAllText(Path.Combine(screens, "Panel2.lua")));
            var screen1 = File.ReadAllText(Path.Combine(screens, "Panel1.lua"));
            foreach (var text in new[] { "Name = \"Screen1\"", "Value = \"Press\"", "\"Speed\"", "name = \"setValue\"", "value = 5" })
            {
                Assert.Contains(text, screen1);
            }

            string Master(NavigationType type) => Regex.Replace(File.ReadAllText(Path.Combine(screens, $"Panel{_folders[type].Id}.lua")), @"\s", "");
            var left = Master(NavigationType.Left);
            foreach (var text in new[] { "Trigger={Event=\"Checked\",Object={\"Container\",\"_ToggleSwitch\"}}",
                         "Trigger={Event=\"UnChecked\",Object={\"Container\",\"_ToggleSwitch\"}}", "Property={\"IsChecked\"},Value=false",
                         "Trigger={Event=\"Click\",Object={\"Container\",\"_BackSwitch" })
            {
                Assert.Contains(text, left);
            }

            Assert.Contains("Trigger={Event=\"Click\",Object={\"Container\",\"S_Home\"}}", Master(NavigationType.Icon));
            var slide = Master(NavigationType.Slide);
            Assert.Contains("\"S_Next\"},OperationLogTarget=true},Operations={{Object={\"Scripts\",\"ScreenChange\"},Method={Name=\"slideNext\"}", slide);
            Assert.Contains("\"S_Prev\"},OperationLogTarget=true},Operations={{Object={\"Scripts\",\"ScreenChange\"},Method={Name=\"slidePrev\"}", slide);
        }

        /// <summary>
        /// The driver count is reported without blocking; the driver, its equipment and Pressure are in the databases,
        /// the driver module's files in the application, and its system errors in Alarm.db under the driver's code.
        /// </summary>
        private async Task AssertPlantModbusAsync(string outDir)
        {
            var page = await _fixture.Get<IValidationDataProviderService>().GetByPageAsync(new PageRequest(0, 100, null, (IEnumerable<PageFilterItem>)null)).ToListAsync();
            Assert.Equal(ErrorLevel.Information, page.Single(e => e.ErrorMessageKey == "ERRORS_MAX_DRIVERS").ErrorLevel);
            var data = Path.Combine(outDir, "data", "SharedBT");
            Assert.Contains("PlantModbus", Column(Path.Combine(data, "DriverConfig.db"), "SELECT Value FROM Driver_0_Configuration_0 WHERE Name = 'DriverName'"));
            Assert.Contains("Press", Column(Path.Combine(data, "DriverConfig.db"), "SELECT Value FROM Driver_0_Equipment_0 WHERE Name = 'Name'"));
            Assert.Equal("PlantModbus.Press HR10", Column(Path.Combine(data, "Variables.db"), "SELECT Source || ' ' || Address FROM variable_root WHERE Name = 'Pressure'").Single());
            Assert.Equal(new[] { "ErrorMsg.db", "ModuleInfo.xml" }, Directory.GetFiles(Path.Combine(outDir, "application", "Drivers", "ModbusTCP")).Select(Path.GetFileName).Order());
            Assert.Equal("COM00101 COM00102", Column(Path.Combine(data, "Alarm.db"), "SELECT group_concat(error_code, ' ') FROM syserr_definition").Single());
        }

        /// <summary>
        /// Alarm.db holds Line's two alarms with their bool and level rows; DataLoggingDB.lua has Trend's table with a
        /// column for TankLevel's variable id; DataLogging.lua records Trend on its trigger variable's value change (the
        /// default kind).
        /// </summary>
        private static void AssertAlarmsAndLogging(string outDir)
        {
            var data = Path.Combine(outDir, "data", "SharedBT");
            // Type 1 is HiHi.
            Assert.Equal(new[] { "Line.MixerOn bool 1", "Line.TankLevel level 1 90" }, Column(Path.Combine(data, "Alarm.db"),
                "SELECT g.group_name || '.' || d.variable || IFNULL(' bool ' || b.condition, ' level ' || d.type_id || ' ' || l.level) " +
                "FROM alarm_definition d JOIN alarm_group g ON g.group_id = d.group_id LEFT JOIN bool_alarm b ON b.alarm_id = d.alarm_id " +
                "LEFT JOIN level_alarm l ON l.alarm_id = d.alarm_id ORDER BY d.variable"));
            var tankLevelId = Column(Path.Combine(data, "Variables.db"), "SELECT id FROM variable_root WHERE Name = $name", "TankLevel").Single();
            var loggingDb = File.ReadAllText(Path.Combine(outDir, "application", "DataLoggingDB.lua"));
            Assert.Contains("TableName = \"Trend\"", loggingDb);
            Assert.Contains($"[\"ID{tankLevelId}_value\"]", loggingDb);
            var logging = File.ReadAllText(Path.Combine(outDir, "application", "DataLogging.lua"));
            Assert.Contains("Name = \"ValueChanged\"", logging);
            Assert.Contains("Argument = \"Trend\"", logging);
        }

        /// <summary>
        /// Trend set to each other trigger kind, through the data-logging trigger generator alone: a periodic trigger
        /// script, and for a script-triggered group no trigger.
        /// </summary>
        private async Task AssertLoggingTriggerKindsAsync(StoreInfo store, string outDir)
        {
            var logging = _fixture.Get<IServiceFactory>().GetService<ILoggingService>(store);
            var trend = (await logging.GetByFilterAsync<LoggingGroup>().ToListAsync()).Single();
            foreach (var (kind, trigger) in new[] { (ConditionType.Periodic, "Type = \"PeriodicTrigger\""), (ConditionType.Script, null) })
            {
                trend.ConditionType = kind;
                await logging.UpdateAsync(trend);
                var lua = await GenerateDataLoggingLuaAsync<DataLoggingLuaGenerator>(store, outDir, "DataLogging.lua");
                Assert.Equal(trigger != null, lua.Contains("Argument = \"Trend\""));
                Assert.True(trigger == null || lua.Contains(trigger), lua);
            }
        }

        /// <summary>
        /// Runs the store's data-logging generator TGenerator into outDir and returns the Lua file it writes there.
        /// </summary>
        private async Task<string> GenerateDataLoggingLuaAsync<TGenerator>(StoreInfo store, string outDir, string fileName)
            where TGenerator : IComponentCodeGenerator
        {
            using var shared = _fixture.Get<IValidationContextFactory>().CreateShared(store);
            var context = new CodeGenerationContext
            {
                StoreInfo = store, OutputPath = outDir, SourceRootPath = outDir, TemplatePath = outDir,
                PropertyValueCache = shared.Current.Cache, ProgressReporter = new ProgressReporter(_ => { })
            };
            var generators = await _fixture.Get<IComponentCodeGeneratorFactory>().GetCodeGeneratorsAsync(ObjectType.DataLogging, context, default);
            await generators.OfType<TGenerator>().Single().GenerateAsync(default);
            return File.ReadAllText(Path.Combine(outDir, "application", fileName));
        }

        private static string[] Column(string database, string sql, string name = null)
        {
            using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = database, Mode = SqliteOpenMode.ReadOnly }.ToString());
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            if (name != null)
            {
                command.Parameters.AddWithValue("$name", name);
            }

            using var reader = command.ExecuteReader();
            var rows = new List<string>();
            while (reader.Read())
            {
                rows.Add(reader.GetString(0));
            }

            return rows.ToArray();
        }

        private static long AlarmStateRows(string database) => long.Parse(Column(database, "SELECT COUNT(*) FROM alarm_state").Single());
    }
}
