/*
 * Drives the TIA Portal format module through ModuleHost in the same order as the STEP7 tests:
 * write the project, create the module, start it behind activation, connect with options, then
 * read. The first test asks for HMI variables only and checks the tags and data blocks put in the
 * PLC's group. It also checks the renaming of a data block whose name clashes in IEC form, and
 * that one PLC data type structure is shared. The second test checks the refused activation.
 */
using System.Linq;
using JaldeMex.SymbolSharing;
using Xunit;
using TIA = JaldeMex.SymbolSharing.TIAPortal;

namespace SymbolSharing.Siemens.Tests
{
    public class TIAPortalTests
    {
        /// <summary>
        /// Unlike the STEP7 parameters there is no SyntaxHandling element; the tags already carry %
        /// addresses, which the test expects back unchanged.
        /// </summary>
        private const string Parameters = "<Parameters><ActivationKey Value=\"K-1\" Serial=\"4711\"/></Parameters>";

        /// <summary>
        /// Service and the Internal member are marked HMI="false", so with OnlyHMIVariables they
        /// must not appear; HMI_1 is a device beside the PLC, and the expected link name
        /// "Line-PLC_1" joins the project name to the PLC's.
        /// </summary>
        private const string Project = @"<TIAProject Name=""Line"">
  <PLC Name=""PLC_1"">
    <TagTable Name=""Default tag table"">
      <Tag Name=""Start"" Type=""Bool"" Address=""%I0.0"" Comment=""Start button""/>
      <Tag Name=""Lamp"" Type=""Bool"" Address=""%Q0.1""/>
      <Tag Name=""Service"" Type=""Int"" Address=""%MW20"" HMI=""false""/>
    </TagTable>
    <DB Name=""Motor 1"">
      <Member Name=""Speed"" Type=""Real""/>
      <Member Name=""Drive"" Type=""UDT_Drive""><Member Name=""Running"" Type=""Bool""/></Member>
      <Member Name=""Internal"" Type=""DInt"" HMI=""false""/>
    </DB>
    <DB Name=""Motor_1"">
      <Member Name=""Drive"" Type=""UDT_Drive""><Member Name=""Running"" Type=""Bool""/></Member>
    </DB>
  </PLC>
  <Device Name=""HMI_1""/>
</TIAProject>";

        [Fact]
        public void ReadsTheHMITagsAndDataBlocksOfThePLC()
        {
            using var host = new ModuleHost();
            string path = host.Write("Line.ap17", Project);
            var module = host.Create(new TIA.Module(), Parameters);
            ModuleHost.StartBehindActivation(module);
            // The extra pair is a connection option; "true" is what drops the tag and the member
            // marked HMI="false".
            host.Connect(module, path, ("OnlyHMIVariables", "true"));

            Assert.Equal(SubscribeResult.Success, host.Read(module.ReadFromSource));
            Assert.Equal("Line-PLC_1", host.Link.Name);
            var tags = host.Link.Symbols.GetLocalSymbolsGroupByName("PLC_1").Symbols;
            Symbol start = (Symbol)tags.GetByName("Start");
            Assert.Equal((DataTypeKind.Bit, "%I0.0", AccessMode.ReadOnly), (start.DataTypeKind, start.Address.NetworkAddress, start.Access));
            Assert.Equal(AccessMode.ReadWrite, ((Symbol)tags.GetByName("Lamp")).Access);
            // Tags hidden from HMIs are left out; "Motor 1" and "Motor_1" claim one IEC name: the unchanged one keeps it.
            Assert.Equal(new[] { "Lamp", "Motor_1", "Motor_1_1", "Start" }, tags.Select(s => s.Name).OrderBy(n => n));
            Symbol motor = (Symbol)tags.GetByName("Motor_1_1");
            // The renamed symbol still addresses the block by its project name, in double quotes.
            Assert.Equal("\"Motor 1\"", motor.Address.NetworkAddress);

            // Each data block is a structure; both use the one structure of their PLC data type.
            var types = host.Link.DataTypes.GetLocalDataTypesGroupByName("PLC_1").DataTypes;
            var motorType = (StructureDataType)motor.AttachedType;
            Assert.Same(types.GetByName("Motor_1_1"), motorType);
            // Internal is missing here as well, so the HMI filter also applies to data block
            // members.
            Assert.Equal(new[] { "Speed", "Drive" }, motorType.Fields.Cast<Field>().Select(f => f.Name));
            var drive = motorType.Fields.FindFieldByName("Drive").AttachedType;
            Assert.Same(types.GetByName("UDT_Drive"), drive);
            // Assert.Same, not Equal: both blocks must point at the very same UDT_Drive instance
            // in the group.
            Assert.Same(drive, ((StructureDataType)types.GetByName("Motor_1")).Fields.FindFieldByName("Drive").AttachedType);
        }

        [Fact]
        public void TheRefusedActivationIsReportedAndLeavesTheConnectionsInSystemError()
        {
            using var host = new ModuleHost();
            var module = host.Create(new TIA.Module(), Parameters);

            Assert.Equal((ErrorCodes.BrickSystemInvalidParameter, "TIA Portal format not correctly installed, some dll are missing or activation key is invalid"),
                Assert.Single(host.Errors));
            Assert.False(module.ConnectionToAPIEstablished);
            IConnectionTo connection = module.CreatesNewConnection(SymbolsFormatAccess.Subscriber);
            Assert.Equal(ConnectionStatus.ConnectionSystemError, connection.Status);
            // The unsigned caller is refused before anything is read.
            Assert.Equal(SubscribeResult.DllDoNotMatchSignature, module.Read());
        }
    }
}
