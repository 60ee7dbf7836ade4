/*
 * Read-only type, name and description of a participant project, as taken by creation and
 * modification and returned by GetProjectProperties.
 */
namespace MELSALIO.Swf.Spm
{
    public interface IParticipantProjectProperties
    {
        IParticipantProjectType ParticipantProjectType { get; }

        string Name { get; }

        string Description { get; }
    }
}
