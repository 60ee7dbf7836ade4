/*
 * Checks the XVMFormat module on a variables exchange file. A read through host.Read takes the
 * link name from contentHeader and builds one symbol per variables element from its type name and
 * topological address. A connection parameter, set after Open and before the read, filters the
 * variables by their HMI attribute. A truncated file is reported as ReadFileError.
 */
using JaldeMex.SymbolSharing;
using Xunit;
using XVM = JaldeMex.SymbolSharing.XVMFormat;

namespace SymbolSharing.Modules1.Tests
{
    public class XVMFormatTests
    {
        private const string Variables = @"<VariablesExchangeFile>
<fileHeader company=""Zallanex Automation"" product=""Unity Pro XL V13.1 - 170915"" dateTime=""date_and_time#2024-1-5-10:00:00"" content=""Variables source file""/>
<contentHeader name=""Line1"" version=""0.0.1""/>
<dataBlock>
  <variables name=""Counter"" typeName=""INT"" topologicalAddress=""%MW10""><comment>Parts</comment></variables>
  <variables name=""Ready"" typeName=""EBOOL"" topologicalAddress=""%M1""><attribute name=""IsVariableHMI"" value=""1""/></variables>
</dataBlock>
</VariablesExchangeFile>";

        [Fact]
        public void ReadsTheLocatedVariables()
        {
            using var host = new ModuleHost();
            string path = host.Write("Line1.xsy", Variables);
            var module = host.Open(new XVM.Module(), path);

            Assert.Equal(SubscribeResult.Success, host.Read(module.ReadFromSource));
            Assert.Equal("Line1", host.Link.Name);
            Symbol counter = (Symbol)host.Link.Symbols.GetByName("Counter");
            // typeName INT maps to DataTypeKind.INT, and topologicalAddress becomes the network
            // address.
            Assert.Equal((DataTypeKind.INT, "%MW10"), (counter.DataTypeKind, counter.Address.NetworkAddress));
            Assert.Equal(DataTypeKind.EBOOL, ((Symbol)host.Link.Symbols.GetByName("Ready")).DataTypeKind);
        }

        [Fact]
        public void TheHMIOnlyOptionKeepsTheHMIVariables()
        {
            using var host = new ModuleHost();
            string path = host.Write("Line1.xsy", Variables);
            var module = host.Open(new XVM.Module(), path);
            // The filter is set on the link's connection before the read. Counter has no
            // IsVariableHMI attribute and is dropped, while Ready has it at 1 and is kept.
            host.Link.Connection.Parameters["OnlyHMIVariables"].Value = "true";

            Assert.Equal(SubscribeResult.Success, host.Read(module.ReadFromSource));
            Assert.Null(host.Link.Symbols.GetByName("Counter"));
            Assert.NotNull(host.Link.Symbols.GetByName("Ready"));
        }

        [Fact]
        public void AMalformedFileIsReported()
        {
            using var host = new ModuleHost();
            string path = host.Write("Line1.xsy", "<VariablesExchangeFile><dataBlock>");
            var module = host.Open(new XVM.Module(), path);

            Assert.NotEqual(SubscribeResult.Success, host.Read(module.ReadFromSource));
            // Info is matched exactly here, not by its ending.
            Assert.Contains((ErrorCodes.ReadFileError, "The file is not correctly formated"), host.Errors);
        }
    }
}
