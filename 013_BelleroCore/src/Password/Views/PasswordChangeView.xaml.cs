/*
 * On load, gives PasswordChangeViewModel a callback that reads the current, new and confirmation
 * password boxes each time it is invoked, with string.Empty as the fourth element. It throws
 * ArgumentException when the DataContext is another type, and it keeps any callback the view model
 * already holds.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Bellero.Core.Password.ViewModels;

namespace Bellero.Core.Password.Views
{
    /// <summary>
    /// Interaction logic for PasswordChangeView.xaml
    /// </summary>
    public partial class PasswordChangeView : UserControl
    {
        private SecureString CurrentPassword => CurrentPasswordBox.SecurePassword;
        private SecureString NewPassword     => NewPasswordBox.SecurePassword;
        private SecureString ConfirmNewPassword => ConfirmNewPasswordBox.SecurePassword;

        public PasswordChangeView()
        {
            InitializeComponent();
            Loaded += PasswordViewLoaded;
        }

        private void PasswordViewLoaded(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is PasswordChangeViewModel viewModel))
            {
                throw new ArgumentException("Invalid data context");
            }
            
            viewModel.PasswordCallBack ??= () => (
                CurrentPassword, 
                NewPassword,
                ConfirmNewPassword, 
                string.Empty);
        }
    }
}
