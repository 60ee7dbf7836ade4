using MELSALIO.Swf.TopologyManagement;
using MELSALIO.Swf.VariableBindingManagementUI.Models;
using MELSALIO.Swf.VariableBindingManagementUI.Utilities;

namespace MELSALIO.Swf.VariableBindingManagementUI.ViewModel
{
    /// <summary>
    /// The class which describes all the properties that required for binding
    /// </summary>
    public class VariableBindingModel
    {
        /// <summary>
        /// Gets or sets the source Project Id
        /// </summary>
        public ParticipantProjectId SourceProjectId { get; set; }

        /// <summary>
        /// Gets or sets the Target Project Reference
        /// </summary>
        public IParticipantProjectReference TargetProjectReference { get; set; }

        /// <summary>
        /// Gets or sets the Source Device
        /// </summary>
        public DeviceBindingVariables SourceDevice { get; set; }

        /// <summary>
        /// Gets or sets the Target Device
        /// </summary>
        public Device TargetDevice { get; set; }

        /// <summary>
        /// Gets or sets the Communication strategy
        /// </summary>
        public CommunicationStrategy CommunicationStrategy { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableBindingModel"/> class.
        /// </summary>
        public VariableBindingModel()
        { }
    }
}
