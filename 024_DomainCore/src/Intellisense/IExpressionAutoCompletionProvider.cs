using System.Collections.Generic;

namespace Domain.Core.Intellisense;

/// <summary>
/// Supplies the items allowed in expressions.
/// </summary>
public interface IExpressionAutoCompletionProvider
{
    /// <summary>
    /// Get supported items in ExpressionOperation.
    /// </summary>
    IList<AutoCompletionItem> GetSupportedItems();
}
