/*
 * The view sets PasswordCallBack to read its password boxes, and OK pulls the current password,
 * the new pair and the hint from it. The current password is checked through the options'
 * ValidationCallback, then the new pair through PasswordDialogHelper. A failure writes its text to
 * ErrorMessage, which also sets HasProvidedPasswordError, and returns false with DialogContext
 * still holding its failed result. Only a full pass replaces DialogContext with a successful
 * result carrying the new password and the hint, before the base OK handling runs.
 */
using System;
using System.Security;
using System.Threading.Tasks;
using Bellero.Core.Annotations;
using Bellero.Core.ApplicationServices;

namespace Bellero.Core.Password.ViewModels
{
    /// <summary>
    /// View model for changing a password: the current password must pass the options' validation
    /// callback and the new pair must match and meet the complexity the options ask for.
    /// </summary>
    public class PasswordChangeViewModel : DialogViewModelBase
    {
        public delegate (SecureString CurrentPassword, SecureString NewPassword, SecureString ConfirmNewPassword, string PasswordHint) ChangePasswordCallBack();

        private readonly PasswordDialogOptions _passwordDialogOptions;
        private string _errorMessage;
        private bool _hasProvidedPasswordError;
        private string _passwordHint;

        public PasswordChangeViewModel([NotNull] PasswordDialogOptions passwordDialogOptions)
        {
            _passwordDialogOptions = passwordDialogOptions ?? throw new ArgumentNullException(nameof(passwordDialogOptions));

            // Starts as a failed result, so a dialog closed without a successful OK reports
            // DialogResult false.
            DialogContext = new PasswordDialogContext()
            {
                DialogResult = false
            };

            // Going through the property setter means an error message from the options also sets
            // HasProvidedPasswordError, so the dialog can open already showing an error.
            ErrorMessage = passwordDialogOptions.ErrorMessage;
            PasswordHint = passwordDialogOptions.PasswordHint;
            ShowHint = passwordDialogOptions.ShowHint;
        }

        public sealed override DialogContext DialogContext { get; protected set; }

        public ChangePasswordCallBack PasswordCallBack { get; set; }

        public bool ShowHint { get; set; }

        public bool HasProvidedPasswordError
        {
            get => _hasProvidedPasswordError;
            set => SetProperty(ref _hasProvidedPasswordError, value, nameof(HasProvidedPasswordError));
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                SetProperty(ref _errorMessage, value, nameof(ErrorMessage));
                // The flag follows the text: null or empty text clears it, any other text sets it.
                HasProvidedPasswordError = !string.IsNullOrEmpty(value);
            }
        }

        public string PasswordHint
        {
            get => _passwordHint;
            set => SetProperty(ref _passwordHint, value, nameof(PasswordHint));
        }

        protected override Task<bool> ExecuteOkAsync(object obj)
        {
            var passwords = PasswordCallBack?.Invoke();
            // No callback set, or it returned nothing: there is nothing to check, so OK fails and
            // ErrorMessage keeps its previous text.
            if (!passwords.HasValue)
            {
                return Task.FromResult(false);
            }

            // The current password is checked first; a wrong one is reported as the mismatch
            // text and the new pair is not looked at.
            var validationResult = _passwordDialogOptions.ValidationCallback?.Invoke(passwords.Value.CurrentPassword);
            // A null result, as when the options have no ValidationCallback, lets the current
            // password through unchecked.
            if (validationResult != null && !validationResult.IsSuccess)
            {
                ErrorMessage = PasswordDialogHelper.GetLocalizedString("MSG_PASSWORD_MISSMATCH");
                return Task.FromResult(false);
            }

            // Assigned on every attempt, so a passing pair, which yields null or empty text, also
            // clears an earlier error. The complexity check is asked for only when
            // PasswordComplexity is exactly 1.
            ErrorMessage = PasswordDialogHelper.GetNewPasswordValidation(
                passwords.Value.NewPassword,
                passwords.Value.ConfirmNewPassword,
                _passwordDialogOptions.PasswordComplexity == 1);

            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                return Task.FromResult(false);
            }

            // The hint comes from the property, which the view may have changed from the value the
            // options gave.
            DialogContext = new PasswordDialogContext
            {
                DialogResult = true,
                Password = passwords.Value.NewPassword,
                PasswordHint = PasswordHint,
            };

            return base.ExecuteOkAsync(obj);
        }
    }
}
