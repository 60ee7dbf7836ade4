/*
 * Runs validation: a non-inline pass, validation of a set of changes or under options, and error
 * removal by options. Text script errors are replaced in one call and read per script index for a
 * screen. Script block sections are reordered through their own options.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
	public interface IValidationService
    {
        Task PerformNonInlineValidationAsync(CancellationToken cancellationToken = default);

        Task ValidateAsync(ChangeInfoCollection changes);

        Task ValidateAsync(ValidationOptions options, CancellationToken cancellationToken = default);

        Task RemoveAndAddTextScriptErrorsAsync(TextScriptValidationInfo textScriptValidationInfo, CancellationToken cancellationToken = default);

        Task<ICollection<ValidationModel>> GetTextScriptValidationErrorsAsync(ICollection<int> scriptIndices, System.Guid screenId, CancellationToken cancellationToken = default);

        Task RemoveErrorsAsync(RemoveErrorOptions options, CancellationToken cancellationToken = default);

        Task ReorderScriptBlockSectionsAsync(ScriptSectionReorderOptions options);
    }
}
