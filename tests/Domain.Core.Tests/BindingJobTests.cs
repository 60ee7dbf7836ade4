/*
 * Tests the project's binding service, binding text parser, expression helper and converter
 * service, using the base class's Service, Create and Patch helpers. The private helpers add INT
 * variables and scan rates. They set a OneWay scan-rate binding on a variable's "ScanRate"
 * property and read that binding back by the variable's UniqueId, so the tests can check the
 * stored text or converter after each change. The parser tests need no project objects: they feed
 * binding text straight to the parser and the expression helper and check the sources, validity,
 * printed forms or constants they return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using Domain.Core.PropertySystem;
using Domain.Core.VariableManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Bindings of a project through its binding service (set, read, replace, follow a rename, remove), binding text
    /// parsed (or refused as an error) into script nodes that print as Lua or as expression text and read as a
    /// constant, and converters that bindings name.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class BindingJobTests : ProjectJobTestBase
    {
        public BindingJobTests(DomainFixture fixture) : base(fixture)
        {
        }

        private IBindingService Bindings => Service<IBindingService>();

        /// <summary>
        /// Adds a variable named name with data type INT through the variable service and returns
        /// it, so its UniqueId, FullName and ParentIds can address a binding.
        /// </summary>
        private async Task<Variable> AddVariableAsync(string name)
        {
            var variable = Create<Variable>(ObjectType.Variable, null, name);
            variable.DataType = "INT";
            await Service<IVariableService>().AddAsync(variable);
            return variable;
        }

        private async Task<ScanRate> AddScanRateAsync(string name)
        {
            var rate = Create<ScanRate>(ObjectType.ScanRate, null, name);
            await Service<IScanRateService>().AddAsync(rate);
            return rate;
        }

        /// <summary>
        /// The binding text is the scan rate's name. converterName, when given, names the converter
        /// the binding should carry; a name that matches no converter leaves ConverterId null, as
        /// the converter test asserts.
        /// </summary>
        private Task SetScanRateBindingAsync(Variable variable, string scanRate, string converterName = null) =>
            Bindings.SetBindingAsync(new BindingValue(BindingType.ScanRate, scanRate, BindingMode.OneWay, converterName)
                .CreateBindingInfo(ObjectType.Variable, null, variable.UniqueId, variable.FullName, "ScanRate", variable.ParentIds));

        /// <summary>
        /// Returns the variable's binding on its "ScanRate" property, or null once that binding is
        /// removed.
        /// </summary>
        private Task<Binding> ScanRateBindingAsync(Variable variable) => Bindings.GetBindingsByObjectIdAsync(variable.UniqueId, "ScanRate");

        [Fact]
        public async Task ABindingIsSetReplacedFollowsItsSourcesRenameAndIsRemoved()
        {
            await AddScanRateAsync("Slow");
            var quick = await AddScanRateAsync("Quick");
            var variable = await AddVariableAsync("Speed");

            await SetScanRateBindingAsync(variable, "Slow");
            var binding = await ScanRateBindingAsync(variable);
            Assert.Equal("Slow", binding.BindingText);

            // A full replace on the binding's id swaps the whole text "Slow" for "Quick".
            await Bindings.ReplaceBindingsAsync(new BindingReplaceInfo
            {
                BindingIds = new[] { binding.Id }, ReplaceText = "Quick", ReplaceOption = ReplaceOption.FullReplace, SearchedObjectType = BindingType.ScanRate
            });
            Assert.Equal("Quick", (await ScanRateBindingAsync(variable)).BindingText);

            // Renaming the bound scan rate from "Quick" to "Fast" rewrites the stored binding text
            // as well.
            await Service<IScanRateService>().ApplyPatchAsync(Patch<ScanRate>(quick.UniqueId).Replace(r => r.Name, "Fast"));
            Assert.Equal("Fast", (await ScanRateBindingAsync(variable)).BindingText);

            await Bindings.RemoveBindingAsync(variable.UniqueId, "ScanRate");
            Assert.Null(await ScanRateBindingAsync(variable));
        }

        [Fact]
        public void BindingTextIsParsedIntoSourcesOrAnErrorAndItsScriptNodesPrintAsLuaOrExpressionTextAndReadAsConstants()
        {
            // "Speed + 1" yields a single source, the variable Speed; the literal 1 adds none.
            var result = Fixture.Get<IBindingTextParser>().TryParseBindingText(BindingType.Expression, "Speed + 1", null);

            Assert.True(result.IsValid);
            var source = Assert.Single(result.BindingSources);
            Assert.Equal((ObjectType.Variable, "Speed"), (source.ObjectType, source.ObjectFullName));
            // Text ending in a dangling operator parses as invalid.
            Assert.False(Fixture.Get<IBindingTextParser>().TryParseBindingText(BindingType.Expression, "$Unknown +", null, true).IsValid);
            // The C-style operators && and ! print as Lua's and and not.
            Assert.Equal("A == 1 and not B", ExpressionHelper.GetScriptNodeByExpression("A == 1 && !B", out _).ToExpressionString());

            // Parses the expression, flattens its node tree and keeps only the nodes of type T.
            IEnumerable<T> Nodes<T>(string expression) => ExpressionHelper.GetScriptNodeByExpression(expression, out _).Flatten().OfType<T>();
            // A unary plus on a literal prints in Lua as the operand alone: +true becomes true.
            Assert.Equal("true", Nodes<UnaryPlusExpressionNode>("A == +true").Single().ToLuaString(0));
            Assert.Equal("\"abc\".Length", Nodes<SimpleMemberAccessExpressionNode>("\"abc\".Length == 3").First().ToExpressionString());
            // A hex literal reads back as a long constant: 0x1F is 1×16 + 15 = 31.
            Assert.Equal(31L, Nodes<NumericLiteralExpressionNode>("A == 0x1F").Single().GetArrayIndirectSourceDictionary()["ConstantValue"]);
        }

        [Fact]
        public void ALocalVariableBindingTextWithoutTheLocalKeywordNamesTheWholeLocalVariable()
        {
            foreach (var text in new[] { "Cnt", "Counter.Value", "$Local.Cnt" })
            {
                var result = Fixture.Get<IBindingTextParser>().TryParseBindingText(BindingType.LocalVariable, text, Guid.NewGuid());

                Assert.True(result.IsValid, text);
                var source = Assert.Single(result.BindingSources);
                // A member path names its whole local variable, so "Counter.Value" gives
                // "Counter"; both "Cnt" and "$Local.Cnt" give "Cnt".
                Assert.Equal((ObjectType.LocalVariable, text == "Counter.Value" ? "Counter" : "Cnt"), (source.ObjectType, source.ObjectFullName));
            }
        }

        [Fact]
        public async Task ConvertersOfEachKindAreAddedAndABindingsConverterIsReplacedByOneAndFollowsItsRename()
        {
            var converters = Service<IConverterService>();
            var scale = Create<Converter>(ObjectType.Converter, "Scale", "Percent");
            var range = Create<Converter>(ObjectType.Converter, "Range", "Levels");
            ((IListProperty)range.GetProperty("Range")).Add(1);
            await converters.AddRangeAsync(new[] { scale, Create<Converter>(ObjectType.Converter, "Expression", "Double"), range });
            // Read back after the add, the Range list counts 2 items.
            Assert.Equal(2, (await converters.GetByIdAsync<Converter>(range.UniqueId)).GetListItemCount("Range"));

            await AddScanRateAsync("Slow");
            var variable = await AddVariableAsync("Speed");
            await SetScanRateBindingAsync(variable, "Slow", "Unknown");
            var binding = await ScanRateBindingAsync(variable);
            Assert.Null(binding.ConverterId);

            // Replacing by the converter name "Percent" resolves it to the scale converter's id
            // and records both the id and the name.
            await Bindings.ReplaceBindingsAsync(new BindingConverterReplaceInfo { BindingIds = new[] { binding.Id }, ReplaceText = "Percent" });
            binding = await ScanRateBindingAsync(variable);
            Assert.Equal((scale.UniqueId, "Percent"), (binding.ConverterId, binding.ConverterName));

            // Renaming the converter to "Ratio" updates the ConverterName stored on the binding.
            await converters.ApplyPatchAsync(Patch<Converter>(scale.UniqueId).Replace(c => c.Name, "Ratio"));
            Assert.Equal("Ratio", (await ScanRateBindingAsync(variable)).ConverterName);
        }
    }
}
