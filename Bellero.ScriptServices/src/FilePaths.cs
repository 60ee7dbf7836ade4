using System;
using System.IO;
using System.Linq;

namespace Bellero.ScriptServices
{
    /// <summary>
    /// Where the scripts, fonts and resources of the editor live, all below the application's base directory:
    /// <code>
    /// CommonScripts/                              CommonScriptsPath, BelleRoScriptsPath
    ///     *.lua                                   run once into the global environment when the provider starts
    ///                                             (enums such as ProportionalMode, StandardColors,
    ///                                             GlobalPropertyDefinition)
    ///     Colors/*.lua                            colour sets
    ///     GraphicObjects/                         GraphicObjectsBaseDirPath
    ///         {Type}/                             View, BTViewModel, PropertyDefinition, PrivatePropertyDefinition,
    ///                                             Settings (toolchest size and order) of one graphic object type
    ///         Theme/{Theme}/{Type}/               the theme's PropertyValues, PrivatePropertyValues, Settings and
    ///                                             any View or BTViewModel that overrides the type's own
    ///     LayoutObjects/                          LayoutObjectsScriptRootPath
    ///         {Type}/                             Settings, View, PropertyDefinition, PropertyValues and the bellero
    ///                                             script {Type}.lua of one layout (container) type
    ///     Theme/                                  BelleRoScriptsThemePath
    ///         Default/{Type}/{Type}.lua           bellero script merged last into a graphic object's script
    ///         {Theme}/DataBox/PropertyValues.lua  DataBox values of a theme
    /// BelleroData/Fonts/                          FontsPath
    /// BelleroData/Resources/                      ResourcesPath
    /// </code>
    /// </summary>
    public static class FilePaths
    {
        /// <summary>
        /// Folder of the graphic object types below <see cref="BelleRoScriptsPath"/>.
        /// </summary>
        public const string GraphicObjectFolderName = "GraphicObjects";

        /// <summary>
        /// Folder of the layout (container) types below <see cref="BelleRoScriptsPath"/>.
        /// </summary>
        public const string LayoutObjectFolderName = "LayoutObjects";

        private const string ThemeFolderName = "Theme";

        private static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Root of all scripts; its top-level .lua files make up the global environment.
        /// </summary>
        public static string CommonScriptsPath { get; } = Path.Combine(BaseDirectory, "CommonScripts");

        /// <summary>
        /// Root that the bellero script folders and the type folders are resolved against.
        /// </summary>
        public static string BelleRoScriptsPath { get; } = CommonScriptsPath;

        /// <summary>
        /// Folder holding one folder per theme of bellero scripts.
        /// </summary>
        public static string BelleRoScriptsThemePath { get; } = Path.Combine(BelleRoScriptsPath, ThemeFolderName);

        /// <summary>
        /// Folder holding one folder per graphic object type; its Theme folder holds the themes.
        /// </summary>
        public static string GraphicObjectsBaseDirPath { get; } = Path.Combine(BelleRoScriptsPath, GraphicObjectFolderName);

        /// <summary>
        /// Folder holding one folder per layout (container) type.
        /// </summary>
        public static string LayoutObjectsScriptRootPath { get; } = Path.Combine(BelleRoScriptsPath, LayoutObjectFolderName);

        /// <summary>
        /// Font files that scripts and fonts name by file name.
        /// </summary>
        public static string FontsPath { get; } = Path.Combine(BaseDirectory, "BelleroData", "Fonts");

        /// <summary>
        /// Images the drawing falls back on, such as PlaceHolder.png.
        /// </summary>
        public static string ResourcesPath { get; } = Path.Combine(BaseDirectory, "BelleroData", "Resources");

        /// <summary>
        /// Returns the full path of <paramref name="relativePath"/> in the first of <paramref name="dirs"/> that holds
        /// it, or null when none does. Either slash separates folders in <paramref name="relativePath"/>; null or
        /// empty entries of <paramref name="dirs"/> are skipped.
        /// </summary>
        public static string GetAnyFilePath(string relativePath, params string[] dirs)
        {
            if (string.IsNullOrEmpty(relativePath) || dirs == null)
            {
                return null;
            }

            var path = ToLocalSeparators(relativePath);
            return dirs.Where(d => !string.IsNullOrEmpty(d))
                       .Select(d => Path.Combine(d, path))
                       .FirstOrDefault(File.Exists);
        }

        /// <summary>
        /// Returns the path of the bellero script <paramref name="fileName"/>, searched below
        /// <see cref="BelleRoScriptsPath"/> in the nested <paramref name="folders"/> from the deepest up: for
        /// { "Theme", "Default", "Lamp" } that is Theme/Default/Lamp, then Theme/Default, then Theme. Null when no
        /// level holds the file.
        /// </summary>
        public static string GetBelleroScriptFilePath(string fileName, params string[] folders)
        {
            if (string.IsNullOrEmpty(fileName) || folders == null)
            {
                return null;
            }

            var levels = folders.Where(f => !string.IsNullOrEmpty(f)).Select(ToLocalSeparators).ToArray();
            for (var depth = levels.Length; depth > 0; depth--)
            {
                var path = Path.Combine(new[] { BelleRoScriptsPath }.Concat(levels.Take(depth)).Append(ToLocalSeparators(fileName)).ToArray());
                if (File.Exists(path))
                {
                    return path;
                }
            }

            return null;
        }

        private static string ToLocalSeparators(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
