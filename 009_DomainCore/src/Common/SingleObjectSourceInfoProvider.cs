/*
 * Presents a single property object as a source of property values and metadata. Each query calls
 * GetObjectAsync once, then returns that object alone or an empty result, depending on whether its
 * UniqueId or FullName appears in the request. The count is fixed at one, and conversion wraps the
 * object in a PropertyInfoCollectionWrapper.
 */
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Bellero.Shared.Extensions.TypeExtensions;

namespace Domain.Core.Common
{
    internal abstract class SingleObjectSourceInfoProvider<TModel> : ISourceInfoProvider, IModelToPropertyCollectionConverter<TModel>
        where TModel : PropertyObject
    {
        /// <summary>
        /// Supplies the one object every query works on; the query methods here call it on every
        /// request and keep no copy of the result.
        /// </summary>
        protected abstract Task<TModel> GetObjectAsync();

        public async Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync(ICollection<Guid> objectIds)
        {
            var resource = await GetObjectAsync().ConfigureAwait(false);
            var result = new Dictionary<Guid, ObjectMetadata>();
            // An object whose id is not requested yields an empty dictionary rather than an error.
            if (objectIds.Contains(resource.UniqueId))
                result.Add(resource.UniqueId, ObjectMetadata.FromPropertyObject(resource));

            return result;
        }

        public async Task<IList<PropertyInfoCollection>> GetPropertyValuesAsync(ICollection<Guid> objectUniqueIds)
        {
            var resource = await GetObjectAsync().ConfigureAwait(false);
            var result = new List<PropertyInfoCollection>();
            // A null id collection is treated as no filter, so the single object is always
            // returned; a collection that omits its id gives an empty list.
            if (objectUniqueIds is null || objectUniqueIds.Contains(resource.UniqueId))
                result.Add(ConvertToPropertyInfoCollection(resource));

            return result;
        }

        public Task<IList<PropertyInfoCollection>> GetPropertyValuesByNameAsync(ICollection<string> objectFullNames)
        {
            if (objectFullNames is null)
                throw new ArgumentNullException(nameof(objectFullNames));

            return GetPropertyValuesCoreAsync(objectFullNames);
        }

        private async Task<IList<PropertyInfoCollection>> GetPropertyValuesCoreAsync(ICollection<string> objectFullNames)
        {
            var resource = await GetObjectAsync().ConfigureAwait(false);
            var result = new List<PropertyInfoCollection>();
            var resourceName = resource.FullName;
            // An object with a null or empty FullName can never be matched by name, so the result
            // is empty whatever names were asked for.
            if (string.IsNullOrEmpty(resourceName))
                return result;

            if (objectFullNames.Contains(resourceName))
                result.Add(ConvertToPropertyInfoCollection(resource));

            return result;
        }

        public Task<int> GetAllCountAsync()
        {
            // Reports one without calling GetObjectAsync.
            return Task.FromResult(1);
        }

        /// <exception cref="ArgumentNullException"><paramref name="model"/> is <see langword="null"/>.</exception>
        public PropertyInfoCollection ConvertToPropertyInfoCollection(object model)
        {
            if (model is null)
                throw new ArgumentNullException(nameof(model));

            // Turns the untyped argument into TModel and then defers to the typed overload, which
            // derived classes may override.
            return ConvertToPropertyInfoCollection(model.Cast<TModel>());
        }

        public virtual PropertyInfoCollection ConvertToPropertyInfoCollection(TModel model)
        {
            return new PropertyInfoCollectionWrapper(model);
        }
    }
}
