/*
 * Event data for a deleted device, carrying its device identifier and participant project
 * reference, both supplied through the constructor to the properties of the same name.
 */
using MELSALIO.Swf.TopologyManagement;
using System;

namespace MELSALIO.Swf.DataExchangeBrick
{
    public partial class DeviceDeletedEventArgs : EventArgs
    {
        public DeviceDeletedEventArgs(DeviceId deviceId, IParticipantProjectReference participantProjectReference)
        {
            DeviceId = deviceId;
            ParticipantProjectReference = participantProjectReference;
        }
    }
}
