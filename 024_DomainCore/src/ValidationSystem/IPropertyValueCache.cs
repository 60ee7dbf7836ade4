/*
 * Caches property collections per object type, optionally scoped to a screen by Guid. It serves
 * them by object id, by full name, for all objects or as global properties, together with counts,
 * available names, statuses and metadata. Entries arrive through explicit AddToCache calls or
 * through RequestToCache requests, including requests built from a ChangeInfoCollection. Bindings
 * are applied through UpdateBindings, with a flag for removal.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Domain.Core.BindingSystem;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
	internal interface IPropertyValueCache
    {
        Task<PropertyInfoCollection> GetGlobalPropertiesAsync(ObjectType objectType);

        Task<PropertyInfoCollection> GetPropertiesAsync(ObjectType objectType, Guid objectId, Guid? screenId = null);

        Task<PropertyInfoCollection> GetPropertiesByNameAsync(ObjectType objectType, string objectFullName, Guid? screenId = null);

        Task<ICollection<PropertyInfoCollection>> GetAllObjectPropertiesAsync(ObjectType objectType, Guid? screenId = null);

        Task<IReadOnlyCollection<string>> GetAvailablePropertyNamesAsync(ObjectType objectType, string subType, Guid objectId, Guid? screenId = null);

        /// <summary>
        /// Unlike the neighbouring lookups, screenId has no default here, so every caller must pass
        /// it, even when the value is null.
        /// </summary>
        Task<IDictionary<string, PropertyStatusInfo>> GetPropertiesWithStatusAsync(ObjectType objectType, string subType, Guid objectId, Guid? screenId);

        Task<IDictionary<string, ObjectMetadata>> GetObjectMetadataByNameAsync(ObjectType objectType, ICollection<string> objectFullNames, Guid? screenId = null);

        Task<int> GetAllCountAsync(ObjectType objectType, Guid? screenId = null);

        void UpdateBindings(ICollection<Binding> bindings, bool isRemove = false);

        void RequestToCache(Guid objectId, ObjectType objectType, Guid? screenId = null);

        void RequestToCache(ObjectType objectType);

        void RequestToCacheChangedObjects(ChangeInfoCollection changes);

        void AddToCache(PropertyInfoCollection objectProperties, ObjectType objectType, Guid? screenUniqueId);

        void AddToCache(IEnumerable<PropertyInfoCollection> objectProperties, ObjectType objectType, Guid? screenUniqueId);
    }
}
