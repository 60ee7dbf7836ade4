/*
 * Backs the dialog that creates a new password with an optional hint and a complexity choice. OK
 * is enabled only by the agreement flag. The typed passwords are fetched through the view's
 * callback only when OK runs and are checked by PasswordDialogHelper.GetNewPasswordValidation
 * against the selected complexity. On success they are stored with the hint in a new DialogContext
 * whose result is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Bellero.Core.Annotations;
using Bellero.Core.ApplicationServices;

namespace Bellero.Core.Password.ViewModels
{
    public class PasswordCreationViewModel : DialogViewModelBase
    {
        /// <summary>
        /// The third element is a plain string; the creation view fills it with string.Empty.
        /// </summary>
        public delegate (SecureString NewPassword, SecureString ConfirmNewPassword, string OldPassword ) CreatePasswordCallBack();
        private string     _errorMessage;
        private bool       _hasProvidedPasswordError;
        private bool       _isUserAgreed;
        private string     _passwordHint;
        public bool ShowHint { get; set; }

        public PasswordCreationViewModel(
            [NotNull] PasswordDialogOptions passwordDialogOptions)
        {
            if (passwordDialogOptions == null)
            {
                throw new ArgumentNullException(nameof(passwordDialogOptions));
            }

            // Unlike the authentication dialog, this dialog shows the option's message as given,
            // without translating it.
            ErrorMessage = passwordDialogOptions.ErrorMessage;

            PasswordTypes = PasswordDialogHelper.GetPasswordSelectionItems();

            // An explicit complexity picks by key, so 1 selects Enable and 0 or 2 select Disable.
            // With no complexity set, the first item whose Value is true, Enable, is chosen.
            SelectedPasswordType = passwordDialogOptions.PasswordComplexity.HasValue
                ? PasswordTypes
                    .FirstOrDefault(x => x.Key == GetPasswordKey(passwordDialogOptions.PasswordComplexity.Value))
                : PasswordTypes.FirstOrDefault(x => x.Value);

            DialogContext = new PasswordDialogContext()
            {
                DialogResult = false
            };

            ComplexPasswordEnable = passwordDialogOptions.IsComboBoxComplexPasswordEnabled;
            ShowHint = passwordDialogOptions.ShowHint;
        }

        public sealed override DialogContext DialogContext { get; protected set; }

        public bool ComplexPasswordEnable { get; }

        public IEnumerable<PasswordSelectionItem> PasswordTypes { get; }

        public PasswordSelectionItem SelectedPasswordType { get; set; }

        public CreatePasswordCallBack PasswordCallBack { get; set; }

        public bool HasProvidedPasswordError
        {
            get => _hasProvidedPasswordError;
            set => SetProperty(ref _hasProvidedPasswordError, value, nameof(HasProvidedPasswordError));
        }
        public bool IsUserAgreed
        {
            get => _isUserAgreed;
            set
            {
                SetProperty(ref _isUserAgreed, value, nameof(IsUserAgreed));
                // CanExecuteOkCommand reads only this flag, so the command must be re-queried
                // after each change or the button keeps its old state.
                OkCommand.InvalidateCanExecute();
            }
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

        public string PasswordHint
        {
            get => _passwordHint;
            set => SetProperty(ref _passwordHint, value, nameof(PasswordHint));
        }

        /// <inheritdoc />
        protected override bool CanExecuteOkCommand(object obj)
        {
            return IsUserAgreed;
        }

        /// <inheritdoc />
        protected override Task<bool> ExecuteOkAsync(object obj)
        {
            var passwords = PasswordCallBack?.Invoke();

            // With no callback yet, as before the view has loaded, there is nothing to validate
            // and OK does nothing.
            if (!passwords.HasValue)
            {
                return Task.FromResult(false);
            }

            // Complexity is required only when the selected item's key is exactly "Enable".
            ErrorMessage = PasswordDialogHelper.GetNewPasswordValidation(
                passwords.Value.NewPassword,
                passwords.Value.ConfirmNewPassword,
                SelectedPasswordType.Key == "Enable");

            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                return Task.FromResult(false);
            }

            // Only the new password is passed on; the confirmation was needed just for the
            // comparison.
            DialogContext = new PasswordDialogContext
            {
                DialogResult = true,
                Password = passwords.Value.NewPassword,
                PasswordHint = PasswordHint,
            };

            return base.ExecuteOkAsync(obj);
        }

        /// <summary>
        /// Any value other than 1, including 0 and negatives, maps to "Disable".
        /// </summary>
        private static string GetPasswordKey(int passwordComplexity)
        {
            return passwordComplexity switch
            {
                1 => "Enable",
                _ => "Disable"
            };
        }
    }
}
