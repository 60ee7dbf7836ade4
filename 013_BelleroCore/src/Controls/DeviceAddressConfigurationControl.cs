/*
 * Templated control that shows a device address with a popup for editing related properties.
 * OnApplyTemplate finds the toggle, the OK and Cancel buttons and a PropertyInspectorControl by
 * part name. The toggle's checked state is forwarded to PopupOpenCommand as true or false. OK
 * commits the inspector's pending edits, runs OkButtonClickCommand and then closes the popup;
 * Cancel only closes it. Closing is done by writing false to IsPopupOpen.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Bellero.PropertyInspector.Controls;

namespace Bellero.Core.Controls
{
    /// <summary>
    /// Represents the <see cref="Control"/> to configure a device address.
    /// </summary>
    public class DeviceAddressConfigurationControl : Control
    {
        /// <summary>
        /// Registers the dependency properties and overrides the default style key with this type,
        /// so the theme style keyed by this type is applied.
        /// </summary>
        static DeviceAddressConfigurationControl()
        {
            PopupOpenCommandProperty = DependencyProperty.Register(
                "PopupOpenCommand",
                typeof(ICommand),
                typeof(DeviceAddressConfigurationControl),
                new FrameworkPropertyMetadata(default(PropertyChangedCallback)));

            OkButtonClickCommandProperty = DependencyProperty.Register(
                "OkButtonClickCommand",
                typeof(ICommand),
                typeof(DeviceAddressConfigurationControl),
                new FrameworkPropertyMetadata(default(PropertyChangedCallback)));

            HeaderProperty =
                DependencyProperty.Register(
                    "Header",
                    typeof(object),
                    typeof(DeviceAddressConfigurationControl),
                    new FrameworkPropertyMetadata(default(PropertyChangedCallback)));

            // DeviceAddress defaults to an empty string rather than null.
            DeviceAddressProperty = DependencyProperty.Register(
                "DeviceAddress",
                typeof(string),
                typeof(DeviceAddressConfigurationControl),
                new FrameworkPropertyMetadata(string.Empty));

            PropertiesProperty = DependencyProperty.Register(
                "Properties",
                typeof(ICollectionView),
                typeof(DeviceAddressConfigurationControl));

            // IsPopupOpen starts as false, meaning closed.
            IsPopupOpenProperty = DependencyProperty.Register(
                "IsPopupOpen",
                typeof(bool),
                typeof(DeviceAddressConfigurationControl),
                new FrameworkPropertyMetadata(false, OnPopupOpened));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DeviceAddressConfigurationControl),
                new FrameworkPropertyMetadata(typeof(DeviceAddressConfigurationControl)));
        }


        public static readonly DependencyProperty PopupOpenCommandProperty;

        private ToggleButton _deviceAddressToggle;
        private Button _okButton;
        private Button _cancelButton;
        private PropertyInspectorControl _propertiesControl;
        public static readonly DependencyProperty OkButtonClickCommandProperty;
        public static readonly DependencyProperty HeaderProperty;
        public static readonly DependencyProperty DeviceAddressProperty;
        public static readonly DependencyProperty PropertiesProperty;
        public static readonly DependencyProperty IsPopupOpenProperty;

        public ICommand PopupOpenCommand
        {
            get => (ICommand) GetValue(PopupOpenCommandProperty);
            set => SetValue(PopupOpenCommandProperty, value);
        }

        public ICommand OkButtonClickCommand
        {
            get => (ICommand) GetValue(OkButtonClickCommandProperty);
            set => SetValue(OkButtonClickCommandProperty, value);
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public string DeviceAddress
        {
            get => (string) GetValue(DeviceAddressProperty);
            set => SetValue(DeviceAddressProperty, value);
        }

        public bool IsPopupOpen
        {
            get => (bool) GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }

        public ICollectionView Properties
        {
            get => (ICollectionView) GetValue(PropertiesProperty);
            set => SetValue(PropertiesProperty, value);
        }

        /// <summary>
        /// Runs each time a template is applied. Handlers are first detached from the parts of any
        /// previous template, so old parts stop calling into this control; then the new parts are
        /// looked up by name. A missing or wrongly typed part leaves its field null, and that
        /// feature does nothing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_deviceAddressToggle != null)
            {
                _deviceAddressToggle.Checked -= OnDeviceAddressToggleChecked;
                _deviceAddressToggle.Unchecked -= OnDeviceAddressToggleUnchecked;
            }

            _deviceAddressToggle = GetTemplateChild("PART_Toggle") as ToggleButton;
            if (_deviceAddressToggle != null)
            {
                // Removing before adding leaves exactly one subscription, even if this part
                // instance was already wired.
                _deviceAddressToggle.Checked -= OnDeviceAddressToggleChecked;
                _deviceAddressToggle.Checked += OnDeviceAddressToggleChecked;
                _deviceAddressToggle.Unchecked -= OnDeviceAddressToggleUnchecked;
                _deviceAddressToggle.Unchecked += OnDeviceAddressToggleUnchecked;
            }

            if (_okButton != null)
            {
                _okButton.Click -= OnOkButtonClicked;
            }

            _okButton = GetTemplateChild("PART_OkButton") as Button;
            if (_okButton != null)
            {
                _okButton.Click -= OnOkButtonClicked;
                _okButton.Click += OnOkButtonClicked;
            }

            if (_cancelButton != null)
            {
                _cancelButton.Click -= OnCancelButtonClicked;
            }

            _cancelButton = GetTemplateChild("PART_CancelButton") as Button;
            if (_cancelButton != null)
            {
                _cancelButton.Click -= OnCancelButtonClicked;
                _cancelButton.Click += OnCancelButtonClicked;
            }

            // No handler is attached to the inspector; only the OK handler uses it, to commit
            // edits.
            _propertiesControl = GetTemplateChild("PropertiesControl") as PropertyInspectorControl;
        }

        /// <summary>
        /// Edits are committed before CanExecute is checked, so the command sees the inspector's
        /// current values. If the command is null or cannot execute, the popup stays open, though
        /// the edits are already committed.
        /// </summary>
        private void OnOkButtonClicked(object sender, RoutedEventArgs e)
        {
            _propertiesControl?.CommitChanges();
            if (OkButtonClickCommand?.CanExecute(null) == true)
            {
                OkButtonClickCommand.Execute(null);
                CloseDeviceAddressConfigPopup();
            }
        }

        private static void OnPopupOpened(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void OnDeviceAddressToggleChecked(object sender, RoutedEventArgs e)
        {
            // Passes true as the command parameter when the toggle is checked; unchecking passes
            // false.
            this.PopupOpenCommand?.Execute(true);
        }

        private void OnDeviceAddressToggleUnchecked(object sender, RoutedEventArgs e)
        {
            this.PopupOpenCommand?.Execute(false);
        }

        /// <summary>
        /// Writes false to IsPopupOpen; both the OK and Cancel paths close the popup this way.
        /// </summary>
        private void CloseDeviceAddressConfigPopup()
        {
            SetValue(IsPopupOpenProperty, false);
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // Cancel neither commits the inspector's edits nor runs any command.
            this.CloseDeviceAddressConfigPopup();
        }
    }
}
