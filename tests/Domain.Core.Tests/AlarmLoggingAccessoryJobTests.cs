/*
 * Runs the alarm, logging and accessory services of a project against the shared domain fixture,
 * through the base class's Create, Service, Patch and ErrorsAsync helpers. Variables are added
 * first with AddVariableAsync, because alarms and logging records name them through variable
 * bindings. The tests then rename, export or import around those bindings. Most tests read results
 * back from the services rather than from the objects they built, so what is asserted is what the
 * store kept.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.AccessoryManagement;
using Domain.Core.AlarmManagement;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.VariableManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Alarms and data logging records bound to variables (the binding listeners update them when a variable is
    /// renamed), an alarm group's cumulative active count read back, the logging CSV export and import, and the
    /// accessories with their limit.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class AlarmLoggingAccessoryJobTests : ProjectJobTestBase
    {
        public AlarmLoggingAccessoryJobTests(DomainFixture fixture) : base(fixture)
        {
        }

        private async Task<Variable> AddVariableAsync(string name, string dataType)
        {
            // The data type is set before AddAsync so the variable is stored with it; the name
            // given here is the one the bindings later refer to.
            var variable = Create<Variable>(ObjectType.Variable, null, name);
            variable.DataType = dataType;
            await Service<IVariableService>().AddAsync(variable);
            return variable;
        }

        [Fact]
        public async Task AGroupKeepsItsCumulativeActiveCountAndAlarmsOnVariablesAddedToItAreFlaggedWhenRepeatedAndFollowAVariablesRename()
        {
            var alarms = Service<IAlarmService>();
            var group = Create<AlarmGroup>(ObjectType.AlarmGroup, null, "Plant");
            // Set before the add and read back after it, so the assertion shows the service stores
            // the count given with the group.
            group.CumulativeActiveCount = 7;
            await alarms.AddAsync(group);
            Assert.Equal(7, (await alarms.GetByIdAsync<AlarmGroup>(group.UniqueId)).CumulativeActiveCount);
            var temp = await AddVariableAsync("Temp", "INT");
            await AddVariableAsync("Door", "BOOL");
            var level = Create<AlarmObject>(ObjectType.Alarm, "LevelAlarm", null);
            level.AlarmGroupId = group.UniqueId;
            level.AlarmType = AlarmType.HiHi;
            level.VariableName = new BindingValue(BindingType.Variable, "Temp");
            var open = Create<AlarmObject>(ObjectType.Alarm, "BoolAlarm", null);
            open.AlarmGroupId = group.UniqueId;
            open.VariableName = new BindingValue(BindingType.Variable, "Door");
            // A HiHi alarm on Temp and an alarm with no type set on Door don't clash, so the first
            // one has no errors.
            await alarms.AddRangeAsync(new[] { level, open });
            Assert.Empty(await ErrorsAsync(level.UniqueId));

            // A second HiHi alarm on Temp in the group: both are flagged.
            var again = Create<AlarmObject>(ObjectType.Alarm, "LevelAlarm", null);
            again.AlarmGroupId = group.UniqueId;
            again.AlarmType = AlarmType.HiHi;
            again.VariableName = new BindingValue(BindingType.Variable, "Temp");
            // Same group, same variable and same HiHi type as LevelAlarm.
            await alarms.AddAsync(again);
            foreach (var alarm in new[] { level, again })
            {
                // The error is reported on VariableName for each alarm of the pair, not only for
                // the newer one.
                Assert.Equal(new[] { "ERROR_ALARM_ALREADY_ASSIGN_LEVEL@VariableName" }, await ErrorsAsync(alarm.UniqueId));
            }
            // Removing the duplicate first leaves only the two original alarms for the rename
            // check.
            await alarms.DeleteByIdAsync<AlarmObject>(again.UniqueId);

            // Only the variable is patched; the alarms' bindings must follow it through the
            // binding listeners.
            await Service<IVariableService>().ApplyPatchAsync(Patch<Variable>(temp.UniqueId).Replace(v => v.Name, "Heat"));

            var stored = await alarms.GetByFilterAsync<AlarmObject>().ToDictionaryAsync(a => a.UniqueId);
            Assert.Equal("Heat", stored[level.UniqueId].VariableName.BindingText);
            // The full name joins group, variable and alarm type: Plant, Heat, HiHi.
            Assert.Equal("Plant.Heat.HiHi", stored[level.UniqueId].FullName);
            // The Door alarm keeps its binding because its variable was not renamed.
            Assert.Equal("Door", stored[open.UniqueId].VariableName.BindingText);
        }

        [Fact]
        public async Task LoggingRecordsExportedToCsvAreImportedBackIntoTheirGroup()
        {
            var logging = Service<ILoggingService>();
            var group = Create<LoggingGroup>(ObjectType.LoggingGroup, null, "Trend");
            await logging.AddAsync(group);
            foreach (var name in new[] { "Speed", "Level" })
            {
                await AddVariableAsync(name, "INT");
                // The record gets no name; its full name comes from group and variable, as in
                // Trend.Speed.
                var record = Create<LoggingRecord>(ObjectType.LoggingRecord, null, null);
                record.LoggingGroupId = group.UniqueId;
                record.VariableName = new BindingValue(BindingType.Variable, name);
                await logging.AddAsync(record);
            }
            var csv = NewFile("logging.csv");
            // Export must succeed before the records are deleted, or the import below has nothing
            // to restore.
            Assert.False((await logging.ExportAsync(new ExportParams(csv) { Separator = "," }, Reporter())).HasError);
            var recordIds = await logging.GetByFilterAsync<LoggingRecord>().Select(r => r.UniqueId).ToListAsync();
            // Every record is removed, so the names found after the import come only from the
            // file.
            await logging.DeleteByIdsAsync<LoggingRecord>(recordIds);

            // The import reads with the same separator the export wrote.
            var result = await logging.ImportAsync(new ImportParams(csv, ImportFileType.Csv, Store, Reporter()) { Separator = "," });

            Assert.True(result.Imported);
            // Sorted so the assertion does not depend on the order in which the service returns
            // the records.
            Assert.Equal(new[] { "Trend.Level", "Trend.Speed" },
                await logging.GetByFilterAsync<LoggingRecord>().Select(r => r.FullName).OrderBy(n => n).ToListAsync());
        }

        [Fact]
        public async Task AStoreCallCancelledBeforeItGetsTheLockEndsCancelledInsteadOfReleasingTheLock()
        {
            var store = Fixture.Get<IInMemoryObjectStoreFactory>().GetStore(Store);
            // The token is already cancelled when the call starts; ThrowsAnyAsync also accepts
            // TaskCanceledException, which derives from OperationCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => store.MarkAsDirtyAsync(ObjectType.LoggingGroup, new CancellationToken(true)));
        }

        [Fact]
        public async Task ABatchBeyondTheLimitIsRefusedAnAccessoryAddedAndOneMoreRefused()
        {
            var accessories = Service<IAccessoryService>();
            // Two readers in one batch exceed the limit, and the whole batch is refused.
            await Assert.ThrowsAsync<ApplicationLimitExceededException>(() => accessories.AddRangeAsync(new[]
            {
                Create<Accessory>(ObjectType.Accessory, "USBBarcodeReader", "Reader1"), Create<Accessory>(ObjectType.Accessory, "USBBarcodeReader", "Reader2")
            }));
            // Nothing of the refused batch is stored, not even its first reader.
            Assert.Equal(0, await accessories.GetAllCountAsync<Accessory>());

            var reader = Create<Accessory>(ObjectType.Accessory, "USBBarcodeReader", "Reader1");
            // A single reader is accepted and stored; with it in place one more is refused, so
            // exactly one reader fits here.
            await accessories.AddAsync(reader);
            Assert.NotNull(await accessories.GetByIdAsync<Accessory>(reader.UniqueId));

            await Assert.ThrowsAsync<ApplicationLimitExceededException>(() =>
                accessories.AddAsync(Create<Accessory>(ObjectType.Accessory, "USBBarcodeReader", "Reader2")));
        }
    }
}
