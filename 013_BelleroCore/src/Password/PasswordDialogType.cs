using System.Security;

namespace Bellero.Core.Password
{
    /// <summary>
    /// The password dialog variants.
    /// </summary>
    public enum PasswordDialogType
    {
        NewPassword,
        ChangePassword,
        ProvidePassword,
        PasswordWarningSave,
        PasswordWarningTransfer
    }

    /// <summary>
    /// Checks a password the user entered; the caller of the dialog supplies it.
    /// </summary>
    public delegate PasswordValidationResult PasswordValidationCallback(SecureString password);
}
