/*
 * View model row for a source device in a tree; it carries the device, its source project, the
 * chosen variable type, the supported strategies and any existing destination binding. Most
 * setters compare against the stored value and notify only on a change, while FlagBind and
 * DestinationBinding notify on every assignment. BindingUtility reads this row through
 * BindingEntity.SourceDevice when loading, filtering and creating bindings.
 */
namespace MELSALIO.Swf.VariableBindingManagementUI.Models
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using CommonControls.Tree;
    using TopologyManagement;
    using VariableManagement;
    using MELSALIO.Swf.VariableBindingManagementUI.ViewModel;
    using MELSALIO.Swf.DataBinding;

    /// <summary> The device bind variable model. </summary>
    public class DeviceBindingVariables : BaseViewModel, ITreeModel
    {
        private string _description;
        private DeviceId _deviceId;
        private string _deviceLevelVisibilityControls;
        private bool _flagBind;
        private bool _flagSelected;
        private string _name;
        private VarType _selectedVarType;
        private bool _showRow;
        private DestinationBindingModel _destinationBinding;

        /// <summary>
        /// Starts empty, so the tree can add child rows without a null check; being typed as
        /// object, it accepts child rows of any type.
        /// </summary>
        public ObservableCollection<object> Children { get; set; } = new ObservableCollection<object>();

        /// <summary>
        /// New rows start visible with device-level controls hidden; assigning "Hidden" here raises
        /// a notification because it differs from the initial null.
        /// </summary>
        public DeviceBindingVariables()
        {
            _showRow = true;
            DeviceLevelVisibilityControls = "Hidden";
        }

        /// <summary>
        /// Plain property: assigning it raises no change notification.
        /// </summary>
        public MELSALIO.Swf.DataBinding.DataBinding DataBinding { get; set; }

        public string Description
        {
            get => _description;
            set
            {
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// ApplyBinding uses DeviceId for the device binding's SourceId and for the tags, but uses
        /// Device.Id when loading and filtering instances, so both must refer to the same device.
        /// </summary>
        public DeviceId DeviceId
        {
            get => _deviceId;
            set
            {
                if (value != _deviceId)
                {
                    _deviceId = value;
                    OnPropertyChanged(nameof(DeviceId));
                }
            }
        }

        /// <summary>
        /// Holds a visibility name as a string, such as "Hidden", rather than a Visibility value.
        /// </summary>
        public string DeviceLevelVisibilityControls
        {
            get => _deviceLevelVisibilityControls;
            set
            {
                if (value != _deviceLevelVisibilityControls)
                {
                    _deviceLevelVisibilityControls = value;
                    OnPropertyChanged(nameof(DeviceLevelVisibilityControls));
                }
            }
        }

        public Device Device { get; set; }

        public bool FlagBind
        {
            get => _flagBind;
            set
            {
                // Notifies even when the value is unchanged, unlike most setters here.
                _flagBind = value;
                OnPropertyChanged(nameof(FlagBind));
            }
        }

        public bool FlagSelected
        {
            get => _flagSelected;
            set
            {
                if (value != _flagSelected)
                {
                    _flagSelected = value;
                    OnPropertyChanged(nameof(FlagSelected));
                }
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public SourceProjectProperties SourceProjectProperties { get; set; }

        public VarType SelectedVarType
        {
            get => _selectedVarType;
            set
            {
                if (value != _selectedVarType)
                {
                    _selectedVarType = value;
                    OnPropertyChanged(nameof(SelectedVarType));
                }
            }
        }

        public bool ShowRow
        {
            get => _showRow;
            set
            {
                if (value != _showRow)
                {
                    _showRow = value;
                    OnPropertyChanged(nameof(ShowRow));
                }
            }
        }

        public IEnumerable<CommunicationStrategy> SupportedCommunicationStrategies { get; set; }

        public DestinationBindingModel DestinationBinding
        {
            get => _destinationBinding;
            set
            {
                _destinationBinding = value;
                OnPropertyChanged(nameof(DestinationBinding));
            }
        }
    }
}
