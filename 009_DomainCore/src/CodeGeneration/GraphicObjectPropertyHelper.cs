/*
 * Maps a graphic object subtype name to the property names that are excluded for that subtype.
 * Callers look a subtype up through the string extension method; any subtype missing from the
 * table gets a shared empty set. Every listed subtype excludes "ClickTrigger", and some also
 * exclude extra properties. Subtypes that are not listed exclude nothing, not even "ClickTrigger".
 */
using System.Collections.Generic;

namespace Domain.Core.CodeGeneration
{
    internal static class GraphicObjectPropertyHelper
    {
        /// <summary>
        /// A single empty set is shared by every lookup that misses. No new set is allocated per
        /// call.
        /// </summary>
        static readonly HashSet<string> EmptyList = new HashSet<string>();
        /// <summary>
        /// Keys use the default ordinal comparer, so "textbox" does not match "TextBox". The
        /// collection initializer calls Add, so a duplicate subtype key would throw when the type
        /// initializes. Entries such as "Path.Width" for Pipe are dotted nested property paths, not
        /// top-level names.
        /// </summary>
        static readonly Dictionary<string, HashSet<string>> ExcludePropertyNames = new Dictionary<string, HashSet<string>>
        {
            {"AlarmSummary",new HashSet<string>() { "ClickTrigger", "ActiveFillColor", "AckFillColor", "UnAckFillColor", "ReturnFillColor", "Severity1FillColor", "Severity2FillColor", "Severity3FillColor", "ActiveTextColor", "AckTextColor", "ReturnTextColor", "UnAckTextColor", "Severity1TextColor", "Severity2TextColor", "Severity3TextColor", "ExceptRTN", "IsShowDefaultColumns", "IsShowDefaultColumnsActive", "IsShowDefaultColumnsHistorical" }},
            {"CheckBox",new HashSet<string>() { "ClickTrigger" }},
            {"DateTimeDisplay",new HashSet<string>() { "ClickTrigger" }},
            {"FileManager",new HashSet<string>() { "ClickTrigger" }},
            {"IngredientViewer",new HashSet<string>() { "ClickTrigger", "ShowComparedValue", "ShowComparedResult" }},
            {"Lamp",new HashSet<string>() { "ClickTrigger" }},
            {"N-StateLamp",new HashSet<string>() { "ClickTrigger", "NumberOfStates", "VariableType", "BitStateType", "Variables", "WordStateType", "Variable", "StateConditions", "Priority", "Extrabit" }},
            {"NumericDisplay",new HashSet<string>() { "ClickTrigger" }},
            {"PictureDisplay",new HashSet<string>() { "ClickTrigger", "DataFolderInPC" }},
            {"Pipe",new HashSet<string>() { "ClickTrigger", "Path.Width", "Path.Height", "Path.OriginData"} },
            {"RadioButton",new HashSet<string>() { "ClickTrigger" }},
            {"RecipeDropdownList",new HashSet<string>() { "ClickTrigger"} },
            {"StringDisplay",new HashSet<string>() { "ClickTrigger" }},
            {"Switch",new HashSet<string>() { "ClickTrigger" }},
            {"TimeDisplay",new HashSet<string>() { "ClickTrigger", }},
            {"ToggleSwitch",new HashSet<string>() { "ClickTrigger" }},
            {"Arc",new HashSet<string>() { "ClickTrigger" }},
            {"Arch",new HashSet<string>() { "ClickTrigger" }},
            {"BarScale",new HashSet<string>() { "ClickTrigger" }},
            {"Bezier",new HashSet<string>() { "ClickTrigger" }},
            {"CircleScale",new HashSet<string>() { "ClickTrigger" }},
            {"Doughnut",new HashSet<string>() { "ClickTrigger" }},
            {"Ellipse",new HashSet<string>() { "ClickTrigger" }},
            {"Image",new HashSet<string>() { "ClickTrigger" }},
            {"Line",new HashSet<string>() { "ClickTrigger" }},
            {"Path",new HashSet<string>() { "ClickTrigger" }},
            {"Pie",new HashSet<string>() { "ClickTrigger" }},
            {"Polygon",new HashSet<string>() { "ClickTrigger" }},
            {"PolyLine",new HashSet<string>() { "ClickTrigger" }},
            {"Rectangle",new HashSet<string>() { "ClickTrigger" }},
            {"SymPolygon",new HashSet<string>() { "ClickTrigger" }},
            {"TextBox",new HashSet<string>() { "ClickTrigger" }},
        };

        /// <summary>
        /// Returns the stored set itself, not a copy. Any change a caller makes to it persists for
        /// every later lookup of that subtype, or of every unknown subtype when the shared empty
        /// set is returned. A null subtype makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public static HashSet<string> GetExcludePropertyNames(this string subtype)
        {
            if (!ExcludePropertyNames.TryGetValue(subtype, out var results))
            {
                // Unknown subtypes fall back here, so callers never receive null.
                return EmptyList;
            }

            return results;
        }
    }
}
