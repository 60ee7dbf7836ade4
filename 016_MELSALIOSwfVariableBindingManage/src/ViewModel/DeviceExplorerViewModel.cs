using MELSALIO.Swf.TopologyManagement;
using MELSALIO.Swf.VariableBindingManagementUI.Localization;
using MELSALIO.Swf.VariableBindingManagementUI.Models;
using MELSALIO.Swf.VariableBindingManagementUI.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELSALIO.Swf.VariableBindingManagementUI.ViewModel
{
    /// <summary>
    /// This viewmodel taking care for displaying the devices
    /// </summary>
    public class DeviceExplorerViewModel : BaseViewModel
    {
        #region Private Members

        private RelayCommand _bindingUiHyperLinkClick;

        private List<Device> _devices;

        private Device _selectedDevice;

        #endregion

        #region Public Properties

        /// <summary>
        /// This will invoke the method on routing to next UC 
        /// </summary>
        public RelayCommand BindingUiHyperLinkClick
        {
            get
            {
                // The command is created on first read and reused afterwards, so every binding
                // gets the same instance.
                if (_bindingUiHyperLinkClick != null) return _bindingUiHyperLinkClick;
                _bindingUiHyperLinkClick = new RelayCommand(BindingUiHyperLinkClickEvent);
                return _bindingUiHyperLinkClick;
            }
        }

        /// <summary>
        /// Gets or sets the list of devices
        /// </summary>
        public List<Device> Devices
        {
            get { return _devices; }
            set { _devices = value; OnPropertyChanged("Devices"); }
        }

        /// <summary>
        /// Gets or sets the selected device
        /// </summary>
        public Device SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                // A null assignment is ignored, so the previous device stays selected, but change
                // notification is still raised so the view re-reads the kept value.
                if (value != null)
                {
                    _selectedDevice = value;
                }
                OnPropertyChanged("SelectedDevice");
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceExplorerViewModel"/> class.
        /// </summary>
        /// <param name="objectHolder">The object holderS</param>
        public DeviceExplorerViewModel(CommonObjectHolder objectHolder)
        {
            ObjectHolder = objectHolder;
            Devices = new List<Device>();
            LoadDevicesOnSelectionChange();
        }

        /// <summary>
        /// Fires when binding hyperlink was clicked
        /// </summary>
        /// <param name="parameter">The message object</param>
        private void BindingUiHyperLinkClickEvent(object parameter)
        {
            try
            {
                // With no devices loaded or none selected, nothing is sent, so the next view is
                // never asked to load without a target.
                if (Devices.Count > 0 && SelectedDevice != null)
                {
                    // Only the target device is filled in here; the other model properties stay
                    // unset for the next view to use.
                    var eventInstance = new VariableBindingModel
                    {
                        TargetDevice = SelectedDevice
                    };

                    EventsManager.InvokeLoadControlEvent("DeviceBindingView", eventInstance);
                }
            }
            catch (Exception exception)
            {
                // Any failure while switching views is shown to the user as a dialog instead of
                // propagating out of the command.
                ObjectHolder.MessageDialogService.InformationDialog(BindingTranslationSource.Instance["DeviceExplorer"], exception.Message);
            }
        }

        /// <summary>
        /// Loads the devices
        /// </summary>
        private void LoadDevicesOnSelectionChange()
        {
            // Clearing first keeps a reload from duplicating entries in the list.
            Devices.Clear();
            var devices = ObjectHolder.DataExchangeService.TopologyService.GetAllDevices(ObjectHolder.ParticipantProjectReference, null);
            // Devices are added in place on the existing list, so no Devices change notification
            // is raised for this fill.
            Devices.AddRange(devices.OrderBy(o=> o.Name));
        }
    }
}
