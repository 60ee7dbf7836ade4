/*
 * Declares what a tool integration supplies: its working copy path, yes/no checks for opening,
 * adding, selecting and publishing or fetching projects, and void hooks placed before and after
 * publishing and fetching changes for a participant project reference.
 */
namespace MELSALIO.Swf
{
    public interface IToolConnector
    {
        string GetWorkingCopyPath();

        bool CanOpenParticipantProject(IParticipantProjectReference participantProjectReference);
        bool CanAddParticipantProject();
        bool CanSelectSystemProject(ValreDexProjectReference systemProjectReference);
        bool OnlySystemSelectionModeAllowed();

        bool CanPublish(IParticipantProjectReference participantProjectReference);

        bool CanGetChanges(IParticipantProjectReference participantProjectReference);
        void BeforePublish(IParticipantProjectReference participantProjectReference);
        void AfterPublish(IParticipantProjectReference participantProjectReference);
        void BeforeGetChanges(IParticipantProjectReference participantProjectReference);
        void AfterGetChanges(IParticipantProjectReference participantProjectReference);
    }
}
