/*
 * Pairs shared content of any type with an external participant project id.
 */
namespace MELSALIO.Swf.SharedKernel
{
    public class SystemData<T>
    {
        public ParticipantProjectId ExternalParticipantProjectId { get; set; }
        public T SharedContent { get; set; }
    }
}
