/*
 * Key strings for script validation messages, one constant per message kind. Most keys start with
 * BUILD_ERROR_MESSAGE_ or BUILD_WARNING_MESSAGE_, so the severity is written into the key text.
 * Several use other prefixes, so the prefix alone does not sort every key.
 */
namespace Domain.Core.Scripting
{
	public static class LocalizationTexts
	{
		/// <summary>
		/// Warning key, while the next constant about an unconnected child block uses the error
		/// prefix.
		/// </summary>
		public const string BlockNotConnectedToActionWarning = "BUILD_WARNING_MESSAGE_NOTCONNECTED";
		public const string ChildBlockNotConnectedError = "BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD";
		public const string MouseOverNotSupported = "BUILD_ERROR_MESSAGE_NOTALLOWHOVER";
		public const string UnsupportedObjectTouchTrigger = "BUILD_ERROR_MESSAGE_UNSUPPORTED_OBJECT";
		/// <summary>
		/// ERROR_BLOCK_SUPPORT lacks the BUILD_ prefix and does not follow the member name.
		/// </summary>
		public const string InvalidTargetBlockMessage = "ERROR_BLOCK_SUPPORT";
		public const string ScheduleMonthPropertyNotSetWarning = "BUILD_WARNING_MESSAGE_NOTSELECTED_SCHEDULEMONTH";
		public const string ScheduleDatePropertyNotSetWarning = "BUILD_WARNING_MESSAGE_NOTSELECTED_SCHEDULEDATE";
		public const string ScheduleDayPropertyNotSetWarning = "BUILD_WARNING_MESSAGE_NOTSELECTED_SCHEDULEDAY";
		public const string ValidateObjectPropertyMessage = "BUILD_ERROR_MESSAGE_NO_PROPERTY";
		/// <summary>
		/// The condition trigger and condition block keys both start with
		/// BUILD_ERROR_MESSAGE_CONDITION.
		/// </summary>
		public const string ConditionTriggerNotSupportedPropertyError = "BUILD_ERROR_MESSAGE_CONDITIONTRIGGER_NOTSUPPORTED_TYPE";
		public const string ConditionBlockNotConnectedMessage = "BUILD_ERROR_MESSAGE_CONDITIONBLOCK_NOTCONNECTED";
		/// <summary>
		/// Blank operands are warnings; the invalid operand types below are errors.
		/// </summary>
		public const string BlankLeftOperatorMessage = "BUILD_WARNING_MESSAGE_LEFTOPERATOR_BLANK";
		public const string BlankRightOperatorMessage = "BUILD_WARNING_MESSAGE_RIGHTOPERATOR_BLANK";
		public const string InvalidLeftOperatorTypeMessage = "BUILD_ERROR_MESSAGE_INVALID_LEFTOPERATORTYPE";
		public const string InvalidRightOperatorTypeMessage = "BUILD_ERROR_MESSAGE_INVALID_RIGHTOPERATORTYPE";
		/// <summary>
		/// Shares the TYPEMISMATCH suffix with the next constant and differs only by the ERROR or
		/// WARNING prefix.
		/// </summary>
		public const string TypeMismatchErrorMessage = "BUILD_ERROR_MESSAGE_TYPEMISMATCH";
		public const string TypeMismatchWarningMessage = "BUILD_WARNING_MESSAGE_TYPEMISMATCH";
		public const string InvalidTypeErrorMessage = "BUILD_ERROR_MESSAGE_INVALIDTYPE";
		/// <summary>
		/// The key ends in TARGET_READONLY, while the member name reads ReadWrite.
		/// </summary>
		public const string ReadWriteErrorMessage = "BUILD_ERROR_MESSAGE_TARGET_READONLY";
		/// <summary>
		/// Starts with ERROR_MESSAGE_ and has no BUILD_ prefix.
		/// </summary>
		public const string ReadOnlyErrorMessage = "ERROR_MESSAGE_NOT_READONLY_OR_CONSTANT";
		public const string NoneTypeErrorMessage = "BUILD_ERROR_MESSAGE_NONETYPE_NOTALLOWED";
		public const string InvalidChildBlockMessage = "BUILD_ERROR_MESSAGE_INVALID_CHILDBLOCK";
		/// <summary>
		/// These three array keys share an FBZ_ prefix instead of BUILD_.
		/// </summary>
		public const string InvalidArrayDimensionMessage = "FBZ_ARRAY_SINGLEDIMENSION_MESSAGE";
		public const string InvalidArrayLevelMessage = "FBZ_SINGLELEVEL_ARRAY_MESSAGE";
		public const string InvalidArrayTypeMessage = "FBZ_INTERNALARRAY_MESSAGE";
		/// <summary>
		/// The set and copy keys name the right operand type; the struct key ends in
		/// STRUCTTYPE_NOTALLOWED instead.
		/// </summary>
		public const string ArraySetOperatorRightTypeMessage = "BUILD_ERROR_MESSAGE_ARRAYSET_RIGHTTYPE";
		public const string ArrayCopyOperatorRightTypeIsAllMessage = "BUILD_ERROR_MESSAGE_ARRAYCOPY_ISALL_RIGHTTYPE";
		public const string StructCopyOperatorRightTypeMessage = "BUILD_ERROR_MESSAGE_STRUCTTYPE_NOTALLOWED";
		public const string ArrayCopyOperatorRightTypeMessage = "BUILD_ERROR_MESSAGE_ARRAYCOPY_RIGHTTYPE";
		public const string EnableAllMessage = "BUILD_ERROR_MESSAGE_ENABLEALL";
		public const string NotArrayTypeMessage = "BUILD_ERROR_MESSAGE_NOTARRAYTYPE";
		public const string ObjectNotSelectedMessage = "BUILD_ERROR_MESSAGE_NOTSELECTEDOBJECT";
		public const string UndefinedErrorMessage = "BUILD_ERROR_MESSAGE_UNDEFINEDSELECTION";
		public const string InvalidObjectErrorMessage = "BUILD_ERROR_MESSAGE_INVALID_OBJECT";
		public const string PropertyNotRequiredErrorMessage = "BUILD_ERROR_MESSAGE_UNNECESSARY_PROPERTY";
		public const string NoColorPropertyMessage = "BUILD_ERROR_MESSAGE_NO_COLOR_PROPERTY";
		public const string LaunchApplicationWarningMessage = "BUILD_WARNING_MESSAGE_LAUNCH_APPLICATION";
		/// <summary>
		/// The only key with lower-case letters, in Validate_Delete_Storage; keep its case as
		/// written.
		/// </summary>
		public const string ValidateDeleteErrorMessage = "BUILD_ERROR_MESSAGE_Validate_Delete_Storage";
		/// <summary>
		/// This key and the next two use a bare ERROR_ prefix.
		/// </summary>
		public const string ValidateStorageErrorMessage = "ERROR_MESSAGE_STORAGE";
		public const string ValidateStringLengthOverMessage = "ERROR_STRINGLENGTHOVER";
		public const string ValidateConstantValueMessage = "ERROR_NULL_CONSTANT_VALUE";
		public const string NoIfStatementMessage = "BUILD_ERROR_MESSAGE_NOIFSTATEMENT";
		public const string NoElseStatementMessage = "BUILD_ERROR_MESSAGE_NOELSESTATEMENT";
		public const string InvalidBlockMessage = "BUILD_ERROR_MESSAGE_INVALIDBLOCK";
		public const string ColorValueTypeNotMatchMessage = "BUILD_ERROR_MESSAGE_COLORVALUETYPENOTMATCH";
		public const string SelectedBrushPropertyTypeNotSolidMessage = "BUILD_ERROR_MESSAGE_BRUSHPROPERTYTYPENOTSOLID";
		public const string SelectedColorPropertyTypeNotMatchMessage = "BUILD_ERROR_MESSAGE_COLORPROPERTYTYPENOTMATCH";
		/// <summary>
		/// Panel and display-unit variants pair up for trigger and operation blocks; the
		/// display-unit keys add a _PELTETRO suffix.
		/// </summary>
		public const string InvalidTriggerBlockForPanel = "TRIGGER_NOT_SUPPORTED_BY_SELECTED_TARGET";
		public const string InvalidOperationBlockForPanel = "OPERATION_NOT_SUPPORTED_BY_SELECTED_TARGET";
		public const string InvalidTriggerBlockForDisplayUnit = "TRIGGER_NOT_SUPPORTED_BY_SELECTED_TARGET_PELTETRO";
		public const string InvalidOperationBlockForDisplayUnit = "OPERATION_NOT_SUPPORTED_BY_SELECTED_TARGET_PELTETRO";
		/// <summary>
		/// The only key starting with WARNING_MESSAGE_ and no BUILD_.
		/// </summary>
		public const string RecipeImportOperationWarningMessage = "WARNING_MESSAGE_RECIPE_IMPORT_OPERATION";
	}
}
