using System;
using System.Globalization;
using System.Windows.Media;
using MELSALIO.Swf.UI;

namespace MELSALIO.Swf.DeviceExplorerUI
{
    /// <summary>
    /// The device explorer dialog: Initialize it, then Show gives the chosen device or null.
    /// </summary>
    public interface IDeviceExplorerUI : ICustomDialog<ValreDexDeviceExplorerUserControl, ValreDexDevice>
    {
        void SetLanguage(CultureInfo cultureInfo);

        void Initialize(object parentWindow, IParticipantProjectReference participantProjectReference, Func<string, string, bool> deviceFilter,
            bool isLegacyDialog = false,
            bool isBrandIdentityStyle = true);

        int DescriptionHeaderColumnWidth { set; }

        int DeviceNameHeaderColumnWidth { set; }

        int DeviceTypeHeaderColumnWidth { set; }

        /// <summary>
        /// Only after Initialize.
        /// </summary>
        bool DisableParentRowColor { set; }

        /// <summary>
        /// Only after Initialize.
        /// </summary>
        Color ParentRowBackgroundColor { set; }
    }
}
