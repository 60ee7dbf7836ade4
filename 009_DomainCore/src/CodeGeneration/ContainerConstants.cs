/*
 * Shared lookup tables used by the code generators: property names, object type names and property
 * type names. All members are constants or static readonly collections, built once and shared. The
 * HashSets compare names ordinally and case-sensitively.
 */
using System;
using System.Collections.Generic;

namespace Domain.Core.CodeGeneration
{
    internal static class ContainerConstants
    {
        /// <summary>
        /// Property names read from variables, ingredients and screen objects: the numeric id
        /// VariableDbCodeGenerator stores with each variable, its data type and array flag, an
        /// ingredient's variable type and a fill level's back colour.
        /// </summary>
        internal const string PropertyNameObjectId = CodeGeneratorHelper.Id;
        internal const string PropertyNameDataType = "DataType";
        internal const string PropertyNameIsArray = "IsArray";
        internal const string PropertyNameVariableType = "VariableType";
        internal const string PropertyNameBackColor = "BackColor";

        /// <summary>
        /// Image appears both here and in PrimitivePropertyObjects, so being in one set does not
        /// exclude the other.
        /// </summary>
        internal static readonly HashSet<string> ImagePropertyObjects = new HashSet<string>
        {
            "CheckBox",
            "ClipArt",
            "DateTimeDisplay",
            "FileManager",
            "Image",
            "Lamp",
            "NavigationSwitch",
            "NumericDisplay",
            "RadioButton",
            "SimpleValve",
            "StringDisplay",
            "Switch",
            "TimeDisplay",
            "ToggleSwitch"
        };

        /// <summary>
        /// Objects with shapes to generate primitive code.
        /// </summary>
        internal static readonly HashSet<string> PrimitivePropertyObjects =
            new HashSet<string>(StringComparer.Ordinal)
            {
                "Arch", "Doughnut", "Ellipse", "Image", "Path", "Pie", "Polygon", "Rectangle", "SymPolygon", "TextBox"
            };

        internal static readonly string[] SizePropertyNames = ["Width", "Height"];

        /// <summary>
        /// Holds property type names, such as IntProperty, not property names.
        /// </summary>
        internal static readonly HashSet<string> ContainerBindingPropertyTypes =
            new HashSet<string> { "IntProperty", "StringProperty", "BoolProperty" };

        /// <summary>
        /// Maps an object type name to each property path listed for it. A path can be nested or
        /// indexed, such as Columns[0].Width or Margin.Left, and one object type can list several
        /// paths.
        /// </summary>
        internal static readonly Domain.Core.Common.MultiValueDictionary<string, string>
            NeedToGenerateSystemProperties = new Domain.Core.Common.MultiValueDictionary<string, string>
            {
                { "LeftExpander", "Width" },
                { "LeftExpander", "Height" },
                { "NavigationSwitch", "Width" },
                { "NavigationSwitch", "Width" },
                { "NavigationSwitch", "Height" },
                { "Grid", "Columns[0].Width" },
                { "Grid", "Width" },
                { "Grid", "Margin.Left" },
                { "StackPanel", "Width"}
            };
    }
}
