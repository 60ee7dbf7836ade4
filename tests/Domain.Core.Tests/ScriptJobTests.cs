/*
 * Tests the script service the factory returns for a screen id and store, on screens added by the
 * base class. A helper adds a Touch trigger, then a ChangeValue operation and a Constant value
 * into section 0, and the tests connect them with ConnectionData. A connection writes the target
 * block's id into a property of the source block: Actions on the trigger, Value on the operation.
 * The tests read those properties back after connecting and after saving, backing up and restoring
 * with new ids. The type test calls the two static check functions directly with a hand-built
 * property collection, and the last test uses the section collection alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Visual script blocks of a screen, through the script service the factory gives for the screen: blocks are
    /// added and connected under the connection rules, an unconnected operation is reported, the script is saved to
    /// the screen's Scripts.dat and backed up and restored into another screen. A section whose block clashes with
    /// another section's is refused and leaves that block in the sections' lookup. A type check rates a mismatch from
    /// the validated source block to its target.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class ScriptJobTests : ScreenJobTestBase
    {
        public ScriptJobTests(DomainFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Each call asks the factory for a service for the given screen id against the base
        /// class's Store.
        /// </summary>
        private IScriptService ScriptsOf(Guid screenId) => Fixture.Get<IScriptBlockServiceFactory>().GetService(screenId, Store);

        /// <summary>
        /// The trigger goes in first with no section index; the operation and constant then go into
        /// section 0, the trigger's section.
        /// </summary>
        private async Task<(ScriptBlock Trigger, ScriptBlock Operation, ScriptBlock Constant)> AddTouchChangeValueAsync(IScriptService scripts)
        {
            var trigger = Factory.CreateScriptObject(ScriptBlockType.Trigger, "Touch");
            var operation = Factory.CreateScriptObject(ScriptBlockType.Operation, "ChangeValue");
            var constant = Factory.CreateScriptObject(ScriptBlockType.Value, "Constant");
            await scripts.AddAsync(trigger);
            await scripts.AddAsync(operation, new BlockAddOptions { SectionIndex = 0 });
            await scripts.AddAsync(constant, new BlockAddOptions { SectionIndex = 0 });
            return (trigger, operation, constant);
        }

        [Fact]
        public async Task AnOperationIsReportedUntilConnectedToItsTriggerAndASecondTriggerIsRefused()
        {
            var scripts = ScriptsOf(await AddScreenAsync(1));
            var (trigger, operation, constant) = await AddTouchChangeValueAsync(scripts);
            // While the operation has no connection, its errors include the not-connected warning
            // key.
            Assert.Contains(await ErrorsAsync(operation.UniqueId), e => e.Contains("BUILD_WARNING_MESSAGE_NOTCONNECTED"));

            // A second trigger in section 0 throws; added without a section index it is accepted,
            // but connecting one trigger to another returns false.
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                scripts.AddAsync(Factory.CreateScriptObject(ScriptBlockType.Trigger, "Touch"), new BlockAddOptions { SectionIndex = 0 }));
            var otherTrigger = Factory.CreateScriptObject(ScriptBlockType.Trigger, "Touch");
            await scripts.AddAsync(otherTrigger);
            Assert.False(await scripts.ConnectAsync(trigger, otherTrigger, new ConnectionData(0, 0, null, null)));

            // Connecting the trigger to the operation stores the operation's id in the trigger's
            // Actions. Passing "Value" as the third ConnectionData argument stores the constant's
            // id in the operation's Value, which clears the warning.
            Assert.True(await scripts.ConnectAsync(trigger, operation, new ConnectionData(0, 0, null, null)));
            Assert.True(await scripts.ConnectAsync(operation, constant, new ConnectionData(0, 0, "Value", null)));
            Assert.Equal(operation.UniqueId, trigger.GetValue("Actions"));
            Assert.Equal(constant.UniqueId, operation.GetValue("Value"));
            Assert.DoesNotContain(await ErrorsAsync(operation.UniqueId), e => e.Contains("BUILD_WARNING_MESSAGE_NOTCONNECTED"));
        }

        [Fact]
        public async Task AScriptIsSavedToItsScreenAndRestoredIntoAnotherScreenWithNewIds()
        {
            var screen = await AddScreenAsync(1);
            var scripts = ScriptsOf(screen);
            var (trigger, operation, constant) = await AddTouchChangeValueAsync(scripts);
            await scripts.ConnectAsync(trigger, operation, new ConnectionData(0, 0, null, null));
            await scripts.ConnectAsync(operation, constant, new ConnectionData(0, 0, "Value", null));

            await scripts.SaveAsync();
            // Scripts.dat is written under the project temp path, in Screens, in a folder named by
            // the screen's guid.
            Assert.True(File.Exists(Path.Combine(Fixture.Get<IAppEnvService>().ProjectTempPath, "Screens", screen.ToString(), "Scripts.dat")));

            var backup = NewPath("Scripts.bak");
            await scripts.BackupAsync(backup);
            var other = ScriptsOf(await AddScreenAsync(2));
            // With AssignNewIds, the restored blocks keep their subtypes but have ids unlike the
            // three originals. The trigger's Actions is rewritten to the new operation's id.
            await other.RestoreAsync(backup, new ScriptBlockRestoreOptions { AssignNewIds = true });

            var restored = (await other.GetSectionsAsync()).SelectMany(s => s).ToList();
            Assert.Equal(new[] { "Operation.ChangeValue", "Trigger.Touch", "Value.Constant" }, restored.Select(b => b.SubType).OrderBy(s => s));
            Assert.DoesNotContain(restored, b => b.UniqueId == trigger.UniqueId || b.UniqueId == operation.UniqueId || b.UniqueId == constant.UniqueId);
            var restoredTrigger = restored.Single(b => b.SubType == "Trigger.Touch");
            Assert.Equal(restored.Single(b => b.SubType == "Operation.ChangeValue").UniqueId, restoredTrigger.GetValue("Actions"));
        }

        /// <summary>
        /// The type checks read the validated property's block as the source and the one its argument names as the
        /// target: an INT variable set to a BOOL variable is warned, a BOOL variable set to an INT one is not.
        /// </summary>
        [Fact]
        public async Task ATypeMismatchIsRatedFromTheValidatedSourceToItsTarget()
        {
            var screen = await AddScreenAsync(1);
            var scripts = ScriptsOf(screen);
            // The trigger opens section 0, so the variable blocks can be added there.
            await scripts.AddAsync(Factory.CreateScriptObject(ScriptBlockType.Trigger, "Touch"));
            var blocks = new Dictionary<string, ScriptBlock>();
            foreach (var (name, dataType) in new[] { ("Speed", "INT"), ("MixerOn", "BOOL") })
            {
                var variable = Factory.CreatePropertyObject<Variable>(ObjectType.Variable, null, name);
                variable.DataType = dataType;
                await Service<IVariableService>().AddAsync(variable);
                blocks[name] = Factory.CreateScriptObject(ScriptBlockType.Value, "Variable");
                await scripts.AddAsync(blocks[name], new BlockAddOptions { SectionIndex = 0 });
                // Each variable block's Value is bound to the variable of the same name, with the
                // screen as its only parent id.
                await Service<IBindingService>().SetBindingAsync(new BindingValue(BindingType.Variable, name, BindingMode.OneWay, null)
                    .CreateBindingInfo(ObjectType.Block, blocks[name].SubType, blocks[name].UniqueId, blocks[name].GetDisplayName(), "Value", new[] { screen }, screen));
            }

            // One shared validation context serves both directions and is disposed when the method
            // ends.
            using var shared = Fixture.Get<IValidationContextFactory>().CreateShared(Store);
            foreach (var (source, target, warned) in new[] { ("Speed", "MixerOn", true), ("MixerOn", "Speed", false) })
            {
                // The validation functions read this collection: Value holds the validated
                // (source) block, and Target is the entry named by the argument "Target"; ScreenId
                // and SubType ChangeValue complete it.
                var values = new PropertyInfoCollection();
                values["Value"] = new PropertyInfo("Value", blocks[source], "ScriptBlock");
                values["Target"] = new PropertyInfo("Target", blocks[target], "ScriptBlock");
                values["ScreenId"] = new PropertyInfo("ScreenId", screen, "Guid");
                values["SubType"] = new PropertyInfo("SubType", "ChangeValue", "String");
                // A fresh FunctionParameter is built for each call over the same values.
                FunctionParameter Parameter() => new FunctionParameter(shared.Current, values, values["Value"], new object[] { "Target" });
                // Both functions must agree: a Warning-level ErrorInfo counts as warned, and any
                // other result, null included, as not.
                Assert.Equal(warned, await ScriptBlockFunctions.ValidateTypeMismatchAsync(Parameter()) is ErrorInfo { ErrorLevel: ErrorLevel.Warning });
                Assert.Equal(warned, await ScriptBlockFunctions.ValidateSourceTargetTypeMatch(Parameter()) is ErrorInfo { ErrorLevel: ErrorLevel.Warning });
            }
        }

        [Fact]
        public void ARefusedSectionLeavesTheBlockOfAnotherSectionInTheLookup()
        {
            var id = Guid.NewGuid();
            var kept = new ScriptBlock(ScriptBlockType.Operation, "ChangeValue") { UniqueId = id };
            var first = new ScriptSection { UniqueId = Guid.NewGuid() };
            first.Add(kept);
            var sections = new ScriptSectionCollection { first };

            // A second section whose block has the same id is refused.
            var clashing = new ScriptSection { UniqueId = Guid.NewGuid() };
            clashing.Add(new ScriptBlock(ScriptBlockType.Operation, "ChangeValue") { UniqueId = id });
            // The clash is on the block id, not the section id; the throw may be ArgumentException
            // or any subclass.
            Assert.ThrowsAny<ArgumentException>(() => sections.Add(clashing));

            Assert.Single(sections);
            // The collection still holds one section, and the lookup returns the first section's
            // block object itself, not the clashing one.
            Assert.Same(kept, sections.TryGetObject(id));
        }
    }
}
