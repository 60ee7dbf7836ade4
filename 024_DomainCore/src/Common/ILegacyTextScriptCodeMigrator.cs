/*
 * Converts text script code within a store: one call applies legacy rename info and the other
 * turns text script into blocks. Both are awaitable and cancellable.
 */
using System.Threading.Tasks;
using System.Threading;

namespace Domain.Core.Common
{
    public interface ILegacyTextScriptCodeMigrator
    {
        Task MigrateLegacyTextScriptCode(AllLegacyTextScriptRenameInfo allLegacyTextScriptRenameInfo, StoreInfo storeInfo, CancellationToken cancellationToken = default);
        Task ConvertTextScriptCodeToBlock(TextScriptToBlockConversionInfo textScriptToBlockConversionInfo, StoreInfo storeInfo, CancellationToken cancellationToken = default);
    }
}
