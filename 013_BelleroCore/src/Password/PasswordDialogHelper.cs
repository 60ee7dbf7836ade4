/*
 * Supplies the shared pieces the password dialogs draw on: the two complexity choices shown in a
 * selection list, localized text from one resource set, a title per dialog type, and the
 * validation text for a new password. Every method is static and holds no state. All strings pass
 * through GetLocalizedString, so titles and messages follow whatever text that provider returns
 * for the keys used here.
 */
using System.Collections.Generic;
using System.Text;
using Bellero.Core.Localization;
using Bellero.Shared;
using Domain.Core.ValidationSystem;

namespace Bellero.Core.Password
{
    public static class PasswordDialogHelper
    {
        /// <summary>
        /// Builds a fresh read-only list on each call, with Disable first and Enable second. A
        /// caller that picks the first item whose Value is true therefore gets the Enable entry.
        /// </summary>
        public static IList<PasswordSelectionItem> GetPasswordSelectionItems()
        {
            return new List<PasswordSelectionItem>
                {
                    new PasswordSelectionItem("Disable", "DISABLE", false),
                    new PasswordSelectionItem("Enable", "ENABLE", true)
                }.AsReadOnly();
        }

        /// <summary>
        /// Looks up the key in the "Bellero.Project.Localization" resource set only; keys from
        /// other sets will not resolve here.
        /// </summary>
        public static string GetLocalizedString(string localizedKey)
        {
            var localizationService = LocalizationTextProvider.Default;
            return localizationService.GetLocalizedText("Bellero.Project.Localization", localizedKey);
        }

        public static string GetDialogTitle(PasswordDialogType dialogType)
        {
            string title;

            // Types without a case yield an empty title rather than throwing.
            switch (dialogType)
            {
                case PasswordDialogType.NewPassword:
                    title = GetLocalizedString("TITLE_CREATE_PASSWORD");
                    break;
                case PasswordDialogType.ChangePassword:
                    title = GetLocalizedString("TITLE_CHANGE_PASSWORD");
                    break;
                case PasswordDialogType.ProvidePassword:
                    title = GetLocalizedString("TITLE_ENTER_PASSWORD");
                    break;
                case PasswordDialogType.PasswordWarningSave:
                    title = GetLocalizedString("TITLE_CONFIRM_SAVE_WITHOUTPASSWORD");
                    break;
                case PasswordDialogType.PasswordWarningTransfer:
                    title = GetLocalizedString("TITLE_CONFIRM_TRANSFER_WITHOUTPASSWORD");
                    break;
                default:
                    title = "";
                    break;
            }

            return title;
        }

        /// <summary>
        /// Returns an empty string when the entries pass, and callers treat any non-empty result as
        /// failure. A missing or mismatched password adds the mismatch text. Failing the strength
        /// rule adds a line break and the strength text, so both messages can appear together.
        /// </summary>
        public static string GetNewPasswordValidation(System.Security.SecureString newPassword, System.Security.SecureString confirmPassword, bool isPasswordComplex)
        {
            var resultMessage = new StringBuilder();

            if (SecureStringHelper.IsNullOrEmpty(newPassword) || !SecureStringHelper.IsEqual(newPassword, confirmPassword))
            {
                resultMessage.Append(GetLocalizedString("MSG_PASSWORD_MISSMATCH"));
            }

            if (ValidatorHelper.IsValidPassword(SecureStringHelper.ConvertToUnSecureString(newPassword), isPasswordComplex))
            {
                return resultMessage.ToString();
            }

            resultMessage.Append(System.Environment.NewLine);
            resultMessage.Append(GetLocalizedString("MSG_PASSWORD_STRENGTH"));

            return resultMessage.ToString();
        }
    }
}
