using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using MELSALIO.Swf.CommonControls;
using MELSALIO.Swf.DeviceExplorer.Localization;
using MELSALIO.Swf.DeviceExplorer.ViewModels;
using MELSALIO.Swf.DeviceExplorerUI;
using MELSALIO.Swf.Spm;
using MELSALIO.Swf.UI;

#pragma warning disable CS0618 // Method is obsolete

namespace MELSALIO.Swf.DeviceExplorer.Views
{
    /// <summary>
    /// This class implements the interface IDeviceExplorerUI by implementing the public methods.
    /// </summary>
    [Export(typeof(IDeviceExplorerUI))]
    internal class DeviceExplorerUI : CustomDialog<ValreDexDeviceExplorerUserControl, ValreDexDevice>, IDeviceExplorerUI
    {
        #region Fields

        /// <summary>
        /// The control every column-width and row-color setter below forwards to. It is supplied
        /// once by MEF and never replaced.
        /// </summary>
        private readonly ValreDexDeviceExplorerUserControl _deviceUserControl;

        #endregion

        #region Constructor

        /// <summary>
        /// MEF calls this private constructor; the class is only obtained through its
        /// IDeviceExplorerUI export.
        /// </summary>
        [ImportingConstructor]
        private DeviceExplorerUI(ValreDexDeviceExplorerUserControl userControl)
        {
            this._deviceUserControl = userControl;
        }

        /// <summary>
        /// Set language depending on CultureInfo
        /// </summary>
        /// <param name="cultureInfo"></param>
        public new void SetLanguage(CultureInfo cultureInfo)
        {
            ((ICultureAware)UserControl)?.SetLanguage(cultureInfo);
        }

        /// <summary>
        /// This method will initialize the controls in the UI. Also it will localize the string based on the current UI culture.
        /// </summary>
        public void Initialize(object parentWindow, IParticipantProjectReference participantProjectReference, Func<string, string, bool> deviceFilter,
            bool isLegacyDialog = false,
            bool isBrandIdentityStyle = true)
        {
            // The language is set before the control builds its view model and before the title is
            // looked up, so both use the current UI culture.
            this.SetLanguage(Thread.CurrentThread.CurrentUICulture);
            this._deviceUserControl.Initialize(participantProjectReference, deviceFilter);
            // The dialog title is read from the "SystemDevices" resource after the locale above
            // has been applied.
            base.Initialize(_deviceUserControl, parentWindow, DeviceTranslationSource.Instance["SystemDevices"], isLegacyDialog, isBrandIdentityStyle);
        }

        /// <summary>
        /// This property will set the Description Header Column Width.
        /// </summary>
        /// <value>
        /// The description header column width.
        /// </value>
        public int DescriptionHeaderColumnWidth
        {
            set { _deviceUserControl.DescriptionHeaderColumnWidth = value; }
        }

        /// <summary>
        /// This property will set the Device name Header Column Width.
        /// </summary>
        /// <value>
        /// The device name header column width.
        /// </value>
        public int DeviceNameHeaderColumnWidth
        {
            set { _deviceUserControl.DeviceNameHeaderColumnWidth = value; }
        }

        /// <summary>
        /// This property will set the Device type Header Column Width.
        /// </summary>
        /// <value>
        /// The device type header column width.
        /// </value>
        public int DeviceTypeHeaderColumnWidth
        {
            set { _deviceUserControl.DeviceTypeHeaderColumnWidth = value; }
        }

        /// <summary>
        /// Forwarded to the exported control, which writes it to a view model created in
        /// Initialize, so set it only after Initialize.
        /// </summary>
        public bool DisableParentRowColor
        {
            set { _deviceUserControl.DisableParentRowColor = value; }
        }

        /// <summary>
        /// Same precondition as DisableParentRowColor: only valid after Initialize.
        /// </summary>
        public Color ParentRowBackgroundColor
        {
            set { _deviceUserControl.ParentRowBackgroundColor = value; }
        }

        #endregion
    }
}
