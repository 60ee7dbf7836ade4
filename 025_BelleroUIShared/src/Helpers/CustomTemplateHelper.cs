/*
 * Loads XAML resource dictionaries by pack URI and returns single entries from them, cast to
 * DataTemplate or Style when asked. Each dictionary is loaded the first time its URI is used and
 * then stays cached for the life of the process.
 */
namespace Bellero.UI.Shared.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// Defines the <see cref="CustomTemplateHelper" />.
    /// </summary>
    public static class CustomTemplateHelper
    {
        private static readonly Dictionary<Uri, ResourceDictionary> Resources = new Dictionary<Uri, ResourceDictionary>();

        /// <summary>
        /// The as cast gives null when the key is missing or names a resource of another type.
        /// </summary>
        public static DataTemplate GetTemplate(string templateKey, Uri packUri) => GetResourceFromUri(templateKey, packUri) as DataTemplate;

        public static Style GetStyle(string styleKey, Uri packUri) => GetResourceFromUri(styleKey, packUri) as Style;

        public static object GetResourceFromUri(string resourceKey, Uri packUri)
        {
            if (resourceKey == null)
            {
                throw new ArgumentNullException(nameof(resourceKey));
            }

            if (packUri == null)
            {
                throw new ArgumentNullException(nameof(packUri));
            }

            return GetResourceFromUriCore(resourceKey, packUri);
        }

        private static object GetResourceFromUriCore(string resourceKey, Uri packUri)
        {
            // A URI whose component was not a ResourceDictionary is cached as null, so later
            // lookups return null without loading it again.
            if (Resources.TryGetValue(packUri, out var resource))
            {
                return resource?[resourceKey];
            }

            // If LoadComponent throws, nothing is cached and the next call tries again.
            resource = Application.LoadComponent(packUri) as ResourceDictionary;
            Resources[packUri] = resource;
            return resource?[resourceKey];
        }
    }
}
