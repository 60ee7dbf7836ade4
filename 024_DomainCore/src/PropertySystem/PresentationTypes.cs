/*
 * String constants that name editors, browsers, displays and selectors, grouped into regions for
 * generic, object, font, color, brush, shape and other uses. Each constant is set with nameof, so
 * its value is exactly its own identifier: PresentationTypes.ColorCode is the string "ColorCode".
 * Because these are const fields, their text is copied into every referencing assembly when that
 * assembly compiles, so a changed value reaches other assemblies only after they are rebuilt.
 */
namespace Domain.Core.PropertySystem
{
    public static class PresentationTypes
    {
        #region GENERIC

        /// <summary>
        /// Renaming any constant here also renames its value, because nameof yields the identifier.
        /// Stored or serialized text that used the old value then no longer matches.
        /// </summary>
        public const string OperationLog = nameof(OperationLog);

        public const string VariableAddress = nameof(VariableAddress);

        public const string ColumnListEditor = nameof(ColumnListEditor);

        public const string ColumnListReadOnlyEditor = nameof(ColumnListReadOnlyEditor);

        public const string IntellisenseEditor = nameof(IntellisenseEditor);

        /// <summary>
        /// ReadOnlyString and ReadOnlyStringEditor, further down, are two distinct keys with
        /// different values, so a comparison against one never matches the other.
        /// </summary>
        public const string ReadOnlyString = nameof(ReadOnlyString);

        public const string StringEditor = nameof(StringEditor);

        public const string Dimension = nameof(Dimension);

        public const string MultilineText = nameof(MultilineText);

        public const string IpAddress = nameof(IpAddress);

        public const string FileBrowser = nameof(FileBrowser);

        public const string ImageBrowser = nameof(ImageBrowser);

        public const string ResourceFolderBrowser = nameof(ResourceFolderBrowser);

        public const string FolderBrowser = nameof(FolderBrowser);
        #endregion

        #region OBJECT

        public const string ObjectTransparency = nameof(ObjectTransparency);

        public const string ObjectHorizontalAlignment = nameof(ObjectHorizontalAlignment);

        public const string ObjectVerticalAlignment = nameof(ObjectVerticalAlignment);

        public const string TextHorizontalAlignment = nameof(TextHorizontalAlignment);

        public const string TextVerticalAlignment = nameof(TextVerticalAlignment);
        #endregion

        #region FONT

        public const string FontAttribute = nameof(FontAttribute);

        public const string FontType = nameof(FontType);
        #endregion

        #region COLOR

        public const string ColorSetId = nameof(ColorSetId);

        public const string ColorCode = nameof(ColorCode);

        public const string ColorSelector = nameof(ColorSelector);

        public const string BrushType = nameof(BrushType);

        public const string FillBrushDisplay = nameof(FillBrushDisplay);

        public const string BorderBrushDisplay = nameof(BorderBrushDisplay);

        public const string ColorDisplay = nameof(ColorDisplay);

        public const string ColorTransparency = nameof(ColorTransparency);
        #endregion

        #region MISCELLANEOUS

        public const string ColumnWidth = nameof(ColumnWidth);
        #endregion

        #region BRUSH

        public const string RadialGradientBrushCenterPosition = nameof(RadialGradientBrushCenterPosition);

        public const string LinearGradientBrushAngle = nameof(LinearGradientBrushAngle);

        public const string PatternBrushPatternType = nameof(PatternBrushPatternType);

        public const string GradientBrushColorStops = nameof(GradientBrushColorStops);
        #endregion

        #region SHAPE

        public const string LineStartMarker = nameof(LineStartMarker);

        public const string LineEndMarker = nameof(LineEndMarker);

        public const string LineCapMarker = nameof(LineCapMarker);

        public const string ShadowLocation = nameof(ShadowLocation);

        public const string CornerStyle = nameof(CornerStyle);
        #endregion

        #region ETC

        /// <summary>
        /// Password and SecurePassword are separate keys whose values are "Password" and
        /// "SecurePassword"; neither is an alias of the other.
        /// </summary>
        public const string Password = nameof(Password);

        public const string SecurePassword = nameof(SecurePassword);

        public const string IntegerRange = nameof(IntegerRange);

        /// <summary>
        /// URL String
        /// </summary>
        public const string URL = nameof(URL);
        #endregion

        /// <summary>
        /// The remaining keys lie outside any region. Regions only fold the editor view and change
        /// neither values nor behaviour.
        /// </summary>
        public const string HexEditor = nameof(HexEditor);

        public const string BindingEditor = nameof(BindingEditor);

        public const string TimeFormatEditor = nameof(TimeFormatEditor);

        public const string TimeDisplayFormatEditor = nameof(TimeDisplayFormatEditor);

        public const string DateFormatEditor = nameof(DateFormatEditor);

        /// <summary>
        /// The group editor using ioc types.
        /// </summary>
        public const string AlarmGroupEditor = nameof(AlarmGroupEditor);

        /// <summary>
        /// The Momentary delay
        /// </summary>
        public const string MomentaryDelay = nameof(MomentaryDelay);

        public const string LoggingGroupExportPathUiControl = nameof(LoggingGroupExportPathUiControl);

        public const string LoggingGroupSelector = nameof(LoggingGroupSelector);

        public const string DataScalesDataSourceSelector = nameof(DataScalesDataSourceSelector);

        public const string TrendGraphMarkEditor = nameof(TrendGraphMarkEditor);

        public const string StateConditionEditor = nameof(StateConditionEditor);

        /// <summary>
        /// The variable value editor keys come one per value kind (boolean, integral, UInt64, real,
        /// date, date-time, time of day, time), and each is an independent string.
        /// </summary>
        public const string BooleanVariableValueEditor = nameof(BooleanVariableValueEditor);

        public const string IntegralVariableValueEditor = nameof(IntegralVariableValueEditor);

        public const string UInt64VariableValueEditor = nameof(UInt64VariableValueEditor);

        public const string RealVariableValueEditor = nameof(RealVariableValueEditor);

        public const string DateVariableValueEditor = nameof(DateVariableValueEditor);

        public const string DateTimeVariableValueEditor = nameof(DateTimeVariableValueEditor);

        public const string TimeOfDayVariableValueEditor = nameof(TimeOfDayVariableValueEditor);

        public const string TimeVariableValueEditor = nameof(TimeVariableValueEditor);

        public const string ReadOnlyStringEditor = nameof(ReadOnlyStringEditor);

        /// <summary>
        /// DeviceAddressStringEditor and VariableAddress near the top are different strings and
        /// never compare equal.
        /// </summary>
        public const string DeviceAddressStringEditor = nameof(DeviceAddressStringEditor);
    }
}
