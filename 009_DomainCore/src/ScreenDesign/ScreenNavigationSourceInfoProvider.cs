/*
 * Turns screen-design objects held by an IScreenDesignRepository into PropertyInfoCollection
 * results for a single object type, fixed at construction along with an optional screen id.
 * Lookups by id, with no ids, or by full name all fetch PropertyObject models from the repository
 * and run them through ConvertToPropertyInfoCollection. That conversion wraps each model and adds
 * an "@IgnoreNameValidation" flag for the screens folder and the two system keypad types. Counting
 * is not supported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign.Internals;
using JetBrains.Annotations;
using Object = System.Object;

namespace Domain.Core.ScreenDesign
{
#nullable enable
    internal class ScreenNavigationSourceInfoProvider : ISourceInfoProvider, IModelToPropertyCollectionConverter<PropertyObject>
    {
        private readonly ObjectType _objectType;
        private readonly IScreenDesignRepository _screenDesignRepository;
        private readonly Guid? _screenId;

        public ScreenNavigationSourceInfoProvider(ObjectType objectType,
            IScreenDesignRepository screenDesignRepository,
            Guid? screenId)
        {
            _objectType = objectType;
            _screenDesignRepository = screenDesignRepository;
            _screenId = screenId;
        }

        /// <inheritdoc />
        public Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync(ICollection<Guid> objectIds)
        {
            // Metadata is fetched only for this provider's object type, whatever kinds the ids
            // belong to.
            return _screenDesignRepository.GetSourceMetadataAsync(objectIds, _objectType);
        }

        /// <inheritdoc />
        public async Task<IList<PropertyInfoCollection>> GetPropertyValuesAsync(ICollection<Guid>? objectUniqueIds)
        {
            // A null id collection means "everything of this type": a singleton type returns just
            // its one object, and other types gather every matching id from the repository.
            if (objectUniqueIds is null)
            {
                var obj = await TryGetSingleObjectAsync().ConfigureAwait(false);
                if (obj != null)
                {
                    // The singleton result is returned at once, so the repository's full object
                    // list is never scanned for these types.
                    return new[] {ConvertToPropertyInfoCollection(obj)};
                }

                // If the repository holds no objects of this type, the set is empty and the loop
                // below adds nothing, so an empty list is returned.
                objectUniqueIds = _screenDesignRepository.GetAllObjectInfo()
                    .Where(o => o.ObjectType == _objectType)
                    .Select(o => o.UniqueId)
                    .ToHashedSet();
            }

            var results = new List<PropertyInfoCollection>();
            // Models are converted as the asynchronous stream yields them, so results keep the
            // order in which the repository returns them.
            await foreach (var model in _screenDesignRepository
                .GetPropertyObjectsAsync(objectUniqueIds, _objectType)
                .ConfigureAwait(false))
            {
                results.Add(ConvertToPropertyInfoCollection(model));
            }

            return results;
        }

        [ItemCanBeNull]
        private Task<PropertyObject?> TryGetSingleObjectAsync()
        {
            // Only the screens folder and the two keypad types have a singleton object; every other
            // type yields null so the caller falls back to listing all objects.
            return _objectType switch
            {
                ObjectType.ScreensFolder => _screenDesignRepository.GetScreensFolderAsync(),
                ObjectType.SystemNumericKeypad or ObjectType.SystemStringKeypad => _screenDesignRepository.GetSystemKeypadAsync(_objectType),
                _ => Task.FromResult<PropertyObject?>(null)
            };
        }

        /// <inheritdoc/>
        public Task<IList<PropertyInfoCollection>> GetPropertyValuesByNameAsync(ICollection<string>? objectFullNames)
        {
            // The check runs synchronously here, so a null argument throws from this call itself
            // rather than surfacing through the returned task.
            if (objectFullNames is null) throw new ArgumentNullException(nameof(objectFullNames));

            return GetPropertyValuesByNamesAsync(objectFullNames);
        }

        private async Task<IList<PropertyInfoCollection>> GetPropertyValuesByNamesAsync(ICollection<string> objectFullNames)
        {
            // Matching is by exact full name via the collection's Contains; objects with no name
            // are never matched.
            var objectInfos = _screenDesignRepository.GetAllObjectInfo().Where(info => info.Name != null && objectFullNames.Contains(info.Name));

            var results = new List<PropertyInfoCollection>();
            foreach (var info in objectInfos)
            {
                PropertyObject model;
                // Screen, content and master screen names are matched only for the screen this provider
                // was created with; all other names must belong to this provider's object type.
                switch (info.ObjectType)
                {
                    case ObjectType.Screen:
                    case ObjectType.Content:
                    case ObjectType.MasterScreen:
                        // With no screen id, these names are skipped unless their own id is also
                        // null.
                        if (info.UniqueId != _screenId)
                        {
                            continue;
                        }

                        break;
                    default:
                        if (info.ObjectType != _objectType)
                        {
                            continue;
                        }
                        break;
                }

                // Each accepted object costs one awaited repository call, made one after another,
                // so a long name list means as many sequential round trips.
                model = await _screenDesignRepository.GetPropertyObjectAsync(info.UniqueId, info.ObjectType).ConfigureAwait(false);

                results.Add(ConvertToPropertyInfoCollection(model));
            }

            return results;
        }

        /// <inheritdoc/>
        public Task<int> GetAllCountAsync()
        {
            // Any caller asking this provider for a total count gets a NotSupportedException.
            throw new NotSupportedException();
        }

        /// <exception cref="ArgumentNullException">
        ///      <paramref name="model"/> is null.
        /// </exception>
        public PropertyInfoCollection ConvertToPropertyInfoCollection(PropertyObject model)
        {
            if (model is null) throw new ArgumentNullException(nameof(model));

            var propertyCollection = new PropertyInfoCollectionWrapper(model);
            // These are the same three types that TryGetSingleObjectAsync treats as singletons.
            if (model.Type == ObjectType.ScreensFolder ||
                model.Type == ObjectType.SystemNumericKeypad ||
                model.Type == ObjectType.SystemStringKeypad)
            {
                // For example, converting the screens folder yields the model's own properties
                // plus "@IgnoreNameValidation" set to true as a YesNo value.
                propertyCollection.Add(new PropertyInfo(
                    "@IgnoreNameValidation",
                    true,
                    PrimitiveType.YesNo
                ));
            }

            return propertyCollection;
        }

        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Base method doesn't have IFormatProvider to begin with.")]
        public PropertyInfoCollection ConvertToPropertyInfoCollection(Object model)
        {
            if (model is null) throw new ArgumentNullException(nameof(model));

            // The object is cast to PropertyObject and handled by the typed overload, so the flag
            // rule above applies here too.
            return ConvertToPropertyInfoCollection(model.Cast<PropertyObject>());
        }
    }
}
