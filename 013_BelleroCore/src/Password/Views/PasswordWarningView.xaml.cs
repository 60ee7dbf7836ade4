/*
 * On load, gives PasswordWarningViewModel a callback that returns the new and confirmation
 * passwords from their boxes, read each time it is invoked. A DataContext of another type throws
 * ArgumentException, and a callback the view model already holds is left in place.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Bellero.Core.Password.ViewModels;

namespace Bellero.Core.Password.Views
{
    /// <summary>
    /// Interaction logic for PasswordWarningView.xaml
    /// </summary>
    public partial class PasswordWarningView : UserControl
    {
        private SecureString ConfirmNewPassword => ConfirmNewPasswordBox.SecurePassword;
        private SecureString NewPassword => NewPasswordBox.SecurePassword;

        public PasswordWarningView()
        {
            InitializeComponent();
            Loaded += PasswordViewLoaded;
        }

        private void PasswordViewLoaded(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is PasswordWarningViewModel viewModel))
            {
                throw new ArgumentException("Invalid data context");
            }

            viewModel.PasswordCallBack ??= () => (NewPassword, ConfirmNewPassword);
        }
    }
}
