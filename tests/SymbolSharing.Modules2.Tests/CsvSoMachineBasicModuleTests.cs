/*
 * Runs the CsvSoMachineBasic module with the same parameters as the basic CSV tests. It checks
 * that a row with an empty Address cell is skipped rather than read as a symbol, while rows with
 * an address are read as usual.
 */
using System.IO;
using System.Linq;
using JaldeMex.SymbolSharing;
using Xunit;
using SoMachineBasicModule = JaldeMex.SymbolSharing.CsvSoMachineBasic.Module;

namespace SymbolSharing.Modules2.Tests
{
    public class CsvSoMachineBasicModuleTests : TestFolder
    {
        [Fact]
        public void ReadsOnlyTheRowsThatHaveAnAddress()
        {
            File.WriteAllText(PathOf("line.csv"), "Name;Type;Address;Comment\r\nStart;BOOL;%M0;Pump start\r\nSpare;BOOL;;\r\nSpeed;INT;%MW10;\r\n");
            using (var read = new ModuleLink(new SoMachineBasicModule(), PathOf("line.csv"), CsvBasicModuleTests.Parameters))
            {
                Assert.Equal(SubscribeResult.OK, read.Read(((SoMachineBasicModule)read.Module).ReadContent));

                Assert.Empty(read.Errors);
                // Spare, whose address is empty, is absent, and the other two rows keep their file
                // order.
                Assert.Equal(new[] { ("Start", DataTypeKind.Bit, "%M0"), ("Speed", DataTypeKind.SInt16, "%MW10") },
                    read.Link.Symbols.Cast<Symbol>().Select(s => (s.Name, s.DataTypeKind, s.Address.NetworkAddress)));
            }
        }
    }
}
