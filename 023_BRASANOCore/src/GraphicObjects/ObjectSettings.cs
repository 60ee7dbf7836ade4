using System;
using System.Collections.Concurrent;
using System.IO;
using Bellero.ScriptServices;
using Bellero.ScriptServices.Interfaces;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace BRASANO.Core.GraphicObjects
{
    /// <summary>
    /// Provides default values for dynamic viewbox sizes
    /// -paletteItemStretch used by toolchest (i.e. only Fill or Uniform)
    /// </summary>
    public class ObjectSettings
    {
        private const int DefaultDesiredWidth = 100;
        private const int DefaultDesiredHeight = 50;

        /// <summary>
        /// Shared by every type that has no settings file or whose script yields no table, so
        /// callers must not expect a distinct instance per type.
        /// </summary>
        private static readonly ObjectSettings Default = new ObjectSettings();

        /// <summary>
        /// Keys ignore case, so "Button" and "button" share one cache entry and one settings file
        /// lookup.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ObjectSettings> Settings =
            new ConcurrentDictionary<string, ObjectSettings>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// [int] Order in UI shared by templates in toolchest. Default value is 0
        /// </summary>
        public int Order { get; private set; }
        /// <summary>
        /// [int] Desired width in DIP. Default value is <see cref="DefaultDesiredWidth"/>
        /// </summary>
        public int DesiredWidth { get; private set; } = DefaultDesiredWidth;
        /// <summary>
        /// [int] Desired height in DIP. Default value is <see cref="DefaultDesiredHeight"/>
        /// </summary>
        public int DesiredHeight { get; private set; } = DefaultDesiredHeight;
        /// <summary>
        /// [bool] Indicates if the object is visible in toolchest. Default value is <value>true</value>
        /// </summary>
        public bool IsToolChestItem { get; private set; } = true;
        /// <summary>
        /// [System.Windows.Media.Stretch] Stretch of the items in toolchest. Default value is <see cref="System.Windows.Media.Stretch.Fill"/>
        /// </summary>
        public System.Windows.Media.Stretch ToolChestItemStretch { get; private set; } = System.Windows.Media.Stretch.Fill;

        public static ObjectSettings GetSettings(string type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // GetOrAdd may call ReadSettings more than once for the same type when threads race,
            // but only one result is stored, so the script file can be read twice while every
            // caller still gets the same cached instance.
            return Settings.GetOrAdd(type, ReadSettings);
        }

        private static ObjectSettings ReadSettings(string type)
        {
            // Container types and the two content displays read their settings from the layout
            // object folder; every other type reads them from the graphic object folder.
            var isMetaObject = type.TryParseToEnum<ContainerType>(out _) ||
                               type == "ContentDisplay" ||
                               type == "SlideContentDisplay";

            var filePath = Path.Combine(
                Path.Combine(
                    FilePaths.BelleRoScriptsPath,
                    isMetaObject ? FilePaths.LayoutObjectFolderName : FilePaths.GraphicObjectFolderName),
                type,
                "Settings.lua");

            // A missing file is cached as Default, so a file added later is not picked up until
            // the process restarts.
            if (!File.Exists(filePath))
            {
                return Default;
            }

            var scriptTable = ScriptProvider.Instance.Get(filePath, false, true);
            if (scriptTable != null)
            {
                return CreateSettings(scriptTable);
            }

            return Default;
        }

        private static ObjectSettings CreateSettings(IScriptTable table)
        {
            var result = new ObjectSettings();

            // Unknown keys are ignored, and a later duplicate key overwrites an earlier one.
            foreach (var pair in table.Mapping())
            {
                switch (pair.Key)
                {
                    case "Order":
                        // A value that fails to convert falls back to the built-in default instead
                        // of raising, so a bad entry such as DesiredWidth = "wide" still yields
                        // 100.
                        result.Order = ConvertTo(pair.Value, 0);
                        break;
                    case "DesiredWidth":
                        result.DesiredWidth = ConvertTo(pair.Value, DefaultDesiredWidth);
                        break;
                    case "DesiredHeight":
                        result.DesiredHeight = ConvertTo(pair.Value, DefaultDesiredHeight);
                        break;
                    case "IsToolChestItem":
                        result.IsToolChestItem = ConvertTo(pair.Value, true);
                        break;
                    case "ToolChestItemStretch":
                        // A stretch value that fails to convert leaves the Fill default in place.
                        if (PrimitiveValueConverter.TryConvert(pair.Value, out System.Windows.Media.Stretch stretch))
                        {
                            result.ToolChestItemStretch = stretch;
                        }
                        break;
                }
            }

            return result;
        }

        private static T ConvertTo<T>(object input, T defaultValue)
        {
            if (!PrimitiveValueConverter.TryConvert(input, out T result))
            {
                return defaultValue;
            }

            return result;
        }
    }

    public sealed class GraphicObjectDefaultSizeProvider : IGraphicObjectDefaultSizeProvider
    {
        /// <summary>
        /// Returns the default size of a graphic object or layout
        /// </summary>
        public GraphicObjectSize GetSizeInfo(string type)
        {
            // A null type throws ArgumentNullException from GetSettings.
            var settings = ObjectSettings.GetSettings(type);

            return new GraphicObjectSize(settings.DesiredWidth, settings.DesiredHeight);
        }
    }
}
