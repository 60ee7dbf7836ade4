/*
 * Async contract that validates a store's text scripts, either all of them or only the sections
 * given by SectionIndices, with optional cancellation.
 */
namespace Domain.Core.Common
{
    using System.Threading;
    using System.Threading.Tasks;

    public interface ITextScriptValidator
    {
        Task ValidateAllScriptsAsync(StoreInfo storeInfo, CancellationToken cancellationToken = default);

        Task ValidateSectionsAsync(SectionIndices sectionIndices, StoreInfo storeInfo, CancellationToken cancellationToken = default);
    }
}
