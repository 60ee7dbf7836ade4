/*
 * Reports one participant project with separate sync states for its project data and its system
 * data.
 */
namespace MELSALIO.Swf.Spm
{
    public interface IParticipantProjectState
    {
        IParticipantProject ParticipantProject { get; }

        SyncState ProjectDataState { get; }

        SyncState SystemDataState { get; }
    }
}
