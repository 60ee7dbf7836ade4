namespace MELSALIO.Swf.VariableBindingManagementUI.Models
{
    using Spm;
    using TopologyManagement;
    using VariableManagement;
    using MELSALIO.Swf.DataExchangeBrick;
    using MELSALIO.Swf.DataBinding;

    /// <summary>
    /// The common object holder.
    /// </summary>
    public class CommonObjectHolder
    {
        #region Instance Variables

        /// <summary>
        /// Gets or sets the ParticipantProjectReference.
        /// </summary>
        internal IParticipantProjectReference ParticipantProjectReference { get; set; }

        /// <summary>
        /// Gets or sets the SelectedSystemProject.
        /// </summary>
        internal ValreDexProject SelectedSystemProject { get; set; }

        /// <summary>
        /// Gets or sets the ParticipantProjectService.
        /// </summary>
        internal IParticipantProjectService ParticipantProjectService { get; set; }

        /// <summary>
        /// Gets or sets the DataExchangeService.
        /// </summary>
        internal IDataExchangeService DataExchangeService { get; set; }
        
        /// <summary>
        /// Service used to read, create, validate, resolve and delete links.
        /// </summary>
        internal IDataBindingService DataBindingService { get; set; }

        /// <summary>
        /// Service used to show message dialogs.
        /// </summary>
        internal IMessageDialogService MessageDialogService { get; set; }
        #endregion
    }
}
