/*
 * Tests the SUSJSON publisher by giving it a link read through the TWDS module and parsing the
 * written file with System.Text.Json. There is also one direct check of the JaldeMex JSON writer
 * on a char value. The shared helper reads a one-symbol TWDS source with groups enabled, attaches
 * a publisher module to the same link's lists, connects it to a file and publishes. The two
 * publishing tests differ only in the publisher's module parameters.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using JaldeMex.SymbolSharing;
using Xunit;
using SUSJSON = JaldeMex.SymbolSharing.SUSJSON;
using TWDS = JaldeMex.SymbolSharing.TWDSFormat;

namespace SymbolSharing.Modules1.Tests
{
    public class SUSJSONTests
    {
        /// <summary>Reads a TWDS file with its symbols in groups, then publishes the link as SUSJSON (PublishAs).</summary>
        private static JsonElement PublishGroupedLink(string publisherParameters)
        {
            // The host is disposed when the helper returns, which deletes its folder and the
            // written JSON with it.
            using var host = new ModuleHost();
            string source = host.Write("Line.twds", @"<TwidoApplication><SymbolTable>
  <Symbol><ObjectType>17</ObjectType><SymbolName>Start</SymbolName><Address>%I0.0</Address><Comment>Start button</Comment></Symbol>
</SymbolTable></TwidoApplication>");
            // CreatesGroups makes the reader put the symbols into groups, and the publisher then
            // has groups to write.
            var reader = host.Open(new TWDS.Module(), source, moduleParameters: "<Parameters><CreatesGroups Value=\"true\"/></Parameters>");
            Assert.Equal(SubscribeResult.Success, host.Read(reader.ReadFromSource));

            // A module of the publishing format over the link's lists, with its own connection.
            string output = Path.Combine(host.Folder, "Line.json");
            var writer = new SUSJSON.Module();
            // The writer gets its own publisher format but shares the reader's link and lists, so
            // it publishes exactly what the read produced.
            writer.Initialize(ModuleHost.NewFormat(SymbolsFormatAccess.Publisher, publisherParameters));
            writer.AssociatedLink = host.Link;
            writer.ListOfDataTypes = host.Link.DataTypes;
            writer.ListOfSymbols = host.Link.Symbols;
            IConnectionTo connection = writer.CreatesNewConnection(SymbolsFormatAccess.Publisher);
            connection.IdentifierName = output;
            writer.ConnectionInfo = connection;
            // The engine connects before it publishes: the module validates the destination.
            connection.Connect();
            Assert.Equal(ConnectionStatus.Connected, connection.Status);

            Assert.Equal(PublishResult.Success, writer.PublishToConnection(connection));
            using var json = JsonDocument.Parse(File.ReadAllText(output));
            Assert.Equal("Line", json.RootElement.GetProperty("LinkInfo").GetProperty("Name").GetString());
            // Clone copies the element out of the JsonDocument, which is disposed when the helper
            // returns; without it the caller would hold an element of a disposed document.
            return json.RootElement.GetProperty("Symbols").Clone();
        }

        [Fact]
        public void PublishesAReadLinkWithItsGroups()
        {
            JsonElement symbols = PublishGroupedLink("<Parameters/>");

            // One node per group (the TWDS module makes six), the symbol inside its group.
            Assert.Equal(6, symbols.GetArrayLength());
            JsonElement inputs = symbols[0];
            // A group node is an array: its entry at index 1 is the group name and its symbols
            // come after it, so Start is the last entry.
            Assert.Equal("Discret Inputs", inputs[1].GetString());
            JsonElement start = inputs.EnumerateArray().Last();
            Assert.Equal("Start", start.GetProperty("Name").GetString());
            Assert.Equal("%I0.0", start.GetProperty("Address").GetProperty("NetworkAddress").GetString());
            // Comment is an array of entries, each with its own Value; the only comment is the
            // first entry.
            Assert.Equal("Start button", start.GetProperty("Comment")[0].GetProperty("Value").GetString());
        }

        [Fact]
        public void FlatOutputNamesTheSymbolsWithTheirGroup()
        {
            JsonElement symbols = PublishGroupedLink("<Parameters><FlatOutput Value=\"true\"/></Parameters>");

            JsonElement start = Assert.Single(symbols.EnumerateArray());
            // With FlatOutput the groups are dropped and each name is prefixed with its group and
            // a dot, so the one symbol gives a single node named Discret Inputs.Start.
            Assert.Equal("Discret Inputs.Start", start.GetProperty("Name").GetString());
        }

        [Fact]
        public void ACharacterValueIsWrittenAsAString()
        {
            // The range bounds of a CHAR symbol reach the document as chars.
            var document = new JaldeMex.Json.JsonDocument("Link", JaldeMex.Json.JsonDocument.StartElementType.Object);
            // A double-quote char must be escaped inside a JSON string, so the parse below
            // succeeds only if the writer writes the char as a properly escaped string.
            document.DocumentElement.Add(document.CreatesValue("Value", '"'));
            using var stream = new MemoryStream();
            document.Save(stream);

            using var json = JsonDocument.Parse(stream.ToArray());
            Assert.Equal("\"", json.RootElement.GetProperty("Value").GetString());
        }
    }
}
