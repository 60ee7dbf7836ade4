using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using Domain.Core.BindingSystem;

namespace Domain.Core.CrossReferenceManagement;

/// <summary>
/// Contract for Cross Reference implementation in upper layer
/// </summary>
public interface ICrossReferenceService
{
    /// <summary>
    /// Crteate Cross Reference items based on the given operators in SearchInfoBase
    /// </summary>
    /// <param name="searchInfo">Include search paramenters</param>
    /// <param name="token">Cancellation Token</param>
    /// <returns>Returns corresponding Cross Reference items</returns>
    IAsyncEnumerable<IReferenceItem> SearchAsync(SearchInfoBase searchInfo, CancellationToken token);

    /// <summary>
    /// Get the parent items of orphaned bindings
    /// </summary>
    /// <param name="replaceInfoBase">Include replace paramenters</param>
    /// <returns>Returns an enumerable of reference items</returns>
    IAsyncEnumerable<IReferenceItem> GetInconsistentItems(ReplaceInfoBase replaceInfoBase);

    /// <summary>
    /// Update the corresponding bindings
    /// </summary>
    /// <param name="replaceInfo">Replacement option for bindings</param>
    /// <param name="replaceAdditionalOption">Replace additional Option</param>
    /// <returns>Returns the number of replaced items</returns>
    Task<int> ReplaceAsync(ReplaceInfoBase replaceInfo, ReplaceAdditionalOption replaceAdditionalOption);

    /// <summary>
    /// Check whether given binding id is available in table or not
    /// </summary>
    /// <param name="replaceInfo">Replacement option for bindings</param>
    /// <param name="sourceBindingType">Source binding type</param>
    /// <returns>Returns the presence of binding source</returns>
    Task<bool> DoesBindingSourceExist(ReplaceInfoBase replaceInfo, BindingType sourceBindingType);
}

/// <summary>
/// Sources of a value that are not bindings, such as text typed in directly or a security level.
/// </summary>
[SuppressMessage("Design", "CA1822:Mark members as static",
Justification = "Reviewed. Suppression is OK here.")]
public enum NonBindingSourceType
{
    /// <summary>
    /// Values are implicit, so any stored number depends on this order.
    /// </summary>
    DirectText,
    SecurityLevel,
    TargetSecurityLevel
}
