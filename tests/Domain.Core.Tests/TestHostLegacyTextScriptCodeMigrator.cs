using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.Tests
{
    /// <summary>
    /// The legacy text-script migrator as the test host can give it. The program's migrator (the text-script editor's
    /// ScriptMessageManager, registered by the start) sends the renames to the editor's silent web view, which the
    /// test host can't run; this one takes what the project's conversion hands it and sends nothing.
    /// </summary>
    internal sealed class TestHostLegacyTextScriptCodeMigrator : ILegacyTextScriptCodeMigrator
    {
        public Task MigrateLegacyTextScriptCode(AllLegacyTextScriptRenameInfo allLegacyTextScriptRenameInfo, StoreInfo storeInfo, CancellationToken cancellationToken = default) => Task.CompletedTask;

        public Task ConvertTextScriptCodeToBlock(TextScriptToBlockConversionInfo textScriptToBlockConversionInfo, StoreInfo storeInfo, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }
}
