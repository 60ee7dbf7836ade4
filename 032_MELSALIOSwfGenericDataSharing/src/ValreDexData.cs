/*
 * Shared entry that also carries an external participant project id.
 */
namespace MELSALIO.Swf.GenericDataSharing
{
    public interface ValreDexData<T> : IEntityData<T>
    {
        ParticipantProjectId ExternalParticipantProjectId { get; }
    }
}
