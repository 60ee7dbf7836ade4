/*
 * Runs the TWDSFormat module over a symbol table whose rows give an object type, a name, an
 * address and an optional comment. The first read builds the symbols. The file is then rewritten
 * with Count's comment removed and a Lamp row added. The update keeps the existing symbol objects,
 * refreshes their data and adds the new row. The last test contrasts a direct Read, refused with
 * Fatal and no error, with ReadFromSource, which reports the truncated file.
 */
using System.Linq;
using JaldeMex.SymbolSharing;
using Xunit;
using TWDS = JaldeMex.SymbolSharing.TWDSFormat;

namespace SymbolSharing.Modules1.Tests
{
    public class TWDSFormatTests
    {
        private const string Table = @"<TwidoApplication><SymbolTable>
  <Symbol><ObjectType>17</ObjectType><SymbolName>Start</SymbolName><Address>%I0.0</Address><Comment>Start button</Comment></Symbol>
  <Symbol><ObjectType>20</ObjectType><SymbolName>Count</SymbolName><Address>%MW10</Address><Comment>Parts</Comment></Symbol>
  {0}
</SymbolTable></TwidoApplication>";

        [Fact]
        public void ReadsTheSymbolTableAndUpdateKeepsTheExistingSymbols()
        {
            using var host = new ModuleHost();
            string path = host.Write("Line.twds", Table.Replace("{0}", ""));
            var module = host.Open(new TWDS.Module(), path);

            Assert.Equal(SubscribeResult.Success, host.Read(module.ReadFromSource));
            Symbol start = host.Link.Symbols.GetByName("Start") as Symbol;
            // The row with ObjectType 17 is expected as a read-only Bit, and the row with 20 below
            // it as a read-write Word.
            Assert.Equal((DataTypeKind.Bit, AccessMode.Read, "%I0.0"), (start.DataTypeKind, start.Access, start.Address.NetworkAddress));
            Symbol count = host.Link.Symbols.GetByName("Count") as Symbol;
            Assert.Equal((DataTypeKind.Word, AccessMode.ReadWrite), (count.DataTypeKind, count.Access));

            // Count's row now has no comment.
            host.Write("Line.twds", Table.Replace("<Comment>Parts</Comment>", "").Replace("{0}",
                "<Symbol><ObjectType>18</ObjectType><SymbolName>Lamp</SymbolName><Address>%Q0.1</Address></Symbol>"));
            Assert.Equal(SubscribeResult.Success, host.Update(module.UpdateFromSource));

            // The symbols still in the file are the same objects (their links survive), the new one is added.
            Assert.Equal(new[] { "Count", "Lamp", "Start" }, host.Link.Symbols.Select(s => s.Name).OrderBy(n => n));
            Assert.Same(start, host.Link.Symbols.GetByName("Start"));
            Assert.Same(count, host.Link.Symbols.GetByName("Count"));
            // The comment is cleared on the kept object itself, so the update changes existing
            // symbols in place as well as adding new ones.
            Assert.Equal(0, count.Comment.Count);
        }

        [Fact]
        public void AMalformedFileIsReportedAndAnUnsignedCallerIsRefused()
        {
            using var host = new ModuleHost();
            string path = host.Write("Line.twds", "<TwidoApplication><SymbolTable>");
            var module = host.Open(new TWDS.Module(), path);

            Assert.Equal(SubscribeResult.Fatal, module.Read());
            Assert.Empty(host.Errors);

            Assert.Equal(SubscribeResult.Fatal, host.Read(module.ReadFromSource));
            // The bad file is reported as OperationFailed, and both paths return Fatal rather than
            // some other failure result.
            Assert.Contains((ErrorCodes.OperationFailed, "The file is not correctly formated"), host.Errors);
        }
    }
}
