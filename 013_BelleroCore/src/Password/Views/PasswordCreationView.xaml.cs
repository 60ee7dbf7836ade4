/*
 * On load, gives PasswordCreationViewModel a callback that returns the new and confirmation
 * passwords, read from their boxes at call time, plus string.Empty for the old-password slot; the
 * view model calls it only when OK runs. A DataContext of another type throws ArgumentException,
 * and an existing callback is kept.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Bellero.Core.Password.ViewModels;

namespace Bellero.Core.Password.Views
{
    /// <summary>
    /// Interaction logic for PasswordCreationView.xaml
    /// </summary>
    public partial class PasswordCreationView : UserControl
    {
        private SecureString ConfirmNewPassword => ConfirmNewPasswordBox.SecurePassword;
        private SecureString NewPassword     => NewPasswordBox.SecurePassword;

        public PasswordCreationView()
        {
            InitializeComponent();
            Loaded += PasswordViewLoaded;
        }

        private void PasswordViewLoaded(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is PasswordCreationViewModel viewModel))
            {
                throw new ArgumentException("Invalid data context");
            }

            viewModel.PasswordCallBack ??= () => (NewPassword, ConfirmNewPassword, string.Empty);
        }
    }
}
