using System.Diagnostics.CodeAnalysis;

namespace Domain.Core.Common;

/// <summary>
/// Members past ContentFolder start again at 100, so values from Block onward are fixed; inserting
/// members before ContentFolder shifts the implicit values of those after it.
/// </summary>
[SuppressMessage(
	  "Design",
	  "CA1027:Mark enums with FlagsAttribute",
	  Justification = "Can't attach the attribute due to linked resource file dependency (this Constant file is moved from other project and used here by existing code)")]
public enum ObjectType
{
	Target,
	Driver,
	Equipment,
	ScanRate,
	Variable,
	VariableType,
	LocalVariable,
	VariableFolder,
	GraphicObject,
	Screen,
	Content,
	Folder,
	ScreensFolder,
	MasterScreen,
	SystemNumericKeypad,
	SystemStringKeypad,
	CompoundObject,

	LanguageText,
	LanguageTable,
	Converter,

	RecipeFamily,
	RecipeGroup,
	RecipeControl,
	Recipe,
	Ingredient,

	UserGroup,
	User,
	UserSetting,

	AllAlarm,
	AlarmGroup,
	Alarm,
	BoolAlarm,
	LevelAlarm,
	SystemErrorGroup,
	OperationLog,

	AllDataLogging,
	LoggingGroup,
	LoggingRecord,
	Project,
	Accessory,
	DriverAndEquipment,
	ContentFolder,

	/// <summary>
	/// Block is pinned to 100 so it and the members after it keep their values when earlier members
	/// change.
	/// </summary>
	Block = 100,
	DeviceAddress,

	VariableTypeFolder,
	SymbolLink,
	ScriptSection,

	ApplicationLimits,
	CustomProperty,
	CompoundObjectFolder,
	CompoundObjectSettings,
	ApplicationSettings
}
