namespace Domain.Core.Common
{
	/// <summary>
	/// Member values are implicit, so stored scopes depend on this order; append new scopes at the
	/// end.
	/// </summary>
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
		SystemKeypad  //system keypads
	}
}
