/*
 * Produces the display name shown for a property editor item. Names are looked up through the
 * item's own localization provider, or the default provider when it has none, and fall back to
 * "Key:" plus the key when nothing is found. Items inside a list first try a special name: column
 * entries are named after the matching column definition, and indexed entries may combine a
 * localized prefix with a shifted index. When that special name is null, the normal lookup is
 * used.
 */
namespace Bellero.Core.PropertyInspector;

using Bellero.Core.Localization;

using System;
using System.Collections.Generic;
using System.Linq;

using Bellero.Shared.Extensions;

using Domain.Core.PropertySystem;
using Domain.Core.Common;

public static class PropertyNameLocalizationHelper
{
    #region Constants and Fields

    /// <summary>
    /// An equipment subtype, and the integer property whose value picks the column set an alarm
    /// summary uses; 0, 1 and 2 below are the values read from it.
    /// </summary>
    private const string AlarmSummary = "AlarmSummary";

    private const string AlarmModeProperty = "AlarmMode";

    private const int AlarmModeSimple = 0;

    private const int AlarmModeActive = 1;

    private const int AlarmModeHistorical = 2;

    internal const string ColumnsActiveProperty = "ColumnsActive";

    internal const string ColumnsHistoricalProperty = "ColumnsHistorical";

    internal const string ColumnsProperty = "Columns";

    #endregion

    #region Public Methods and Operators

    public static string GetDisplayName(PropertyEditorItem propertyItem)
    {
        if (propertyItem == null)
        {
            throw new ArgumentNullException(nameof(propertyItem));
        }

        var localizationProvider = propertyItem.Context.LocalizationProvider ?? LocalizationTextProvider.Default;

        return propertyItem.Parent?.IsList == true
                   ? GetListItemDisplayName(propertyItem, localizationProvider) ?? GetDisplayNameCore(propertyItem, localizationProvider)
                   : GetDisplayNameCore(propertyItem, localizationProvider);
    }

    #endregion

    #region Methods

    private static string GetDisplayNameCore(
        PropertyEditorItem propertyItem,
        ILocalizationTextProvider localizationProvider)
    {
        if (propertyItem == null)
        {
            throw new ArgumentNullException(nameof(propertyItem));
        }

        // An empty LocalizationKey counts as absent, so the item's Name is used as the key.
        string propKey = propertyItem.LocalizationKey?.Length > 0 ? propertyItem.LocalizationKey : propertyItem.Name;

        return Localize(localizationProvider, propKey, propertyItem.LocalizationAssembly)
               ?? "Key:" + propKey;
    }

    private static string Localize(ILocalizationTextProvider localizationProvider, string key, string localizationAssembly)
    {
        // A null or empty assembly name falls back to the fixed property-inspector localization
        // assembly.
        localizationAssembly = localizationAssembly?.Length > 0 ? localizationAssembly : "Bellero.PropertyInspector.Localization";
        return localizationProvider.GetLocalizedText(localizationAssembly, key);
    }

    private static string GetListItemDisplayName(
        PropertyEditorItem propertyItem,
        ILocalizationTextProvider localizationProvider)
    {
        if (propertyItem.Parent?.PresentationType == "ColumnListEditor"
            || propertyItem.Parent?.PresentationType == "ColumnListReadOnlyEditor")
        {
            return GetColumnDisplayName(propertyItem, localizationProvider);
        }

        string propKey = propertyItem.LocalizationKey?.Length > 0 ? propertyItem.LocalizationKey : propertyItem.Name;
        // Only entries whose Name parses as an integer index are handled here; any other entry
        // returns null, so the caller falls back to the normal lookup.
        if(!propertyItem.Name.TryParseToInt32(out var number))
        {
            return null;
        }

        // A key of the form "Prefix:offset" localizes Prefix and appends the index plus the
        // offset. For example, Name "0" with key "Channel:1" gives the localized "Channel"
        // followed by " 1". A key without a colon is localized whole with no number, and a key
        // with more than one colon gives null.
        string[] split = propKey.Split(':');
        if (split.Length == 1)
        {
            return Localize(
                localizationProvider,
                propKey,
                propertyItem.LocalizationAssembly);
        }

        if (split.Length != 2)
        {
            return null;
        }

        propKey = split[0];
        if (!split[1].TryParseToInt32(out var offset))
        {
            return null;
        }

        number = number + offset;
        return Localize(
            localizationProvider,
            propKey,
            propertyItem.LocalizationAssembly) + " " + number.ToString(localizationProvider.CurrentCulture);
    }

    private static string GetColumnDisplayName(PropertyEditorItem propertyItem, ILocalizationTextProvider localizationProvider)
    {
        // Reads the "Name" field of the struct value at this item's path on the first edited
        // object; a null result means there is no special column name.
        string equipmentParameterName = propertyItem.Context.PropertyObjects[0].GetProperty(propertyItem.FullName)
            ?.As<IStructProperty>()
            ?.GetValueOrDefault<string>("Name");

        if (equipmentParameterName == null)
        {
            return null;
        }

        string colKey = GetColumnLocalizationKey(GetColumnsDefinitions(propertyItem), equipmentParameterName);

        return colKey == null ? null : Localize(localizationProvider, colKey, propertyItem.LocalizationAssembly);
    }

    private static PropertyDefinition GetColumnsDefinitions(PropertyEditorItem propertyItem)
    {
        PropertyObject propertyObject = propertyItem.Context.PropertyObjects[0];
        PropertyDefinition propertyDefinition = propertyItem.Context.GetPrimaryPropertyDefinition();
        // By default the column list is the parent of the primary definition. Only an AlarmSummary
        // equipment whose parent property is "Columns" instead looks up the column set that
        // matches its alarm mode.
        if (propertyObject == null
            || propertyObject.Type != ObjectType.Equipment
            || propertyObject.SubType != AlarmSummary
            || propertyDefinition.Parent.PropertyName != ColumnsProperty)
        {
            return propertyDefinition.Parent;
        }

        // An object without an AlarmMode value is treated as simple mode. For example, mode 1
        // returns the ColumnsActive definition, while mode 0 or an unknown mode returns the
        // primary parent.
        switch (propertyObject.GetValueOrDefault(AlarmModeProperty, AlarmModeSimple))
        {
            case AlarmModeActive:

                return
                    GetPropertyDefinitionStore().GetPropertyDefinition(
                        propertyObject.Type,
                        propertyObject.SubType,
                        ColumnsActiveProperty);

            case AlarmModeHistorical:

                return
                    GetPropertyDefinitionStore().GetPropertyDefinition(
                        propertyObject.Type,
                        propertyObject.SubType,
                        ColumnsHistoricalProperty);

            default:
                return propertyDefinition.Parent;
        }
    }

    private static IPropertyDefinitionStore GetPropertyDefinitionStore() => PropertyHelper.PropertyDefinitionStore;

    /// <summary>
    /// Takes the first column definition whose "Name" child has a default value equal to the column
    /// name under an ordinal, case-sensitive comparison, and returns its LocalizationKey, or null
    /// when no column matches.
    /// </summary>
    private static string GetColumnLocalizationKey(PropertyDefinition columnsDefinition, string columnName) =>
        columnsDefinition.Children.FirstOrDefault(
            c => string.Equals(
                c.Children["Name"].DefaultValue?.ToString(),
                columnName,
                StringComparison.Ordinal))?.LocalizationKey;

    #endregion
}
