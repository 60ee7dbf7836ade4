/*
 * These tests run the cross reference service over one domain container shared by all tests in the
 * collection. Each test builds screens, variables, alarms or logging records through the domain
 * services. It then searches through SearchAsync, which fixes the project store and a single
 * target scope. The found items are handed back to ReplaceAsync, so a search always comes before
 * its replace. Each test finally checks the returned count and the stored values, usually by
 * searching again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.AlarmManagement;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.CrossReferenceManagement;
using Domain.Core.DataLoggingManagement;
using Domain.Core.PropertySystem;
using Domain.Core.VariableManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Cross references: a direct text is found in the screens and replaced there, a binding source is found in the
    /// variables, alarms and logging records bound to it (by itself or in an expression) and replaced by another.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class CrossReferenceJobTests : ScreenJobTestBase
    {
        public CrossReferenceJobTests(DomainFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Resolved from the fixture's container on every access instead of being cached in a
        /// field.
        /// </summary>
        private ICrossReferenceService CrossReferences => Fixture.Get<ICrossReferenceService>();

        private Task<List<IReferenceItem>> SearchAsync(SearchInfoBase searchInfo, TargetScope scope)
        {
            // SearchAsync overwrites the caller's search info, so a reused info object keeps the
            // store and scope of its most recent search.
            searchInfo.StoreInfo = Store;
            // Only one scope is searched per call, so the variable test calls this once for each
            // of its three scopes and merges the results.
            searchInfo.ScopeParameters = new List<ScopeParameterItem> { new ScopeParameterItem { TargetScope = scope } };
            // The async stream is drained with no cancellation token, and AsTask turns
            // ToListAsync's ValueTask into the Task this method returns.
            return CrossReferences.SearchAsync(searchInfo, default).ToListAsync().AsTask();
        }

        [Fact]
        public async Task ADirectTextIsFoundInAScreenDescriptionAndReplaced()
        {
            var screen = await AddScreenAsync(1);
            // The second screen has no matching description, so Assert.Single below shows the
            // search filters screens rather than listing them all.
            await AddScreenAsync(2);
            await SetScreenValueAsync(screen, "Description", "pump start");

            // The search text has an asterisk on each side, and the test expects it to match the
            // description "pump start".
            var found = (await SearchAsync(new NonBindingSearchInfo { SearchType = NonBindingSourceType.DirectText, SearchText = "*pump*" }, TargetScope.AllScreens))
                .Cast<NonBindingReferenceItem>().ToList();
            var item = Assert.Single(found);
            Assert.Equal(screen, item.TargetId);
            Assert.Equal("Description", item.TargetPropertyName);

            // The found list goes in as TargetInfo. The check below expects the whole description
            // to become "fan start", not only the word "pump".
            var replaced = await CrossReferences.ReplaceAsync(new NonBindingReplaceInfo
            {
                StoreInfo = Store, SourceType = NonBindingSourceType.DirectText, ReplaceText = "fan start", TargetInfo = found
            }, null);
            Assert.Equal(1, replaced);
            Assert.Equal("fan start", (await Screens.GetScreenAsync(screen)).GetValue("Description"));
        }

        [Fact]
        public async Task AScanRateBindingIsFoundOnItsVariableAndReplacedByAnotherScanRate()
        {
            // Both scan rates must exist, so that "Fast" is a valid replacement source for the
            // binding that names "Slow".
            foreach (var name in new[] { "Slow", "Fast" })
            {
                await Service<IScanRateService>().AddAsync(Factory.CreatePropertyObject<ScanRate>(ObjectType.ScanRate, null, name));
            }

            var variable = Factory.CreatePropertyObject<Variable>(ObjectType.Variable, null, "Temp");
            variable.DataType = "INT";
            await Service<IVariableService>().AddAsync(variable);
            // The binding targets the variable's ScanRate property, and the search reports this as
            // the target path "Temp.ScanRate".
            await Service<IBindingService>().SetBindingAsync(new BindingValue(BindingType.ScanRate, "Slow")
                .CreateBindingInfo(ObjectType.Variable, null, variable.UniqueId, variable.FullName, nameof(Variable.ScanRate), variable.ParentIds));

            var found = (await SearchAsync(new BindingSearchInfo { BindingType = BindingType.ScanRate, SearchText = "Slow" }, TargetScope.Variables))
                .Cast<BindingReferenceItem>().ToList();
            var item = Assert.Single(found);
            Assert.Equal("Variable", item.TargetType);
            Assert.Equal("Temp.ScanRate", item.TargetPath);

            // BindingIds and TargetInfo both come from the search, and ObjectNameToReplace names
            // the old source that "Fast" takes over from.
            var replaced = await CrossReferences.ReplaceAsync(new BindingReplaceInfo
            {
                StoreInfo = Store, BindingIds = new[] { item.BindingId }, TargetInfo = found, ReplaceText = "Fast",
                ObjectNameToReplace = "Slow", SearchedObjectType = BindingType.ScanRate, ReplaceOption = ReplaceOption.FullReplace
            }, new ReplaceAdditionalOption());
            Assert.Equal(1, replaced);
            Assert.Single(await SearchAsync(new BindingSearchInfo { BindingType = BindingType.ScanRate, SearchText = "Fast" }, TargetScope.Variables));
            // Searching for both names shows the binding moved from Slow to Fast rather than
            // gaining a second source.
            Assert.Empty(await SearchAsync(new BindingSearchInfo { BindingType = BindingType.ScanRate, SearchText = "Slow" }, TargetScope.Variables));
        }

        [Fact]
        public async Task AVariableIsFoundInExpressionsBindingsAlarmsAndLoggingRecordsAndReplacedByAnother()
        {
            var variables = new Dictionary<string, Variable>();
            foreach (var name in new[] { "Motor", "Pump", "Speed", "Copy" })
            {
                variables[name] = Factory.CreatePropertyObject<Variable>(ObjectType.Variable, null, name);
                variables[name].DataType = "INT";
                await Service<IVariableService>().AddAsync(variables[name]);
            }
            // Speed holds Motor inside the expression "Motor * 2" and Copy binds Motor directly,
            // both on the Value property, which covers both ways a binding can refer to a source.
            foreach (var (name, bindingValue) in new[] { ("Speed", new BindingValue(BindingType.Expression, "Motor * 2")), ("Copy", new BindingValue(BindingType.Variable, "Motor")) })
            {
                var variable = variables[name];
                await Service<IBindingService>().SetBindingAsync(
                    bindingValue.CreateBindingInfo(ObjectType.Variable, null, variable.UniqueId, variable.FullName, nameof(Variable.Value), variable.ParentIds));
            }
            var alarms = Service<IAlarmService>();
            var alarmGroup = Factory.CreatePropertyObject<AlarmGroup>(ObjectType.AlarmGroup, null, "Plant");
            await alarms.AddAsync(alarmGroup);
            var alarm = Factory.CreatePropertyObject<AlarmObject>(ObjectType.Alarm, "LevelAlarm", null);
            alarm.AlarmGroupId = alarmGroup.UniqueId;
            // The alarm and the logging record refer to Motor through their VariableName binding
            // values, not through the binding service.
            alarm.VariableName = new BindingValue(BindingType.Variable, "Motor");
            await alarms.AddAsync(alarm);
            var logging = Service<ILoggingService>();
            var loggingGroup = Factory.CreatePropertyObject<LoggingGroup>(ObjectType.LoggingGroup, null, "Trend");
            await logging.AddAsync(loggingGroup);
            var record = Factory.CreatePropertyObject<LoggingRecord>(ObjectType.LoggingRecord, null, null);
            record.LoggingGroupId = loggingGroup.UniqueId;
            record.VariableName = new BindingValue(BindingType.Variable, "Motor");
            await logging.AddAsync(record);

            async Task<List<BindingReferenceItem>> FindAsync(string name, TargetScope scope) =>
                (await SearchAsync(new BindingSearchInfo { BindingType = BindingType.Variable, SearchText = name }, scope)).Cast<BindingReferenceItem>().ToList();
            var scopes = new[] { TargetScope.Variables, TargetScope.Alarm, TargetScope.Logging };
            var found = new List<BindingReferenceItem>();
            foreach (var scope in scopes)
            {
                found.AddRange(await FindAsync("Motor", scope));
            }
            // The types are sorted because the order of results within a scope isn't asserted. The
            // two "Variable" entries are Speed and Copy.
            Assert.Equal(new[] { "Alarm", "LoggingRecord", "Variable", "Variable" }, found.Select(f => f.TargetType).OrderBy(t => t));

            var replaced = await CrossReferences.ReplaceAsync(new BindingReplaceInfo
            {
                StoreInfo = Store, BindingIds = found.Select(f => f.BindingId).ToArray(), TargetInfo = found, ReplaceText = "Pump",
                ObjectNameToReplace = "Motor", SearchedObjectType = BindingType.Variable, ReplaceOption = ReplaceOption.FullReplace
            }, null);
            // One replacement is counted for each of the four found items.
            Assert.Equal(4, replaced);
            var refound = new List<BindingReferenceItem>();
            foreach (var scope in scopes)
            {
                Assert.Empty(await FindAsync("Motor", scope));
                refound.AddRange(await FindAsync("Pump", scope));
            }
            // After the replace, the same binding ids are found under Pump, so the existing
            // bindings were edited in place rather than recreated.
            Assert.Equal(found.Select(f => f.BindingId).OrderBy(id => id), refound.Select(f => f.BindingId).OrderBy(id => id));
            // The expected text "Pump*2" has none of the spaces in "Motor * 2", so this checks the
            // expression text as the service writes it back, not a plain substring swap.
            Assert.Equal("Pump*2", (await Service<IBindingService>().GetBindingsByObjectIdAsync(variables["Speed"].UniqueId, nameof(Variable.Value))).BindingText);
        }
    }
}
