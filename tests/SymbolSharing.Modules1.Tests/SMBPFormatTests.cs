/*
 * Tests the SMBPFormat module against an XML project descriptor. A read through host.Read turns
 * digital inputs, memory bits and memory words into symbols. The file is then rewritten, and
 * host.Update must keep the same symbol objects while adding the new word. The {0} slot inside
 * MemoryWords is empty for the read and holds the extra word for the update. The second test shows
 * that calling the module's Read directly fails quietly, whereas ReadFromSource inside the link's
 * GetContentStarted/Finished bracket reaches the parser and reports the bad file.
 */
using JaldeMex.SymbolSharing;
using Xunit;
using SMBP = JaldeMex.SymbolSharing.SMBPFormat;

namespace SymbolSharing.Modules1.Tests
{
    public class SMBPFormatTests
    {
        private const string Project = @"<ProjectDescriptor>
  <ProjectVersion>1.0.0.0</ProjectVersion>
  <GlobalProperties><ProjectInformations><Name>Line1</Name></ProjectInformations></GlobalProperties>
  <HardwareConfiguration><Plc><Cpu>
    <DigitalInputs><DiscretInput><Address>%I0.0</Address><Symbol>Start</Symbol><Comment>Start button</Comment></DiscretInput></DigitalInputs>
  </Cpu></Plc></HardwareConfiguration>
  <SoftwareConfiguration>
    <MemoryBits><MemoryBit><Address>%M0</Address><Symbol>Ready</Symbol></MemoryBit></MemoryBits>
    <MemoryWords><MemoryWord><Address>%MW10</Address><Symbol>Count</Symbol><Comment>Parts</Comment></MemoryWord>{0}</MemoryWords>
    <MemoryDoubleWords/><MemoryFloats/>
  </SoftwareConfiguration>
</ProjectDescriptor>";

        [Fact]
        public void ReadsTheProjectsInputsAndMemoryAndUpdateKeepsThem()
        {
            using var host = new ModuleHost();
            string path = host.Write("Line1.smbp", Project.Replace("{0}", ""));
            var module = host.Open(new SMBP.Module(), path);

            Assert.Equal(SubscribeResult.Success, host.Read(module.ReadFromSource));
            Assert.Equal("Line1", host.Link.Name);
            Symbol start = (Symbol)host.Link.Symbols.GetByName("Start");
            // A discrete input is read as a Boolean with Read access, and its Address text is kept
            // unchanged as the network address.
            Assert.Equal((DataTypeKind.Boolean, AccessMode.Read, "%I0.0"), (start.DataTypeKind, start.Access, start.Address.NetworkAddress));
            Assert.Equal("Start button", start.Comment.ToString("en-GB", false));
            Symbol count = (Symbol)host.Link.Symbols.GetByName("Count");
            // A memory word becomes a Word with ReadWrite access, while a memory bit (Ready)
            // becomes a Boolean like the input.
            Assert.Equal((DataTypeKind.Word, AccessMode.ReadWrite, "%MW10"), (count.DataTypeKind, count.Access, count.Address.NetworkAddress));
            Assert.Equal(DataTypeKind.Boolean, ((Symbol)host.Link.Symbols.GetByName("Ready")).DataTypeKind);

            host.Write("Line1.smbp", Project.Replace("{0}", "<MemoryWord><Address>%MW11</Address><Symbol>Rejects</Symbol></MemoryWord>"));
            Assert.Equal(SubscribeResult.Success, host.Update(module.UpdateFromSource));
            // The existing symbols are found again by their address and kept; the new word is added.
            Assert.Same(start, host.Link.Symbols.GetByName("Start"));
            Assert.Same(count, host.Link.Symbols.GetByName("Count"));
            Assert.Equal("%MW11", ((Symbol)host.Link.Symbols.GetByName("Rejects")).Address.NetworkAddress);
        }

        [Fact]
        public void AMalformedProjectIsReportedAndAnUnsignedCallerIsRefused()
        {
            using var host = new ModuleHost();
            string path = host.Write("Line1.smbp", "<ProjectDescriptor><SoftwareConfiguration>");
            var module = host.Open(new SMBP.Module(), path);

            // Read is called directly here, outside the link's content bracket. It is refused
            // without raising OnError, so Errors stays empty.
            Assert.NotEqual(SubscribeResult.Success, module.Read());
            Assert.Empty(host.Errors);

            Assert.NotEqual(SubscribeResult.Success, host.Read(module.ReadFromSource));
            // Through the bracket the truncated XML is parsed, and it is reported as BadFileFormat
            // with the message as the whole Info.
            Assert.Contains((ErrorCodes.BadFileFormat, "The file is not correctly formated"), host.Errors);
        }
    }
}
