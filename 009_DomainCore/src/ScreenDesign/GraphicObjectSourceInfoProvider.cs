/*
 * Answers read-only queries about the graphic objects of one screen. Each query gets the screen
 * afresh through the screen service factory, using the screen id and store info fixed at
 * construction. It then walks the whole child hierarchy below the screen. Lookups by id or by full
 * name stop once as many matches are found as keys were asked for. Each matched object is turned
 * into a PropertyInfoCollection by the conversion methods, which add computed entries such as
 * Type, parent type, root layout flags and editability flags.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    /// Creates the graphic objects.
    /// </summary>
    public class GraphicObjectSourceInfoProvider :
        ISourceInfoProvider,
        IModelToPropertyCollectionConverter<GraphicObject>
    {
        /// <summary>
        /// Identifies the screen to load and is also stamped on every metadata entry and property
        /// collection produced.
        /// </summary>
        private readonly Guid _screenId;
        private readonly StoreInfo _storeInfo;
        private readonly IScreenServiceFactory _screenServiceFactory;
        #region " Constructors "

        /// <summary>
        /// Initializes a new instance of <see cref="GraphicObjectSourceInfoProvider"/> class.
        /// </summary>
        /// <param name="screenId">The screen identifier.</param>
        /// <param name="storeInfo">The store information.</param>
        /// <param name="screenServiceFactory">The screen service factory.</param>
        public GraphicObjectSourceInfoProvider(Guid screenId, StoreInfo storeInfo, IScreenServiceFactory screenServiceFactory)
        {
            _screenId = screenId;
            _storeInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
            _screenServiceFactory = screenServiceFactory ?? throw new ArgumentNullException(nameof(screenServiceFactory));
        }

        #endregion " Constructors "

        #region " Public Methods "

        /// <summary>
        /// Gets source meta data for all objects in a screen.
        /// </summary>
        /// <param name="objectIds">The list of objects.</param>
        /// <returns>
        /// The dictionary with object unique identifier and <see cref="ObjectMetadata"/>.
        /// </returns>
        public Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync(ICollection<Guid> objectIds)
        {
            // The ids are turned into a searchable collection before the hierarchy walk, because
            // Contains is called once per object visited.
            objectIds = objectIds.ToSearchableCollection();
            return GetAllObjectMetadataAsync(po => objectIds.Contains(po.UniqueId), po => po.UniqueId, objectIds.Count);
        }

        /// <summary>
        /// Shared walk for metadata queries. It keeps objects matching predicate, keyed by
        /// keySelector, and stops once requiredCount entries exist. With three ids it returns after
        /// the third match, even if deeper objects remain unvisited.
        /// </summary>
        private async Task<IDictionary<TKey, ObjectMetadata>> GetAllObjectMetadataAsync<TKey>(Func<PropertyObject, bool> predicate, Func<PropertyObject, TKey> keySelector, int requiredCount)
        {
            var screen = await GetScreenAsync().ConfigureAwait(false);
            var result = new Dictionary<TKey, ObjectMetadata>(requiredCount);

            // A missing screen gives an empty dictionary instead of an exception.
            if (screen == null)
            {
                return result;
            }

            foreach (var graphicObject in screen.Children.EnumerateHierarchy(po => po.Children).Where(predicate))
            {
                // Dictionary.Add throws if two matched objects produce the same key.
                result.Add(keySelector(graphicObject), ObjectMetadata.FromPropertyObject(graphicObject, _screenId));
                if (requiredCount == result.Count)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the property value collections for the specified objects.
        /// </summary>
        /// <param name="objectUniqueIds">The unique object identifiers.</param>
        /// <returns>
        /// The property value collections as <see cref="IList{T}" />.
        /// </returns>
        public Task<IList<PropertyInfoCollection>> GetPropertyValuesAsync(ICollection<Guid> objectUniqueIds)
            => GetPropertyValuesCoreByIdsAsync(objectUniqueIds);

        private async Task<IList<PropertyInfoCollection>> GetPropertyValuesCoreByIdsAsync(ICollection<Guid> objectUniqueIds)
        {
            // A null id collection is kept as null, and the loop below then returns every object
            // in the screen.
            objectUniqueIds = objectUniqueIds?.ToSearchableCollection();
            var screen = await GetScreenAsync().ConfigureAwait(false);
            var result = new List<PropertyInfoCollection>();

            foreach (var graphicObject in screen.Children.Cast<GraphicObject>().EnumerateHierarchy(po => po.Children.Cast<GraphicObject>()))
            {
                if (objectUniqueIds == null)
                {
                    result.Add(ConvertToPropertyInfoCollection(graphicObject));
                }
                else if (objectUniqueIds.Contains(graphicObject.UniqueId))
                {
                    result.Add(ConvertToPropertyInfoCollection(graphicObject));
                    // Stops early once every requested id is found. For example, with two ids the
                    // walk ends at the second match.
                    if (objectUniqueIds.Count == result.Count)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the property value collections for specified objects by full name.
        /// </summary>
        /// <param name="objectFullNames">The full name of objects.</param>
        /// <returns>The property value collections as <see cref="IList{T}"/>.</returns>
        public Task<IList<PropertyInfoCollection>> GetPropertyValuesByNameAsync(ICollection<string> objectFullNames)
        {
            if (objectFullNames == null)
            {
                throw new ArgumentNullException(nameof(objectFullNames));
            }

            return GetPropertyValuesCoreByNamesAsync(objectFullNames);
        }

        private async Task<IList<PropertyInfoCollection>> GetPropertyValuesCoreByNamesAsync(ICollection<string> objectFullNames)
        {
            objectFullNames = objectFullNames.ToSearchableCollection();
            var screen = await GetScreenAsync().ConfigureAwait(false);

            var result = new List<PropertyInfoCollection>();
            // Matches on each object's FullName. With duplicate full names in the screen, the
            // early stop below can return the first matches twice over before reaching others.
            var graphicObjects = screen.Children.Cast<GraphicObject>()
                                                .EnumerateHierarchy(po => po.Children.Cast<GraphicObject>())
                                                .Where(propertyObject => objectFullNames.Contains(propertyObject.FullName));
            foreach (var graphicObject in graphicObjects)
            {
                result.Add(ConvertToPropertyInfoCollection(graphicObject));
                if (objectFullNames.Count == result.Count)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the count of all the objects in the specified screen.
        /// </summary>
        /// <returns>
        /// The total object count.
        /// </returns>
        public async Task<int> GetAllCountAsync()
        {
            var screen = await GetScreenAsync().ConfigureAwait(false);
            // Counts every descendant of the screen at all depths, but not the screen itself.
            return screen.Children.EnumerateHierarchy(c => c.Children).Count();
        }

        private Task<PropertyObject> GetScreenAsync() => GetScreenService().GetScreenAsync(default(CancellationToken));

        private IScreenService GetScreenService()
            => _screenServiceFactory.GetScreenService(_screenId, _storeInfo);
        #endregion " Public Methods "

        /// <summary>
        /// Converts the specified object.
        /// </summary>
        /// <param name="model">The object to convert.</param>
        /// <returns>
        /// The <see cref="PropertyInfoCollection" /> instance.
        /// </returns>
        public PropertyInfoCollection ConvertToPropertyInfoCollection(object model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Converts the untyped model to GraphicObject and delegates to the typed overload
            // below.
            return ConvertToPropertyInfoCollection(model.Cast<GraphicObject>());
        }

        /// <summary>
        /// Converts the specified object.
        /// </summary>
        /// <param name="model">The object to convert.</param>
        /// <returns>
        /// The <see cref="PropertyInfoCollection" /> instance.
        /// </returns>
        public PropertyInfoCollection ConvertToPropertyInfoCollection(GraphicObject model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var result = new PropertyInfoCollectionWrapper(model, _screenId);
            // The reported Type is the model's SubType, not its ObjectType.
            result.SetValue("Type", model.SubType, PrimitiveType.String);

            if (model.Parent != null)
            {
                // Falls back to the parent's ObjectType name when the parent has no subtype.
                var parentType = string.IsNullOrEmpty(model.Parent.SubType) ? model.Parent.Type.ToString() : model.Parent.SubType;
                result.SetValue("@ParentType", parentType, PrimitiveType.String);
            }

            var isRootLayout = IsRootLayout(model);
            if (isRootLayout)
            {
                // Only root layouts get IsRootContent, which is true when the layout sits directly
                // in a Content rather than a Screen.
                result.SetValue("IsRootContent", model.Parent is Content, PrimitiveType.Boolean);
            }
            result.SetValue("IsRootLayout", isRootLayout, PrimitiveType.Boolean);

            result.SetValue("IsSystem", model.IsSystem, PrimitiveType.Boolean);
            // Both flags are the inverse of ArePropertiesEditable, so a locked object is skipped
            // by validation and left out of available lists.
            result.SetValue("@IgnoreValidation", !model.ArePropertiesEditable, PrimitiveType.Boolean);
            result.SetValue("@IgnoreFromAvailableList", !model.ArePropertiesEditable, PrimitiveType.Boolean);

            return result;
        }

        /// <summary>
        /// An object is a root layout when its SubType parses as a LayoutType and its parent has no
        /// parent. This is the case for the layout that ScreenDesignFactory adds directly under a
        /// new screen or content. A layout of that type nested inside another object returns false.
        /// </summary>
        private static bool IsRootLayout(PropertyObject propertyObject)
        {
            if (propertyObject.SubType.TryParseToEnum<LayoutType>(out _))
            {
                return propertyObject.Parent?.Parent == null;
            }

            return false;
        }
    }
}
