/*
 * Resolves the default value of a graphic object property that has not been set explicitly.
 * TryGetDefaultValue branches on the object. Ordinary graphic objects go to TryGetDefault. That
 * method reports a null default for Width and Height. It remaps indexed column-list paths onto the
 * column definitions in PropertyHelper.PropertyDefinitionStore and reads the store's default
 * there. System graphic objects first try a handler chosen by SubType. The handler reads the value
 * from the root MasterScreen, either from its RootScreensFolder or from its own properties, for
 * names listed in PropertiesFromScreenFolder. When the handler declines, TryGetDefault is used as
 * a fallback. Column maps are built once per SubType and kept in a shared concurrent cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bellero.Shared.Extensions;
using Domain.Core;
using Domain.Core.Common;
using Domain.Core.ScreenDesign;
using Bellero.Shared;

namespace Domain.Core.PropertySystem
{
    internal static class GraphicObjectDefaultValueManager
    {
        /// <summary>
        /// Maps a system object SubType to the property names whose defaults come from the master
        /// screen. Grid, StackPanel and SlideContentDisplay compare names exactly. Canvas,
        /// LeftExpander, NavigationSwitch, ScrollCanvas and UniformGrid match by prefix with
        /// StartsWith, so "Fill" also covers any longer name that begins with Fill.
        /// </summary>
        internal static readonly MultiValueDictionary<string, string> PropertiesFromScreenFolder;

        // ScreenDesign.Types.ListedGraphicObject = AlarmSummary
        private const string AlarmSummary = "AlarmSummary";

        // ScreenDesign.Types.ListedGraphicObject = IngredientViewer
        private const string IngredientViewer = "IngredientViewer";

        // ScreenDesign.Properties = AlarmMode
        private const string AlarmModeProperty = "AlarmMode";

        // ScreenDesign.Properties.ListedGraphicObjectList = ColumnsActive
        internal const string ColumnsActiveProperty = "ColumnsActive";

        // ScreenDesign.Properties.ListedGraphicObjectList = ColumnsHistorical
        internal const string ColumnsHistoricalProperty = "ColumnsHistorical";

        // ScreenDesign.Properties.ListedGraphicObjectList = Columns
        internal const string ColumnsProperty = "Columns";

        /// <summary>
        /// Keyed by SubType alone. The list is built from the Type and SubType of the first object
        /// that asks for that SubType, and it is reused for every later object with the same
        /// SubType, including an empty list when no column-list definitions exist.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IList<ColumnInformation>> ObjectTypeColumnPropertyMapping = new ConcurrentDictionary<string, IList<ColumnInformation>>();

        static GraphicObjectDefaultValueManager()
        {
            PropertiesFromScreenFolder = new MultiValueDictionary<string, string>();
            PropertiesFromScreenFolder.AddRange("LeftExpander", new[] {"Width", "Height", "Fill", "TextColor"}); // Name = _LeftExpander
            PropertiesFromScreenFolder.AddRange("NavigationSwitch", new[] {"Width", "Height", "Fill", "Border", "Thickness", "Label", "TextColor", "Font", "TextLayout", "Icon"});
            PropertiesFromScreenFolder.Add("UniformGrid", "Fill"); // System Object
            PropertiesFromScreenFolder.Add("ScrollCanvas", "Fill"); // System Object
            PropertiesFromScreenFolder.AddRange("Canvas", new[] {"Fill", "Visibility"}); // System.Object, Name = _HeaderCanvas, _FooterCanvas
            // The Grid entries are split between two named grids: _LeftGrid answers Width,
            // Columns[0].Width and Margin.Left, and Blank1 answers Rows[0].Height and
            // Rows[2].Height.
            PropertiesFromScreenFolder.AddRange("Grid", new[] {"Columns[0].Width", "Width", "Margin.Left", "Rows[0].Height", "Rows[2].Height"}); // System.Object, Name = _LeftGrid, Blank1
            PropertiesFromScreenFolder.AddRange("StackPanel", new[] {"Width"}); // System.Object, Parent = "_LeftGrid"
            PropertiesFromScreenFolder.AddRange("SlideContentDisplay", new[] {"Loop", "IndicatorPositionHSlide", "Gesture"}); // System.Object
        }

        /// <summary>
        /// Gets the runtime property's code generation default value if it is not set explicitly.
        /// </summary>
        /// <param name="propertyObject">The property object.</param>
        /// <param name="propertyFullName">Full name of the property.</param>
        /// <param name="value">The value.</param>
        /// <param name="defaultValueProviderProperty">Outputs the parent property from which default value was fetched.</param>
        /// <returns>
        /// <c>true</c> if property default value could be fetched; <c>false</c> otherwise.
        /// </returns>
        internal static bool TryGetDefaultValue(PropertyObject propertyObject, string propertyFullName, out object value, out IProperty defaultValueProviderProperty)
        {
            // Cleared up front so that the non-system and non-graphic branches always hand back a
            // null provider; only the system handlers can set it.
            defaultValueProviderProperty = null;

            // The guarded non-system case must come before the unguarded GraphicObject case;
            // otherwise every graphic object would take the system path.
            switch (propertyObject)
            {
                case null:
                    throw new ArgumentNullException(nameof(propertyObject));

                case GraphicObject graphicObject when !graphicObject.IsSystem:
                    return TryGetDefault(propertyObject, propertyFullName, out value);

                case GraphicObject graphicObject: // System.Object
                    return TryGetSystemDefaultValue(graphicObject, propertyFullName, out value, out defaultValueProviderProperty);

                // Any PropertyObject that is not a GraphicObject has no computed default here, so
                // the caller falls back to its own handling.
                default:
                    value = null;
                    return false;
            }
        }

        /// <inheritdoc cref="TryGetDefaultValue(PropertyObject,string,out object,out IProperty)" />
        internal static bool TryGetDefaultValue(PropertyObject propertyObject, string propertyFullName, out object value)
        {
            return TryGetDefaultValue(propertyObject, propertyFullName, out value, out _);
        }

        private static bool TryGetDefault(PropertyObject propertyObject, string propertyFullName, out object value)
        {
            // Width and Height report success with a null value, so no column lookup or store
            // default is used for them. For a NavigationSwitch under icon navigation, this is
            // where Width and Height end up after the handler declines.
            if (propertyFullName == "Width" || propertyFullName == "Height")
            {
                value = null;
                return true;
            }

            var columnMaps = GetColumnsInfo(propertyObject);
            if (columnMaps != null && columnMaps.Count > 0)
            {
                ColumnInformation matchingColumnMap;
                // For an AlarmSummary, any path starting with "Columns[" (ignoring case) uses the
                // map of the column list selected by AlarmMode, whatever list the path names. For
                // example, with AlarmMode 2, "Columns[1].Width" uses the ColumnsHistorical map. A
                // path such as "ColumnsActive[0]" does not start with "Columns[" and takes the
                // general branch instead.
                if (propertyObject.SubType == AlarmSummary && propertyFullName.StartsWith("Columns[", StringComparison.OrdinalIgnoreCase))
                {
                    // Alarmsummary has three column types(Columns, ColumnsActive, ColumnsHistorical) and based on
                    // AlarmMode columns is selected and properties defined in the togglecontent is used for deciding default values.   
                    var activeColumnsName = GetAlarmSummaryActiveColumnName(propertyObject);
                    matchingColumnMap = columnMaps.FirstOrDefault(c => c.ColumnPropertyName == activeColumnsName);
                }
                else
                {
                    // The "[" is appended so that a list name only matches an indexed path of that
                    // exact list; "Columns" does not match "ColumnsActive[0].Width". The first
                    // matching definition in store order wins.
                    matchingColumnMap = columnMaps.FirstOrDefault(c => propertyFullName.StartsWith(c.ColumnPropertyName + "[", StringComparison.Ordinal));
                }

                // A path that belongs to no column-list definition has no default here.
                if (matchingColumnMap != null)
                {
                    return TryGetDefaultColumnChildPropertyValue(propertyObject, matchingColumnMap, propertyFullName, out value);
                }
            }

            value = null;
            return false;
        }

        private static IList<ColumnInformation> GetColumnsInfo(PropertyObject propertyObject)
        {
            // GetOrAdd may run the factory more than once under concurrent first calls, but only
            // one list is kept. The factory keeps only definitions presented by the column-list
            // editors and turns each into a ColumnInformation.
            return ObjectTypeColumnPropertyMapping.GetOrAdd(propertyObject.SubType, _ =>
            {
                return PropertyHelper.PropertyDefinitionStore
                                     .GetPropertyDefinitions(propertyObject.Type, propertyObject.SubType, null)
                                     .Where(p => p.PresentationType == "ColumnListEditor" || p.PresentationType == "ColumnListReadOnlyEditor")
                                     .Select(CreateColumnIndexMap)
                                     .ToList();
            });
        }

        /// <summary>
        /// Records, for each child column of the definition, the default of its Name child against
        /// the child's position. For example, children whose Name defaults are "Time" and "Text"
        /// give {Time: 0, Text: 1}. Children without a non-empty Name default are skipped, and a
        /// repeated name keeps the later index.
        /// </summary>
        private static ColumnInformation CreateColumnIndexMap(PropertyDefinition columnsProperty)
        {
            var columnInformation = new ColumnInformation(columnsProperty.PropertyName);

            for (var i = 0; i < columnsProperty.Children.Count; i++)
            {
                var columnName = PrimitiveValueConverter.ConvertToString(columnsProperty.Children[i].Children["Name"]?.DefaultValue);

                if (!string.IsNullOrEmpty(columnName))
                {
                    columnInformation.ColumnIndexMap[columnName] = i;
                }
            }

            return columnInformation;
        }

        /// <summary>
        /// Translates a path whose index refers to the columns currently shown into a path indexed
        /// by the static column definitions, then reads the store default there. For example, with
        /// "$AvailableColumns" equal to "Time,Text,State" and a static map of State at 1,
        /// "Columns[2].Width" resolves to the store default of column 1's Width.
        /// </summary>
        private static bool TryGetDefaultColumnChildPropertyValue(PropertyObject propertyObject, ColumnInformation columnMap, string propertyFullName, out object value)
        {
            var nameParts = propertyFullName.SplitPropertyNames();
            // The second name part must be a non-negative integer column index; a path with fewer
            // than two parts or any other index yields no default.
            if (nameParts.Length <= 1 || !nameParts[1].TryParseToInt32(out var columnIndex) || columnIndex < 0)
            {
                value = null;
                return false;
            }

            // The published list is named "$Available" followed by the first path part and holds
            // comma-separated column names in display order; IngredientViewer builds its list from
            // its own flags instead.
            var availableColumns = propertyObject != null && propertyObject.SubType == IngredientViewer
                                       ? GetAvailableColumnsForIngredientViewer(propertyObject) // Pre-8.0 Ingredient viewers don't have this property populated
                                       : propertyObject.GetValueOrDefault("$Available" + nameParts[0], string.Empty)?.Split(',');

            // For example, with three available columns, index 3 lands here and reports success
            // with a null value.
            if (availableColumns == null || availableColumns.Length <= columnIndex)
            {
                value = null;
                return true; // value not published. In this case default value definition shouldn't be taken from the store.
            }

            var actualColumnName = availableColumns[columnIndex];
            // A path of exactly three parts ending in Name takes the visible column's name as its
            // default, so "Columns[1].Name" with "Time,Text" gives "Text".
            if (nameParts.Length == 3 && nameParts[2] == "Name")
            {
                value = actualColumnName;
                return true;
            }

            // A visible column that has no static definition of the same name (ordinal comparison)
            // yields no default.
            if (!columnMap.ColumnIndexMap.TryGetValue(actualColumnName, out var staticColumnIndex))
            {
                value = null;
                return false;
            }

            // The first part is replaced by the matched list name. This matters for AlarmSummary,
            // where a "Columns" path can be mapped onto ColumnsActive or ColumnsHistorical. The
            // index is written in invariant culture so the rebuilt path does not depend on the
            // current locale.
            nameParts[0] = columnMap.ColumnPropertyName;
            nameParts[1] = staticColumnIndex.ToString(CultureInfo.InvariantCulture);
            var correctedPathForColumnChildrenProperty = nameParts.CombinePropertyNames();

            value = PropertyHelper.PropertyDefinitionStore.GetDefaultValue(propertyObject.Type, propertyObject.SubType, correctedPathForColumnChildrenProperty, null);
            return true;
        }

        /// <summary>
        /// Rebuilds the visible column order from the viewer's flags: Label and Value always come
        /// first, then MinValue and MaxValue, then ComparedValue, then Different. Each flag
        /// defaults to false when unset. For example, with only ShowComparedResult set, the result
        /// is [Label, Value, Different], and index 2 means Different.
        /// </summary>
        private static string[] GetAvailableColumnsForIngredientViewer(PropertyObject propertyObject)
        {
            var availableColumns = new List<string>
                                   {
                                       "Label",
                                       "Value"
                                   };

            var showComparedValue = propertyObject.GetValueOrDefault("ShowComparedValue", false);
            var showComparedResult = propertyObject.GetValueOrDefault("ShowComparedResult", false);
            if (propertyObject.GetValueOrDefault("ShowMinMaxValue", false))
            {
                availableColumns.AddRange(new[] {"MinValue", "MaxValue"});
            }

            if (showComparedValue)
            {
                availableColumns.AddRange(new[] {"ComparedValue"});
            }

            if (showComparedResult)
            {
                availableColumns.AddRange(new[] {"Different"});
            }

            return availableColumns.ToArray();
        }

        /// <summary>
        /// Gets the AlarmSummary active column name type based on alarm mode
        /// </summary>
        /// <param name="propertyObject">Property Object AlarmSummary</param>
        /// <returns>Alarm Summary Column Name(ColumnsActive, ColumnsHistorical, Columns)</returns>
        /// <exception cref="ArgumentNullException"><paramref name="propertyObject"/> is <see langword="null"/>.</exception>
        public static string GetAlarmSummaryActiveColumnName(PropertyObject propertyObject)
        {
            if (propertyObject is null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            // An unset AlarmMode reads as 0, and every value other than 1 or 2 selects the plain
            // Columns list.
            return propertyObject.GetValueOrDefault(AlarmModeProperty, 0) switch
                   {
                       1 => ColumnsActiveProperty,     // AlarmMode(1) => ColumnsActive
                       2 => ColumnsHistoricalProperty, // AlarmMode(2) => ColumnsHistorical
                       _ => ColumnsProperty            // AlarmMode(.) => Columns
                   };
        }

        #region SystemObject

        /// <summary>
        /// Chooses a handler by SubType; an unknown SubType leaves result false and goes straight
        /// to the fallback.
        /// </summary>
        private static bool TryGetSystemDefaultValue(GraphicObject graphicObject, string propertyFullName, out object value, out IProperty defaultValueProviderProperty)
        {
            defaultValueProviderProperty = null;
            var result = false;
            value = null;

            switch (graphicObject.SubType)
            {
                case "NavigationSwitch":
                    result = GetNavigationSwitchValue(graphicObject, propertyFullName, out value, out defaultValueProviderProperty);
                    break;
                case "LeftExpander":
                    result = GetLeftExpanderValue(graphicObject, propertyFullName, out value, out defaultValueProviderProperty);
                    break;
                case "ScrollCanvas":
                case "UniformGrid":
                    result = GetIconNavigationFillValue(graphicObject, propertyFullName, out value, out defaultValueProviderProperty);
                    break;
                case "Grid":
                    result = GetSystemGridValue(graphicObject, propertyFullName, out value, out defaultValueProviderProperty);
                    break;
                case "StackPanel":
                    result = GetLeftNavigationStackPanelValue(graphicObject, propertyFullName, out value, out defaultValueProviderProperty);
                    break;
                case "Canvas":
                    result = GetHeaderFooterValue(graphicObject, propertyFullName, out value, out defaultValueProviderProperty);
                    break;
                case "SlideContentDisplay":
                    result = GetSlideNavigationSlideContentDisplayValue(graphicObject, propertyFullName, out value, out defaultValueProviderProperty);
                    break;
            }

            // The || runs TryGetDefault only when the handler declined, and that call overwrites
            // value.
            return result || TryGetDefault(graphicObject, propertyFullName, out value);
        }

        private static bool GetSlideNavigationSlideContentDisplayValue(GraphicObject graphicObject, string propertyFullName, out object value, out IProperty defaultValueProviderProperty)
        {
            defaultValueProviderProperty = null;
            // Exact name comparison. The property is answered only when the root master screen
            // uses slide navigation, and it is read from the screens folder under the name
            // appended to "Slide". Success is reported even when that property is absent, with a
            // null value.
            if (graphicObject.SubType != null && PropertiesFromScreenFolder.TryGetValue(graphicObject.SubType, out var _) && PropertiesFromScreenFolder[graphicObject.SubType].Any(x => x == propertyFullName))
            {
                var masterScreen = GetMasterScreen(graphicObject);
                if (masterScreen?.MasterScreenType == NavigationType.Slide)
                {
                    var fullPropertyName = ("Slide").AppendPropertyName(propertyFullName);
                    defaultValueProviderProperty = masterScreen.RootScreensFolder.GetProperty(fullPropertyName);
                    value = defaultValueProviderProperty?.GetValue();
                    return true;
                }
            }

            value = null;
            return false;
        }

        private static bool GetSystemGridValue(GraphicObject graphicObject, string propertyFullName, out object value, out IProperty defaultValueProviderProperty)
        {
            defaultValueProviderProperty = null;
            // Only the grids named _LeftGrid and Blank1 are handled; any other system grid
            // declines and falls back.
            switch (graphicObject.Name)
            {
                case "_LeftGrid":
                    return GetLeftNavigationLeftGridValue(graphicObject, propertyFullName, out value, out defaultValueProviderProperty);
                case "Blank1":
                    return GetMasterScreenBlankGridValue(graphicObject, propertyFullName, out value, out defaultValueProviderProperty);
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Under left navigation, all three handled properties derive from the switch width of the
        /// screens folder. For example, a width of 120 gives Width 120, Columns[0].Width "120" and
        /// Margin.Left -120. Grid entries not named in the switch below decline.
        /// </summary>
        private static bool GetLeftNavigationLeftGridValue(GraphicObject graphicObject, string propertyFullName, out object value, out IProperty defaultValueProviderProperty)
        {
            defaultValueProviderProperty = null;
            if (PropertiesFromScreenFolder.TryGetValue("Grid", out var _) && PropertiesFromScreenFolder["Grid"].Any(x => x == propertyFullName))
            {
                var masterScreen = GetMasterScreen(graphicObject);
                if (masterScreen?.MasterScreenType == NavigationType.Left)
                {
                    defaultValueProviderProperty = masterScreen.RootScreensFolder.GetProperty(("Left.Switches").AppendPropertyName("Width"));
                    value = defaultValueProviderProperty?.GetValue();
                    switch (propertyFullName)
                    {
                        case "Width":
                            return true;
                        case "Columns[0].Width":
                            value = value?.ToString();
                            return true;
                        case "Margin.Left":
                            // The cast requires the switch width to be a boxed int.
                            value = -1 * (int) value;
                            return true;
                    }

                    value = null;
                    return false;
                }
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Works for any master screen type and answers only the two row heights; other Grid
        /// entries decline.
        /// </summary>
        private static bool GetMasterScreenBlankGridValue(GraphicObject graphicObject, string propertyFullName, out object value, out IProperty defaultValueProviderProperty)
        {
            defaultValueProviderProperty = null;
            if (PropertiesFromScreenFolder.TryGetValue("Grid", out var _) && PropertiesFromScreenFolder["Grid"].Any(x => x == propertyFullName))
            {
                var masterScreen = GetMasterScreen(graphicObject);
                if (masterScreen != null)
                {
                    switch (propertyFullName)
                    {
                        case "Rows[0].Height":
                            // Just like HeaderCanvas, the Height of the Row[0] will be 0 when EnableHeader property is false
                            value = GetGridValueBasedOnHeaderFooterOptions(masterScreen, isHeader: true);
                            return true;
                        case "Rows[2].Height":
                            // Just like FooterCanvas, the Height of the Row[2] will be 0 when EnableFooter property is false
                            value = GetGridValueBasedOnHeaderFooterOptions(masterScreen, isHeader: false);
                            return true;
                    }
                }
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Returns the height as a string: "0" when the header or footer is disabled (unset counts
        /// as disabled), otherwise its height, which is 40 when unset. For example, EnableHeader
        /// true with no HeaderHeight gives "40".
        /// </summary>
        private static string GetGridValueBasedOnHeaderFooterOptions(PropertyObject masterScreen, bool isHeader)
        {
            if (isHeader)
            {
                if (!masterScreen.GetValueOrDefault("EnableHeader", false))
                {
                    return "0";
                }

                return $"{masterScreen.GetValueOrDefault("HeaderHeight", 40)}";
            }
            else
            {
                if (!masterScreen.GetValueOrDefault("EnableFooter", false))
                {
                    return "0";
                }

                return $"{masterScreen.GetValueOrDefault("FooterHeight", 40)}";
            }
        }

        private static bool GetLeftNavigationStackPanelValue(GraphicObject graphicObject, string propertyFullName, out object value, out IProperty defaultValueProviderProperty)
        {
            defaultValueProviderProperty = null;
            if (PropertiesFromScreenFolder.TryGetValue("StackPanel", out var _) && PropertiesFromScreenFolder["StackPanel"].Any(x => x == propertyFullName))
            {
                // Only a stack panel whose direct parent is named _LeftGrid, under left
                // navigation, takes its Width from the same switch width as that grid.
                if (graphicObject.Parent?.Name == "_LeftGrid")
                {
                    var masterScreen = GetMasterScreen(graphicObject);
                    if (masterScreen?.MasterScreenType == NavigationType.Left)
                    {
                        defaultValueProviderProperty = masterScreen.RootScreensFolder.GetProperty(("Left.Switches").AppendPropertyName("Width"));
                        value = defaultValueProviderProperty?.GetValue();
                        return true;
                    }
                }
            }

            value = null;
            return false;
        }

        private static bool GetHeaderFooterValue(PropertyObject graphicObject, string propertyFullName, out object value, out IProperty defaultValueProviderProperty)
        {
            defaultValueProviderProperty = null;
            // Prefix match, so a name like "VisibilityX" passes this test but then matches neither
            // branch below and declines.
            if (PropertiesFromScreenFolder.TryGetValue("Canvas", out var _) && PropertiesFromScreenFolder["Canvas"].Any(propertyFullName.StartsWith))
            {
                var masterScreen = GetMasterScreen(graphicObject);
                if (masterScreen == null)
                {
                    value = null;
                    return false;
                }

                // The text after "Fill" is kept and appended, so "FillX" on _HeaderCanvas reads
                // "HeaderFillX". These values come from the master screen's own properties, not
                // from its RootScreensFolder.
                if (propertyFullName.StartsWith("Fill", StringComparison.InvariantCulture))
                {
                    var fill = propertyFullName.Remove(0, "Fill".Length);
                    switch (graphicObject.Name)
                    {
                        case "_HeaderCanvas":
                            defaultValueProviderProperty = masterScreen.GetProperty("HeaderFill" + fill);
                            value = defaultValueProviderProperty?.GetValue();
                            return true;
                        case "_FooterCanvas":
                            defaultValueProviderProperty = masterScreen.GetProperty("FooterFill" + fill);
                            value = defaultValueProviderProperty?.GetValue();
                            return true;
                    }

                    value = null;
                    return false;
                }

                if (propertyFullName == "Visibility")
                {
                    switch (graphicObject.Name)
                    {
                        case "_HeaderCanvas":
                            // The canvas is given 0 when the header is enabled and 1 when it is
                            // disabled or unset.
                            value = masterScreen.GetValueOrDefault("EnableHeader", false) ? 0 : 1;
                            return true;
                        case "_FooterCanvas":
                            value = masterScreen.GetValueOrDefault("EnableFooter", false) ? 0 : 1;
                            return true;
                    }
                }
            }

            value = null;
            return false;
        }

        private static bool GetLeftExpanderValue(PropertyObject graphicObject, string propertyFullName, out object value, out IProperty defaultValueProviderProperty)
        {
            defaultValueProviderProperty = null;
            // Prefix match; only under left navigation, the full property name is looked up under
            // "Left.Expander" in the screens folder.
            if (PropertiesFromScreenFolder.TryGetValue("LeftExpander", out var _) && PropertiesFromScreenFolder["LeftExpander"].Any(propertyFullName.StartsWith))
            {
                var masterScreen = GetMasterScreen(graphicObject);
                if (masterScreen?.MasterScreenType == NavigationType.Left)
                {
                    defaultValueProviderProperty = masterScreen.RootScreensFolder.GetProperty(("Left.Expander").AppendPropertyName(propertyFullName));
                    value = defaultValueProviderProperty?.GetValue();
                    return true;
                }
            }

            value = null;
            return false;
        }

        private static bool GetNavigationSwitchValue(PropertyObject graphicObject, string propertyFullName, out object value, out IProperty defaultValueProviderProperty)
        {
            defaultValueProviderProperty = null;
            if (PropertiesFromScreenFolder.TryGetValue("NavigationSwitch", out var _) && PropertiesFromScreenFolder["NavigationSwitch"].Any(propertyFullName.StartsWith))
            {
                var masterScreen = GetMasterScreen(graphicObject);
                if (masterScreen != null)
                {
                    string interpolatedPropertyName;
                    // Only left and icon navigation have switch settings; any other master screen
                    // type throws instead of falling back.
                    switch (masterScreen.MasterScreenType)
                    {
                        case NavigationType.Left:
                            switch (propertyFullName)
                            {
                                // Icon and Label map to the ShowIcon and ShowLabel settings, and
                                // every other name is looked up under the same name beneath
                                // "Left.Switches".
                                case "Icon":
                                    interpolatedPropertyName = "Left.Switches.ShowIcon";
                                    break;
                                case "Label":
                                    interpolatedPropertyName = "Left.Switches.ShowLabel";
                                    break;
                                default:
                                    interpolatedPropertyName = ("Left.Switches").AppendPropertyName(propertyFullName);
                                    break;
                            }

                            break;
                        case NavigationType.Icon:
                            // Under icon navigation, Width and Height decline here, so the
                            // fallback in TryGetSystemDefaultValue reports them as null.
                            if (propertyFullName == "Width" || propertyFullName == "Height")
                            {
                                value = null;
                                return false;
                            }

                            switch (propertyFullName)
                            {
                                case "Icon":
                                    interpolatedPropertyName = "Icon.Switches.ShowIcon";
                                    break;
                                case "Label":
                                    interpolatedPropertyName = "Icon.Switches.ShowLabel";
                                    break;
                                default:
                                    interpolatedPropertyName = ("Icon.Switches").AppendPropertyName(propertyFullName);
                                    break;
                            }

                            break;
                        default:
                            throw Exceptions.InvalidOperation($"{masterScreen.MasterScreenType} masterScreen does not support navigation Switches");
                    }

                    defaultValueProviderProperty = masterScreen.RootScreensFolder.GetProperty(interpolatedPropertyName);
                    value = defaultValueProviderProperty?.GetValue();
                    return true;
                }
            }

            value = null;
            return false;
        }

        private static bool GetIconNavigationFillValue(PropertyObject graphicObject, string propertyFullName, out object value, out IProperty defaultValueProviderProperty)
        {
            defaultValueProviderProperty = null;
            // Serves ScrollCanvas and UniformGrid by prefix match on their listed names. A master
            // screen that is not icon navigation throws, and a missing master screen declines.
            if (graphicObject.SubType != null && PropertiesFromScreenFolder.TryGetValue(graphicObject.SubType, out var _) && PropertiesFromScreenFolder[graphicObject.SubType].Any(propertyFullName.StartsWith))
            {
                var masterScreen = GetMasterScreen(graphicObject);
                if (masterScreen != null)
                {
                    if (masterScreen.MasterScreenType != NavigationType.Icon)
                    {
                        throw Exceptions.InvalidOperation($"{masterScreen.MasterScreenType} masterScreen does not support navigation Switches");
                    }

                    var interpolatedPropertyName = ("Icon").AppendPropertyName(propertyFullName);
                    defaultValueProviderProperty = masterScreen.RootScreensFolder.GetProperty(interpolatedPropertyName);
                    value = defaultValueProviderProperty?.GetValue();
                    return true;
                }
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Starts from the object's parent, so an object without a parent, or whose topmost
        /// ancestor is not a MasterScreen, gives null and every caller declines.
        /// </summary>
        private static MasterScreen GetMasterScreen(PropertyObject graphicObject)
        {
            return GetRootParent(graphicObject.Parent) as MasterScreen;
        }

        private static PropertyObject GetRootParent(PropertyObject parent)
        {
            // Recurses to the topmost ancestor, one call per level of the hierarchy.
            return parent != null ? parent.Parent != null ? GetRootParent(parent.Parent) : parent : null;
        }
        #endregion

        /// <summary>
        /// Pairs the name of one column-list property definition with an ordinal map from each
        /// static column's default Name to its child index.
        /// </summary>
        private sealed class ColumnInformation
        {
            public ColumnInformation(string columnPropertyName)
            {
                this.ColumnPropertyName = columnPropertyName;
            }
            public string ColumnPropertyName { get; }
            
            public IDictionary<string, int> ColumnIndexMap { get; } = new Dictionary<string, int>(StringComparer.Ordinal);
        }
    }
}
