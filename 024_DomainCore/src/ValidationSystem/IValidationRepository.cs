/*
 * Declares the asynchronous operations that write, reorder, remove and read the stored validation
 * errors of one store, including text script errors looked up by screen and script index.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Stores the validation errors of one store.
    /// </summary>
    internal interface IValidationRepository
    {
        Task UpdateChangesAsync(ValidationResults validationChanges);

        Task ReorderScriptBlockSectionsAsync(ScriptSectionReorderOptions options);

        Task RemoveAndAddTextScriptErrorsAsync(TextScriptValidationInfo scriptErrorsInfo);

        /// <summary>
        /// Looks up only errors of the listed script indices within the one screen given by
        /// screenId.
        /// </summary>
        Task<ICollection<ValidationModel>> GetTextScriptValidationErrorsAsync(ICollection<int> scriptIndices, Guid screenId);

        Task RemoveErrorsAsync(RemoveErrorOptions options);

        /// <summary>
        /// Removes every stored error.
        /// </summary>
        Task CleanupAsync();
    }
}
