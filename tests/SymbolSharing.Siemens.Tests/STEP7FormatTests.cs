/*
 * Drives the STEP7 format module through the ModuleHost helper in a fixed order: write the project
 * file, create the module with its parameters, start it behind activation, connect it to the file,
 * then read. The first test checks what the read puts on the link: its name, the symbol addresses
 * and access, and a data block turned into a structure type. The second test skips the start
 * behind activation. It expects the refusal to show in the reported errors, in the connection
 * status and in the read result.
 */
using System.Linq;
using JaldeMex.SymbolSharing;
using Xunit;
using STEP7 = JaldeMex.SymbolSharing.STEP7Format;

namespace SymbolSharing.Siemens.Tests
{
    public class STEP7FormatTests
    {
        /// <summary>
        /// IEC="true" is what turns the SIMATIC E/A addresses into the I/Q form the first test
        /// expects.
        /// </summary>
        private const string Parameters = "<Parameters><SyntaxHandling IEC=\"true\"/><ActivationKey Value=\"K-1\" Serial=\"4711\"/></Parameters>";

        /// <summary>
        /// The expected link name "Plant-S7 Program" joins the file's base name to the last
        /// backslash segment of this program's name; the FB 1 entry is the block that must not
        /// become a symbol.
        /// </summary>
        private const string Project = @"<S7Project>
  <Program Name=""Plant\SIMATIC 300\CPU 315\S7 Program"">
    <Symbol Name=""Start"" Address=""E 0.0"" Type=""BOOL"" Comment=""Start button""/>
    <Symbol Name=""Lamp"" Address=""A 4.1"" Type=""BOOL""/>
    <Symbol Name=""Count"" Address=""MW 10"" Type=""INT""/>
    <Symbol Name=""Conveyor"" Address=""FB 1"" Type=""BLOCK_FB""/>
    <DB Number=""10"" Name=""Settings"">
      <Element Name=""Speed"" Type=""REAL"" Address=""DBD 0""/>
      <Element Name=""Data[0]"" Type=""INT"" Address=""DBW 4""/>
      <Element Name=""Data[1]"" Type=""INT"" Address=""DBW 6""/>
      <Element Name=""Delay"" Type=""TIMER"" Address=""DBW 8""/>
    </DB>
  </Program>
</S7Project>";

        [Fact]
        public void ReadsTheSymbolTableAndDataBlocksOfTheSelectedProgram()
        {
            using var host = new ModuleHost();
            string path = host.Write("Plant.s7p", Project);
            var module = host.Create(new STEP7.Module(), Parameters);
            ModuleHost.StartBehindActivation(module);
            host.Connect(module, path);

            Assert.Equal(SubscribeResult.Success, host.Read(module.ReadFromSource));
            Assert.Equal("Plant-S7 Program", host.Link.Name);
            // IEC notation: the SIMATIC E/A addresses come as I/Q, inputs read only, outputs read and written.
            Symbol start = (Symbol)host.Link.Symbols.GetByName("Start");
            // "E 0.0" must come back as "I0.0" and read only, while the output "A 4.1" checked
            // next must be read and written.
            Assert.Equal((DataTypeKind.Bit, "I0.0", AccessMode.ReadOnly), (start.DataTypeKind, start.Address.NetworkAddress, start.Access));
            Assert.Equal(AccessMode.ReadWrite, ((Symbol)host.Link.Symbols.GetByName("Lamp")).Access);
            Assert.Equal(DataTypeKind.Int, ((Symbol)host.Link.Symbols.GetByName("Count")).DataTypeKind);
            // A block is no symbol.
            Assert.Equal(new[] { "Count", "Lamp", "Start" }, host.Link.Symbols.Select(s => s.Name).OrderBy(n => n));

            // The data block is a structure: one field per array, its size counts every element.
            var db = (StructureDataType)host.Link.DataTypes.GetByName("DB10");
            // Data[0] and Data[1] fold into the one field Data, placed where its first element
            // stood.
            Assert.Equal(new[] { "Speed", "Data", "Delay" }, db.Fields.Cast<Field>().Select(f => f.Name));
            Assert.Equal(DataTypeKind.Real, db.Fields.FindFieldByName("Speed").DataTypeKind);
            // The DB ends after Delay: DBW 8 plus two bytes is 10, the same as REAL 4 plus two INT
            // of 2 plus TIMER 2.
            Assert.Equal(10, db.ExternDataSize);
        }

        [Fact]
        public void TheRefusedActivationIsReportedAndLeavesTheConnectionsInSystemError()
        {
            using var host = new ModuleHost();
            var module = host.Create(new STEP7.Module(), Parameters);

            Assert.Equal((ErrorCodes.BrickSystemInvalidParameter, "Step7 format not correctly installed, some dll are missing or activation key is invalid"),
                Assert.Single(host.Errors));
            Assert.False(module.ConnectionToAPIEstablished);
            // A connection can still be created without activation; it only comes up in system
            // error.
            IConnectionTo connection = module.CreatesNewConnection(SymbolsFormatAccess.Subscriber);
            Assert.Equal(ConnectionStatus.ConnectionSystemError, connection.Status);
            // The unsigned caller is refused before anything is read.
            Assert.Equal(SubscribeResult.DllDoNotMatchSignature, module.Read());
        }
    }
}
