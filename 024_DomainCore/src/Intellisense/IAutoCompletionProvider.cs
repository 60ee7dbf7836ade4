using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;

namespace Domain.Core.Intellisense;

/// <summary>
/// 
/// 32. UI module must support a common mechanism to show helper to list all variables, etc as needed
/// in screen/recipe/report/symbol binding etc.
/// For example: when input to a string variable, after user inputs a seperate symbol, eg, double quotation,
/// then system shall list all string variables and language resources.
///
/// In addition to this, when there are () exists in an expression, the helper shall show the right parameter and its
/// data type(provided if any), format to help user input a correct formatted formula.
/// For example: if userships is used in recipe function, then the helper shall show its signature as  userships();
///
/// </summary>
public interface IAutoCompletionProvider
{
    /// <summary>
    /// Defines a global unique provider.
    /// </summary>
    string ProviderName { get; }

    /// <summary>
    /// Returns candidate items for the identifier found at the caret.
    /// </summary>
    Task<ICollection<AutoCompletionItem>> GetAutoCompletionListAsync(
        AutoCompletionInfo autoCompletionInfo,
        AutoCompletionRequest autoCompletionRequest,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The next three checks decide in which store, screen context and binding type this provider
    /// can be used.
    /// </summary>
    bool CanUseInStore(StoreType storeType);

    bool RequireScreenContext();

    bool CanUseWithBindingType(BindingType bindingType);
}
