/*
 * Names scopes to select, from whole categories such as all screens or all scripts down to a
 * single screen, content or script by ID. Values are implicit from 0 in declaration order, so
 * SelectAll is 0 and Variables is 9; inserting a member shifts every later value.
 */
namespace Domain.Core.Common
{
	public enum TargetScope
	{
		SelectAll,
		AllScreens,
		ScreenId,
		AllContents,
		ContentId,
		AllScripts,
		GlobalScripts,
		ScriptScreenId,
		ScriptContentId,
		Variables,        // system variables only
		Converters,       // converters
		Alarm,
		Language,
		Target,
		Equipment,
		Logging,
		Recipe,
		Security,
		Scripts,
		SystemKeypad,  //system keypads
		AlarmAll,
		BusinessComponent,
		BusinessObject,
		ContentAll,
		ContentCurrent,
		ContentScripts,
		ConversionInformation,
		Converter,
		Document,
		Folder,
		GlobalVariable,
		LanguageAll,
		LayoutScripts,
		LogObject,
		OperationGroup,
		Pds,
		Query,
		RecipeAll,
		Screen,
		ScreenAll,
		ScreenCurrent,
		ScreenTemplates,
		ScriptAll,
		ScriptByContentId,
		ScriptByScreenId,
		ScriptContentIdDirect,
		ScriptGlobal,
		ScriptScreenIdDirect,
		SecurityLevel,
		SelectedCT,
		Service,
		SpecifiedS_CMD,
		SystemDialogObject,
		UsedObjectContents,
		UsedObjectLayouts,
		VariableAll,
		WhereUsedContents,
		WhereUsedLayouts
	}
}
