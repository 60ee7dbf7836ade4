/*
 * Declares the read-only device id and project reference carried by the device-deleted event.
 */
using MELSALIO.Swf.TopologyManagement;

namespace MELSALIO.Swf.DataExchangeBrick
{
    public partial class DeviceDeletedEventArgs
    {
        public DeviceId DeviceId { get; }

        public IParticipantProjectReference ParticipantProjectReference { get; }
    }
}
