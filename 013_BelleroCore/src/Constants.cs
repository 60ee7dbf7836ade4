namespace Bellero.Core
{
    /// <summary>
    /// Class that denotes the constants used the feature infrastrcture.
    /// </summary>
    public static class Constants
    {
        public const string NotApplicableConstant = "-NA-";
        public const string Disable               = "Disable";
        public const string Enable                = "Enable";
        /// <summary>
        /// Upper limit for a multi-selection update; larger selections relate to
        /// MultiSelectErrorState.MoreThanAllowedLimit.
        /// </summary>
        public const int MultiSelectUpdateMaxCount = 1000;
        public const string ProjectSettingInvalidTypeText = "Invalid project setting type";

        /// <summary>
        /// Invalid type text for Password Dialog 
        /// </summary>
        public const string PasswordContextInvalidTypeText = "Invalid Password dialog context";

        /// <summary>
        /// For message password mismatch 
        /// </summary>
        public const string MessagePasswordMismatch = "MSG_PASSWORD_MISSMATCH";

        /// <summary>
        /// For message password strength 
        /// </summary>
        public const string MessagePasswordStrength = "MSG_PASSWORD_STRENGTH";

        /// <summary>
        /// For dialog title - Create Password 
        /// </summary>
        public const string TitleCreatePassword = "TITLE_CREATE_PASSWORD";

        /// <summary>
        /// For dialog title - Change Password 
        /// </summary>
        public const string TitleChangePassword = "TITLE_CHANGE_PASSWORD";

        /// <summary>
        /// For dialog title - Enter Password 
        /// </summary>
        public const string TitleEnterPassword = "TITLE_ENTER_PASSWORD";

        /// <summary>
        /// For dialog title - Password Warning while saving
        /// </summary>
        public const string TitlePasswordWarningSave = "TITLE_CONFIRM_SAVE_WITHOUTPASSWORD";

        /// <summary>
        /// For dialog title - Password Warning while transfer
        /// </summary>
        public const string TitlePasswordWarningTransfer = "TITLE_CONFIRM_TRANSFER_WITHOUTPASSWORD";

        /// <summary>
        /// For message invalid old password 
        /// </summary>
        public const string MessageInvalidOldPassword = "MSG_INVALID_OLD_PASSWORD";

        /// <summary>
        /// Add localized strings here.
        /// </summary>
        public const string DisableLocalizedText = "DISABLE";
        /// <summary>
        /// Localization key, unlike Enable above, which is plain text.
        /// </summary>
        public const string EnableLocalizedText = "ENABLE";

        /// <summary>
        /// Property name used for updating Text in SchematicText Control
        /// </summary>
        public const string FontAttribute = "FontAttribute";
        /// <summary>
        /// Plain property name string used alongside FontAttribute.
        /// </summary>
        public const string Property = "Property";

        /// <summary>
        /// To denote the Undo Operation 
        /// </summary>
        public const string Undo = "DLG_TITLE_UNDO_PROGRESS";

        /// <summary>
        /// To denote the Redo Operation
        /// </summary>
        public const string Redo = "DLG_TITLE_REDO_PROGRESS";

        /// <summary>
        /// To denote the Cut operation
        /// </summary>
        public const string Cut = "DLG_CUT_PROGRESS";

        /// <summary>
        /// To denote the Copy operation
        /// </summary>
        public const string Copy = "DLG_TITLE_COPY_PROGRESS";

        /// <summary>
        /// To denote the Paste operation
        /// </summary>
        public const string Paste = "DLG_TITLE_PASTE_PROGRESS";

        /// <summary>
        /// To denote the Updating operation
        /// </summary>
        public const string Updating = "DLG_UPDATING_PROGRESS";

        /// <summary>
        /// Delete confirmation button label
        /// </summary>
        public const string Delete = "BTN_DELETE_LABEL";

        /// <summary>
        /// Same value for new aand confirm password field
        /// </summary>
        public const string PasswordChangeError = "MSG_CURRENT_NEW_PASSWORD_SAME";

        /// <summary>
        /// To denote the Information header
        /// </summary>
        public const string MsgInfoTitle = "MSG_INFO_TITLE";

        /// <summary>
        /// Scripts.PropertyIds:auto format
        /// </summary>
        public const string AutoFormat = "Scripts.AutoFormat";

        /// <summary>
        /// Scripts.PropertyIds:font size
        /// </summary>
        public const string FontSize = "Scripts.FontSize";

        /// <summary>
        /// Scripts.PropertyIds:color theme
        /// </summary>
        public const string ColorTheme = "Scripts.ColorTheme";

        /// <summary>
        /// Finds existing styles in sample screen with the same AlarmMode when importing generic styles.
        /// </summary>
        public const string AlarmMode = "AlarmMode";
    }
}
