using System.Collections.Generic;

namespace MELSALIO.Swf.VariableBindingManagementUI.ViewModel
{
    /// <summary>
    /// This viewmodel taking care for displaying the validation result for binding
    /// </summary>
    public class ViewBindingResultViewModel : BaseViewModel
    {
        #region Private Members

        /// <summary>
        /// The list is replaced as a whole; changes inside it raise no notification.
        /// </summary>
        private List<string> _listOfValidationMessages;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the List of Validation Messages
        /// </summary>
        public List<string> ListOfValidationMessages
        {
            get { return _listOfValidationMessages; }
            set
            {
                // Initialize goes through this setter, so the view is notified on each call.
                _listOfValidationMessages = value;
                OnPropertyChanged("ListOfValidationMessages");
            }
        }

        #endregion
        
        /// <summary>
        /// Initializes the list of validation messages
        /// </summary>
        /// <param name="messages">Thhe lst of validation messages</param>
        public void Initialize(List<string> messages) { this.ListOfValidationMessages = messages; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewBindingResultViewModel"/> class.
        /// </summary>
        public ViewBindingResultViewModel()
        { }
    }
}
