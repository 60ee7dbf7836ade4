/*
 * Gathers, as compile-time string constants, the keys that name error, warning, limit and status
 * messages for import and export, validation, expressions, bindings, communication settings,
 * alarms, logging, users, storage and web features. Each member only maps a C# name to a key
 * string; nothing here looks up or formats text. Because the members are const, each caller gets
 * the string compiled into it, so a changed value reaches another assembly only after that
 * assembly is rebuilt. Several members share one string, and the last three members are named
 * exactly as their own values.
 */
namespace Domain.Core.Common
{
	public static class LocalizationKeys
	{
		/// <summary>
		/// Two device-address keys: this one carries an IEC address suffix in its string, the next
		/// one does not, so they are separate messages rather than aliases.
		/// </summary>
		public const string ErrorMessageInvalidDeviceAddressForIecAddress = "ERROR_MESSAGE_INVALID_DEVICEADDRESS_IECADDRESS";
		public const string ErrorMessageInvalidDeviceAddress = "ERROR_MESSAGE_INVALID_DEVICEADDRESS";
		/// <summary>
		/// The system-limit keys carry the APPLICATION_LIMIT_ prefix, while the limit-reached
		/// errors at LanguageTextMaxLimitErrorKey and LanguageTableMaxLimitErrorKey carry
		/// ERROR_MAX_; the pairs are distinct strings.
		/// </summary>
		public const string LanguageTextSystemMaxLimitKey = "APPLICATION_LIMIT_TABLE_ITEM";
		public const string LanguageTableSystemMaxLimitKey = "APPLICATION_LIMIT_TABLE";
		public const string InvalidObjectErrorMessage = "BUILD_ERROR_MESSAGE_INVALID_OBJECT";
		public const string InvalidCharacterKey = "ERROR_INVALIDCHARACTERS";
		public const string StringLengthErrorKey = "ERROR_STRINGLENGTHOVER";
		public const string InvalidStringLengthErrorKey = "ERROR_INVALID_STRING_LENGTH";
		public const string InvalidUnicodeCharacterKey = "ERROR_INVALID_UNICODECHARACTER";
		public const string LanguageTextMaxLimitErrorKey = "ERROR_MAX_LANGUAGE_TEXT_COUNT";
		/// <summary>
		/// The member speaks of a table while its string speaks of a region count, so search by the
		/// string value when tracing this message.
		/// </summary>
		public const string LanguageTableMaxLimitErrorKey = "ERROR_MAX_LANGUAGE_REGION_COUNT";
		/// <summary>
		/// DuplicateHeader lacks the Key suffix most members here have; its string belongs to the
		/// FILE_IMPORT_FAILED family, next to ImportFailedErrorKey.
		/// </summary>
		public const string DuplicateHeader = "FILE_IMPORT_FAILED_DUPLICATE_COLUMNS";

		/// <summary>
		/// Count checks for recipes, ingredients and recipe data; the APPLICATION_LIMIT_ keys just
		/// below are different strings for the same three kinds.
		/// </summary>
		public const string RecipeCountKey = "ERROR_MESSAGE_VALIDATE_MAXCOUNT_RECIPES";
		public const string IngredientCountKey = "ERROR_MESSAGE_VALIDATE_MAXCOUNT_INGREDIENTS";
		public const string RecipeTotalDataCountKey = "ERROR_MESSAGE_VALIDATE_MAXCOUNT_RECIPEDATA";

		public const string IngredientApplicationCountReachedKey = "APPLICATION_LIMIT_INGREDIENT";
		public const string RecipeApplicationCountReachedKey = "APPLICATION_LIMIT_RECIPE";
		public const string RecipeDataApplicationCountReachedKey = "APPLICATION_LIMIT_RECIPE_DATA";

		public const string ExportFailedKey = "ERROR_MESSAGE_UNSUCCESS_EXPORT";
		public const string ExportInvalidPathKey = "ERROR_MESSAGE_INVALID_PATH";
		public const string ExportFailedIoError = "EXPORT_ERROR_MESSAGE_IO_ERROR";
		public const string ExportFailedUnauthorizedAccess = "EXPORT_ERROR_MESSAGE_ACCESS_DENIED";

		/// <summary>
		/// Although named for successful exports, these strings, like those of ImportSuccessKey and
		/// ImportSuccessFamilyKey, begin with ERROR_MESSAGE_, so the prefix alone does not tell a
		/// success key from a failure key.
		/// </summary>
		public const string FamilyExportSuccessKey = "ERROR_MESSAGE_EXPORT_FAMILY";
		public const string GroupExportSuccessKey = "ERROR_MESSAGE_EXPORT_GROUP";

		public const string ImportFailedKey = "ERROR_MESSAGE_UNSUCCESS_IMPORT";
		public const string ImportSuccessKey = "ERROR_MESSAGE_IMPORT_GROUP";
		public const string ImportSuccessFamilyKey = "ERROR_MESSAGE_IMPORT_FAMILY";
		/// <summary>
		/// Several import keys below come in pairs, a plain string and one ending in _FAMILY, for
		/// example ImportRecipeNotFoundKey and ImportRecipeNotFoundFamilyKey; a new message of that
		/// kind usually needs both.
		/// </summary>
		public const string ImportFileIoErrorKey = "INFO_RECIPE_IMPORT_FILE_IO_ERROR";
		public const string ImportFileErrorKey = "INFO_RECIPE_IMPORT_FILE_ERROR";
		public const string ImportInvalidGroupDataKey = "INFO_RECIPE_IMPORT_INVALID_GROUP_DATA";
		public const string ImportInvalidGroupDataFamilyKey = "INFO_RECIPE_IMPORT_INVALID_GROUP_DATA_FAMILY";
		public const string ImportInvalidRecipeErrorKey = "INFO_RECIPE_IMPORT_INVALID_RECIPE";
		public const string ImportInvalidIngredientErrorKey = "INFO_RECIPE_IMPORT_INVALID_INGREDIENT";
		public const string ImportInvalidRecipeDataErrorKey = "INFO_RECIPE_IMPORT_INVALID_RECIPE_DATA";
		public const string ImportRecipeNotFoundKey = "INFO_RECIPE_IMPORT_RECIPE_NOT_FOUND";
		public const string ImportRecipeNotFoundFamilyKey = "INFO_RECIPE_IMPORT_RECIPE_NOT_FOUND_FAMILY";
		public const string ImportIngredientNotFoundKey = "INFO_RECIPE_IMPORT_INGREDIENTS_NOT_FOUND";
		public const string ImportIngredientNotFoundFamilyKey = "INFO_RECIPE_IMPORT_INGREDIENTS_NOT_FOUND_FAMILY";
		public const string ImportGroupNotFoundKey = "INFO_RECIPE_IMPORT_GROUP_NOT_FOUND";
		public const string ImportGroupNotFoundFamilyKey = "INFO_RECIPE_IMPORT_GROUP_NOT_FOUND_FAMILY";
		public const string ImportFailedErrorKey = "FILE_IMPORT_FAILED";
		public const string ImportDataLoggingNotFoundKey = "INFO_DATALOGGING_IMPORT_NOTFOUND";

		public const string InvalidInputFormat = "ERROR_MESSAGE_INVALID_FORMAT";
		public const string EquivalentMinMaxError = "ERROR_MESSAGE_EQUIVALENT";
		public const string ConverterMaxLimitErrorKey = "ERROR_MESSAGE_VALIDATE_MAXCOUNT_CONVERTERS";
		public const string ErrorMessageTypeMismatch = "ERROR_MESSAGE_TYPE_MISMATCH";
		public const string ErrorMessageMessageRange = "ERROR_MESSAGE_RANGE";
		public const string ErrorMessageRangeMax = "ERROR_INVALID_RANGE_MAX";
		public const string ErrorMessageRangeMin = "ERROR_INVALID_RANGE_MIN";
		public const string ErrorMessageParameterCountMismatch = "ERROR_MESSAGE_PARAMETER_COUNT_MISMATCH_IN_EXPRESSION";
		/// <summary>
		/// One key for each increment and decrement form, pre and post; other unsupported operators
		/// have their own general key, ErrorMessageOperatorNotSupported.
		/// </summary>
		public const string ErrorPostDecrementNotSupported = "ERROR_MESSAGE_POST_DECREMENT_OPERATOR_NOT_SUPPORTED";
		public const string ErrorPostIncrementNotSupported = "ERROR_MESSAGE_POST_INCREMENT_OPERATOR_NOT_SUPPORTED";
		public const string ErrorPreDecrementNotSupported = "ERROR_MESSAGE_PRE_DECREMENT_OPERATOR_NOT_SUPPORTED";
		public const string ErrorPreIncrementNotSupported = "ERROR_MESSAGE_PRE_INCREMENT_OPERATOR_NOT_SUPPORTED";
		public const string ErrorMessageOperatorNotSupported = "ERROR_MESSAGE_UNDEFINED_OPERATOR_NOT_SUPPORTED";
		public const string ErrorMessageInvalidMathNode = "ERROR_MESSAGE_INVALID_MATH_NODE";
		public const string ErrorMessageUndefined = "ERROR_MESSAGE_UNDEFINED";
		public const string InvalidIndirectElementType = "BUILD_ERROR_MESSAGE_INVALID_INDIRECT_ELEMENT_TYPE";
		public const string ErrorMessageInvalidExpression = "ERROR_MESSAGE_INVALID_EXPRESSION";
		public const string ErrorMessageInvalidLiteral = "ERROR_MESSAGE_INVALID_LITERAL";
		public const string ErrorMessageUsbEmptyVariable = "ERROR_USB_BARCODE_READER_EMPTY_VARIABLE";
		public const string ErrorMessageUnSupportedVariable = "ERROR_USB_BARCODE_READER_UNSUPPORTED_VARIABLE";
		public const string ErrorMessageInvalidDataType = "ERROR_MESSAGE_INVALID_DATATYPE";
		public const string ErrorMessageTwoWayUnsupported = "ERROR_TWOWAY_UNSUPPORTED";
		public const string ErrorMessageConverterUndefined = "ERROR_MESSAGE_CONVERTER_UNDEFINED";
		public const string ErrorMessageConverterNotSupported = "ERROR_MESSAGE_CONVERTER_NOT_SUPPORTED";
		public const string ErrorMessageTargetNotBindable = "ERROR_MESSAGE_TARGET_BINDABLE";
		public const string ErrorMessageSourceNotBindable = "ERROR_MESSAGE_SOURCE_BINDABLE";
		public const string ErrorMessageSourceIsReadOnly = "ERROR_MESSAGE_SOURCE_TWOWAYBINDING";
		public const string ErrorMessageInternalVariablesOnly = "ERROR_USB_BARCODE_READER_EMPTY_VARIABLE";

		/// <summary>
		/// Names an IP address check and is separate from the device-address keys at the top of the
		/// class.
		/// </summary>
		public const string InvalidAddressErrorKey = "ERROR_INVALID_IPADDRESS";
		public const string AllowedSerialTypesEmptyErrorKey = "ERROR_ALLOWED_SERIAL_TYPES_EMPTY";
		public const string ScanRateMaxLimitErrorKey = "ERROR_MAX_SCANRATECOUNT";
		public const string VariableMaxLimitErrorKey = "ERROR_MAX_VARIABLECOUNT";
		public const string VariableMaxChildElementErrorKey = "ERROR_MAX_VARIABLECHILDCOUNT";
		/// <summary>
		/// Both string-validation keys use the SECURITY_MESSAGE_ prefix, as SecurityLevelErrorKey
		/// does, though the members are named as errors.
		/// </summary>
		public const string StringValidationErrorKey = "SECURITY_MESSAGE_STRING_VALIDATION";

		public const string StringTextModeValidationErrorKey = "SECURITY_MESSAGE_STRING_MODE_VALIDATION";

		public const string RangeGraphicalObjErrorKey = "ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT";
		public const string InvalidWordStateErrorKey = "ERROR_INVALID_WORDSTATE";
		public const string InvalidWordStateRangeVariableErrorKey = "ERROR_INVALID_WORDSTATERANGE_VARIABLE";
		public const string StorageErrorKey = "ERROR_MESSAGE_STORAGE";
		public const string EmptyTriggerSourceErrorKey = "ERROR_TRIGGER_SOURCE_EMPTY";
		public const string DisableInputErrorKey = "ERROR_MESSAGE_DISABLEINPUT";
		/// <summary>
		/// Named as an error key, but its string starts with WARNING_; the same holds for
		/// MaxTargetLoggingRecordCountErrorKey and WebBrowserKanpaiErrorKey.
		/// </summary>
		public const string EnableInputWarningErrorKey = "WARNING_MESSAGE_ENABLEINPUT";
		public const string InvalidRangeErrorKey = "ERROR_INVALID_RANGE";
		public const string InvalidValue = "ERROR_NULL_CONSTANT_VALUE";
		public const string OutOfRangeErrorKey = "ERROR_OUTOFRANGE";
		public const string VariableBindingErrorKey = "ERROR_VARIABLEBINDING";
		public const string FeedbackZoneDestinationErrorKey = "FEEDBACKZONE_DESTINATION_ERROR";
		/// <summary>
		/// Two master-page header and footer keys that differ only in their final suffix; each maps
		/// to its own text entry.
		/// </summary>
		public const string MasterPageHeaderFooterErrorKeyPeltetro = "ERROR_MASTERPAGE_HEADER_FOOTER_PELTETRO";
		public const string MasterPageHeaderFooterErrorKeyEote = "ERROR_MASTERPAGE_HEADER_FOOTER_EOTE";
		public const string OverIconScrollHeightErrorKey = "ERROR_MESSAGE_OVER_ICON_SCROLL_HEIGHT";
		public const string OverLeftScrollHeightErrorKey = "ERROR_MESSAGE_OVER_LEFT_SCROLL_HEIGHT";

		public const string ImageResolutionErrorKey = "ERROR_OBJECT_IMAGERESOLUTION";
		public const string ImageSizeExceededErrorKey = "WEBGUI_ERROR_FILE_SIZE_EXECEDED";

		public const string InvalidStorageErrorKey = "ERROR_INVALID_STORAGE";
		public const string InitialIdScreenIdErrorKey = "ERROR_MESSAGE_INITIALID_SCREENID";
		public const string UserGroupSecurityLevelErrorKey = "ERROR_SECURITYLEVEL_USERGROUP";
		public const string SecurityLevelErrorKey = "SECURITY_MESSAGE_SECURITYLEVEL";
		/// <summary>
		/// These two strings mix upper and lower case, unlike the rest, so match them exactly as
		/// written.
		/// </summary>
		public const string InvalidSubnetContinuousIpAddressErrorKey = "ERROR_INVALID_SubnetMask_Contiguous_IPADDRESS";
		public const string InvalidSubnetErrorKey = "ERROR_INVALID_SubnetMask_IPADDRESS";

		public const string PropertyUnavailableErrorKey = "ERROR_PROPERTY_NOTAVALIABLE";
		public const string PropertyNameIsEmpty = "BUILD_ERROR_MESSAGE_NO_PROPERTY";

		public const string EnableEthernetErrorKey = "MSG_ENABLE_ETHERNET";
		public const string EnableEthernetBrandErrorKey = "MSG_ENABLE_ETHERNET_BRAND";

		public const string BuildErrorUnsupportedTargetErrorKey = "BUILD_ERROR_MESSAGE_TARGET_NOT_SUPPORTED";

		public const string AlarmBoolAssignErrorKey = "ERROR_ALARM_ALREADY_ASSIGN_BOOL";
		public const string AlarmLevelAssignErrorKey = "ERROR_ALARM_ALREADY_ASSIGN_LEVEL";
		public const string AlarmLevelSequenceErrorKey = "ERROR_ALARM_LEVEL_SEQUENCES";

		public const string VariableNameMatchErrorKey = "ERROR_MESSAGE_VARIABLENAMEMATCH";
		public const string VariableNameMatchRecipeGroupErrorKey = "ERROR_MESSAGE_VARIABLENAMEMATCH_RECIPE_GROUP";
		public const string InvalidComportErrorKey = "ERROR_INVALID_COMPORT";
		public const string MaxAlarmCountErrorKey = "ERROR_MAX_ALARMCOUNT";
		public const string MaxAlarmGroupCountErrorKey = "ERROR_MAX_ALARMGROUPCOUNT";

		public const string MaxLoggingCountErrorKey = "ERROR_MAX_LOGGINGCOUNT";
		public const string MaxLoggingRecordCountErrorKey = "ERROR_MAX_LOGGINGRECORDCOUNT";
		public const string MaxTargetLoggingRecordCountErrorKey = "WARNING_MAX_TARGETLOGGINGRECORDCOUNT";

		/// <summary>
		/// This group uses the plural ERRORS_ prefix, unlike the ERROR_MAX_ keys used for alarms,
		/// logging and users.
		/// </summary>
		public const string MaxDriverErrorKey = "ERRORS_MAX_DRIVERS";
		public const string MaxEquipmentErrorKey = "ERRORS_MAX_EQUIPMENTS";
		public const string WebBrowserKanpaiErrorKey = "WARNING_WEBBROWSER_KANPAI";
		public const string ScreenImageResolutionErrorKey = "ERROR_SCREEN_IMAGERESOLUTION";
		public const string MaxContentsErrorKey = "ERRORS_MAX_CONTENTS";
		public const string MaxScreensErrorKey = "ERRORS_MAX_SCREENS";
		public const string MaxScreenObjectsErrorKey = "ERRORS_MAX_SCREENOBJECTS";

		/// <summary>
		/// MaxUserErrorKey and MaxUserCountErrorKey hold the same string, so both yield one
		/// message, and changing only one of them would split them.
		/// </summary>
		public const string MaxUserErrorKey = "ERROR_MAX_USERCOUNT";
		public const string MsgMinErrorKey = "ERROR_MESSAGE_MIN";
		/// <summary>
		/// Three local-variable limits, a general one, one per project and one per screen; the
		/// per-screen string uses a MSG_ prefix and shares no wording with the other two.
		/// </summary>
		public const string ErrorMaxLocalVariableCount = "ERROR_MESSAGE_VALIDATE_MAXCOUNT_LOCALVARIABLES";
		public const string ErrorMaxLocalVariableCountInProject = "ERROR_MESSAGE_VALIDATE_MAXCOUNT_LOCALVARIABLES_INPROJECT";
		public const string ErrorMaxLocalVariableCountPerScreen = "MSG_LOCAL_VAR_LIMIT_EXCEEDED_MESSAGE";
		public const string FeedbackZoneInvalidSourceErrorKey = "FEEDBACKZONE_INVALID_SOURCE";
		public const string InvalidStateErrorKey = "INVALID_STATECONDITION";
		public const string UnavailableRecipeIdErrorKey = "ERROR_MESSAGE_VALIDATE_UNAVAILABLE_RECIPEID";
		public const string UnavailableRecipeGroupIdErrorKey = "ERROR_MESSAGE_VALIDATE_UNAVAILABLE_RECIPEGROUPID";
		public const string UnavailableRecipeFamilyIdErrorKey = "ERROR_MESSAGE_VALIDATE_UNAVAILABLE_RECIPEFAMILYID";

		/// <summary>
		/// The member names a float or integer field while its string names a scientific format;
		/// ErrorMessageNumberDigits likewise maps to a RANGE_FORMAT string.
		/// </summary>
		public const string ErrorMessageFloatIntegerField = "ERROR_MESSAGE_FLOATSCIENTIFIC_FORMAT";
		public const string ErrorMessageNumberDigits = "ERROR_MESSAGE_RANGE_FORMAT";
		/// <summary>
		/// Same string as InvalidCharacterKey near the top, so both members resolve to one message.
		/// </summary>
		public const string ErrorMessageInvalidCharacters = "ERROR_INVALIDCHARACTERS";

		public const string PasswordComplexityErrorKey = "ERROR_MESSAGE_PASSWORD_COMPLEXITY";
		public const string MaxUserCountErrorKey = "ERROR_MAX_USERCOUNT";
		public const string MaxUserGroupErrorKey = "ERROR_MAX_USERGROUPCOUNT";

		public const string NotSupportedPort = "ERROR_NOT_SUPPORT_PORT";
		public const string WebServerEnableErrorKey = "ERROR_WEBSERVER_ENABLE";
		public const string WebViewerEnableErrorKey = "ERROR_WEBVIEWER_ENABLE";
		public const string WebViewerNotSupportedErrorKey = "WEBGUI_ERROR_CANNOT_SUPPORT";
		public const string WebViewerSecurityWarning = "WEBGUI_WARNING_SECURITY_SETTINGS";

		public const string ErrorNotSupportSpecificDriver = "ERRORS_NOT_SUPPORT_SPECIFC_DRIVERS";
		public const string TrendGraphLoggingGroupNotContainVariable = "BUILD_ERROR_MESSAGE_TRENDGRAPH_SET_LOGGING_GROUP_NOT_CONTAIN_VARIABLE";

		public const string ErrorSRamSize = "ERROR_SRAMSIZE";
		public const string NotSupportedPortByTarget = "ERROR_TARGET_NOT_SUPPORT_PORT";

		public const string OldSecurityPolicyWarning = "WARNING_OLD_SECURITY_POLICY";
		public const string ExternalStorageWarningKey = "WARNING_EXTERNAL_STORAGE";
		public const string ErrorExternalStorageOperations = "ERROR_EXTERNAL_STORAGE_OPERATIONS";
		public const string ErrorExternalStorageEditors = "ERROR_EXTERNAL_STORAGE_EDITORS";

		/// <summary>
		/// The language-table import keys use INFO_ and TXT_ prefixes rather than ERROR_, even for
		/// the failure case ImportLanguageTableError.
		/// </summary>
		public const string ImportLanguageTableSuccess = "INFO_SUCCESS_LANGUAGETABLE";
		public const string ImportLanguageTableError = "INFO_INVALID_TABLE_LANGUAGE_IMPORT_FAILED";
		public const string InValidFontType = "TXT_INVALID_FONT_TYPE";

		/// <summary>
		/// These two put the ERROR_MSG marker at the end of the string rather than at the start.
		/// </summary>
		public const string DuplicateLanguageTablesFoundErrorKey = "DUPLICATE_LANGUAGE_TABLES_FOUND_ERROR_MSG";
		public const string UnsupportedObjectTypeErrorKey = "UNSUPPORTED_OBJECT_FOUND_ERROR_MSG";

		public const string MandateAckErrorForKeepActive = "ERROR_MESSAGE_MANDATEACK_ERROR_FOR_KEEPACTIVE";

		public const string IPCTargetNotSupported = "WARNING_MESSAGE_IPC_NOT_SUPPORTED";

		/// <summary>
		/// Script block build errors; the script checks take the member name itself as the key.
		/// </summary>
		public const string BUILD_ERROR_MESSAGE_INVALID_INDIRECT_ELEMENT_TYPE = InvalidIndirectElementType;
		/// <summary>
		/// nameof yields the identifier text, so the value is exactly
		/// BUILD_ERROR_MESSAGE_NONETYPE_NOTALLOWED, and renaming this member changes the key string
		/// with it.
		/// </summary>
		public const string BUILD_ERROR_MESSAGE_NONETYPE_NOTALLOWED = nameof(BUILD_ERROR_MESSAGE_NONETYPE_NOTALLOWED);
		/// <summary>
		/// Aliases PropertyNameIsEmpty, whose string is BUILD_ERROR_MESSAGE_NO_PROPERTY, so name
		/// and value match only while that target string stays the same.
		/// </summary>
		public const string BUILD_ERROR_MESSAGE_NO_PROPERTY = PropertyNameIsEmpty;

	}
}
