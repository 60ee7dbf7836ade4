/*
 * Each test builds its data through the project's variable, driver, scan rate or screen services
 * taken from the base class, then reads it back through the same services to check what they
 * stored. Helpers add a plain variable, an INT array of dimension 0..2, which the service expands
 * into three elements, and a structure type with two members. Screen-local tests get an
 * ILocalVariableService bound to a newly added canvas screen. Renames and edits go through patches
 * from Patch<T> applied with ApplyPatchAsync, and validation errors are read with ErrorsAsync as
 * "key@property" strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.SystemArchitecture;
using Domain.Core.VariableManagement;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Variables, variable folders and variable types of a project (add, rename, delete, sizes, device addresses, CSV
    /// export and import, the name rules, a filter with an inner lambda, a type's rename reaching the array types,
    /// structure members and variables that use it), a screen's local variables (an array's new data type reaching
    /// its elements) and the scan rates, through the project's services.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class VariableJobTests : ProjectJobTestBase
    {
        public VariableJobTests(DomainFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Expression-bodied, so each use resolves the service again through the base class.
        /// </summary>
        private IVariableService Variables => Service<IVariableService>();

        /// <summary>
        /// With no folder the variable sits at the root and its FullName is its name; with a folder
        /// the FullName gets the folder's name as prefix, e.g. "Folder.New".
        /// </summary>
        private async Task<Variable> AddVariableAsync(string name, string dataType, Guid? folderId = null)
        {
            var variable = Create<Variable>(ObjectType.Variable, null, name);
            variable.DataType = dataType;
            variable.FolderId = folderId;
            await Variables.AddAsync(variable);
            return variable;
        }

        /// <summary>
        /// "0..2" includes both ends, so the array gets the elements Values[0], Values[1] and
        /// Values[2].
        /// </summary>
        private async Task<Variable> AddIntArrayAsync(string name)
        {
            var array = Create<Variable>(ObjectType.Variable, null, name);
            array.DataType = "INT";
            array.IsArray = true;
            array.Dimension = "0..2";
            await Variables.AddAsync(array);
            return array;
        }

        /// <summary>
        /// Each member is a VariableType whose ParentId is the structure and whose ElementTypeName
        /// is its data type; a variable whose DataType is the structure's FullName gets them as
        /// children, e.g. Pump.Rpm and Pump.Running.
        /// </summary>
        private async Task<VariableType> AddStructureAsync(string name)
        {
            var type = Create<VariableType>(ObjectType.VariableType, null, name);
            await Variables.AddAsync(type);
            foreach (var (member, elementType) in new[] { ("Rpm", "INT"), ("Running", "BOOL") })
            {
                var element = Create<VariableType>(ObjectType.VariableType, null, member);
                element.ParentId = type.UniqueId;
                element.ElementTypeName = elementType;
                await Variables.AddAsync(element);
            }

            return type;
        }

        private async Task<ILocalVariableService> LocalsOfANewScreenAsync()
        {
            // Adding a screen returns several objects; Single throws unless exactly one of them is
            // a screen.
            var screen = (await Fixture.Get<IScreenDesignService>().AddScreenOrContentAsync(new ScreenAddOptions(false, LayoutType.Canvas, 1)))
                .Single(o => o.ObjectType == ObjectType.Screen);
            return Fixture.Get<IServiceFactory>().GetService<ILocalVariableService>(Store, screen.UniqueId);
        }

        [Fact]
        public async Task AVariableInAFolderIsAddedRenamedByPatchAndDeleted()
        {
            var folder = Create<VariableFolder>(ObjectType.VariableFolder, null, "Folder");
            await Variables.AddAsync(folder);
            var variable = await AddVariableAsync("Old", "INT", folder.UniqueId);

            await Variables.ApplyPatchAsync(Patch<Variable>(variable.UniqueId).Replace(v => v.Name, "New"));
            // The rename recomputes FullName, keeping the folder prefix.
            Assert.Equal("Folder.New", (await Variables.GetByIdAsync<Variable>(variable.UniqueId)).FullName);

            await Variables.DeleteByIdAsync<Variable>(variable.UniqueId);
            // After the delete, GetByIdAsync gives null rather than throwing.
            Assert.Null(await Variables.GetByIdAsync<Variable>(variable.UniqueId));
        }

        [Fact]
        public async Task ADuplicateOrInvalidNameIsRefused()
        {
            await AddVariableAsync("Speed", "INT");
            // A second variable of the same name is refused by the database itself, surfacing as a
            // SqliteException, while a rename onto an existing name is refused by the service with
            // an InvalidNameException.
            await Assert.ThrowsAsync<SqliteException>(() => AddVariableAsync("Speed", "INT"));

            var other = await AddVariableAsync("Level", "INT");
            await Assert.ThrowsAsync<InvalidNameException>(() => Variables.ApplyPatchAsync(Patch<Variable>(other.UniqueId).Replace(v => v.Name, "Speed")));

            // An invalid name is not refused: the variable is stored and the name reported as a
            // validation error on Name.
            var bad = await AddVariableAsync("1 bad.name", "INT");
            Assert.Contains("ERROR_INVALIDCHARACTERS@Name", await ErrorsAsync(bad.UniqueId));
        }

        [Fact]
        public async Task TheSizeOfAStringCountsItsLengthAndHeader()
        {
            var text = Create<Variable>(ObjectType.Variable, null, "Text");
            text.DataType = "STRING";
            text.Size = 20;
            await Variables.AddAsync(text);

            // A STRING of size 20 counts as 20 + 2 = 22.
            Assert.Equal(22, await Variables.CalculateVariableSizeAsync(new[] { text.UniqueId }));
        }

        [Fact]
        public async Task ADeviceAddressIsRebuiltWhenItsEquipmentChangesAndAnInvalidOneReported()
        {
            var drivers = Service<IDriverService>();
            var driver = Create<Driver>(ObjectType.Driver, "ModbusTCPDriver", "Drv");
            await drivers.AddAsync(driver);
            var equipment = Create<Equipment>(ObjectType.Equipment, "ModbusTCPEquipment", "Eq");
            // The equipment hangs under the driver, and the binding path below names the driver,
            // then the equipment.
            equipment.ParentId = driver.UniqueId;
            await drivers.AddAsync(equipment);

            var variable = Create<Variable>(ObjectType.Variable, null, "Holding");
            variable.DataType = "INT";
            variable.Source = new BindingValue(BindingType.Equipment, "$Device.Drv.Eq", BindingMode.Write, null, null, "");
            variable.DeviceAddress = "hr0100";
            await Variables.AddAsync(variable);

            // Rebuilding the address from the equipment normalizes "hr0100" to "HR100": upper
            // case, leading zero dropped.
            await Variables.UpdateDeviceAddressOnEquipmentPropertyChangeAsync(await drivers.GetByIdAsync<Equipment>(equipment.UniqueId));

            Assert.Equal("HR100", (await Variables.GetByIdAsync<Variable>(variable.UniqueId)).DeviceAddress);
            Assert.Empty(await ErrorsAsync(variable.UniqueId));

            // An address the equipment rejects is still stored but reported on DeviceAddress; a
            // valid one clears the error.
            await Variables.ApplyPatchAsync(Patch<Variable>(variable.UniqueId).Replace(v => v.DeviceAddress, "hr99999"));
            Assert.Equal(new[] { "ERROR_MESSAGE_INVALID_DEVICEADDRESS@DeviceAddress" }, await ErrorsAsync(variable.UniqueId));
            await Variables.ApplyPatchAsync(Patch<Variable>(variable.UniqueId).Replace(v => v.DeviceAddress, "HR42"));
            Assert.Empty(await ErrorsAsync(variable.UniqueId));
        }

        [Fact]
        public async Task VariablesExportedToCsvAreImportedBackAndAnInvalidNameIsDropped()
        {
            await AddVariableAsync("Speed", "INT");
            await AddVariableAsync("Level", "REAL");
            var csv = NewFile("variables.csv");
            // The same separator must be given to the import, or the rows would not split into the
            // exported columns.
            Assert.False((await Variables.Export(new ExportParams(csv) { Separator = "," }, Reporter())).HasError);
            var ids = await Variables.GetByFilterAsync<Variable>().Select(v => v.UniqueId).ToListAsync();
            // All variables are deleted so that the import has to recreate them.
            await Variables.DeleteByIdsAsync<Variable>(ids);
            // The Speed row is found by its leading object type column and quoted name; a copy
            // with an invalid name is appended to the file.
            var speedRow = File.ReadAllLines(csv).Single(l => l.StartsWith("Variable,\"Speed\""));
            File.AppendAllLines(csv, new[] { speedRow.Replace("\"Speed\"", "\"1 bad.name\"") });

            var result = await Variables.Import(new ImportParams(csv, ImportFileType.Csv, Store, Reporter()) { Separator = "," });

            // The row with the invalid name is dropped while the other two are imported, and the
            // import reports success with warnings.
            Assert.Equal(new[] { "Level", "Speed" }, await Variables.GetByFilterAsync<Variable>().Select(v => v.FullName).OrderBy(n => n).ToListAsync());
            Assert.True(result.Imported && result.HasWarnings);
        }

        [Fact]
        public async Task AVariableOfAStructureTypeHasTheTypesMembersFoundByAFilterWithAnInnerLambda()
        {
            var type = await AddStructureAsync("Motor");
            var pump = await AddVariableAsync("Pump", type.FullName);
            await AddVariableAsync("Fan", "INT");
            // The outer parameter is used inside the inner lambda and after it, which Fan fails.
            var withChildren = await Variables.GetByFilterAsync<Variable>(v => new[] { "Pump", "Fan" }.Any(n => n == v.Name) && v.UniqueId == pump.UniqueId,
                new GetOptions { IncludeChildren = true }).SingleAsync();

            // IncludeChildren attaches the structure's members to the one variable the filter
            // keeps.
            Assert.Equal(new[] { "Pump.Rpm", "Pump.Running" }, withChildren.Children.Select(c => c.FullName).OrderBy(n => n));
        }

        [Fact]
        public async Task AnArrayAndAScalarFetchedByIdsOrAllWithChildrenComeWithTheArraysElements()
        {
            var values = await AddIntArrayAsync("Values");
            var level = await AddVariableAsync("Level", "INT");
            var expected = new[] { "Level", "Values", "Values[0]", "Values[1]", "Values[2]" };
            var withChildren = new GetOptions { IncludeChildren = true };

            // Asking by both ids with children brings the array's three elements along with the
            // two variables.
            Assert.Equal(expected, await Variables.GetByIdsAsync<Variable>(new[] { values.UniqueId, level.UniqueId }, withChildren)
                .Select(v => v.FullName).OrderBy(n => n).ToListAsync());
            // A null id list fetches all variables, with the same five names.
            Assert.Equal(expected, await Variables.GetByIdsAsync<Variable>(null, withChildren).Select(v => v.FullName).OrderBy(n => n).ToListAsync());
        }

        [Fact]
        public async Task AnArrayAndOneOfItsElementsFetchedByNamesComeOnceEach()
        {
            await AddIntArrayAsync("Values");

            // Asking for the array brings all its elements, yet the element also named in the list
            // comes only once.
            Assert.Equal(new[] { "Values", "Values[0]", "Values[1]", "Values[2]" },
                await Variables.GetByNamesAsync<Variable>(new[] { "Values", "Values[1]" }).Select(v => v.FullName).OrderBy(n => n).ToListAsync());
        }

        [Fact]
        public async Task RenamingATypeRetargetsTheTypesAndVariablesThatUseIt()
        {
            // Three users of Motor follow: the array type Motors, the member Drive of the
            // structure Line, and the variable Pump.
            var motor = await AddStructureAsync("Motor");
            var motors = Create<VariableType>(ObjectType.VariableType, null, "Motors");
            motors.ElementTypeName = motor.FullName;
            motors.Dimension = "0..2";
            await Variables.AddAsync(motors);
            var line = await AddStructureAsync("Line");
            var drive = Create<VariableType>(ObjectType.VariableType, null, "Drive");
            drive.ParentId = line.UniqueId;
            drive.ElementTypeName = motor.FullName;
            await Variables.AddAsync(drive);
            var pump = await AddVariableAsync("Pump", motor.FullName);

            // Renaming the type alone must carry the new name into each user's ElementTypeName or
            // DataType.
            await Variables.ApplyPatchAsync(Patch<VariableType>(motor.UniqueId).Replace(t => t.Name, "Engine"));

            var types = await Variables.GetByFilterAsync<VariableType>().ToListAsync();
            Assert.Equal("Engine", types.Single(t => t.UniqueId == motors.UniqueId).ElementTypeName);
            Assert.Equal("Engine", types.Single(t => t.UniqueId == drive.UniqueId).ElementTypeName);
            Assert.Equal("Engine", (await Variables.GetByIdAsync<Variable>(pump.UniqueId)).DataType);
        }

        [Fact]
        public async Task ScreenLocalVariablesAreBackedUpAndRestoredWithTheirIdsOrNewOnes()
        {
            var locals = await LocalsOfANewScreenAsync();
            var counter = Create<LocalVariable>(ObjectType.LocalVariable, null, "Counter");
            counter.DataType = "DINT";
            var texts = Create<LocalVariable>(ObjectType.LocalVariable, null, "Texts");
            texts.DataType = "STRING";
            texts.IsArray = true;
            texts.Dimension = "0..2";
            // The STRING array expands to three elements, so five local variables are stored.
            await locals.AddRangeAsync(new[] { counter, texts });
            var backup = NewFile("locals.db");
            // The backup is taken while all five exist, before anything is deleted.
            await locals.BackupAsync(backup);
            async Task<Dictionary<string, Guid>> ReadAllAsync() =>
                await locals.GetByFilterAsync<LocalVariable>().ToDictionaryAsync(v => v.FullName, v => v.UniqueId);
            var before = await ReadAllAsync();
            Assert.Equal(new[] { "Counter", "Texts", "Texts[0]", "Texts[1]", "Texts[2]" }, before.Keys.OrderBy(n => n));

            await locals.DeleteByIdsAsync<LocalVariable>(new[] { counter.UniqueId, texts.UniqueId });
            await locals.RestoreAsync(backup);
            // A plain restore brings back the same names with the same ids.
            Assert.Equal(before.OrderBy(p => p.Key), (await ReadAllAsync()).OrderBy(p => p.Key));

            await locals.DeleteByIdsAsync<LocalVariable>(new[] { counter.UniqueId, texts.UniqueId });
            // With AssignNewIds every restored row, elements included, gets an id that none of the
            // backed-up rows had.
            await locals.RestoreAsync(backup, new LocalVariableRestoreOptions { AssignNewIds = true });
            var renewed = await ReadAllAsync();
            Assert.Equal(before.Keys.OrderBy(n => n), renewed.Keys.OrderBy(n => n));
            Assert.Empty(renewed.Values.Intersect(before.Values));
        }

        [Fact]
        public async Task AScreenArrayVariablesNewDataTypeIsStoredOnItsElements()
        {
            var locals = await LocalsOfANewScreenAsync();
            var values = Create<LocalVariable>(ObjectType.LocalVariable, null, "Values");
            values.DataType = "INT";
            values.IsArray = true;
            values.Dimension = "0..2";
            await locals.AddAsync(values);

            // Only the array is patched, yet its elements must take the new type too.
            await locals.ApplyPatchAsync(Patch<LocalVariable>(values.UniqueId).Replace(v => v.DataType, "DINT"));

            var stored = await locals.GetByFilterAsync<LocalVariable>().ToListAsync();
            // 4 rows: the array and its three elements, all DINT.
            Assert.Equal(4, stored.Count);
            Assert.All(stored, v => Assert.Equal("DINT", v.DataType));
        }

        [Fact]
        public async Task AScanRateIsAddedPatchedBoundAndItsDeletionLeavesTheBindingUndefined()
        {
            var scanRates = Service<IScanRateService>();
            var rate = Create<ScanRate>(ObjectType.ScanRate, null, "Slow");
            rate.Interval = 1000;
            await scanRates.AddAsync(rate);
            await scanRates.ApplyPatchAsync(Patch<ScanRate>(rate.UniqueId).Replace(r => r.Interval, 2000));
            Assert.Equal(2000, (await scanRates.GetByIdAsync<ScanRate>(rate.UniqueId)).Interval);

            var variable = Create<Variable>(ObjectType.Variable, null, "Polled");
            variable.DataType = "INT";
            // The variable binds the scan rate by its name "Slow".
            variable.ScanRate = new BindingValue(BindingType.ScanRate, "Slow");
            await Variables.AddAsync(variable);
            // Deleting the scan rate leaves the variable in place, with a binding that reads as
            // undefined.
            await scanRates.DeleteByIdAsync<ScanRate>(rate.UniqueId);

            var binding = (BindingValue)(await Variables.GetByIdAsync<Variable>(variable.UniqueId)).ScanRate;
            Assert.True(binding.IsUndefined);
        }
    }
}
