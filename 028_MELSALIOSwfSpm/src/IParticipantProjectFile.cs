/*
 * Pairs participant project file properties with the reference of the owning project.
 */
namespace MELSALIO.Swf.Spm
{
    public interface IParticipantProjectFile : IParticipantProjectFileProperties
    {
        IParticipantProjectReference ParticipantProjectReference { get; }
    }
}
