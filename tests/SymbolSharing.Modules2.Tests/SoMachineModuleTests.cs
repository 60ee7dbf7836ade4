/*
 * Tests the SoMachine module reading a CODESYS symbol configuration XML into groups, symbols and
 * data types, and updating a link from a changed file. Content is a shared sample with simple,
 * string, structure and array types and four variables under Application.GVL. Each test writes it,
 * or a copy edited with Replace, into the test folder. It then wraps the module in a ModuleLink
 * with the version range from Parameters and runs ReadContent in the link's read bracket. The
 * update test then feeds a second file to the same link, and the last test checks how a truncated
 * file is reported.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using JaldeMex.SymbolSharing;
using Xunit;
using SoMachineModule = JaldeMex.SymbolSharing.SoMachineFormat.Module;

namespace SymbolSharing.Modules2.Tests
{
    public class SoMachineModuleTests : TestFolder
    {
        // The CODESYS versions the module description accepts.
        internal const string Parameters = "<Parameters><Compatibility MinVersion=\"30300\" MaxVersion=\"40000\" /></Parameters>";

        /// <summary>
        /// The header gives the project version that the compatibility range is checked against,
        /// and the device name that becomes the link name. Application is the single root node, so
        /// it begins every unlocated address.
        /// </summary>
        internal const string Content =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
            "<Symbolconfiguration xmlns=\"http://www.3s-software.com/schemas/Symbolconfiguration.xsd\">\r\n" +
            "  <Header>\r\n" +
            "    <Version>3.5.16.0</Version>\r\n" +
            "    <ProjectInfo name=\"Line\" devicename=\"Controller\" appname=\"Application\" />\r\n" +
            "  </Header>\r\n" +
            "  <TypeList>\r\n" +
            "    <TypeSimple name=\"T_BOOL\" size=\"1\" typeclass=\"Bool\" iecname=\"BOOL\" />\r\n" +
            "    <TypeSimple name=\"T_INT\" size=\"2\" typeclass=\"Int\" iecname=\"INT\" />\r\n" +
            "    <TypeSimple name=\"T_STRING_20_\" size=\"21\" typeclass=\"String\" iecname=\"STRING(20)\" />\r\n" +
            "    <TypeUserDef name=\"T_MOTOR\" size=\"4\" nativesize=\"4\" typeclass=\"Userdef\" pouclass=\"STRUCTURE\" iecname=\"MOTOR\">\r\n" +
            "      <UserDefElement iecname=\"Speed\" type=\"T_INT\" byteoffset=\"0\" vartype=\"VAR\" />\r\n" +
            "      <UserDefElement iecname=\"Running\" type=\"T_BOOL\" byteoffset=\"2\" vartype=\"VAR\" />\r\n" +
            "    </TypeUserDef>\r\n" +
            "    <TypeArray name=\"T_ARRAY__0__2__OF_INT\" size=\"6\" nativesize=\"6\" typeclass=\"Array\" iecname=\"ARRAY [0..2] OF INT\" basetype=\"T_INT\">\r\n" +
            "      <ArrayDim minrange=\"0\" maxrange=\"2\" />\r\n" +
            "    </TypeArray>\r\n" +
            "  </TypeList>\r\n" +
            "  <NodeList>\r\n" +
            "    <Node name=\"Application\">\r\n" +
            "      <Node name=\"GVL\">\r\n" +
            "        <Node name=\"Start\" type=\"T_BOOL\" access=\"ReadWrite\"><Comment>Start button</Comment></Node>\r\n" +
            "        <Node name=\"Label\" type=\"T_STRING_20_\" access=\"Read\" />\r\n" +
            "        <Node name=\"Pump\" type=\"T_MOTOR\" access=\"ReadWrite\" />\r\n" +
            "        <Node name=\"Levels\" type=\"T_ARRAY__0__2__OF_INT\" access=\"ReadWrite\" directaddress=\"%MW10\" />\r\n" +
            "      </Node>\r\n" +
            "    </Node>\r\n" +
            "  </NodeList>\r\n" +
            "</Symbolconfiguration>\r\n";

        [Fact]
        public void ReadsTheSymbolConfigurationIntoGroupsSymbolsAndTypes()
        {
            File.WriteAllText(PathOf("symbols.xml"), Content);
            using (var read = new ModuleLink(new SoMachineModule(), PathOf("symbols.xml"), Parameters))
            {
                Assert.Equal(SubscribeResult.Success, read.Read(((SoMachineModule)read.Module).ReadContent));

                Assert.Empty(read.Errors);
                // The link is named after ProjectInfo's device name, not the project or
                // application name.
                Assert.Equal("Controller", read.Link.Name);
                // The one root (the application) names the addresses; its lists are groups.
                SymbolsGroup gvl = read.Link.Symbols.GetSymbolsGroupByID("GVL");
                Assert.Equal("GVL", gvl.Name);
                var start = (Symbol)gvl.Symbols.GetByName("Start");
                // The unlocated address is the dotted path of node names from the root down to the
                // variable.
                Assert.Equal((DataTypeKind.Bit, AccessMode.ReadWrite, "Application.GVL.Start", "Start button"),
                    (start.DataTypeKind, start.Access, start.Address.UnlocatedAddress.Name, start.Comment.ToString()));
                var label = (Symbol)gvl.Symbols.GetByName("Label");
                // STRING(20) has size 21 in the file, but the symbol keeps 20 as its length;
                // access Read becomes ReadOnly and ReadWrite stays ReadWrite.
                Assert.Equal((DataTypeKind.String, 20, AccessMode.ReadOnly), (label.DataTypeKind, label.StringLength, label.Access));
                var motor = Assert.IsType<StructureDataType>(((Symbol)gvl.Symbols.GetByName("Pump")).AttachedType);
                // The fields keep the order of the UserDefElement entries, Speed before Running.
                Assert.Equal(new[] { ("Speed", DataTypeKind.SInt16), ("Running", DataTypeKind.Bit) },
                    motor.Fields.Cast<Field>().Select(f => (f.Name, f.DataTypeKind)));
                var levels = (Symbol)gvl.Symbols.GetByName("Levels");
                var array = Assert.IsType<ArrayDataType>(levels.AttachedType);
                var dimension = array.Dimensions.Cast<ArrayDimension>().Single();
                // ARRAY [0..2] gives start 0 and size 3, the count of indices from minrange to
                // maxrange inclusive, with INT as the element kind.
                Assert.Equal((DataTypeKind.SInt16, 0, 3), (array.DataTypeKind, dimension.StartIndex, dimension.Size));
                // A symbol with a direct address keeps the named address the module sets beside it.
                Assert.Equal((LocatingType.Both, "%MW10", "Application.GVL.Levels"),
                    (levels.Address.LocatedType, levels.Address.NetworkAddress, levels.Address.UnlocatedAddress.Name));
            }
        }

        [Fact]
        public void ReadsAProjectWhenTheCompatibilityNodeGivesNoMinimum()
        {
            // Without its MinVersion the module falls back to a minimum that a 3.5.16 project is above.
            File.WriteAllText(PathOf("symbols.xml"), Content);
            // Only MaxVersion is given, so the lower bound comes from the module.
            using (var read = new ModuleLink(new SoMachineModule(), PathOf("symbols.xml"), "<Parameters><Compatibility MaxVersion=\"40000\" /></Parameters>"))
            {
                Assert.Equal(SubscribeResult.Success, read.Read(((SoMachineModule)read.Module).ReadContent));

                Assert.Empty(read.Errors);
            }
        }

        [Fact]
        public void ReadsAWideStringAndAFunctionBlockOfMoreThan32KB()
        {
            // The edits insert a WSTRING(80) type and a 40000-byte function block before T_MOTOR,
            // and variables of both types before Pump. The rest of Content stays as in the first
            // test.
            File.WriteAllText(PathOf("symbols.xml"), Content
                .Replace("    <TypeUserDef name=\"T_MOTOR\"",
                    "    <TypeSimple name=\"T_WSTRING_80_\" size=\"162\" typeclass=\"WString\" iecname=\"WSTRING(80)\" />\r\n" +
                    "    <TypeUserDef name=\"T_LOGGER\" size=\"40000\" nativesize=\"40000\" typeclass=\"Userdef\" pouclass=\"FUNCTION_BLOCK\" iecname=\"LOGGER\">\r\n" +
                    "      <UserDefElement iecname=\"Count\" type=\"T_INT\" byteoffset=\"0\" vartype=\"VAR_INPUT\" />\r\n" +
                    "    </TypeUserDef>\r\n" +
                    "    <TypeUserDef name=\"T_MOTOR\"")
                .Replace("        <Node name=\"Pump\"",
                    "        <Node name=\"Text\" type=\"T_WSTRING_80_\" access=\"ReadWrite\" />\r\n" +
                    "        <Node name=\"Log\" type=\"T_LOGGER\" access=\"ReadWrite\" />\r\n" +
                    "        <Node name=\"Pump\""));
            using (var read = new ModuleLink(new SoMachineModule(), PathOf("symbols.xml"), Parameters))
            {
                Assert.Equal(SubscribeResult.Success, read.Read(((SoMachineModule)read.Module).ReadContent));

                SymbolsGroup gvl = read.Link.Symbols.GetSymbolsGroupByID("GVL");
                var text = (Symbol)gvl.Symbols.GetByName("Text");
                // WSTRING(80) has size 162 in the file, but the symbol keeps 80 as its length and
                // a Unicode string kind.
                Assert.Equal((DataTypeKind.UnicodeString, 80), (text.DataTypeKind, text.StringLength));
                // The function block class maps to a function block type, not a structure.
                var logger = Assert.IsType<FunctionBlockDataType>(((Symbol)gvl.Symbols.GetByName("Log")).AttachedType);
                // 40000 is above 32768, so this checks that a size over 32 KB is kept whole.
                Assert.Equal(40000, logger.ExternDataSize);
            }
        }

        [Fact]
        public void ReadsACommentWithAnAmpersand()
        {
            // The file holds the escaped entity, and the comment must come back with one literal
            // ampersand.
            File.WriteAllText(PathOf("symbols.xml"), Content.Replace("Start button", "Start &amp; stop"));
            using (var read = new ModuleLink(new SoMachineModule(), PathOf("symbols.xml"), Parameters))
            {
                Assert.Equal(SubscribeResult.Success, read.Read(((SoMachineModule)read.Module).ReadContent));

                var start = (Symbol)read.Link.Symbols.GetSymbolsGroupByID("GVL").Symbols.GetByName("Start");
                Assert.Equal("Start & stop", start.Comment.ToString());
            }
        }

        [Fact]
        public void UpdatesAStructureThatBecameAnAliasIntoANamedBasicTypeAndAddsANewVariable()
        {
            File.WriteAllText(PathOf("symbols.xml"), Content);
            // The update keeps the comments in the language of the program's UI culture (the invariant culture has none).
            CultureInfo culture = CultureInfo.CurrentUICulture;
            // Set before the first read so that read and the update both use the same named
            // culture.
            CultureInfo.CurrentUICulture = new CultureInfo("en-GB");
            try
            {
                using (var read = new ModuleLink(new SoMachineModule(), PathOf("symbols.xml"), Parameters))
                {
                    Assert.Equal(SubscribeResult.Success, read.Read(((SoMachineModule)read.Module).ReadContent));

                    // start and end bracket the whole T_MOTOR TypeUserDef block, which ends where
                    // the TypeArray begins. Removing that block and inserting a TypeSimple at
                    // start turns MOTOR into an alias of INT in the second file.
                    int start = Content.IndexOf("    <TypeUserDef"), end = Content.IndexOf("    <TypeArray");
                    File.WriteAllText(PathOf("cached.xml"), Content.Remove(start, end - start).Insert(start,
                        "    <TypeSimple name=\"T_MOTOR\" size=\"2\" typeclass=\"Int\" iecname=\"MOTOR\" aliasedtype=\"T_INT\" aliasediecname=\"INT\" />\r\n")
                        .Replace("        <Node name=\"Pump\"", "        <Node name=\"Stop\" type=\"T_BOOL\" access=\"ReadWrite\" />\r\n        <Node name=\"Pump\""));
                    // The update runs on the link the first read filled, so the assertions below
                    // see the changes made to that link.
                    read.Link.DoUpdate(PathOf("cached.xml"));

                    Assert.Empty(read.Errors);
                    var pump = (Symbol)read.Link.Symbols.GetSymbolsGroupByID("GVL").Symbols.GetByName("Pump");
                    // The former structure is now a named basic type whose overridden kind is the
                    // INT it aliases.
                    Assert.Equal(DataTypeKind.SInt16, Assert.IsType<NamedBasicDataType>(pump.AttachedType).OverridenType);
                    // A variable new in the file is added with its address under its list.
                    var stop = (Symbol)read.Link.Symbols.GetSymbolsGroupByID("GVL").Symbols.GetByName("Stop");
                    Assert.Equal("Application.GVL.Stop", stop.Address.UnlocatedAddress.Name);
                }
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave the changed culture in
                // place for later tests.
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void ReportsAFileThatIsNotXml()
        {
            // The first 200 characters stop partway through the document, so the XML cannot be
            // loaded.
            File.WriteAllText(PathOf("symbols.xml"), Content.Substring(0, 200));
            using (var read = new ModuleLink(new SoMachineModule(), PathOf("symbols.xml"), Parameters))
            {
                // Only failure is required here, not any particular result code.
                Assert.NotEqual(SubscribeResult.Success, read.Read(((SoMachineModule)read.Module).ReadContent));

                Assert.Contains((ErrorCodes.BadFormatSourceFile, "Could not correctly load the file"), read.Errors);
                // A failed load leaves the link with no symbol or group at all.
                Assert.Empty(read.Link.Symbols.Cast<SymbolsListItem>());
            }
        }
    }
}
