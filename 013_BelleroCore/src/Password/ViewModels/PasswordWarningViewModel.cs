/*
 * With IsAddPassword true, the default, OK reads the new pair through the view's PasswordCallBack
 * and checks it with PasswordDialogHelper. A failing check leaves its text in ErrorMessage and
 * returns false. With IsAddPassword false no password is read or checked. The result then only
 * records going on without one and whether to skip this warning next time. Each successful path
 * replaces DialogContext and then runs the base OK handling.
 */
using System;
using System.Security;
using System.Threading.Tasks;
using Bellero.Core.Annotations;
using Bellero.Core.ApplicationServices;
using Bellero.UI.Shared.Common;

namespace Bellero.Core.Password.ViewModels
{
    /// <summary>
    /// View model of the warning shown when a project is saved or transferred without a password:
    /// the user either sets a password (the pair must match and meet the complexity the options
    /// ask for) or goes on without one, optionally not to be asked again.
    /// </summary>
    public class PasswordWarningViewModel : DialogViewModelBase
    {
        public delegate (SecureString NewPassword, SecureString ConfirmNewPassword) WarningPasswordCallBack();

        private readonly PasswordDialogOptions _passwordDialogOptions;
        private string _errorMessage;
        private bool _hasProvidedPasswordError;
        /// <summary>
        /// True by default, so the dialog starts on the set-a-password choice.
        /// </summary>
        private bool _isAddPassword = true;

        public PasswordWarningViewModel([NotNull] PasswordDialogOptions passwordDialogOptions, IUIServiceProvider uiServiceProvider)
        {
            _passwordDialogOptions = passwordDialogOptions ?? throw new ArgumentNullException(nameof(passwordDialogOptions));
            UiServiceProvider = uiServiceProvider;

            // Starts as a failed result; only a successful OK replaces it.
            DialogContext = new PasswordDialogContext()
            {
                DialogResult = false
            };

            // Warning is fixed here. ErrorMessage goes through its setter, so an error from the
            // options also sets HasProvidedPasswordError.
            Warning = passwordDialogOptions.Warning;
            ErrorMessage = passwordDialogOptions.ErrorMessage;
        }

        protected IUIServiceProvider UiServiceProvider { get; }

        public sealed override DialogContext DialogContext { get; protected set; }

        public WarningPasswordCallBack PasswordCallBack { get; set; }

        public string Warning { get; }

        public bool IsAddPassword
        {
            get => _isAddPassword;
            set => SetProperty(ref _isAddPassword, value, nameof(IsAddPassword));
        }

        public bool DoNotShowAgain { get; set; }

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
                // Null or empty text clears the flag; any other text sets it.
                HasProvidedPasswordError = !string.IsNullOrEmpty(value);
            }
        }

        protected override Task<bool> ExecuteOkAsync(object obj)
        {
            // The no-password path never calls PasswordCallBack, so empty or unmatched password
            // boxes do not block it.
            if (!IsAddPassword)
            {
                // Going on without a password; "do not show again" is kept for the operation this
                // warning is about.
                DialogContext = new PasswordDialogContext
                {
                    DialogResult = true,
                    ExecuteWithoutPassword = true,
                    DoNotShowDialogOnNextSave = DoNotShowAgain && _passwordDialogOptions.DialogType == PasswordDialogType.PasswordWarningSave,
                    DoNotShowDialogOnNextDownload = DoNotShowAgain && _passwordDialogOptions.DialogType == PasswordDialogType.PasswordWarningTransfer,
                };

                // For example, DoNotShowAgain true with DialogType PasswordWarningTransfer sets
                // only DoNotShowDialogOnNextDownload. With any type other than the two warning
                // types, both flags stay false.
                return base.ExecuteOkAsync(obj);
            }

            var passwords = PasswordCallBack?.Invoke();
            // No callback set, or it returned nothing: OK fails and ErrorMessage keeps its
            // previous text.
            if (!passwords.HasValue)
            {
                return Task.FromResult(false);
            }

            // Set on every attempt, so a passing pair clears an earlier error. The complexity
            // check is asked for only when PasswordComplexity equals 1.
            ErrorMessage = PasswordDialogHelper.GetNewPasswordValidation(
                passwords.Value.NewPassword,
                passwords.Value.ConfirmNewPassword,
                _passwordDialogOptions.PasswordComplexity == 1);

            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                return Task.FromResult(false);
            }

            // Unlike the change dialog, no hint is passed, and ExecuteWithoutPassword and the
            // do-not-show flags are not set here.
            DialogContext = new PasswordDialogContext
            {
                DialogResult = true,
                Password = passwords.Value.NewPassword,
            };

            return base.ExecuteOkAsync(obj);
        }
    }
}
