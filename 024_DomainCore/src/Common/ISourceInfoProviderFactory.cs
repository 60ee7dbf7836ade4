namespace Domain.Core.Common
{
    using System;

    /// <summary>
    /// Type of the IService Factory for a given object type.
    /// </summary>
    public interface ISourceInfoProviderFactory
    {
        /// <summary>
        /// Gets the information provider.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="storeInfo">The store identifier.</param>
        /// <param name="screenUniqueId">The screen unique identifier.</param>
        /// <returns>ISourceInfoProvider object associated with the given source type.</returns>
        ISourceInfoProvider GetSourceInfoProvider(
            ObjectType objectType,
            StoreInfo storeInfo,
            Guid? screenUniqueId = null);

        /// <summary>
        /// Gets the model to property collection converter.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="storeInfo">The store identifier.</param>
        /// <param name="screenUniqueId">The screen unique identifier.</param>
        /// <returns>The converter for the given object type.</returns>
        IModelToPropertyCollectionConverter GetModelToPropertyCollectionConverter(
            ObjectType objectType,
            StoreInfo storeInfo,
            Guid? screenUniqueId);

        /// <summary>
        /// Determines whether [is global type] [the specified object type].
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>
        ///   <c>true</c> if [is global type] [the specified object type]; otherwise, <c>false</c>.
        /// </returns>
        bool IsGlobalType(ObjectType objectType);
    }
}
