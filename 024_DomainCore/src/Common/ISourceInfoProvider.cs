namespace Domain.Core.Common
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// The source information provider to fetch values from its source.
    /// </summary>
    public interface ISourceInfoProvider
    {
        /// <summary>
        /// Gets the source metadata.
        /// </summary>
        /// <param name="objectIds">The object ids.</param>
        /// <returns>ObjectMetadata by object id</returns>
        Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync(ICollection<Guid> objectIds);

        /// <summary>
        /// Gets the property values.
        /// </summary>
        /// <param name="objectUniqueIds">The object ids.</param>
        /// <returns>List of PropertyInfoCollection</returns>
        Task<IList<PropertyInfoCollection>> GetPropertyValuesAsync(ICollection<Guid> objectUniqueIds);

        /// <summary>
        /// Gets the property values by name.
        /// </summary>
        /// <param name="objectFullNames">The object full names.</param>
        /// <returns>List of PropertyInfoCollection</returns>
        Task<IList<PropertyInfoCollection>> GetPropertyValuesByNameAsync(ICollection<string> objectFullNames);

        /// <summary>
        /// Gets the count of all objects.
        /// </summary>
        /// <returns>The number of objects.</returns>
        Task<int> GetAllCountAsync();
    }
}
