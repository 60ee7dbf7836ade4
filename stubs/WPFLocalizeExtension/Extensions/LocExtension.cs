// Stand-in for WPFLocalizeExtension's LocExtension, in the static form the callers use: the value of a compiled
// resource, named "Assembly:Dictionary:Key" (e.g. "Bellero.Main.Localization:LocalizedStrings:MSG_TITLE"), in a
// culture. The assembly is found among the loaded ones or loaded by name; the dictionary is the .resx resource of
// that name in it (at any folder/namespace depth); the culture's satellite assembly is used where one exists, with
// the usual fallback to the neutral resources. A key that can't be resolved gives T's default.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    public static class LocExtension
    {
        private const string ResourcesExtension = ".resources";

        private static readonly ConcurrentDictionary<string, ResourceManager> ResourceManagers =
            new ConcurrentDictionary<string, ResourceManager>(StringComparer.Ordinal);

        /// <summary>
        /// A null culture means LocalizeDictionary's culture. The target is the object the value is meant for; the
        /// lookup doesn't depend on it, and the one caller passes none, so it names no WPF type: the domain's
        /// localization (013's provider) runs where WindowsBase can't be loaded, as under the tests.
        /// </summary>
        public static T GetLocalizedValue<T>(string key, CultureInfo culture, object target)
        {
            var parts = key?.Split(':');
            if (parts == null || parts.Length != 3 || parts.Any(string.IsNullOrEmpty))
            {
                return default;
            }

            // Only dictionaries that were found are kept, so an assembly loaded later is still found then.
            var dictionaryKey = parts[0] + ":" + parts[1];
            if (!ResourceManagers.TryGetValue(dictionaryKey, out var resourceManager))
            {
                resourceManager = FindResourceManager(parts[0], parts[1]);
                if (resourceManager == null)
                {
                    return default;
                }

                resourceManager = ResourceManagers.GetOrAdd(dictionaryKey, resourceManager);
            }

            object value;
            try
            {
                value = resourceManager.GetObject(parts[2], culture ?? LocalizeDictionary.Instance.Culture);
            }
            catch (MissingManifestResourceException)
            {
                return default;
            }

            return value is T typed ? typed : default;
        }

        private static ResourceManager FindResourceManager(string assemblyName, string dictionaryName)
        {
            var assembly = FindAssembly(assemblyName);
            if (assembly == null)
            {
                return null;
            }

            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(
                name => name.EndsWith(ResourcesExtension, StringComparison.Ordinal)
                        && (name == dictionaryName + ResourcesExtension
                            || name.EndsWith("." + dictionaryName + ResourcesExtension, StringComparison.Ordinal)));
            if (resourceName == null)
            {
                return null;
            }

            return new ResourceManager(resourceName.Substring(0, resourceName.Length - ResourcesExtension.Length), assembly);
        }

        private static Assembly FindAssembly(string assemblyName)
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase));
            if (loaded != null)
            {
                return loaded;
            }

            try
            {
                return Assembly.Load(new AssemblyName(assemblyName));
            }
            catch (IOException)
            {
                // FileNotFoundException and FileLoadException: no such assembly beside the program.
                return null;
            }
            catch (BadImageFormatException)
            {
                return null;
            }
        }
    }
}
