/*
 * Answers text script editor queries within a Context. It returns object details for one text or
 * for many, completion items at a caret position, information before creating a variable (local or
 * not), and validation errors by script index. Other calls turn binding changes, legacy renames
 * and script-to-block conversion requests into strings keyed by Guid. Every method is async and
 * takes an optional cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.TextScripting
{
	public interface ITextScriptService
    {
        Task<ICollection<TextScriptObjectDetails>> GetObjectDetailsAsync(string inputText,
            Context context,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// The batch overload returns a multi-value dictionary keyed by string, so one key can
        /// carry several details.
        /// </summary>
        Task<MultiValueDictionary<string, TextScriptObjectDetails>> GetObjectDetailsAsync(ICollection<string> inputTexts,
            Context context,
            CancellationToken cancellationToken = default);

        Task<ICollection<TextScriptIntellisenseItem>> GetIntellisenseInfoAsync(string inputText,
            int caretPosition,
            Context context,
            CancellationToken cancellationToken = default
            );

        Task<TextScriptPreVariableCreationInfo> GetPreVariableCreationInfoAsync(string inputText,
            bool isLocal,
            Context context,
            CancellationToken cancellationToken = default);

        Task<IDictionary<System.Guid, string>> GetObjectModifiedInfoAsync(BindingSourcesModifiedEventArgs bindingSourcesModifiedEventArgs, CancellationToken cancellationToken = default);

        Task<IDictionary<System.Guid, string>> GetLegacyObjectRenamedInfoAsync(AllLegacyTextScriptRenameInfo  allLegacyTextScriptRenameInfo, StoreInfo storeInfo, CancellationToken cancellationToken = default);

        /// <summary>
        /// Errors come back keyed by int script index, and one index can hold several items.
        /// </summary>
        Task<IMultiValueDictionary<int, TextScriptValidationItemInfo>> GetErrorsInfoAsync(ICollection<int> scriptIndices,
            Context context,
            CancellationToken cancellationToken = default);

        Task<IDictionary<System.Guid, string>> GetSectionInfoByIndexAsync(TextScriptToBlockConversionInfo textScriptToBlockConversionInfo,
            StoreInfo storeInfo,
            CancellationToken cancellationToken = default);
    }
}
