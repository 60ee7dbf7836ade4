/*
 * Completion contract for editors. Each call takes the raw text and an optional prefix instead of
 * a stored document.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.Intellisense;

/// <summary>
/// For binding/recipe/etc case:
/// 1. Provide auto completion;
/// 2. Provide syntax check/highlight;
/// 3. Provide position finding.
/// </summary>
public interface IAutoCompletionService
{
    /// <summary>
    /// caretIndex is a position within text, and the optional prefix defaults to null.
    /// </summary>
    Task<AutoCompletionInfo> GetIdentifierForCompletionAsync(
        string text,
        int caretIndex,
        string prefix = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// This method returns a Task but, unlike the other two, its name has no Async suffix.
    /// </summary>
    Task<IList<SimpleToken>> GetSyntaxTokensForHighlight(string text, string prefix = null, CancellationToken cancellationToken = default);

    Task<AutoCompletionCollection> GetAutoCompletionListAsync(AutoCompletionRequest autoCompletionRequest,
        CancellationToken cancellationToken = default);
}
