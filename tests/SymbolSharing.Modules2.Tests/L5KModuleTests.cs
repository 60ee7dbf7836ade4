/*
 * Tests the L5KFormat module through ModuleLink on a text controller file. Reading builds the
 * controller name, its structure types and its tags. Publishing writes local symbols or types to
 * an .l5k file that a second link reads back. Open writes an empty predefined types file for
 * version 32 and makes the temp folder the module folder before each link, since the parameters
 * name that file. An unclosed section is refused as a syntax error.
 */
using System.IO;
using System.Linq;
using JaldeMex.SymbolSharing;
using Xunit;
using L5KModule = JaldeMex.SymbolSharing.L5KFormat.Module;

namespace SymbolSharing.Modules2.Tests
{
    public class L5KModuleTests : TestFolder
    {
        /// <summary>
        /// The controller is named Line1 while the test file is line.l5k, so the asserted link name
        /// comes from the CONTROLLER line, not the file name.
        /// </summary>
        internal const string Content =
            "(*********************************************\r\n" +
            "Import-Export\r\n" +
            "Version   := RSLogix 5000 v32.00\r\n" +
            "Owner     := Plant\r\n" +
            "**********************************************)\r\n" +
            "IE_VER := 2.21;\r\n" +
            "\r\n" +
            "CONTROLLER Line1 (ProcessorType := \"1756-L71\",\r\n" +
            "                  Major := 32)\r\n" +
            "\tDATATYPE Motor (FamilyType := NoFamily)\r\n" +
            "\t\tINT Speed;\r\n" +
            "\t\tDINT Count;\r\n" +
            "\tEND_DATATYPE\r\n" +
            "\r\n" +
            "\tTAG\r\n" +
            "\t\tStart : BOOL (ExternalAccess := Read/Write) := 0;\r\n" +
            "\t\tPump : Motor (ExternalAccess := Read Only) := [0,0];\r\n" +
            "\tEND_TAG\r\n" +
            "\r\n" +
            "END_CONTROLLER\r\n";

        // The predefined data types file the module description names for version 32, here with no type in it.
        internal const string Parameters = "<Parameters><IncludesDefinition ForVersion=\"32\" File=\"L5KPredefined32.xml\" /></Parameters>";

        private ModuleLink Open(string Path, bool InternalSource = false)
        {
            // The file is written on every Open, so a test that opens two links finds it both
            // times.
            File.WriteAllText(PathOf("L5KPredefined32.xml"), "<RSLogixDataTypes><ArrayDataTypes /><StructureDataTypes /></RSLogixDataTypes>");
            SymbolsSharingManager._AllowResetOfModuleFolder = true;
            SymbolsSharingManager.ModuleFolder = Folder;
            // InternalSource is passed on to ModuleLink, and the publishing tests set it for the
            // link they fill by hand.
            return new ModuleLink(new L5KModule(), Path, Parameters, InternalSource: InternalSource);
        }

        [Fact]
        public void ReadsTheControllerTypesAndTags()
        {
            File.WriteAllText(PathOf("line.l5k"), Content);
            using (var read = Open(PathOf("line.l5k")))
            {
                var module = (L5KModule)read.Module;
                Assert.Equal(SubscribeResult.Success, read.Read(module.ReadContent));

                Assert.Empty(read.Errors);
                Assert.Equal("Line1", read.Link.Name);
                var motor = Assert.IsType<StructureDataType>(read.Link.DataTypes.GetByName("Motor"));
                Assert.Equal(new[] { ("Speed", DataTypeKind.SInt16), ("Count", DataTypeKind.SInt32) },
                    motor.Fields.Cast<Field>().Select(f => (f.Name, f.DataTypeKind)));
                var start = (Symbol)read.Link.Symbols.GetByName("Start");
                Assert.Equal(DataTypeKind.Bit, start.DataTypeKind);
                Assert.Equal(AccessMode.ReadWrite, start.Access);
                var pump = (Symbol)read.Link.Symbols.GetByName("Pump");
                // The tag's type name Motor resolves to the structure read from the DATATYPE
                // block, and ExternalAccess Read Only becomes ReadOnly.
                Assert.Same(motor, pump.AttachedType);
                Assert.Equal(AccessMode.ReadOnly, pump.Access);
            }
        }
        [Fact]
        public void PublishesTheLocalTagsAsAControllerFileItReadsBack()
        {
            using (var source = Open(PathOf("out.l5k"), InternalSource: true))
            {
                source.Link.Manufacturer = "Plant";
                // Each Symbol constructor attaches the new symbol to the link passed in, and the
                // publish then finds it there.
                new Symbol(source.Link, null, DataTypeKind.Bit, "Start") { Origin = OriginType.Local, Access = AccessMode.ReadWrite };
                new Symbol(source.Link, null, DataTypeKind.SInt16, "Speed") { Origin = OriginType.Local, Access = AccessMode.ReadOnly };
                // Only what the program made itself (local origin) is published.
                new Symbol(source.Link, null, DataTypeKind.SInt32, "Imported") { Origin = OriginType.Manufacturer };

                var module = (L5KModule)source.Module;
                // A fresh publisher connection writes to the same out.l5k the source link was
                // opened on.
                Assert.Equal(PublishResult.Success, module.PublishContent(source.Format, source.PublisherConnection(PathOf("out.l5k"))));
            }

            using (var again = Open(PathOf("out.l5k")))
            {
                Assert.Equal(SubscribeResult.Success, again.Read(((L5KModule)again.Module).ReadContent));
                // Read back, the two local symbols keep their order, types and access, and
                // Imported is absent.
                Assert.Equal(new[] { ("Start", DataTypeKind.Bit, AccessMode.ReadWrite), ("Speed", DataTypeKind.SInt16, AccessMode.ReadOnly) },
                    again.Link.Symbols.Cast<Symbol>().Select(s => (s.Name, s.DataTypeKind, s.Access)));
            }
        }

        [Fact]
        public void PublishesALocalStructureOfBasicFields()
        {
            using (var source = Open(PathOf("out.l5k"), InternalSource: true))
            {
                source.Link.Manufacturer = "Plant";
                var motor = new StructureDataType(source.Link, null, null, "Motor") { Origin = OriginType.Local };
                // Each Field constructor adds the field to motor.Fields, given a basic kind.
                new Field(motor.Fields, null, "Speed") { DataTypeKind = DataTypeKind.SInt16 };
                new Field(motor.Fields, null, "Count") { DataTypeKind = DataTypeKind.SInt32 };

                var module = (L5KModule)source.Module;
                Assert.Equal(PublishResult.Success, module.PublishContent(source.Format, source.PublisherConnection(PathOf("out.l5k"))));
            }

            using (var again = Open(PathOf("out.l5k")))
            {
                Assert.Equal(SubscribeResult.Success, again.Read(((L5KModule)again.Module).ReadContent));
                var motor = Assert.IsType<StructureDataType>(again.Link.DataTypes.GetByName("Motor"));
                // Reading the file back rebuilds the type with the same field names, order and
                // kinds.
                Assert.Equal(new[] { ("Speed", DataTypeKind.SInt16), ("Count", DataTypeKind.SInt32) },
                    motor.Fields.Cast<Field>().Select(f => (f.Name, f.DataTypeKind)));
            }
        }

        [Fact]
        public void RefusesAFileWhoseSectionsAreNotClosed()
        {
            // Only END_TAG is removed, so the TAG section is still open when END_CONTROLLER comes.
            File.WriteAllText(PathOf("line.l5k"), Content.Replace("\tEND_TAG\r\n", ""));
            using (var read = Open(PathOf("line.l5k")))
            {
                // The read returns SyntaxError and records InvalidData in the link's DataErrors.
                // No symbols are kept, not even the tags listed before the break.
                Assert.Equal(SubscribeResult.SyntaxError, read.Read(((L5KModule)read.Module).ReadContent));

                Assert.Contains(read.Link.DataErrors, e => e.ErrorCode == DataExchangeErrorCode.InvalidData);
                Assert.Empty(read.Link.Symbols.Cast<SymbolsListItem>());
            }
        }
    }
}
