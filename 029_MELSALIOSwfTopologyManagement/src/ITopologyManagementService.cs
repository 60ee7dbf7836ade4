/*
 * Contract for managing devices within a participant project: create, update and delete them, list
 * or fetch them, and list communication strategies. Every device member takes a project reference
 * first, and two read members also accept an optional context reference.
 */
using System.Collections.Generic;
using MELSALIO.Swf.SharedKernel;

namespace MELSALIO.Swf.TopologyManagement
{
    public interface ITopologyManagementService
    {
        Device CreateDevice(IParticipantProjectReference participantProjectReference, Device device);

        bool UpdateDevice(IParticipantProjectReference participantProjectReference, Device device);

        bool DeleteDevice(IParticipantProjectReference participantProjectReference, DeviceId deviceId);

        /// <summary>
        /// Deletes a batch and returns a sequence of device ids rather than a single success flag.
        /// </summary>
        IEnumerable<DeviceId> DeleteDevices(IParticipantProjectReference participantProjectReference, IEnumerable<DeviceId> devices);

        /// <summary>
        /// The context reference defaults to null, so callers may omit it.
        /// </summary>
        IEnumerable<Device> GetAllDevices(IParticipantProjectReference sourceParticipantProjectReference, IParticipantProjectReference contextParticipantProjectReference = null);

        /// <summary>
        /// Each result wraps a device in the shared kernel's SystemData.
        /// </summary>
        IEnumerable<SystemData<Device>> GetAllSystemDevices(IParticipantProjectReference sourceParticipantProjectReference);

        Device GetDevice(IParticipantProjectReference sourceParticipantProjectReference, DeviceId deviceId, IParticipantProjectReference contextParticipantProjectReference = null);

        /// <summary>
        /// Unlike every other member, this takes no project reference.
        /// </summary>
        IEnumerable<CommunicationStrategy> GetSupportedCommunicationStrategies();
    }
}
