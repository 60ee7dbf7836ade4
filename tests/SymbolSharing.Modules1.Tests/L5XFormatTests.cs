/*
 * Exercises the L5XFormat module over an XML project. The link's own GetContent reads controller
 * tags, program tags and user types. Publish then writes them to a second file that the test
 * parses with XPath. The Open helper makes the temp folder the module folder and writes an empty
 * predefined type library there, which the module parameters name for version 36 to match the
 * project's SoftwareRevision. The module is opened as SubscriberPublisher, so one instance both
 * reads and later creates a Publisher connection. Malformed input is checked for unclosed XML and
 * for a revision written V36.
 */
using System.IO;
using System.Linq;
using System.Xml;
using JaldeMex.SymbolSharing;
using Xunit;
using L5X = JaldeMex.SymbolSharing.L5XFormat;

namespace SymbolSharing.Modules1.Tests
{
    public class L5XFormatTests
    {
        private const string Project = @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>
<RSLogix5000Content SchemaRevision=""1.0"" SoftwareRevision=""36.00"" TargetName=""Line1"" TargetType=""Controller"">
<Controller Use=""Target"" Name=""Line1"">
<DataTypes>
<DataType Name=""Motor"" Family=""NoFamily"" Class=""User""><Members>
<Member Name=""Speed"" DataType=""DINT"" Dimension=""0"" Hidden=""false"" ExternalAccess=""Read/Write""/>
<Member Name=""Running"" DataType=""BOOL"" Dimension=""0"" Hidden=""false"" ExternalAccess=""Read Only""/>
</Members></DataType>
</DataTypes>
<Tags>
<Tag Name=""Counter"" TagType=""Base"" DataType=""DINT"" ExternalAccess=""Read/Write""><Description><![CDATA[Parts counter]]></Description></Tag>
<Tag Name=""Pump"" TagType=""Base"" DataType=""Motor"" ExternalAccess=""Read/Write""/>
</Tags>
<Programs><Program Name=""MainProgram""><Tags><Tag Name=""Step"" TagType=""Base"" DataType=""INT""/></Tags></Program></Programs>
</Controller>
</RSLogix5000Content>";

        /// <summary>A link over an L5X file, with the module's predefined type library for version 36 beside it.</summary>
        private static L5X.Module Open(ModuleHost host, string content)
        {
            // The library file is looked up by name in the module folder, so the folder is
            // switched to the test folder before the module is opened.
            host.UseAsModuleFolder();
            host.Write("L5XTypes36.xml", "<L5XTypes><ArrayDataTypes/><StructureDataTypes/></L5XTypes>");
            string path = host.Write("Line1.L5X", content);
            return host.Open(new L5X.Module(), path, SymbolsFormatAccess.SubscriberPublisher,
                "<Parameters><IncludesDefinition ForVersion=\"36\" File=\"L5XTypes36.xml\"/></Parameters>");
        }

        [Fact]
        public void ReadsTagsAndUserTypesAndPublishesTheTags()
        {
            using var host = new ModuleHost();
            var module = Open(host, Project);

            // The read here runs through the link's own GetContent rather than host.Read.
            host.Link.GetContent();

            Assert.Equal("Line1", host.Link.Name);
            StructureDataType motor = Assert.IsType<StructureDataType>(host.Link.DataTypes.Cast<DataTypeListItem>().Single(t => t.Name == "Motor"));
            Assert.Equal(new[] { "Speed", "Running" }, motor.Fields.Cast<Field>().Select(f => f.Name));
            Symbol counter = (Symbol)host.Link.Symbols.GetByName("Counter");
            // DINT maps to SInt32, and the Description's CDATA text becomes the en-GB comment, the
            // UI culture ModuleHost sets.
            Assert.Equal((DataTypeKind.SInt32, AccessMode.ReadWrite), (counter.DataTypeKind, counter.Access));
            Assert.Equal("Parts counter", counter.Comment.ToString("en-GB", false));
            // Pump's DataType names the user type, so the symbol is attached to the very Motor
            // instance held in the link's type list.
            Assert.Same(motor, ((Symbol)host.Link.Symbols.GetByName("Pump")).AttachedType);
            // A program's tags are in the program's group, addressed through the program.
            var step = (Symbol)host.Link.Symbols.GetByName("Step");
            Assert.Equal(("MainProgram", "Program:MainProgram.Step"), (step.GroupOwner.Name, step.Address.UnlocatedAddress.Name));

            // Publish to another L5X file: the controller's tags come back as tags, a user type of elementary members with its members.
            string output = Path.Combine(host.Folder, "Out.L5X");
            // A separate Publisher connection, given the output path as its identifier, is the one
            // Publish writes through.
            IConnectionTo destination = module.CreatesNewConnection(SymbolsFormatAccess.Publisher);
            destination.IdentifierName = output;
            Assert.Equal(PublishResult.Success, module.Publish(destination));
            var published = new XmlDocument();
            published.Load(output);
            XmlElement tag = (XmlElement)published.SelectSingleNode("/RSLogix5000Content/Controller/Tags/Tag[@Name='Counter']");
            Assert.Equal(("DINT", "Read/Write"), (tag.GetAttribute("DataType"), tag.GetAttribute("ExternalAccess")));
            // The comment is written back as a LocalizedComment element under Description, not as
            // the bare CDATA the source held.
            Assert.Equal("Parts counter", tag.SelectSingleNode("Description/LocalizedComment").InnerText);
            Assert.Equal(new[] { ("Speed", "DINT"), ("Running", "BOOL") }, published.SelectNodes("/RSLogix5000Content/Controller/DataTypes/DataType[@Name='Motor']/Members/Member")
                .Cast<XmlElement>().Select(m => (m.GetAttribute("Name"), m.GetAttribute("DataType"))));
            // The null-conditional turns a missing Pump tag into a mismatch against null rather
            // than a NullReferenceException.
            Assert.Equal("Motor", ((XmlElement)published.SelectSingleNode("/RSLogix5000Content/Controller/Tags/Tag[@Name='Pump']"))?.GetAttribute("DataType"));
        }

        /// <summary>
        /// Unclosed XML is reported as FileAccess. Well-formed XML whose SoftwareRevision is V36 is
        /// reported as InvalidSourceData.
        /// </summary>
        [Theory]
        [InlineData("<RSLogix5000Content SchemaRevision=\"1.0\"><Controller>", ErrorCodes.FileAccess, "The file is not correctly formated")]
        [InlineData("<RSLogix5000Content SchemaRevision=\"1.0\" SoftwareRevision=\"V36\"><Controller/></RSLogix5000Content>",
            ErrorCodes.InvalidSourceData, " Format : invalid data")]
        public void AMalformedFileIsReported(string content, ErrorCodes code, string message)
        {
            using var host = new ModuleHost();
            Open(host, content);

            host.Link.GetContent();

            // Info is matched by its ending, so any prefix the module puts before the message is
            // accepted.
            Assert.Contains(host.Errors, e => e.Code == code && e.Info.EndsWith(message));
            Assert.Empty(host.Link.Symbols);
        }
    }
}
