/*
 * Tests CsvBasicFormat's module through ModuleLink, configured by Parameters: a semicolon
 * separator, a header row, a type mapping and four cells read by their Order. Open sets the file
 * encoding through the connection's Encoding parameter before any read, so the same module reads
 * ASCII and Shift-JIS text. The tests cover multi-byte comments, publishing the read symbols back
 * as rows, quoted cells that contain the separator, and stopping at a duplicate name. Parameters
 * is internal so that the CsvSoMachineBasic tests reuse the same row layout.
 */
using System.IO;
using System.Linq;
using System.Text;
using JaldeMex.SymbolSharing;
using Xunit;
using CsvModule = JaldeMex.SymbolSharing.CsvBasicFormat.Module;

namespace SymbolSharing.Modules2.Tests
{
    public class CsvBasicModuleTests : TestFolder
    {
        // The columns, separator, header and resolution the module description gives, with the file encoding offered
        // as a connection parameter.
        internal const string Parameters =
            "<Parameters>" +
            "<Parameters><Support Parameter=\"Encoding\" /></Parameters>" +
            "<Separators Field=\";\" /><Header Use=\"true\" /><ChangeResolution Mode=\"SymbolNameDriven\" />" +
            "<TypeMapping><Type Name=\"BOOL\" In=\"Bit\" /><Type Name=\"INT\" In=\"SInt16\" /></TypeMapping>" +
            "<RowDefinition>" +
            "<Cell Order=\"1\" HeaderText=\"Name\" Type=\"Name\" />" +
            "<Cell Order=\"2\" HeaderText=\"Type\" Type=\"TypeKing\" />" +
            "<Cell Order=\"3\" HeaderText=\"Address\" Type=\"NetworkAddress\" />" +
            "<Cell Order=\"4\" HeaderText=\"Comment\" Type=\"DefaultComment\" />" +
            "</RowDefinition>" +
            "</Parameters>";


        /// <summary>
        /// Only the Encoding connection parameter is changed, and its value is an encoding name
        /// such as ASCII or SHIFT-JIS.
        /// </summary>
        private ModuleLink Open(string Path, string Encoding)
        {
            var csv = new ModuleLink(new CsvModule(), Path, Parameters);
            csv.Link.Connection.Parameters["Encoding"].Value = Encoding;
            return csv;
        }

        [Fact]
        public void ReadsAShiftJisFileIntoSymbols()
        {
            // The comments "起動" and "速度" in Shift-JIS (code page 932) bytes.
            File.WriteAllBytes(PathOf("line.csv"), Encoding.ASCII.GetBytes("Name;Type;Address;Comment\r\nStart;BOOL;%M0;")
                .Concat(new byte[] { 0x8B, 0x4E, 0x93, 0xAE }).Concat(Encoding.ASCII.GetBytes("\r\nSpeed;INT;%MW10;"))
                .Concat(new byte[] { 0x91, 0xAC, 0x93, 0x78 }).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray());
            using (var read = Open(PathOf("line.csv"), "SHIFT-JIS"))
            {
                // This module's read returns OK, not Success, on a clean file.
                Assert.Equal(SubscribeResult.OK, read.Read(((CsvModule)read.Module).ReadContent));

                Assert.Empty(read.Errors);
                // The link is named after the file name without its extension (line.csv gives
                // line).
                Assert.Equal("line", read.Link.Name);
                // BOOL and INT become Bit and SInt16 through TypeMapping, and each Comment cell is
                // decoded with the chosen encoding.
                Assert.Equal(new[] { ("Start", DataTypeKind.Bit, "%M0", "起動"), ("Speed", DataTypeKind.SInt16, "%MW10", "速度") },
                    read.Link.Symbols.Cast<Symbol>().Select(s => (s.Name, s.DataTypeKind, s.Address.NetworkAddress, s.Comment.ToString())));
            }
        }

        [Fact]
        public void PublishesTheSymbolsAsRowsUnderTheHeader()
        {
            File.WriteAllText(PathOf("line.csv"), "Name;Type;Address;Comment\r\nStart;BOOL;%M0;Pump start\r\nSpeed;INT;%MW10;\r\n");
            using (var read = Open(PathOf("line.csv"), "ASCII"))
            {
                var module = (CsvModule)read.Module;
                read.Read(module.ReadContent);

                // Publishing goes through a separate publisher connection to copy.csv while the
                // reading link is still open.
                Assert.Equal(PublishResult.Success, module.PublishContent(read.Format, read.PublisherConnection(PathOf("copy.csv"))));
            }

            // The header is written first, and Speed's empty comment leaves a trailing separator,
            // so the output matches the input line for line.
            Assert.Equal(new[] { "Name;Type;Address;Comment", "Start;BOOL;%M0;Pump start", "Speed;INT;%MW10;" }, File.ReadAllLines(PathOf("copy.csv")));
        }

        [Fact]
        public void ReadsASecondQuotedCellThatHoldsTheSeparator()
        {
            File.WriteAllText(PathOf("line.csv"), "Name;Type;Address;Comment\r\nStart;BOOL;\"%M0\";\"Pump; main\"\r\n");
            using (var read = Open(PathOf("line.csv"), "ASCII"))
            {
                Assert.Equal(SubscribeResult.OK, read.Read(((CsvModule)read.Module).ReadContent));

                var start = Assert.Single(read.Link.Symbols.Cast<Symbol>());
                // The quotes are stripped, and the semicolon inside the comment cell is kept as
                // text rather than splitting the row.
                Assert.Equal(("%M0", "Pump; main"), (start.Address.NetworkAddress, start.Comment.ToString()));
            }
        }

        [Fact]
        public void StopsAtASymbolNameGivenTwice()
        {
            File.WriteAllText(PathOf("line.csv"), "Name;Type;Address;Comment\r\nStart;BOOL;%M0;\r\nStart;INT;%MW10;\r\nStop;BOOL;%M1;\r\n");
            using (var read = Open(PathOf("line.csv"), "ASCII"))
            {
                // The second Start stops the read with OnErrorCanceled. Only the first Start is
                // kept, and Stop after it is never read.
                Assert.Equal(SubscribeResult.OnErrorCanceled, read.Read(((CsvModule)read.Module).ReadContent));

                Assert.Contains((ErrorCodes.ErrorRequestId, "Several Symbols have the same name: Start"), read.Errors);
                Assert.Equal(new[] { "Start" }, read.Link.Symbols.Cast<Symbol>().Select(s => s.Name));
            }
        }
    }
}
