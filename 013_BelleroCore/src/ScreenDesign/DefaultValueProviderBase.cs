using System.Collections.Generic;
using Bellero.ScriptServices;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace Bellero.Core.ScreenDesign
{
    /// <summary>
    /// Provides an interface for all default values providers.
    /// </summary>
    internal abstract class DefaultValueProviderBase : IDefaultValueProvider
    {
        protected DefaultValueProviderBase(IScriptProvider scriptProvider, IAppEnvService applicationEnvService, IThemeService themeService)
        {
            ScriptProvider = scriptProvider ?? throw Exceptions.ArgumentNull(nameof(scriptProvider));
            ApplicationEnvService = applicationEnvService ?? throw Exceptions.ArgumentNull(nameof(applicationEnvService));
            ThemeService = themeService ?? throw new System.ArgumentNullException(nameof(themeService));
        }

        /// <summary>
        ///     Gets the <see cref="IScriptProvider"/> instance.
        /// </summary>
        protected IScriptProvider ScriptProvider { get; }

        /// <summary>
        ///     Gets the <see cref="IAppEnvService"/> instance.
        /// </summary>
        protected IAppEnvService ApplicationEnvService { get; }

        /// <summary>
        /// Gets the <see cref="IThemeService"/> instance.
        /// </summary>
        protected IThemeService ThemeService { get; }

        /// <summary>
        /// Lookups here are case-sensitive; listed types get null rather than an empty collection,
        /// so callers must handle null.
        /// </summary>
        private static readonly HashSet<string> GraphicObjectNamesWithoutDefaultValues = new HashSet<string>
        {
            "Screen",
            "Content",
            "ContentDisplay",
            "SlideContentDisplay",
        };

        /// <inheritdoc />
        public PropertyInfoCollection GetDefaultValues(string actualTypeName)
        {
            // Null and empty names are both rejected before the exclusion check.
            if (string.IsNullOrEmpty(actualTypeName))
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(actualTypeName));
            }

            if (GraphicObjectNamesWithoutDefaultValues.Contains(actualTypeName))
            {
                return null;
            }

            return new PropertyInfoCollection(EnumeratePropertyValues(actualTypeName));
        }

        /// <summary>
        /// Enumerates the defined property values of object type based on the specified actual type name.
        /// </summary>
        /// <param name="actualTypeName">The actual type name of the object.</param>
        protected abstract IEnumerable<PropertyInfo> EnumeratePropertyValues(string actualTypeName);

        /// <summary>
        /// Converts the property data to <see cref="PropertyInfoCollection"/>.
        /// </summary>
        /// <param name="data">Collection to be converted to <see cref="PropertyInfoCollection"/>.</param>
        /// <param name="containerName">The group name.</param>
        /// <param name="index">The index of actual property.</param>
        /// <returns>The instance of the <see cref="PropertyInfoCollection"/>.</returns>
        protected PropertyInfoCollection ConvertToPropertyInfoCollection(IList<object> data, string containerName, int? index = null)
        {
            return new PropertyInfoCollection(EnumeratePropertyValues(data, containerName, index));
        }

        /// <summary>
        /// Enumerates property data recursively.
        /// </summary>
        /// <param name="data">The data to be enumerated.</param>
        /// <param name="containerName">The group name.</param>
        /// <param name="index">The index.</param>
        protected IEnumerable<PropertyInfo> EnumeratePropertyValues(IList<object> data, string containerName, int? index = null)
        {
            for (var idx = 0; idx < data.Count; ++idx)
            {
                var value = data[idx];

                // A table at list position idx passes idx as its index, so its name is built as
                // container[idx].Name rather than container.Name.
                if (value is Dictionary<string, object> propertyDictionary)
                {
                    foreach (var property in EnumeratePropertyValues(propertyDictionary, containerName, idx))
                    {
                        yield return property;
                    }
                }
                else if (value is IList<object> arrayList)
                {
                    // A nested list is named with the outer index, or 1 when none is given, for
                    // example "Colors" becomes "Colors[1]".
                    foreach (var property in EnumeratePropertyValues(arrayList, BuildPropertyFullName(containerName, null, index ?? 1),index))
                    {
                        yield return property;
                    }
                }
            }
        }

        private IEnumerable<PropertyInfo> EnumeratePropertyValues(IDictionary<string, object> propertyDictionary, string containerName, int? index)
        {
            // A table without Name is treated as a plain key/value map whose keys become property
            // names.
            if (!propertyDictionary.TryGetValue("Name", out var propertyName))
            {
                foreach (var propertyInfo in PropertyInfos(propertyDictionary, containerName, index))
                {
                    yield return propertyInfo;
                }
                yield break;
            }

            // "Default" wins over "Value" when both are present.
            var propertyValueTagName = propertyDictionary.ContainsKey("Default") ? "Default" : "Value";
            var propertyFullName = BuildPropertyFullName(containerName, propertyName, index);

            // A named entry with neither tag produces no properties.
            if (!propertyDictionary.TryGetValue(propertyValueTagName, out var defaultValue))
            {
                yield break;
            }

            foreach (var propertyInfo in GetDefaultValues(propertyDictionary, index, defaultValue, propertyFullName))
            {
                yield return propertyInfo;
            }
        }

        private IEnumerable<PropertyInfo> GetDefaultValues(IDictionary<string, object> propertyDictionary, int? index, object defaultValue, string propertyFullName)
        {
            if (defaultValue is IList<object> valueList)
            {
                foreach (var propertyInfo in EnumeratePropertyValues(valueList, propertyFullName))
                {
                    yield return propertyInfo;
                }
            }
            else if (defaultValue is IDictionary<string, object> valueDictionary)
            {
                foreach (var propertyInfo in EnumeratePropertyValues(valueDictionary, propertyFullName, index))
                {
                    yield return propertyInfo;
                }
            }
            else
            {
                // Leaf values without a Type entry are skipped silently.
                if (propertyDictionary.TryGetValue("Type", out var type))
                {
                    // Brackets are flattened into dotted segments, for example "Items[2]" becomes
                    // "Items.2".
                    yield return new PropertyInfo(propertyFullName.Replace('[', '.').Replace("]", ""), defaultValue, type.ToString());
                }
            }
        }

        private IEnumerable<PropertyInfo> PropertyInfos(IDictionary<string, object> propertyDictionary, string containerName, int? index)
        {
            foreach (var property in propertyDictionary)
            {
                var propertyFullName = BuildPropertyFullName(containerName, property.Key, index);

                if (property.Value is IList<object> arrayList)
                {
                    foreach (var propertyInfo in EnumeratePropertyValues(arrayList, propertyFullName))
                    {
                        yield return propertyInfo;
                    }
                }
                else if (property.Value is IDictionary<string, object> propertyInformations)
                {
                    // Nested tables under a plain key are given no index, so their names extend
                    // with dots.
                    foreach (var propertyInfo in EnumeratePropertyValues(propertyInformations, propertyFullName, default))
                    {
                        yield return propertyInfo;
                    }
                }
                else
                {
                    // The primitive type is inferred from the runtime value; null or unmapped
                    // types become Unknown.
                    yield return new PropertyInfo(propertyFullName, property.Value,
                        PrimitiveValueConverter.ToPrimitiveType(property.Value?.GetType()) ?? PrimitiveType.Unknown);
                }
            }
        }

        /// <summary>
        /// Builds the proper property full name.
        /// </summary>
        /// <param name="containerName">The group name.</param>
        /// <param name="value">The property value.</param>
        /// <param name="index">The property index.</param>
        /// <returns>The property full name.</returns>
        /// <remarks>
        /// this method would return combination of group name and value if both are available.
        /// Else return one of them.
        /// </remarks>
        private static string BuildPropertyFullName(string containerName, object value, int? index)
        {
            // With no container the value alone is the name; a null value here throws
            // NullReferenceException.
            if (string.IsNullOrEmpty(containerName))
            {
                return value.ToString();
            }

            // When an index is given the name is container plus index, followed by the value
            // when one is available.
            if (index != null)
            {
                return value == null
                    ? $"{containerName}[{index.ToString()}]"
                    : $"{containerName}[{index.ToString()}].{value}";
            }

            containerName += $".{value}";
            return containerName;
        }
    }
}
