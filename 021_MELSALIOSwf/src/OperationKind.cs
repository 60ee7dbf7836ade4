namespace MELSALIO.Swf
{
    /// <summary>
    /// Zallanex.Swf.Common - OperationKind public enum.
    /// </summary>
    public enum OperationKind
    {
        /// <summary>
        /// The none
        /// </summary>
        None,

        /// <summary>
        /// The add participant project
        /// </summary>
        AddParticipantProject,

        /// <summary>
        /// The open participant project
        /// </summary>
        OpenParticipantProject,

        /// <summary>
        /// The replace participant project
        /// </summary>
        ReplaceParticipantProject,

        /// <summary>
        /// The system selected
        /// </summary>
        SystemSelected
    }
}
