/*
 * Defines namespace-level constants and enums for code generation. The constants cover
 * property-name keys for colors, columns, common settings and the file manager, storage-location
 * and database names, and graphic object type names. The enums cover color mode, content-change
 * trigger operation, operation-log export mode, file-manager columns and generation type. Nothing
 * here holds state, and every enum uses default numbering from zero.
 */
using System;

namespace Domain.Core.CodeGeneration
{
    internal static class ColorConstants
    {
        internal const string ColorIndexEnabled = "ColorIndexEnabled";
        internal const string Transparency = "Transparency";
        internal const string Value = "Value";
    }

    /// <summary>
    /// Status is 0 and Severity is 1. Inserting a member before Severity would change its numeric
    /// value.
    /// </summary>
    internal enum ColorMode
    {
        Status,
        Severity
    }

    /// <summary>
    /// Converter and ConverterParameter repeat the values in CommonConstants below, so either
    /// constant yields the same key.
    /// </summary>
    internal static class ColumnConstants
    {
        internal const string Title = "Title";
        internal const string Width = "Width";
        internal const string Name = "Name";

        internal const string TitleLayoutOverride = "TitleLayoutOverride";
        internal const string TitleHorizontalAlignment = "TitleHorizontalAlignment";
        internal const string TitleVerticalAlignment = "TitleVerticalAlignment";

        internal const string ContentLayoutOverride = "ContentLayoutOverride";
        internal const string ContentHorizontalAlignment = "ContentHorizontalAlignment";
        internal const string ContentVerticalAlignment = "ContentVerticalAlignment";

        internal const string Converter = "Converter";
        internal const string ConverterParameter = "ConverterParameter";
        internal const string Format = "Format";
        internal const string Pattern = "Pattern";
        internal const string Map = "Map";
    }

    /// <summary>
    /// PngExtension includes the leading dot, so appending it to "logo" gives "logo.png".
    /// </summary>
    internal static class CommonConstants
    {
        internal const string Converter = "Converter";
        internal const string ConverterParameter = "ConverterParameter";

        internal const string DotSeparator = ".";
        internal const string Enabled = "Enabled";
        internal const string HorizontalAlignment = "HorizontalAlignment";
        internal const string ImagePath = "ImagePath";
        internal const string PngExtension = ".png";
        internal const string RuntimeImagePath = "RuntimeImagePath";
        internal const string Icon = "Icon";
        internal const string VerticalAlignment = "VerticalAlignment";
    }

    /// <summary>
    /// Same members in the same order as ScreenChangeClickTriggerOperation, but a separate type.
    /// Converting between the two needs a cast and relies on both keeping that order.
    /// </summary>
    public enum ContentChangeClickTriggerOperation
    {
        Previous,
        SpecificID
    }

    /// <summary>
    /// DbCodeGeneratorConstants and DbGenerationConstants share the same five location values. This
    /// class adds Simulation, while DbGenerationConstants adds two database file names and two
    /// property keys.
    /// </summary>
    internal static class DbCodeGeneratorConstants
    {
        internal const string External = "external";
        internal const string SdCard = "sd";
        internal const string Usb = "usb";
        internal const string Data = "data";
        internal const string SharedBelleRo = "SharedBT";
        internal const string Simulation = "Simulation";
    }

    internal static class DbGenerationConstants
    {
        internal const string External = "external";
        internal const string SdCard = "sd";
        internal const string Usb = "usb";
        internal const string Data = "data";
        internal const string SharedBelleRo = "SharedBT";
        internal const string AlarmDbName = "Alarm.db";
        internal const string RecipeDbName = "Recipe.db";
        internal const string DataLocation = "DataLocation";
        internal const string EncryptDatabase = "EncryptDatabase";
    }

    public enum ExportOperationLogOperationType
    {
        New,
        Append,
    }

    /// <summary>
    /// File is 0, Date is 1 and Size is 2 by default numbering.
    /// </summary>
    internal enum FileManagerColumns
    {
        /// <summary>
        /// File name column.
        /// </summary>
        File,
        /// <summary>
        /// File date column.
        /// </summary>
        Date,
        /// <summary>
        /// File size column.
        /// </summary>
        Size
    }

    internal static class FileManagerConstants
    {
        /// <summary>
        /// The $ prefix sets this value apart from the other keys in the class, and it is part of
        /// the text that must match.
        /// </summary>
        internal const string AvailableColumns = "$AvailableColumns";
        internal const string Columns = "Columns";
        internal const string FileSort = "FileSort";
        internal const string IsShowDefaultColumns = "IsShowDefaultColumns";
        internal const string Order = "Order";
    }

    /// <summary>
    /// This public enum is the first parameter of ICodeGenerator.GenerateAsync. Its members number
    /// from Simulation at 0 to SystemScripts at 6, so reordering them changes the value behind any
    /// stored or cast number.
    /// </summary>
    public enum GenerationType
    {
        Simulation,
        Download,
        Code,
        FactoryUpgrade,
        Runtime,
        SIP,
        SystemScripts
    }

    /// <summary>
    /// NStateLamp holds "N-StateLamp" with a hyphen, so unlike the other entries its value is not
    /// the constant name.
    /// </summary>
    internal static class GraphicObjects
    {
        internal const string AddressDisplay = "AddressDisplay";
        internal const string AlarmSummary = "AlarmSummary";
        internal const string BlockTrend = "BlockTrend";
        internal const string ContentDisplay = "ContentDisplay";
        internal const string FileManager = "FileManager";
        internal const string IngredientViewer = "IngredientViewer";
        internal const string NStateLamp = "N-StateLamp";
        internal const string NumericDisplay = "NumericDisplay";
        internal const string PictureDisplay = "PictureDisplay";
        internal const string TrendGraph = "TrendGraph";
        internal const string ScrollCanvas = "ScrollCanvas";
        internal const string ScrollGrid = "ScrollGrid";
        internal const string ZoomCanvas = "ZoomCanvas";
        internal const string DropdownList = "DropdownList";
        internal const string CheckBox = "CheckBox";
    }
}
