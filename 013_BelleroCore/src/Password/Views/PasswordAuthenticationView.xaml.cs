/*
 * Connects the authentication view's password box to PasswordAuthenticationViewModel. On load it
 * hands the view model a callback that reads the box's secure password, and it forwards each text
 * change so the OK command re-checks whether anything has been typed. The change handler is
 * attached on load and removed on unload, so each load and unload pair leaves one subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Bellero.Core.Password.Views;
using Bellero.Core.Password.ViewModels;
using System.Security;

namespace Bellero.Core.Password.Views
{
    public partial class PasswordAuthenticationView : UserControl
    {
        private SecureString Password => VerificationPasswordBox.SecurePassword;

        public PasswordAuthenticationView()
        {
            InitializeComponent();
            Loaded   += PasswordViewLoaded;
            Unloaded += PasswordViewUnloaded;
        }

        private void PasswordViewLoaded(object sender, RoutedEventArgs e)
        {
            VerificationPasswordBox.PasswordChanged += VerificationPasswordBoxPasswordChanged;

            if (!(DataContext is PasswordAuthenticationViewModel viewModel))
            {
                throw new ArgumentException("Invalid data context");
            }

            // ??= keeps a callback that is already set, such as one from an earlier load.
            viewModel.PasswordCallBack ??= () => Password;
        }

        private void VerificationPasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is PasswordAuthenticationViewModel viewModel))
            {
                throw new ArgumentException("Invalid data context");
            }

            viewModel.OkCommand.InvalidateCanExecute();
        }

        private void PasswordViewUnloaded(object sender, RoutedEventArgs e)
        {
            VerificationPasswordBox.PasswordChanged -= VerificationPasswordBoxPasswordChanged;
        }
    }
}
