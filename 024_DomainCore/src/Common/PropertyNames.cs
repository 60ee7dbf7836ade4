/*
 * Defines the string names through which settings and object properties are addressed for exports,
 * targets, windows, security, transfer, grid layout, drivers, certificates and script blocks. Some
 * names join a group and a member with a dot, such as "TargetInfo.Resolution"; others, such as
 * "Height", are bare. All members are const, so each value is compiled into its callers and a
 * changed string reaches them only after they are rebuilt.
 */
namespace Domain.Core.Common
{
	/// <summary>
	/// Define the properties for Project, Screen, Content, Block and Screen Object
	/// </summary>
	public static class PropertyNames
	{
		#region Export Properties

		/// <summary>
		/// Each export name is written out in full with its ExportData. prefix rather than built
		/// from a group constant, so renaming the group means editing every one of these strings.
		/// </summary>
		public const string ExportDataEnabled = "ExportData.Enabled";

		public const string ExportDataWriteDataTo = "ExportData.WriteDataTo";

		public const string ExportDataAppendDateTime = "ExportData.AppendDateTime";

		public const string ExportDataDetectModification = "ExportData.DetectModification";

		public const string ExportDataFolderName = "ExportData.FolderName";

		public const string ExportDataFileName = "ExportData.FileName";

		#endregion Export Properties

		#region Export Status Properties

		/// <summary>
		/// The export status names form their own ExportStatus. group, separate from the
		/// ExportData. names above.
		/// </summary>
		public const string ExportStatusEnabled = "ExportStatus.Enabled";

		public const string ExportStatusSaveStatus = "ExportStatus.SaveStatus";

		public const string ExportStatusErrorStatus = "ExportStatus.ErrorStatus";

		#endregion Export Status Properties

		/// <summary>
		/// Initial screen ID property
		/// </summary>

		public const string InitialScreenId = "InitialScreenID";

		/// <summary>
		/// size
		/// </summary>

		public const string Height = "Height";

		public const string Width = "Width";
		public const string CurrentValue = "CurrentValue";

		/// <summary>
		/// InputMin and InputMax are different strings from Min and Max further down, so a lookup
		/// by one pair will not find the other.
		/// </summary>
		public const string InputMin = "InputMin";

		public const string InputMax = "InputMax";

		#region DataScales Properties

		public const string Channels = "Channels";

		public const string DataScalesFull = "DataScalesFull";

		#endregion DataScales Properties

		#region Data Source Properties

		/// <summary>
		/// Data Source property
		/// </summary>
		public const string DataSource = "DataSource";

		#endregion Data Source Properties

		#region Target Information Properties

		public const string TargetRuntimeSeries = "TargetInfo.RuntimeSeries";

		public const string TargetRuntimeModel = "TargetInfo.RuntimeModel";

		public const string TargetResolution = "TargetInfo.Resolution";

		public const string TargetOrientation = "TargetInfo.Orientation";

		#endregion Target Information Properties

		/// <summary>
		/// Enable OPC Setting property
		/// </summary>
		public const string EnableOPCSettings = "OPCSettings.EnableOPCSetting";

		#region Addressing Settings

		/// <summary>
		/// The group part here is Addressing with member IecAddress, while
		/// IecAddressingModeProperty uses IECAddress as its group; the two strings are not
		/// interchangeable.
		/// </summary>
		public const string IecAddressPropertyFullName = "Addressing.IecAddress";

		#endregion

		public const string Min = "Min";

		public const string Max = "Max";

		public const string Message = "Message";

		public const string StartScreenFilePath = "StartScreenFilePath";

		/// <summary>
		/// Belongs to the TargetInfo. group although declared outside that region; its member part
		/// is TargetOSType.
		/// </summary>
		public const string TargetInfoOsType = "TargetInfo.TargetOSType";

		public const string ProgressBar = "ProgressBar";

		public const string BootScreen = "BootScreen";
		public const string Hover = "Hover";

		public const string AlarmMode = "AlarmMode";
		public const string States = "States";

		public const string DisplayName = "DisplayName";

		public const string PreferencesModelName = "Preferences.ModelName";

		/// <summary>
		/// The C# name differs from its string, which is IsEthernetSupport with no Property suffix.
		/// </summary>
		public const string IsEtherNetSupportedProperty = "IsEthernetSupport";

		public const string PreferencesTargetName = "Preferences.TargetName";
		#region Window Properties

		public const string WindowSettingsWindowWidth = "WindowSettings.WindowWidth";

		public const string WindowSettingsWindowHeight = "WindowSettings.WindowHeight";

		#endregion Window Properties

		#region Security Properties

		/// <summary>
		/// The string ends in the singular SecuritySetting while the member name is plural.
		/// </summary>
		public const string TransferSecuritySettings = "Transfer.SecuritySetting";

		public const string TransferSecurityLevel = "Transfer.SecurityLevel";
		public const string PasswordComplexity = "PasswordComplexity";

		#endregion Security Properties

		#region Grid Properties

		public const string Rows = "Rows";

		/// <summary>
		/// The Location. names address a cell and its span in a grid, plus left and top offsets;
		/// Rows and Columns are bare names outside this group.
		/// </summary>
		public const string LocationRow = "Location.Row";

		public const string LocationColumn = "Location.Column";

		public const string LocationColumnSpan = "Location.ColumnSpan";

		public const string LocationRowSpan = "Location.RowSpan";

		public const string LocationLeft = "Location.Left";

		public const string LocationTop = "Location.Top";

		#endregion Grid Properties

		public const string Description = "Description";

		/// <summary>
		/// Image Path of the Barcode
		/// </summary>
		public const string ImagePath = "ImagePath";

		public const string Columns = "Columns";

		public const string DataType = "DataType";

		#region OperationLog Properties

		public const string OperationLogEnabled = "OperationLog.Enabled";

		#endregion OperationLog Properties

		#region Transfer Properties

		public const string TransferPath = "Transfer.Path";

		public const string TransferIpAddress = "Transfer.IpAddress";

		public const string TransferType = "Transfer.Type";

		#endregion Transfer Properties
		public const string MaxAllowedEquipment = "MaxAllowedEquipment";

		public const string BlockTrend = "BlockTrend";

		#region NormalTagDriverProperties

		/// <summary>
		/// Three driver property paths, each with a different group prefix: AddressingModeStruct,
		/// IECAddress and CommOpt.
		/// </summary>
		public const string AddressBaseProperty = "AddressingModeStruct.AddressBase";

		public const string IecAddressingModeProperty = "IECAddress.AddressingMode";

		public const string CustomSettingProperty = "CommOpt.CustomSetting";

		public const string ShadowProperty = "Shadow";

		#endregion NormalTagDriverProperties

		public const string VariableName = "VariableName";

		public const string Items = "Items";

		public const string Item = "Item";

		public const string Name = "Name";

		public const string Property = "Property";

		public const string Expression = "Expression";

		public const string Tag = "Tag";

		public const string MasterScreenType = "MasterScreenType";

		public const string ScriptMode = "Scripts.ScriptMode";

		public const string OperationCount = "OperationCount";
		public const string SectionIndex = "SectionIndex";
		public const string AlarmGroups = "AlarmGroups";

		#region Certificate And CRL Properties

		/// <summary>
		/// Four-part paths whose last part is a count, NoOfCertification or NoOfCrl, for the
		/// trusted and the issuer stores.
		/// </summary>
		public const string TrustedCertificatesFullName = "OPCSettings.SecurityPolicy.TrustedCertificates.NoOfCertification";

		public const string TrustedCrlFullName = "OPCSettings.SecurityPolicy.TrustedCertificates.NoOfCrl";

		public const string IssuersCertificatesFullName = "OPCSettings.SecurityPolicy.IssuersCertificates.NoOfCertification";

		public const string IssuersCrlFullName = "OPCSettings.SecurityPolicy.IssuersCertificates.NoOfCrl";

		#endregion Certificate And CRL Error

		public const string EnablePassword = "EnablePassword";
		public const string ShowMissingPasswordDialogOnSave = "ShowMissingPasswordDialogOnSave";
		public const string ShowMissingPasswordDialogOnDownload = "ShowMissingPasswordDialogOnDownload";
		public const string FromType = "FromType";

		#region Script Block Properties

		/// <summary>
		/// Property and script type names of script blocks, as the block definitions name them.
		/// </summary>
		public const string All = "All";
		public const string ConditionBlock = "ConditionBlock";
		public const string Constant = "Constant";
		public const string LocalVariable = "LocalVariable";
		/// <summary>
		/// Inside PropertyNames, the bare name Operator means this constant and hides the Operator
		/// enum of the same namespace; code in this class must qualify the enum to use it.
		/// </summary>
		public const string Operator = "Operator";
		public const string ScreenId = "ScreenId";
		public const string Value = "Value";
		public const string Variable = "Variable";

		#endregion Script Block Properties
	}
}
