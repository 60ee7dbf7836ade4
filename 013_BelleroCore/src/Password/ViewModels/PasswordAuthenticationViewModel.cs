/*
 * Backs the dialog that asks for an existing password. The view supplies a callback that returns
 * its current secure password. The view model reads it to enable OK only when something is typed,
 * and on OK it runs the caller's validation callback from the options. DialogContext starts with
 * DialogResult false and is replaced by one holding true and the password only once validation
 * returns no message.
 */
using System;
using System.Security;
using System.Threading.Tasks;
using Bellero.Core.Annotations;
using Bellero.Core.ApplicationServices;

namespace Bellero.Core.Password.ViewModels
{
    public class PasswordAuthenticationViewModel : DialogViewModelBase
    {
        public sealed override DialogContext DialogContext { get; protected set; }

        public delegate SecureString ProvidedPasswordCallBack();
        
        private readonly PasswordDialogOptions _passwordDialogOptions;
        private string _errorMessage;
        private bool _hasProvidedPasswordError;


        public PasswordAuthenticationViewModel(
            [NotNull] PasswordDialogOptions passwordDialogOptions)
        {
            _passwordDialogOptions = passwordDialogOptions ?? throw new ArgumentNullException(nameof(passwordDialogOptions));

            DialogContext = new PasswordDialogContext()
            {
                DialogResult = false
            };

            // Any non-empty message from the options is shown as the localized mismatch text,
            // which also sets HasProvidedPasswordError through the ErrorMessage setter.
            ErrorMessage = TranslateErrorMessage(passwordDialogOptions.ErrorMessage);
            PasswordHint = passwordDialogOptions.PasswordHint;
            ShowHint     = passwordDialogOptions.ShowHint;
        }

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
                HasProvidedPasswordError = !string.IsNullOrEmpty(value);
            }
        }

        public string PasswordHint { get; set; }
        public bool ShowHint { get; set; }

        public ProvidedPasswordCallBack PasswordCallBack { get; set; }

        /// <summary>
        /// Stays false until the view assigns PasswordCallBack on load. The view re-evaluates this
        /// on each PasswordChanged, so a length of 0 disables OK.
        /// </summary>
        protected override bool CanExecuteOkCommand(object obj)
        {
            var providedPassword = PasswordCallBack?.Invoke();
            return providedPassword is { Length: > 0 };
        }

        protected override Task<bool> ExecuteOkAsync(object obj)
        {
            // On failure, base.ExecuteOkAsync is not reached and DialogContext keeps its earlier
            // value.
            if (!ValidateEntriesAndUpdateMessage())
            {
                return Task.FromResult(false);
            }

            DialogContext = new PasswordDialogContext
            {
                DialogResult = true,
                Password = PasswordCallBack?.Invoke(),
            };

            return base.ExecuteOkAsync(obj);
        }

        private bool ValidateEntriesAndUpdateMessage()
        {
            ErrorMessage = GetErrorMessage(_passwordDialogOptions.ValidationCallback);
            return string.IsNullOrEmpty(ErrorMessage);
        }

        private string GetErrorMessage(PasswordValidationCallback validationCallBack)
        {
            // Without a validation callback or a password callback there is nothing to check, so
            // validation passes with an empty message.
            if (validationCallBack != null && PasswordCallBack != null)
            {
                return TranslateErrorMessage(validationCallBack.Invoke(PasswordCallBack.Invoke()).ErrorMessage);
            }

            return string.Empty;
        }

        /// <summary>
        /// The original wording is discarded: "wrong" becomes the localized mismatch text, while
        /// null or "" stays empty.
        /// </summary>
        private static string TranslateErrorMessage(string errorMessage)
        {
            return string.IsNullOrEmpty(errorMessage) ? string.Empty : PasswordDialogHelper.GetLocalizedString("MSG_PASSWORD_MISSMATCH");
        }
    }
}
