using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using JaldeMex.SymbolSharing;
using Xunit;

// The engine is a process-wide singleton.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SymbolSharing.Tests
{
    public class EngineTests : IDisposable
    {
        private readonly string _Folder = Directory.CreateTempSubdirectory("symbolsharing").FullName;

        public void Dispose() => Directory.Delete(_Folder, true);

        [Fact]
        public void FindModulesRefusesAModuleDescriptionItCannotVerify()
        {
            // An encrypted module description (there is no key here to make or read one) beside its module file.
            File.WriteAllText(Path.Combine(_Folder, "Lines.SSMD.xml"),
                "<SymbolsSharingModuleDefinition_E badle=\"1\">q83vEjRWeJA=</SymbolsSharingModuleDefinition_E>");
            File.WriteAllBytes(Path.Combine(_Folder, "Lines.dll"), new byte[] { 0x4D, 0x5A });
            var errors = new List<(ErrorCodes, string)>();
            SymbolSharingManagerErrorHandler onError = (code, info) => errors.Add((code, info));
            SymbolsSharingManager.OnError += onError;
            try
            {
                SymbolsSharingManager._AllowResetOfModuleFolder = true;
                SymbolsSharingManager.ModuleFolder = _Folder;

                Assert.Null(SymbolsSharingManager.GetNewLinkFactory());
            }
            finally
            {
                SymbolsSharingManager.OnError -= onError;
            }

            Assert.False(SymbolsSharingManager.SecurityPassed);
            Assert.Empty(SymbolsSharingManager.ListOfSupportedFormat);
            Assert.Contains((ErrorCodes.Undefined, "Access to features not secured"), errors);
        }

        [Fact]
        public void OnDemandLinkOverAFileReportsTheChangedFile()
        {
            string path = Path.Combine(_Folder, "symbols.txt");
            File.WriteAllLines(path, new[] { "Start", "Stop" });

            // What CreateModuleInstance hands: the module, initialised with its link format.
            var format = new LinkFormat { FormatAccess = SymbolsFormatAccess.Subscriber };
            var module = new LineFileModule();
            module.Initialize(format);
            // The link and the module get each other and the link's lists (as LoadModuleForLink and
            // CreatesTheLink hand them), then the connection the module creates, set to the file.
            var link = new InternalSymbolsLink(null, null, format, false);
            try
            {
                link.AssociatedModule = module;
                module.AssociatedLink = link;
                module.ListOfDataTypes = link.DataTypes;
                module.ListOfSymbols = link.Symbols;
                IConnectionTo connection = module.CreatesNewConnection(SymbolsFormatAccess.Subscriber);
                connection.IdentifierName = path;
                link.Connection = connection;
                link.UpdateMode = SymbolsLinkUpdateMode.OnDemand;
                link.GetContent();
                Assert.Equal(new[] { "Start", "Stop" }, link.Symbols.Select(s => s.Name).OrderBy(n => n));
                Assert.False(link.UpdateNow());

                File.WriteAllLines(path, new[] { "Start", "Stop", "Reset" });
                File.SetLastWriteTime(path, link.SourceFileDate.AddMinutes(1));
                // The link's file watcher reports the new version; on demand nothing is read until asked.
                Assert.True(SpinWait.SpinUntil(() => link.State == SymbolsLinkState.NewVersionExist, 5000));
                Assert.Equal(0, module.Updates);

                Assert.True(link.UpdateNow());
                Assert.Equal(1, module.Updates);
                Assert.Equal(new[] { "Reset", "Start", "Stop" }, link.Symbols.Select(s => s.Name).OrderBy(n => n));
            }
            finally
            {
                // Only the engine disposes links: the manager allows it for the time of the call.
                SymbolsSharingManager.AllowLinkDispose = true;
                link.Dispose();
                SymbolsSharingManager.AllowLinkDispose = false;
            }
        }
    }
}
