using System.IO;
using System.Linq;
using JaldeMex.SymbolSharing;
using Xunit;
using OmronModule = JaldeMex.SymbolSharing.OmronClipboard.Module;

namespace SymbolSharing.Modules2.Tests
{
    public class OmronClipboardModuleTests : TestFolder
    {
        // The clipboard columns (tab separated, no header) and type names the module description gives.
        private const string Parameters =
            "<Parameters>" +
            "<Separators Field=\"#TAB\" /><Header Use=\"false\" /><ChangeResolution Mode=\"SymbolNameDriven\" />" +
            "<TypeMapping StringLengthInType=\"true\">" +
            "<Type Name=\"BOOL\" In=\"Bit\" /><Type Name=\"INT\" In=\"SInt16\" /><Type Name=\"String\" In=\"String\" DefaultValue=\"80\" />" +
            "</TypeMapping>" +
            "<RowDefinition>" +
            "<Cell Order=\"1\" HeaderText=\"Name\" Type=\"Name\" />" +
            "<Cell Order=\"2\" HeaderText=\"Data Type\" Type=\"GlobalType\" />" +
            "<Cell Order=\"3\" HeaderText=\"Access\" Type=\"AccessMode\" />" +
            "</RowDefinition>" +
            "</Parameters>";

        [Fact]
        public void ReadsVariablesAndMakesStructuresOfTheDottedNames()
        {
            // Mixers has the same fields and bounds as Fans, so both should share one array type.
            // Pump is a plain structure of the same fields.
            File.WriteAllText(PathOf("clip.txt"),
                "Fans[1].Speed\tINT\tRW\r\nFans[1].Running\tBOOL\tRW\r\nFans[2].Speed\tINT\tRW\r\nFans[2].Running\tBOOL\tRW\r\n" +
                "Mixers[1].Speed\tINT\tRW\r\nMixers[1].Running\tBOOL\tRW\r\nMixers[2].Speed\tINT\tRW\r\nMixers[2].Running\tBOOL\tRW\r\n" +
                "Pump.Speed\tINT\tRW\r\nPump.Running\tBOOL\tRW\r\nStart\tBOOL\tRW\r\nLabel\tSTRING(20)\tR\r\n");
            using (var read = new ModuleLink(new OmronModule(), PathOf("clip.txt"), Parameters))
            {
                Assert.Equal(SubscribeResult.OK, read.Read(((OmronModule)read.Module).ReadContent));

                Assert.Empty(read.Errors);
                var start = (Symbol)read.Link.Symbols.GetByName("Start");
                Assert.Equal((DataTypeKind.Bit, AccessMode.ReadWrite), (start.DataTypeKind, start.Access));
                var label = (Symbol)read.Link.Symbols.GetByName("Label");
                // The length 20 is taken from the type text, since StringLengthInType is true. "R"
                // is read as Read and "RW" as ReadWrite.
                Assert.Equal((DataTypeKind.String, 20, AccessMode.Read), (label.DataTypeKind, label.StringLength, label.Access));
                var pump = (Symbol)read.Link.Symbols.GetByName("Pump");
                var type = Assert.IsType<StructureDataType>(pump.AttachedType);
                Assert.Equal(new[] { ("Speed", DataTypeKind.SInt16), ("Running", DataTypeKind.Bit) },
                    type.Fields.Cast<Field>().Select(f => (f.Name, f.DataTypeKind)));
                Assert.Equal("Pump", pump.Address.UnlocatedAddress.Name);
                // An array of structures of the same fields: one structure and one array type (1..2) for both.
                var fans = Assert.IsType<ArrayDataType>(((Symbol)read.Link.Symbols.GetByName("Fans")).AttachedType);
                // The array's element type is the very structure attached to Pump.
                Assert.Same(type, fans.AttachedType);
                // Indexes [1] and [2] give a start index of 1 and a size of 2.
                Assert.Equal((1, 2), (fans.Dimensions.Cast<ArrayDimension>().Single().StartIndex, fans.Dimensions.Cast<ArrayDimension>().Single().Size));
                Assert.Same(fans, ((Symbol)read.Link.Symbols.GetByName("Mixers")).AttachedType);
            }
        }

        [Fact]
        public void ReadsAnArrayOfStructuresOnTheLastLines()
        {
            // Here the array rows end the input, so the last group must be completed when the file
            // ends, not only when a later row starts.
            File.WriteAllText(PathOf("clip.txt"),
                "Start\tBOOL\tRW\r\nFans[1].Speed\tINT\tRW\r\nFans[1].Running\tBOOL\tRW\r\nFans[2].Speed\tINT\tRW\r\nFans[2].Running\tBOOL\tRW\r\n");
            using (var read = new ModuleLink(new OmronModule(), PathOf("clip.txt"), Parameters))
            {
                Assert.Equal(SubscribeResult.OK, read.Read(((OmronModule)read.Module).ReadContent));

                Assert.Empty(read.Errors);
                var fans = Assert.IsType<ArrayDataType>(((Symbol)read.Link.Symbols.GetByName("Fans")).AttachedType);
                Assert.Equal((1, 2), (fans.Dimensions.Cast<ArrayDimension>().Single().StartIndex, fans.Dimensions.Cast<ArrayDimension>().Single().Size));
            }
        }

        [Fact]
        public void ReportsAnAccessItDoesNotKnow()
        {
            // "X" is not a known access. The read must not succeed, and the fault is reported both
            // in the errors and in the link's data errors.
            File.WriteAllText(PathOf("clip.txt"), "Start\tBOOL\tRW\r\nStop\tBOOL\tX\r\n");
            using (var read = new ModuleLink(new OmronModule(), PathOf("clip.txt"), Parameters))
            {
                Assert.NotEqual(SubscribeResult.OK, read.Read(((OmronModule)read.Module).ReadContent));

                Assert.Contains((ErrorCodes.eErrorCodeDataMappingIssue, "Bad value for Symbol Access"), read.Errors);
                Assert.Contains(read.Link.DataErrors, e => e.ErrorCode == DataExchangeErrorCode.E_OmronError_InvalidItemContent);
            }
        }
    }
}
