/*
 * Row model for one instance of a source device; every setter raises a change notification, even
 * for a repeated value. BindingUtility fills FlagBind, FlagSelected and DestinationBinding from
 * existing bindings. ApplyBinding reads the flags, SelectedDestInstances, OriginalInstance and
 * InstanceBaseType to create new links.
 */
namespace MELSALIO.Swf.VariableBindingManagementUI.Models
{
    using System.Collections.Generic;
    using ViewModel;
    using MELSALIO.Swf.DataExchangeBrick;
    using MELSALIO.Swf.VariableManagement;

    public class InstanceModel : BaseViewModel
    {
        private string _name;
        private BaseTypeId _typeId;
        private InstanceId _instanceId;
        private Id _parentId;
        private bool _flagBind;
        private bool _flagSelected;
        private bool _flagMarkResolved;
        private DestinationBindingModel _destinationBinding;
        private List<InstanceModel> _selectedDestInstances;
        private BaseType _baseType;

        /// <summary>
        /// ApplyBinding links to the first entry here with FlagSelected set; when the list is null
        /// or no entry is selected, it creates a new destination instance instead.
        /// </summary>
        public List<InstanceModel> SelectedDestInstances
        {
            get => _selectedDestInstances;
            set
            {
                _selectedDestInstances = value;
                OnPropertyChanged(nameof(SelectedDestInstances));
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public BaseTypeId TypeId
        {
            get => _typeId;
            set
            {
                _typeId = value;
                OnPropertyChanged(nameof(TypeId));
            }
        }

        /// <summary>
        /// Matched against a binding's SourceId; placeholder rows for bindings whose source
        /// instance is gone leave it null.
        /// </summary>
        public InstanceId InstanceId
        {
            get => _instanceId;
            set
            {
                _instanceId = value;
                OnPropertyChanged(nameof(InstanceId));
            }
        }

        public Id ParentId
        {
            get => _parentId;
            set
            {
                _parentId = value;
                OnPropertyChanged(nameof(ParentId));
            }
        }

        /// <summary>
        /// Set true for rows that are already bound; ApplyBinding skips any row with this flag, so
        /// only selected, unbound rows get new bindings.
        /// </summary>
        public bool FlagBind
        {
            get => _flagBind;
            set
            {
                _flagBind = value;
                OnPropertyChanged(nameof(FlagBind));
            }
        }

        public bool FlagSelected
        {
            get => _flagSelected;
            set
            {
                _flagSelected = value;
                OnPropertyChanged(nameof(FlagSelected));
            }
        }

        public bool FlagMarkResolved
        {
            get => _flagMarkResolved;
            set
            {
                _flagMarkResolved = value;
                OnPropertyChanged(nameof(FlagMarkResolved));
            }
        }
        public DestinationBindingModel DestinationBinding
        {
            get => _destinationBinding;
            set
            {
                _destinationBinding = value;
                OnPropertyChanged(nameof(DestinationBinding));
            }
        }
        /// <summary>
        /// ApplyBinding copies the name, namespace prefix, variable type, description, address and
        /// matching strategies from this when it creates a destination instance.
        /// </summary>
        public Instance OriginalInstance { get; set; }

        /// <summary>
        /// Its Name decides whether the type must be cloned into the target project, and its Id is
        /// the source of that clone.
        /// </summary>
        public BaseType InstanceBaseType
        {
            get => _baseType;
            set
            {
                _baseType = value;
                OnPropertyChanged(nameof(InstanceBaseType));
            }
        }
    }
}
