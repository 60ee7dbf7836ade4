/*
 * Row model for the destination side of one existing binding; each setter raises a change
 * notification. BindingUtility fills it from a DataBinding and later updates IsValid.
 */
using MELSALIO.Swf.VariableBindingManagementUI.ViewModel;
using MELSALIO.Swf.DataBinding;
using MELSALIO.Swf.VariableManagement;

namespace MELSALIO.Swf.VariableBindingManagementUI.Models
{
    public class DestinationBindingModel : BaseViewModel
    {
        private Id _destId;
        private string _destName;
        private DataBindingId _id;
        /// <summary>
        /// Starts true, so a row counts as valid until BindingUtility.ValidateBindings reports
        /// otherwise for a matching binding Id.
        /// </summary>
        private bool _isValid = true;
        /// <summary>
        /// Holds the full binding; unlike the other members, assigning it raises no change
        /// notification.
        /// </summary>
        public DataBinding.DataBinding BindingInfo { get; set; }

        public Id DestId
        {
            get => _destId;
            set
            {
                _destId = value;
                OnPropertyChanged(nameof(DestId));
            }
        }

        public string DestName
        {
            get => _destName;
            set
            {
                _destName = value;
                OnPropertyChanged(nameof(DestName));
            }
        }

        public DataBindingId Id
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public bool IsValid
        {
            get => _isValid;
            set
            {
                _isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }
    }
}
