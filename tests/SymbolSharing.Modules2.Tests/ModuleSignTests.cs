using System;
using System.IO;
using System.Linq;
using JaldeMex.SymbolSharing;
using Xunit;

namespace SymbolSharing.Modules2.Tests
{
    /// <summary>
    /// The modules built on a common base read and publish only for a caller signed with the expected key; the
    /// engine (and so any unsigned program) is refused before the file is touched.
    /// </summary>
    public class ModuleSignTests : TestFolder
    {
        /// <summary>
        /// These names select a case in Open; any other name falls through to the M800 default.
        /// </summary>
        public static TheoryData<string> Modules => new TheoryData<string> { "L5K", "SoMachine", "CsvBasic", "M800" };

        private ModuleLink Open(string Module)
        {
            string path = PathOf("source");
            switch (Module)
            {
                case "L5K":
                    File.WriteAllText(path, L5KModuleTests.Content);
                    return new ModuleLink(new JaldeMex.SymbolSharing.L5KFormat.Module(), path);
                case "SoMachine":
                    File.WriteAllText(path, SoMachineModuleTests.Content);
                    return new ModuleLink(new JaldeMex.SymbolSharing.SoMachineFormat.Module(), path, SoMachineModuleTests.Parameters);
                case "CsvBasic":
                    File.WriteAllText(path, "Name;Type;Address;Comment\r\nStart;BOOL;%M0;\r\n");
                    return new ModuleLink(new JaldeMex.SymbolSharing.CsvBasicFormat.Module(), path, CsvBasicModuleTests.Parameters);
                default:
                    File.WriteAllText(path, M800ModuleTests.Content);
                    return new ModuleLink(new JaldeMex.SymbolSharing.M800Format.Module(), path);
            }
        }

        [Theory]
        [MemberData(nameof(Modules))]
        public void RefusesToReadOrPublishForTheUnsignedEngine(string Module)
        {
            using (var link = Open(Module))
            {
                // The content is requested through the link itself, not through the Read helper
                // used by the other tests.
                link.Link.GetContent();

                Assert.Empty(link.Link.Symbols.Cast<SymbolsListItem>());
                // The refusal is silent: no error is recorded for it.
                Assert.Empty(link.Errors);
                Assert.NotEqual(PublishResult.Success, link.Module.Publish(link.PublisherConnection(PathOf("published"))));
                // No file at the target shows the refusal came before anything was written.
                Assert.False(File.Exists(PathOf("published")));
            }
        }
    }
}
