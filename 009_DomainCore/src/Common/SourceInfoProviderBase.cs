/*
 * Generic source provider that hands every lookup to a service of type TService. Models are always
 * requested with IncludeAdditionalData set, and each one is converted into a
 * PropertyInfoCollection. The public query methods forward to protected virtual overrides, so a
 * derived class can change how models are fetched while keeping the same conversion. Conversion
 * only works for models that are property objects. After wrapping, the AddAdditionalProperties
 * hook lets a derived class add more properties.
 */
using Bellero.Shared;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Bellero.Shared.Extensions.AsyncEnumerableExtensions;
using static Bellero.Shared.Extensions.TypeExtensions;

namespace Domain.Core.Common
{
    public class SourceInfoProviderBase<TService, TModel> : ISourceInfoProvider,
        IModelToPropertyCollectionConverter<TModel>
        where TService : IServiceBase where TModel : class, IUniqueModel
    {
        public TService Service { get; }

        public SourceInfoProviderBase(TService service)
        {
            // Throws at construction if the service is null, so later calls can rely on Service
            // being set.
            Service = service ?? throw Exceptions.ArgumentNull(nameof(service));
        }

        /// <summary>
        /// Unlike the by-name method, this performs no null check of its own, so handling of a null
        /// id collection rests on the override and the service.
        /// </summary>
        public Task<IList<PropertyInfoCollection>> GetPropertyValuesAsync(ICollection<Guid> objectUniqueIds)
        {
            return GetPropertyValuesOverrideAsync(objectUniqueIds);
        }

        protected virtual async Task<IList<PropertyInfoCollection>> GetPropertyValuesOverrideAsync(ICollection<Guid> objectUniqueIds)
        {
            // Each model coming back from the service is converted as it arrives, and the whole
            // stream is gathered into a list before the task completes.
            return await Service.GetByIdsAsync<TModel>(objectUniqueIds, new GetOptions { IncludeAdditionalData = true })
                                .Select(ConvertToPropertyInfoCollection)
                                .ToListAsync()
                                .ConfigureAwait(false);
        }

        public Task<IList<PropertyInfoCollection>> GetPropertyValuesByNameAsync(ICollection<string> objectFullNames)
        {
            if (objectFullNames is null)
                throw new ArgumentNullException(nameof(objectFullNames));

            // Dispatches to the string overload of GetPropertyValuesOverrideAsync, which fetches
            // models by their full names.
            return GetPropertyValuesOverrideAsync(objectFullNames);
        }

        protected virtual async Task<IList<PropertyInfoCollection>> GetPropertyValuesOverrideAsync(ICollection<string> objectFullNames)
        {
            return await Service.GetByNamesAsync<TModel>(objectFullNames, new GetOptions { IncludeAdditionalData = true })
                                .Select(ConvertToPropertyInfoCollection)
                                .ToListAsync()
                                .ConfigureAwait(false);
        }

        /// <exception cref="ArgumentNullException"><paramref name="model"/> is <see langword="null"/>.</exception>
        public PropertyInfoCollection ConvertToPropertyInfoCollection(object model)
        {
            if (model is null)
                throw new ArgumentNullException(nameof(model));

            return ConvertToPropertyInfoCollection(model.Cast<TModel>());
        }

        /// <exception cref="ArgumentNullException"><paramref name="model"/> is <see langword="null"/>.</exception>
        public virtual PropertyInfoCollection ConvertToPropertyInfoCollection(TModel model)
        {
            if (model is null)
                throw new ArgumentNullException(nameof(model));

            // Models that are not PropertyObject instances cause a NotSupported exception whose
            // message names the model's runtime type, so derived classes working with other model
            // kinds must override this method.
            var properties = model is PropertyObject obj ? new PropertyInfoCollectionWrapper(obj) : throw Exceptions.NotSupported($"Conversion from '{model.GetType()}' to {nameof(PropertyInfoCollection)} is not supported.");
            // Runs after wrapping, so any properties a derived class adds go into the same wrapper
            // that is returned.
            AddAdditionalProperties(properties, model);
            return properties;
        }

        /// <summary>
        /// Does nothing by default; derived classes override it to add properties to the
        /// collection.
        /// </summary>
        protected virtual void AddAdditionalProperties(PropertyInfoCollectionWrapper properties, TModel model)
        {

        }

        /// <summary>
        /// Checks that ids are present, then passes the lookup straight to the service,
        /// parameterised by TModel.
        /// </summary>
        public virtual Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync(ICollection<Guid> objectIds)
        {
            if (objectIds is null)
                throw Exceptions.ArgumentNull(nameof(objectIds));

            return Service.GetSourceMetadataAsync<TModel>(objectIds);
        }

        public virtual Task<int> GetAllCountAsync()
        {
            // The count comes from the service for TModel.
            return Service.GetAllCountAsync<TModel>();
        }

    }
}
