using Domain.Core.BindingSystem;

namespace Domain.Core.CrossReferenceManagement
{
    /// <summary>
    /// Defines an interface for replacing <see cref="BindingSource"/> new <see cref="BindingSource"/>
    /// </summary>
    internal interface ICrossReferenceReplacer
    {
        /// <summary>
        /// Replaces the <see cref="BindingSource"/> new <see cref="BindingSource"/>.
        /// </summary>
        /// <param name="replaceInfo">The "BindingSource" which is to be replaced and its replacement.</param>
        /// <param name="replaceAdditionalOption">Additional options to configure the replace operation</param>
        /// <returns>Return the replacement count of the old <see cref="BindingSource"/></returns>
        Task<int> ReplaceAsync(
            ReplaceInfoBase replaceInfo,
            ReplaceAdditionalOption replaceAdditionalOption);

        /// <summary>
        /// Gets the list of inconsistent items after the replacement
        /// </summary>
        /// <param name="replaceInfo">The "BindingSource" which is to be replaced and its replacement.</param>
        /// <returns>Returns the list of inconsistent items</returns>
        IAsyncEnumerable<IReferenceItem> GetInconsistentItems(
            ReplaceInfoBase replaceInfo);

        /// <summary>
        /// Checks if the specified <see cref="BindingSource"/> exists
        /// </summary>
        /// <param name="replaceInfo">The "BindingSource" which is to be replaced and its replacement.</param>
        /// <param name="sourceBindingType">The the Binding Type of the Object indicated by <paramref name="replaceInfo"/>.Source</param>
        /// <returns>Returns if the object exists</returns>
        Task<bool> DoesBindingSourceExist(
            ReplaceInfoBase replaceInfo,
            BindingType sourceBindingType);
    }

    /// <summary>
    /// Replacer registered for the replace info kind <typeparamref name="TReplaceInfo"/>.
    /// </summary>
    internal interface ICrossReferenceReplacer<TReplaceInfo> : ICrossReferenceReplacer
        where TReplaceInfo : ReplaceInfoBase
    {
    }
}
