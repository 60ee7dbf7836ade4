/*
 * Pairs one participant project, fixed at construction, with two settable sync states for its
 * project data and its system data.
 */
namespace MELSALIO.Swf.Spm
{
    public class ParticipantProjectState : IParticipantProjectState
    {
        public ParticipantProjectState(IParticipantProject participantProject)
        {
            ParticipantProject = participantProject;
        }

        #region IParticipantProjectState

        public IParticipantProject ParticipantProject { get; }

        /// <summary>
        /// Both states hold default(SyncState) until they are assigned after construction.
        /// </summary>
        public SyncState ProjectDataState { get; set; }

        public SyncState SystemDataState { get; set; }

        #endregion
    }
}
