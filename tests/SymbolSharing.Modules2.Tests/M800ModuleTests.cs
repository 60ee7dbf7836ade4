using System.IO;
using System.Linq;
using JaldeMex.SymbolSharing;
using Xunit;
using M800Module = JaldeMex.SymbolSharing.M800Format.Module;

namespace SymbolSharing.Modules2.Tests
{
    public class M800ModuleTests : TestFolder
    {
        // A variables export: the version line, the column names, then one row per variable, member and element.
        internal const string Content =
            "Version=1.0\r\n" +
            "Name,DataType,Description,StringSize\r\n" +
            "Start,BOOL,,\r\n" +
            "Count,INT,,\r\n" +
            "Pump,MOTOR,,\r\n" +
            "Pump.Speed,INT,,\r\n" +
            "Pump.Total,DINT,,\r\n" +
            "Levels,INT,,\r\n" +
            "Levels[0],INT,,\r\n" +
            "Levels[1],INT,,\r\n" +
            "Levels[2],INT,,\r\n" +
            "Stop,BOOL,,\r\n";

        [Fact]
        public void ReadsVariablesWithTheirStructureAndArrayTypes()
        {
            File.WriteAllText(PathOf("plc.csv"), Content);
            using (var read = new ModuleLink(new M800Module(), PathOf("plc.csv")))
            {
                Assert.Equal(SubscribeResult.Success, read.Read(((M800Module)read.Module).ReadContent));

                Assert.Empty(read.Errors);
                // Member rows (Pump.Speed) and element rows (Levels[0]) do not become symbols of
                // their own; only the top-level names remain, in file order.
                Assert.Equal(new[] { "Start", "Count", "Pump", "Levels", "Stop" }, read.Link.Symbols.Cast<Symbol>().Select(s => s.Name));
                Assert.Equal(DataTypeKind.SInt16, ((Symbol)read.Link.Symbols.GetByName("Count")).DataTypeKind);
                var pump = (Symbol)read.Link.Symbols.GetByName("Pump");
                var motor = Assert.IsType<StructureDataType>(pump.AttachedType);
                Assert.Equal(new[] { ("Speed", DataTypeKind.SInt16), ("Total", DataTypeKind.SInt32) },
                    motor.Fields.Cast<Field>().Select(f => (f.Name, f.DataTypeKind)));
                // Sub-symbols are addressed by the full dotted name as it stands in the file.
                Assert.Equal(new[] { "Pump.Speed", "Pump.Total" }, pump.SubSymbols.Cast<SubSymbol>().Select(s => s.Address.UnlocatedAddress.Name));
                var levels = Assert.IsType<ArrayDataType>(((Symbol)read.Link.Symbols.GetByName("Levels")).AttachedType);
                var dimension = levels.Dimensions.Cast<ArrayDimension>().Single();
                // Rows Levels[0] to Levels[2] give a start index of 0 and a size of 3.
                Assert.Equal((DataTypeKind.SInt16, 0, 3), (levels.DataTypeKind, dimension.StartIndex, dimension.Size));
            }
        }

        [Fact]
        public void PublishesTheProgramsTagsAsAControllerFile()
        {
            // Although the module reads CSV, it publishes controller text, so the output is named
            // out.l5k.
            using (var source = new ModuleLink(new M800Module(), PathOf("out.l5k"), InternalSource: true))
            {
                source.Link.Manufacturer = "Plant";
                new Symbol(source.Link, null, DataTypeKind.Bit, "Start") { Access = AccessMode.ReadWrite };
                new Symbol(source.Link, null, DataTypeKind.SInt16, "Speed") { Access = AccessMode.ReadOnly };

                var module = (M800Module)source.Module;
                Assert.Equal(PublishResult.Success, module.PublishContent(source.Format, source.PublisherConnection(PathOf("out.l5k"))));
            }

            string[] lines = File.ReadAllLines(PathOf("out.l5k"));
            Assert.Contains("Version   := RSLogix 5000 v32.00", lines);
            Assert.Contains("Owner     := Plant", lines);
            // Each tag is written on a tab-indented line with no initial value, and END_TAG
            // follows the last tag directly.
            int tags = System.Array.IndexOf(lines, "TAG");
            Assert.Equal(new[] { "\tStart : BOOL (ExternalAccess := Read/Write);", "\tSpeed : INT (ExternalAccess := Read Only);", "END_TAG" },
                lines.Skip(tags + 1).Take(3));
        }

        [Fact]
        public void ReportsAFileWithoutItsVersionLine()
        {
            // Everything before "Name," is cut, so the file starts at the column names and has no
            // version line.
            File.WriteAllText(PathOf("plc.csv"), Content.Substring(Content.IndexOf("Name,")));
            using (var read = new ModuleLink(new M800Module(), PathOf("plc.csv")))
            {
                Assert.NotEqual(SubscribeResult.Success, read.Read(((M800Module)read.Module).ReadContent));

                Assert.Contains((ErrorCodes.InvalidFile, "Could not correctly load the file"), read.Errors);
                Assert.Empty(read.Link.Symbols.Cast<SymbolsListItem>());
            }
        }
    }
}
