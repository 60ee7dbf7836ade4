using System.IO;
using System.Linq;
using System.Xml;
using JaldeMex.SymbolSharing;
using JaldeMex.SymbolSharing.DataExtension;
using Xunit;
using SusModule = JaldeMex.SymbolSharing.SUS.Module;

namespace SymbolSharing.Modules2.Tests
{
    public class SusModuleTests : TestFolder
    {
        private const string Content =
            "<JaldeMexUnifiedSymbol ContentVersion=\"2.1\">" +
            "<SymbolContainer ID=\"Line1\" Name=\"Line1\">" +
            "<DataTypes>" +
            "<DataType ID=\"T_Motor\" Name=\"Motor\" DataTypeKind=\"Structure\"><StructureDatatype>" +
            "<Field ID=\"F_Speed\" Name=\"Speed\" DataTypeKind=\"SInt16\" />" +
            "<Field ID=\"F_Running\" Name=\"Running\" DataTypeKind=\"Bit\" />" +
            "</StructureDatatype></DataType>" +
            "</DataTypes>" +
            "<Symbols>" +
            "<Symbol ID=\"S_Start\" Name=\"Start\" DataTypeKind=\"Bit\">" +
            "<Extension Type=\"Value\"><Value Quality=\"Good\">TRUE</Value></Extension></Symbol>" +
            "<Symbol ID=\"S_Pump\" Name=\"Pump\" DataTypeKind=\"Structure\" ComplexDataTypeId=\"T_Motor\" />" +
            "</Symbols>" +
            "</SymbolContainer>" +
            "</JaldeMexUnifiedSymbol>";

        /// <summary>
        /// A link over the file, set to the file's first symbols container as the link creator sets it.
        /// </summary>
        private static ModuleLink Open(string Path)
        {
            var susLink = new ModuleLink(new SusModule(), Path);
            // Index 0 takes the first container; the file must list at least one.
            SymbolsContainerIdentifier container = susLink.Module.GetSymbolsContainerInformation()[0];
            susLink.Link.SourceSymbolContainer = container;
            susLink.Module.SourceSymbolContainer = container;
            return susLink;
        }

        [Fact]
        public void ReadsTheContainerIntoSymbolsAndDataTypes()
        {
            File.WriteAllText(PathOf("line.sus"), Content);
            using (var read = Open(PathOf("line.sus")))
            {
                // Content is read through the link; the result is not returned, so success is
                // judged from the errors and the content.
                read.Link.GetContent();

                Assert.Empty(read.Errors);
                var motor = Assert.IsType<StructureDataType>(read.Link.DataTypes.GetByID("T_Motor"));
                Assert.Equal("Motor", motor.Name);
                Assert.Equal(new[] { "Speed", "Running" }, motor.Fields.Cast<Field>().Select(f => f.Name));
                Assert.Equal(DataTypeKind.SInt16, motor.Fields.Cast<Field>().First().DataTypeKind);
                Symbol start = read.Link.Symbols.GetByID("S_Start");
                Assert.Equal(DataTypeKind.Bit, start.DataTypeKind);
                // The value extension (the data extension's value provider) holds the value typed for the symbol.
                var value = Assert.IsAssignableFrom<IValueProvider>(start.ItemExtension);
                // The text TRUE in the file is typed for the Bit symbol and comes back as 1.
                Assert.Equal(1, value.Value);
                Assert.Equal(DataQuality.Good, value.DataQuality);
                Assert.Same(motor, read.Link.Symbols.GetByID("S_Pump").AttachedType);
            }
        }

        [Fact]
        public void PublishesWhatItReadAsAFileItReadsBack()
        {
            File.WriteAllText(PathOf("line.sus"), Content);
            using (var read = Open(PathOf("line.sus")))
            {
                read.Link.GetContent();

                // The link stays on line.sus while writing to copy.sus, so the source file is not
                // overwritten.
                Assert.Equal(PublishResult.Success, read.Module.Publish(read.PublisherConnection(PathOf("copy.sus"))));
            }

            XmlElement container = LoadXml(PathOf("copy.sus")).DocumentElement["SymbolContainer"];
            Assert.Equal("Line1", container.GetAttribute("Name"));
            var motor = (XmlElement)container.SelectSingleNode("DataTypes/DataType[@ID='T_Motor']");
            Assert.Equal("Motor", motor.GetAttribute("Name"));
            Assert.Equal(new[] { "Speed", "Running" },
                motor.SelectNodes("StructureDatatype/Field").Cast<XmlElement>().Select(f => f.GetAttribute("Name")));
            // Symbols are written in the order they were read.
            Assert.Equal(new[] { "Start", "Pump" },
                container.SelectNodes("Symbols/Symbol").Cast<XmlElement>().Select(s => s.GetAttribute("Name")));
            Assert.Equal("T_Motor", ((XmlElement)container.SelectSingleNode("Symbols/Symbol[@ID='S_Pump']")).GetAttribute("ComplexDataTypeId"));

            // The kinds, accesses, addresses and values are written under names the reader takes back.
            using (var copy = Open(PathOf("copy.sus")))
            {
                copy.Link.GetContent();

                Assert.Empty(copy.Errors);
                // The data errors are empty as well, so every attribute written back maps again on
                // reading.
                Assert.Empty(copy.Link.DataErrors);
                var copied = Assert.IsType<StructureDataType>(copy.Link.DataTypes.GetByID("T_Motor"));
                Assert.Equal(new[] { ("Speed", DataTypeKind.SInt16), ("Running", DataTypeKind.Bit) },
                    copied.Fields.Cast<Field>().Select(f => (f.Name, f.DataTypeKind)));
                Symbol start = copy.Link.Symbols.GetByID("S_Start");
                Assert.Equal(DataTypeKind.Bit, start.DataTypeKind);
                Assert.Same(copied, copy.Link.Symbols.GetByID("S_Pump").AttachedType);
                // The value and its quality come back.
                var value = Assert.IsAssignableFrom<IValueProvider>(start.ItemExtension);
                Assert.Equal(1, value.Value);
                Assert.Equal(DataQuality.Good, value.DataQuality);
            }
        }

        private static XmlDocument LoadXml(string Path)
        {
            var document = new XmlDocument();
            document.Load(Path);
            return document;
        }

        [Fact]
        public void ReportsAFileThatIsNotXml()
        {
            // Open reads the container list, so the file must be valid while opening. It is cut
            // short only afterwards, so the failure happens when the content is read.
            File.WriteAllText(PathOf("line.sus"), Content);
            using (var read = Open(PathOf("line.sus")))
            {
                File.WriteAllText(PathOf("line.sus"), "<JaldeMexUnifiedSymbol><SymbolContainer ID=\"Line1\"");
                read.Link.GetContent();

                // The message text is matched exactly as the module emits it.
                Assert.Contains((ErrorCodes.SourceDataInvalid, "The file is not correctly formated"), read.Errors);
                Assert.Empty(read.Link.Symbols.Cast<SymbolsListItem>());
            }
        }
    }
}
