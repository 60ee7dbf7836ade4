using System;
using System.Globalization;
using System.Windows;
using System.Windows.Interop;
using MELSALIO.Swf.UI;

namespace MELSALIO.Swf.CommonControls
{
    /// <summary>
    /// Shows a user control in a modal window and gives back the control's result once the window
    /// closes. Initialize builds the window; Show may then be called once per Initialize.
    /// </summary>
    public class CustomDialog<T, TResult> : ICustomDialog<T, TResult> where T : IUserControl, IHaveResult<TResult>
    {
        private const string BrandIdentityResources = "pack://application:,,,/BrandIdentity;component/Themes/Resources.xaml";

        private Window _window;
        private bool _isCancelled;

        /// <summary>
        /// The control handed to Initialize; null until then.
        /// </summary>
        public T UserControl { get; private set; }

        /// <summary>
        /// The parent is a WPF window or a window handle. A legacy dialog is a plain tool window;
        /// otherwise the brand theme styles the window when isBrandIdentityStyle is set.
        /// </summary>
        public void Initialize(IUserControl control, object parentWindow, string dialogTitle, bool isLegacyDialog = false, bool isBrandIdentityStyle = true)
        {
            if (UserControl != null)
            {
                UserControl.RequestCancelDialog -= OnRequestCancelDialog;
            }

            UserControl = (T)control;
            UserControl.RequestCancelDialog += OnRequestCancelDialog;

            _window = new Window
            {
                Title = dialogTitle,
                Content = control,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false
            };

            if (parentWindow is Window owner)
            {
                _window.Owner = owner;
                _window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else if (parentWindow is IntPtr handle)
            {
                new WindowInteropHelper(_window).Owner = handle;
                _window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            if (isBrandIdentityStyle && !isLegacyDialog)
            {
                _window.Resources.MergedDictionaries.Add(new ResourceDictionary
                {
                    Source = new Uri(BrandIdentityResources, UriKind.RelativeOrAbsolute)
                });
                _window.Style = _window.Resources["WindowStyle"] as Style;
            }
            else
            {
                _window.WindowStyle = WindowStyle.ToolWindow;
            }
        }

        /// <summary>
        /// Blocks until the window closes. Gives the control's Result, or the default when the
        /// control asked to cancel.
        /// </summary>
        public TResult Show()
        {
            _isCancelled = false;
            _window.ShowDialog();
            // The control is taken out of the closed window so a later Initialize can host it again.
            _window.Content = null;
            return _isCancelled ? default : UserControl.Result;
        }

        public void SetLanguage(CultureInfo cultureInfo)
        {
            UserControl?.SetLanguage(cultureInfo);
        }

        private void OnRequestCancelDialog(bool isCancelled)
        {
            _isCancelled = isCancelled;
            _window?.Close();
        }
    }
}
