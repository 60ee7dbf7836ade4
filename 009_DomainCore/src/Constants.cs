using System;
using System.IO;
namespace Domain.Core
{
    /// <summary>
    /// Class containing constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Gets the Binding converter property
        /// </summary>
        public static readonly string Converter = nameof(Converter);

        /// <summary>
        /// Gets the Range property
        /// </summary>
        public static readonly string RangeProperty = "Range";

        /// <summary>
        /// Gets the Binding ConverterType property
        /// </summary>
        public static readonly string ConverterTypeProperty = "ConverterType";

        /// <summary>
        /// Gets the UniqueId property
        /// </summary>
        public static readonly string UniqueIdProperty = "UniqueId";

        /// <summary>
        /// Gets the Name property
        /// </summary>
        public static readonly string NameProperty = "Name";

        /// <summary>
        /// Gets the Description property
        /// </summary>
        public static readonly string DescriptionProperty = "Description";

        /// <summary>
        /// Gets the Order property
        /// </summary>
        public static readonly string Order = "Order";

        /// <summary>
        /// Gets the ToData_LanguageText property
        /// </summary>
        public static readonly string ToDataLanguageText = "ToData_LanguageText";

        /// <summary>
        /// Gets the ColorCode property
        /// </summary>
        public static readonly string ColorCodeProperty = "Value_ColorCode.Value";

        // Values
        /// <summary> Boolean value constant</summary>
        public static readonly int Boolean = 0;

        /// <summary>Numeric value constant</summary>
        public const string Numeric = "Numeric";

        /// <summary> DateTime value constant</summary>
        public static readonly int DateTime = 3;

        /// <summary>
        /// Gets the FromMin property
        /// </summary>
        public static readonly string FromMin = "FromMin";

        /// <summary>
        /// Gets the FromMax property
        /// </summary>
        public static readonly string FromMax = "FromMax";

        /// <summary>
        /// Gets the ToMin property
        /// </summary>
        public static readonly string ToMin = "ToMin";

        /// <summary>
        /// Gets the ToMax property
        /// </summary>
        public static readonly string ToMax = "ToMax";

        /// <summary>
        /// Gets the FromType property
        /// </summary>
        public const string FromTypeProperty = "FromType";

        /// <summary>
        /// Gets the ToType property
        /// </summary>
        public const string ToTypeProperty = "ToType";

        /// <summary>
        /// Gets the Type property
        /// </summary>
        public static readonly string TypeProperty = "Type";

        /// <summary>
        /// Gets the FromData property
        /// </summary>
        public const string FromData = nameof(FromData);

        /// <summary>
        /// Gets the ToData property
        /// </summary>
        public const string ToData = nameof(ToData);

        /// <summary>
        /// Gets the SubType property
        /// </summary>
        public static readonly string SubType = "SubType";

        /// <summary>
        /// Gets the Properties property
        /// </summary>
        public static readonly string Properties = nameof(Properties);

        /// <summary>
        /// Gets the Value property
        /// </summary>
        public static readonly string ValueProperty = nameof(Value);

        /// <summary>
        /// Gets the Count property
        /// </summary>
        public static readonly string Count = "Count";

        /// <summary>
        /// Gets the IsElseCondition property
        /// </summary>
        public static readonly string IsElseCondition = "IsElseCondition";

        /// <summary>
        /// Gets the Color property
        /// </summary>
        public static readonly string Color = "Color";

        /// <summary>
        /// Gets the FullName property
        /// </summary>
        public static readonly string FullName = "FullName";

        /// <summary>
        /// Gets the Id property
        /// </summary>
        public static readonly string Id = nameof(Id);

        /// <summary>
        /// Gets the Variable property
        /// </summary>
        public const string Variable = nameof(Variable);

        /// <summary>
        /// Gets the Alarm property
        /// </summary>
        public const string Alarm = nameof(Alarm);

        /// <summary>
        /// Gets the GraphicObject property
        /// </summary>
        public const string GraphicObject = nameof(GraphicObject);

        /// <summary>
        /// Gets the ScreenDesign property
        /// </summary>
        public static readonly string ScreenDesign = nameof(ScreenDesign);

        /// <summary>
        /// Gets the GraphicObjects property
        /// </summary>
        public static readonly string GraphicObjects = nameof(GraphicObjects);

        /// <summary>
        /// Gets the FileSort column property
        /// </summary>
        public const string FileSortColumn = "FileSort.Column";

        /// <summary>
        /// Gets the Columns property
        /// </summary>
        public const string Columns = nameof(Columns);

        /// <summary>
        /// Gets the ColumnsActive property
        /// </summary>
        public const string ColumnsActive = "ColumnsActive";

        /// <summary>
        /// Gets the ColumnsHistorical property
        /// </summary>
        public const string ColumnsHistorical = "ColumnsHistorical";

        /// <summary>
        /// Gets the ColumnFilter property
        /// </summary>
        public const string ColumnFilter = "ColumnFilter";

        /// <summary>
        /// Gets the SystemErrorGroup property
        /// </summary>
        public const string SystemErrorGroup = "SystemErrorGroup";

        /// <summary>
        /// Gets the AlarmGroups property
        /// </summary>
        public const string AlarmGroups = "AlarmGroups";

        /// <summary>
        /// Gets the Contents property
        /// </summary>
        public const string Contents = "Contents";

        /// <summary>
        /// Gets the Sort property
        /// </summary>
        public const string Sort = "Sort";

        /// <summary>
        /// Gets the AvailableColumns property
        /// </summary>
        public const string AvailableColumns = "$AvailableColumns";

        /// <summary>
        /// Gets the AlarmMode property
        /// </summary>
        public const string AlarmMode = "AlarmMode";

        /// <summary>
        /// Gets the AlarmSummary property
        /// </summary>
        public const string AlarmSummary = "AlarmSummary";

        /// <summary>
        /// Gets the Cliparts04 property
        /// </summary>
        public static readonly string Cliparts04 = "04-Cliparts";

        /// <summary>
        /// Gets the Items property
        /// </summary>
        public const string Items = nameof(Items);

        /// <summary>
        /// Gets the Item property
        /// </summary>
        public const string Item = nameof(Item);

        /// <summary>
        /// Gets the Struct property
        /// </summary>
        public const string Struct = nameof(Struct);

        /// <summary>
        /// Gets the font type property
        /// </summary>
        public const string FontType = "FontType";

        /// <summary>
        /// Gets the Vertical property
        /// </summary>
        public const string Vertical = "Vertical";

        /// <summary>
        /// Gets the ObjectAlignment property
        /// </summary>
        public const string ObjectAlignment = "ObjectAlignment";

        /// <summary>
        /// Gets the Thickness property
        /// </summary>
        public const string Thickness = "Thickness";

        /// <summary>
        /// Gets the Day property
        /// </summary>
        public const string Day = "Day";

        /// <summary>
        /// Gets the Hour property
        /// </summary>
        public const string Hour = "Hour";

        /// <summary>
        /// Gets the Minutes property
        /// </summary>
        public const string Minutes = "Minutes";

        /// <summary>
        /// Gets the ModeChange property
        /// </summary>
        public const string ModeChange = "ModeChange";

        /// <summary>
        /// Gets the NewDataPoint property
        /// </summary>
        public const string NewDataPoint = "NewDataPoint";

        /// <summary>
        /// Gets the NewTime property
        /// </summary>
        public const string NewTime = "NewTime";

        /// <summary>
        /// Gets the PastDataPoint property
        /// </summary>
        public const string PastDataPoint = "PastDataPoint";

        /// <summary>
        /// Gets the Past Time Event Type
        /// </summary>
        public const string PastTime = "PastTime";

        /// <summary>
        /// Gets the Second property
        /// </summary>
        public const string Second = "Second";

        /// <summary>
        /// Gets the ChangeAnyStatus property
        /// </summary>
        public const string ChangeAnyStatus = "Change any status";

        /// <summary>
        /// Gets the AllChannels property
        /// </summary>
        public const string AllChannels = "All Channels";

        /// <summary>
        /// Gets the ChannelPrefix property
        /// </summary>
        public const string ChannelPrefix = "Channel";

        /// <summary>
        /// Gets the Channels property
        /// </summary>
        public const string Channels = nameof(Channels);

        /// <summary>
        /// Gets the Clear property
        /// </summary>
        public const string Clear = nameof(Clear);

        /// <summary>
        /// Gets the ClearDraw property
        /// </summary>
        public const string ClearDraw = nameof(ClearDraw);

        /// <summary>
        /// Gets the Draw property
        /// </summary>
        public const string Draw = nameof(Draw);

        /// <summary>
        /// Gets the USB property
        /// </summary>
        public const string USB = nameof(USB);

        /// <summary>
        /// Gets the SD card property
        /// </summary>
        public const string SDCard = nameof(SDCard);

        /// <summary>
        /// Gets the LocalStorage property
        /// </summary>
        public const string LocalStorage = nameof(LocalStorage);

        /// <summary>
        /// Gets the Commands property
        /// </summary>
        public const string Commands = "Commands";

        /// <summary>
        /// Gets the Data property
        /// </summary>
        public const string Data = nameof(Data);

        /// <summary>
        /// Gets the OriginData property
        /// </summary>
        public const string OriginData = nameof(OriginData);

        /// <summary>
        /// Gets the Width property
        /// </summary>
        public const string Width = nameof(Width);

        /// <summary>
        /// Gets the Height property
        /// </summary>
        public const string Height = nameof(Height);

        /// <summary>
        /// Gets the Points property
        /// </summary>
        public const string Points = "Points";

        /// <summary>
        /// Gets the VariableTypeFolderTableNamePrefix property
        /// </summary>
        public const string VariableTypeFolderTableNamePrefix = "variable_";

        /// <summary>
        /// Gets the TableName property
        /// </summary>
        public const string TableName = "TableName";

        /// <summary>
        /// Gets the Address property
        /// </summary>
        public const string Address = "Address";

        /// <summary>
        /// Gets the Lower property
        /// </summary>
        public const string Lower = "Lower";

        /// <summary>
        /// Gets the Upper property
        /// </summary>
        public const string Upper = "Upper";

        /// <summary>
        /// Gets the VariableLength property
        /// </summary>
        public const string VariableLength = "VariableLength";

        /// <summary>
        /// ID constant 
        /// </summary>
        public const string IdLowerString = "id";

        /// <summary>
        /// Gets the Parent property
        /// </summary>
        public const string Parent = "Parent";

        /// <summary>
        /// Gets the InputRange property
        /// </summary>
        public const string InputRange = "inputRange";

        /// <summary>
        /// Gets the RetentiveEnabled property
        /// </summary>
        public const string RetentiveEnabled = "RetentiveEnabled";

        /// <summary>
        /// Gets the BaseAddressEnabled property
        /// </summary>
        public const string BaseAddressEnabled = "BaseAddressEnabled";

        /// <summary>
        /// Gets the ScanrateName property
        /// </summary>
        public const string ScanrateName = "ScanrateName";

        /// <summary>
        ///  Gets the InitialValue property
        /// </summary>
        public const string InitialValue = "InitialValue";

        /// <summary>
        /// Gets the StringEncode property
        /// </summary>
        public const string StringEncode = "StringEncode";

        /// <summary>
        /// Gets the DataSharing property
        /// </summary>
        public const string DataSharing = "DataSharing";

        /// <summary>
        /// Gets the Size property
        /// </summary>
        public const string Size = "Size";

        /// <summary>
        /// Gets the FolderId property
        /// </summary>
        public const string FolderId = "FolderId";

        /// <summary>
        /// Gets the FolderName property
        /// </summary>
        public const string FolderName = "FolderName";

        /// <summary>
        /// Gets the TypeName property
        /// </summary>
        public const string TypeName = nameof(TypeName);

        /// <summary>
        /// Gets the ResourceId property
        /// </summary>
        public const string ResourceId = "ResourceID";

        /// <summary>
        /// Gets the ResourceFolder property
        /// </summary>
        public const string ResourceFolder = nameof(Resource);

        /// <summary>
        /// Gets the ImagePath property
        /// </summary>
        public const string ImagePath = "ImagePath";

        /// <summary>
        /// Gets the FontType Data Path
        /// </summary>
        public const string FontTypeChildName = "Font.Type";

        /// <summary>Command for DropdownList</summary>
        public const string DropdownList = nameof(DropdownList);

        /// <summary>
        /// Gets the Pipe property
        /// </summary>
        public const string Pipe = nameof(Pipe);

        /// <summary>
        /// Gets the IconPath property
        /// </summary>
        public const string IconPath = "IconPath";

        /// <summary>
        /// Gets the NavigationSwitch property
        /// </summary>
        public const string NavigationSwitch = nameof(NavigationSwitch);

        /// <summary>
        /// Gets the Label property
        /// </summary>
        public const string Label = nameof(Label);

        /// <summary>
        /// Gets the Mode property
        /// </summary>
        public const string Mode = nameof(Mode);

        /// <summary>
        /// Gets the IconPathInfo property
        /// </summary>
        public const string IconPathInfo = "IconPathInfo";

        /// <summary>
        /// Gets the SecurityLevel property
        /// </summary>
        public const string SecurityLevel = "SecurityLevel";

        /// <summary>
        /// Gets the Interface property
        /// </summary>
        public const string Interface = "Interface";

        /// <summary>
        /// Gets the GuidIdentifier property
        /// </summary>
        public const string GuidIdentifier = "GuidIdentifier";

        /// <summary>
        /// Gets the SlideContentDisplay property
        /// </summary>
        public const string SlideContentDisplay = nameof(SlideContentDisplay);

        /// <summary>
        /// Gets the ContentDisplay property
        /// </summary>
        public const string ContentDisplay = nameof(ContentDisplay);

        /// <summary>
        /// Gets the ContentIdList property
        /// </summary>
        public const string ContentIdList = "ContentIdList";

        /// <summary>Constant Condition property</summary>
        public const string Condition = nameof(Condition);

        /// <summary>Constant RangeCondition property</summary>
        public const string RangeCondition = nameof(RangeCondition);

        /// <summary>Constant BindingType property</summary>
        public const string BindingType = nameof(BindingType);

        /// <summary>Constant Expression property</summary>
        public const string Expression = nameof(Expression);

        // data column names used in migration
        /// <summary>Constant description column</summary>
        public const string Description = "description";

        /// <summary>Constant label column</summary>
        public const string LabelLower = "label";

        /// <summary>Constant family_id column</summary>
        public const string FamilyId = "family_id";

        /// <summary>Constant family_name column</summary>
        public const string FamilyName = "family_name";

        /// <summary>Constant group_id column</summary>
        public const string Group_Id = "group_id";

        /// <summary>Constant group_name column</summary>
        public const string GroupName = "group_name";

        /// <summary>Constant ingredient_id column</summary>
        public const string IngredientId = "ingredient_id";

        /// <summary>Constant ingredient_name column</summary>
        public const string IngredientName = "ingredient_name";

        /// <summary>Constant input_mode column</summary>
        public const string InputMode = "input_mode";

        /// <summary>Constant inputMin column</summary>
        public const string InputMin = "input_min";

        /// <summary>Constant input_max column</summary>
        public const string InputMax = "input_max";

        /// <summary>Constant overwrite_input_range column</summary>
        public const string OverwriteInputRange = "overwrite_input_range";

        /// <summary>Constant variable_name column</summary>
        public const string VariableName = "variable_name";

        /// <summary>Constant variable_id column</summary>
        public const string VariableId = "variable_id";

        /// <summary>Constant for Named Constant Type</summary>
        public const string NamedConstantType = "NamedConstantType";

        /// <summary>
        /// Gets the Interval property
        /// </summary>
        public const string Interval = "Interval";

        /// <summary>
        /// Gets the Data Log Element Name property
        /// </summary>
        public const string ElementName = nameof(ElementName);

        /// <summary>
        /// Gets the Data Log Element Type
        /// </summary>
        public const string ElementTypeName = "ElementTypeName";

        /// <summary>
        /// Gets the Data Log Array Dimensions
        /// </summary>
        public const string Dimensions = "Dimensions";

        /// <summary>
        /// Gets the Data Log Struct property
        /// </summary>
        public const string IsStruct = "IsStruct";

        /// <summary>
        /// Gets the Operation Log
        /// </summary>
        public const string Operation_Log = "Operation Log";

        /// <summary>
        /// Operation log
        /// </summary>
        public const string OperationLog = nameof(OperationLog);

        /// <summary>
        /// Gets the Data Log Maximum Record property
        /// </summary>
        public const string MaxRecord = "MaxRecord";

        /// <summary>
        /// Max record count of Historic Output System Log.
        /// </summary>
        public const int DefaultMaxRecord = 100;

        /// <summary>
        /// GroupId
        /// </summary>
        public const string GroupId = nameof(GroupId);

        /// <summary>
        /// Recipe control
        /// </summary>
        public const string RecipeControl = nameof(RecipeControl);

        /// <summary>
        /// Recipe controls
        /// </summary>
        public const string RecipeControls = nameof(RecipeControls);

        /// <summary>
        /// Project settings
        /// </summary>
        public const string ProjectSettings = nameof(ProjectSettings);

        /// <summary>
        /// Gets the Presentation property
        /// </summary>
        public const string Presentation = nameof(Presentation);

        /// <summary>
        /// Gets the CanShowOnSave property
        /// </summary>
        public const string CanShowOnSave = nameof(CanShowOnSave);

        /// <summary>
        /// Gets the CanShowOnDownload property
        /// </summary>
        public const string CanShowOnDownload = nameof(CanShowOnDownload);

        /// <summary>
        /// Complex Password Enable
        /// </summary>
        public const string ComplexPasswordEnable = nameof(ComplexPasswordEnable);

        /// <summary>
        /// Gets the Enable property
        /// </summary>
        public const string Enable = nameof(Enable);

        /// <summary>
        /// Gets the Ethernet property
        /// </summary>
        public const string Ethernet = nameof(Ethernet);

        /// <summary>
        /// Gets the Ethernet1 property
        /// </summary>
        public const string Ethernet1 = nameof(Ethernet1);

        /// <summary>
        /// Gets the DHCPEnable property
        /// </summary>
        public const string DHCPEnable = nameof(DHCPEnable);

        /// <summary>
        /// Gets the TimeFormat property
        /// </summary>
        public const string TimeFormat = nameof(TimeFormat);

        /// <summary>
        /// Gets the DateFormat property
        /// </summary>
        public const string DateFormat = nameof(DateFormat);

        /// <summary>
        /// Gets the DownloadEthernetSettings property
        /// </summary>
        public const string DownloadEthernetSettings = nameof(DownloadEthernetSettings);

        /// <summary>
        /// Gets the Noofcertification property
        /// </summary>
        public const string Noofcertification = "NoOfCertification";

        /// <summary>
        /// Gets the NoOfCrl property
        /// </summary>
        public const string NoOfCrl = nameof(NoOfCrl);

        /// <summary>
        /// Gets the Certificationfilepath property
        /// </summary>
        public const string Certificationfilepath = "CertificationFilePath";

        /// <summary>
        /// Gets the OPCSettings property
        /// </summary>
        public const string OPCSettings = nameof(OPCSettings);

        /// <summary>
        /// Gets the Securitypolicy property
        /// </summary>
        public const string Securitypolicy = "SecurityPolicy";

        /// <summary>
        /// Gets the EnableOPCSetting property
        /// </summary>
        public const string EnableOPCSetting = OPCSettings + "." + "EnableOPCSetting";

        /// <summary>
        /// Gets the TrustedCertificates property
        /// </summary>
        public const string TrustedCertificates = nameof(TrustedCertificates);

        /// <summary>
        /// Gets the IssuersCertificates property
        /// </summary>
        public const string IssuersCertificates = nameof(IssuersCertificates);

        /// <summary>
        /// Gets the TargetInfo property
        /// </summary>
        public const string TargetInfo = nameof(TargetInfo);

        /// <summary>
        /// Gets the String property
        /// </summary>
        public const string String = "String";

        /// <summary>
        /// Preferences.DebugMessageFontType
        /// </summary>
        public const string DebugMessageFontType = "Preferences.DebugMessageFontType";

        /// <summary>
        /// Gets the SelectedObjectName property
        /// </summary>
        public const string SelectedObjectName = nameof(SelectedObjectName);

        /// <summary>
        /// Gets the WriteDataTo property
        /// </summary>
        public const string WriteDataTo = "WriteDataTo";

        /// <summary>
        /// Gets the FileName property
        /// </summary>
        public const string FileName = nameof(FileName);


        /// <summary>
        /// Gets the ExportData property
        /// </summary>
        public const string ExportData = nameof(ExportData);

        /// <summary>
        /// Gets the Enabled property
        /// </summary>
        public const string Enabled = nameof(Enabled);

        /// <summary>
        /// Gets the Category property
        /// </summary>
        public const string Category = nameof(Category);

        /// <summary>
        /// Gets the FromUnit property
        /// </summary>
        public const string FromUnit = nameof(FromUnit);

        /// <summary>
        /// Gets the ToUnit property
        /// </summary>
        public const string ToUnit = nameof(ToUnit);

        /// <summary>
        /// Gets the Unit property
        /// </summary>
        public const string Unit = nameof(Unit);
        /// <summary>
        /// Gets the TemperatureCategoryEnum property
        /// </summary>
        public const int TemperatureCategoryEnum = 0;

        /// <summary>
        /// Gets the LengthCategoryEnum property
        /// </summary>
        public const int LengthCategoryEnum = 1;

        /// <summary>
        /// Gets the WeightCategoryEnum property
        /// </summary>
        public const int WeightCategoryEnum = 2;

        /// <summary>
        /// Gets the AreaCategoryEnum property
        /// </summary>
        public const int AreaCategoryEnum = 3;

        /// <summary>
        /// Gets the PressureCategoryEnum property
        /// </summary>
        public const int PressureCategoryEnum = 4;

        /// <summary>
        /// Gets the VolumeCategoryEnum property
        /// </summary>
        public const int VolumeCategoryEnum = 5;

        /// <summary>
        /// Gets the TemperatureStartEnum property
        /// </summary>
        public const int TemperatureStartEnum = 5;

        /// <summary>
        /// Gets the LengthStartEnum property
        /// </summary>
        public const int LengthStartEnum = 7;

        /// <summary>
        /// Gets the WeightStartEnum property
        /// </summary>
        public const int WeightStartEnum = 0;

        /// <summary>
        /// Gets the AreaStartEnum property
        /// </summary>
        public const int AreaStartEnum = 15;

        /// <summary>
        /// Gets the PressureStartEnum property
        /// </summary>
        public const int PressureStartEnum = 22;

        /// <summary>
        /// Gets the VolumeStartEnum property
        /// </summary>
        public const int VolumeStartEnum = 30;

        /// <summary>
        /// DefaultFontSize
        /// </summary>
        public const int DefaultFontSize = 10;

        /// <summary>Internal constant</summary>
        public const string Internal = nameof(Internal);

        /// <summary>Scan rate default name constant</summary>
        public const string ScanRateDefaultName = "DefaultScanRate";

        /// <summary>
        /// Gets the PictureDisplay property
        /// </summary>
        public const string PictureDisplay = "PictureDisplay";

        /// <summary>
        /// Gets the DataFolderInPC property
        /// </summary>
        public const string DataFolderInPC = "DataFolderInPC";

        /// <summary>
        /// Gets the Backup property
        /// </summary>
        public const string Backup = nameof(Backup);

        /// <summary>
        /// Gets the Restore property
        /// </summary>
        public const string Restore = nameof(Restore);

        /// <summary>
        /// Gets the N-State LampR property
        /// </summary>
        public const string NStateLamp = "N-StateLamp";

        /// <summary>
        /// Gets the Scripts property
        /// </summary>
        public const string Scripts = nameof(Scripts);

        /// <summary>
        /// Gets the ScriptMode property
        /// </summary>
        public const string ScriptMode = nameof(ScriptMode);

        /// <summary>
        /// Gets the AutoFormat property
        /// </summary>
        public const string AutoFormat = nameof(AutoFormat);

        /// <summary>
        /// Gets the FontSize property
        /// </summary>
        public const string FontSize = nameof(FontSize);

        /// <summary>
        /// Gets the ColorTheme property
        /// </summary>
        public const string ColorTheme = nameof(ColorTheme);

        /// <summary>
        /// Gets the Extras property
        /// </summary>
        public static readonly string Extras = nameof(Extras);

        /// <summary>
        /// Gets the JSCode property
        /// </summary>
        public static readonly string JSCode = nameof(JSCode);

        /// <summary>
        /// Gets the Metadata property
        /// </summary>
        public static readonly string Metadata = nameof(Metadata);

        /// <summary>
        /// Gets the Bindings property
        /// </summary>
        public static readonly string Bindings = nameof(Bindings);

        /// <summary>
        /// Node ID Name
        /// </summary>
        public const string NodeIdNamingBehavior = nameof(NodeIdNamingBehavior);

        /// <summary>
        /// UpdatedName
        /// </summary>
        public const string UpdatedName = nameof(UpdatedName);

        /// <summary>
        /// Compatible
        /// </summary>
        public const string Compatible = "Compatible";

        /// <summary>
        /// FileManager
        /// </summary>
        public const string FileManager = "FileManager";

        /// <summary>
        /// HardwareConfiguration
        /// </summary>
        public const string HardwareConfiguration = "HardwareConfiguration";

        /// <summary>
        /// WebBrowser
        /// </summary>
        public const string WebBrowser = "WebBrowser";

        /// <summary>
        /// BlockTrend
        /// </summary>
        public const string BlockTrend = "BlockTrend";

        /// <summary>
        /// TrendGraph
        /// </summary>
        public const string TrendGraph = "TrendGraph";

        /// <summary>
        /// IngredientViewer
        /// </summary>
        public const string IngredientViewer = "IngredientViewer";

        /// <summary>
        /// IPAddressString
        /// </summary>
        public const string IpAddressString = "IPAddressString";

        /// <summary>
        /// Trigger.AlarmOccurrence
        /// </summary>
        public const string TriggerAlarmOccurrence = "Trigger.AlarmOccurrence";

        /// <summary>
        /// Object Shadow Property.
        /// </summary>
        public const string Shadow = "Shadow";

        /// <summary>
        /// Object HorizontalAlignment Property.
        /// </summary>
        public const string HorizontalAlignment = "HorizontalAlignment";

        /// <summary>
        /// Object VerticalAlignment Property.
        /// </summary>
        public const string VerticalAlignment = "VerticalAlignment";

        /// <summary>
        /// Grid.
        /// </summary>
        public const string Grid = nameof(Grid);

        /// <summary>
        /// Rows.0.Height.
        /// </summary>
        internal const string Rows0Height = "Rows.0.Height";

        /// <summary>
        /// Rows.2.Height.
        /// </summary>
        internal const string Rows2Height = "Rows.2.Height";

        /// <summary>
        /// Columns.0.Width.
        /// </summary>
        internal const string Columns0Width = "Columns.0.Width";

        /// <summary>
        /// Columns[0].Width.
        /// How the object structure looks like after conversion to new properties.
        /// </summary>
        internal const string Columns0WidthModified = "Columns[0].Width";

        /// <summary>
        /// Rows[0].Height.
        /// How the object structure looks like after conversion to new properties.
        /// </summary>
        internal const string Rows0HeightModified = "Rows[0].Height";

        /// <summary>
        /// Rows[2].Height.
        /// How the object structure looks like after conversion to new properties.
        /// </summary>
        internal const string Rows2HeightModified = "Rows[2].Height";

        /// <summary>
        /// Variable String
        /// </summary>
        internal const string VariableString = nameof(VariableString);

        /// <summary>
        /// Target Series constant for server App Property
        /// </summary>
        internal const string TargetSeries = nameof(TargetSeries);

        /// <summary>
        /// Target HMIST6 constant for server App Property
        /// </summary>
        internal const string TargetHmist6 = "HMIST6";

        /// <summary>
        /// Target ST6000 constant for server App Property
        /// </summary>
        internal const string TargetSt6000 = "ST6000";

        /// <summary>
        /// Runtime Series property for server App Property
        /// </summary>
        internal const string RuntimeSeries = nameof(RuntimeSeries);

        /// <summary>
        /// Defines the migrator count for 3.4 version
        /// </summary>
        internal const int MigratorCount3_4 = 3;

        /// <summary>
        /// Settings
        /// </summary>
        internal const string Settings = nameof(Settings);

        /// <summary>
        /// Animation
        /// </summary>
        internal const string Animation = nameof(Animation);

        /// <summary>
        /// Animation FillLevelBackColor
        /// </summary>
        internal const string AnimationFillLevelBackColor = Animation + ".FillLevel.BackColor";

        /// <summary>
        /// Secure connections
        /// </summary>
        public const string SecureConnect = "SecureConnect.Enable";

        /// <summary>
        /// Transfer type
        /// </summary>
        public const string TransferType = "Transfer.Type";

        /// <summary>The fuji driver new name</summary>
        public const string FujiDriverNewName = "FujiSXEthernetDriver";

        /// <summary>The fuji driver old name</summary>
        public const string FujiDriverOldName = "FujiSxEthernetDriver";

        /// <summary>The internal name</summary>
        public const string InternalName = nameof(InternalName);

        /// <summary>
        /// Data location
        /// </summary>
        public const string DataLocation = "DataLocation";

        /// <summary>
        /// Encrypt database
        /// </summary>
        public const string EncryptDatabase = "EncryptDatabase";

        /// <summary>
        /// StudioThemes constant
        /// </summary>
        public static readonly string StudioTheme = "Studio";

        /// <summary>
        /// Static path property "image.Source.Value" constant
        /// </summary>
        public static readonly string Image = nameof(Image);

        /// <summary>
        /// Static path property "image.Binding" constant
        /// </summary>
        public static readonly string Binding = nameof(Binding);

        /// <summary>
        /// Static path property "image.Value" constant
        /// </summary>
        public static readonly string Value = nameof(Value);

        /// <summary>
        /// Static path property "image.Source.Type" constant
        /// </summary>
        public static readonly string Type = nameof(Type);

        /// <summary>
        /// Static path property "view.DisplayValue" constant
        /// </summary>
        public static readonly string DisplayValue = nameof(DisplayValue);

        /// <summary>
        /// Static path property "image.Source.Value.Type" constant
        /// </summary>
        public static readonly string Resource = nameof(Resource);

        /// <summary>
        /// Static path property "image.Source.ResourceType" constant
        /// </summary>
        public static readonly string ResourceType = nameof(ResourceType);

        /// <summary>
        /// Clipart path-04-cliparts path
        /// </summary>
        public static readonly string ClipArt = nameof(ClipArt);

        /// <summary>
        /// Static path property "image.Source" constant
        /// </summary>
        public static readonly string Source = nameof(Source);

        /// <summary>
        /// Canvas
        /// </summary>
        public static readonly string Canvas = nameof(Canvas);

        /// <summary>
        /// Graphical Objects
        /// </summary>
        public static readonly string GraphicalObjects = nameof(GraphicalObjects);

        /// <summary>
        /// List
        /// </summary>
        public static readonly string List = nameof(List);

        /// <summary>
        /// StructList
        /// </summary>
        public static readonly string StructList = nameof(StructList);

        /// <summary>
        /// Children
        /// </summary>
        public static readonly string Children = nameof(Children);

        /// <summary>
        /// Name
        /// </summary>
        public static readonly string Name = nameof(Name);

        /// <summary>
        /// Path
        /// </summary>
        public static readonly string Path = nameof(Path);
    }
}
