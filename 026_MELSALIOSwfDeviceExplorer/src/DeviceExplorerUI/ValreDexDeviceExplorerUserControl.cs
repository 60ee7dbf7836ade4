using System;
using System.Windows.Media;
using MELSALIO.Swf.UI;

namespace MELSALIO.Swf.DeviceExplorerUI
{
    /// <summary>
    /// The control listing the system's devices grouped by project; its result is the selected
    /// device.
    /// </summary>
    public interface ValreDexDeviceExplorerUserControl : IUserControl, IHaveResult<ValreDexDevice>
    {
        /// <summary>
        /// The filter gets a device's tool id and type and returns true to hide the device.
        /// </summary>
        void Initialize(IParticipantProjectReference participantProjectReference, Func<string, string, bool> deviceFilter);

        event EventHandler OnSelectedDeviceChangedEvent;

        ValreDexDevice SelectedDevice { get; }

        int DescriptionHeaderColumnWidth { set; }

        int DeviceNameHeaderColumnWidth { set; }

        int DeviceTypeHeaderColumnWidth { set; }

        bool DisableParentRowColor { set; }

        Color ParentRowBackgroundColor { set; }
    }
}
