namespace MELSALIO.Swf.VariableBindingManagementUI.Models
{
    using Spm;

    /// <summary>
    /// The source project properties.
    /// </summary>
    public class SourceProjectProperties
    {
        /// <summary>
        /// Gets or sets the project id.
        /// </summary>
        public ParticipantProjectId ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the project properties.
        /// </summary>
        public IParticipantProjectProperties ProjectProperties { get; set; }
    }
}
