/*
 * Maps a password dialog type to the view control and the view model behind that dialog, so a
 * caller builds both from the same type and pairs them. The pairing matters because each view's
 * Loaded handler throws unless its DataContext is the matching view-model class. Both warning
 * types share one view and one view-model class. A type with no case throws
 * ArgumentOutOfRangeException from either method.
 */
using System;
using Bellero.Core.ApplicationServices;
using Bellero.Core.Password.ViewModels;
using Bellero.Core.Password.Views;
using Bellero.UI.Shared.Common;

namespace Bellero.Core.Password
{
    public class PasswordViewModelFactory
    {
        /// <summary>
        /// Protected so the class is not instantiated directly; both methods are static.
        /// </summary>
        protected PasswordViewModelFactory()
        {
            
        }

        public static System.Windows.FrameworkElement GetView(PasswordDialogType passwordDialogType)
        {
            switch (passwordDialogType)
            {
                case PasswordDialogType.NewPassword:
                    return new PasswordCreationView();
                case PasswordDialogType.ChangePassword:
                    return new PasswordChangeView();
                case PasswordDialogType.ProvidePassword:
                    return new PasswordAuthenticationView();
                case PasswordDialogType.PasswordWarningSave:
                    return new PasswordWarningView();
                case PasswordDialogType.PasswordWarningTransfer:
                    return new PasswordWarningView();
                default:
                    throw new ArgumentOutOfRangeException(nameof(passwordDialogType), passwordDialogType, null);
            }
        }

        /// <summary>
        /// Only the warning view model receives the UI service provider; the other branches ignore
        /// it, so it can be null for them. A null options object throws before the switch.
        /// </summary>
        public static DialogViewModelBase GetViewModel(PasswordDialogOptions passwordDialogOptions, IUIServiceProvider uiServiceProvider)
        {
            if (passwordDialogOptions == null)
            {
                throw new ArgumentNullException(nameof(passwordDialogOptions));
            }

            switch (passwordDialogOptions.DialogType)
            {
                case PasswordDialogType.NewPassword:
                    return new PasswordCreationViewModel(passwordDialogOptions);
                case PasswordDialogType.ChangePassword:
                    return new PasswordChangeViewModel(passwordDialogOptions);
                case PasswordDialogType.ProvidePassword:
                    return new PasswordAuthenticationViewModel(passwordDialogOptions);
                case PasswordDialogType.PasswordWarningSave:
                    return new PasswordWarningViewModel(passwordDialogOptions, uiServiceProvider);
                case PasswordDialogType.PasswordWarningTransfer:
                    return new PasswordWarningViewModel(passwordDialogOptions, uiServiceProvider);
                default:
                    throw new ArgumentOutOfRangeException(nameof(passwordDialogOptions), passwordDialogOptions.DialogType, null);
            }
        }
    }
}
