/*
 * Pairs participant project properties with the reference that locates the project.
 */
namespace MELSALIO.Swf.Spm
{
    public interface IParticipantProject : IParticipantProjectProperties
    {
        IParticipantProjectReference ParticipantProjectReference { get; }
    }
}
