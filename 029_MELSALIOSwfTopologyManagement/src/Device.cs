/*
 * Mutable record of one device: identity, kind, owning project, descriptive text, a tool-side
 * identifier and its supported communication strategies.
 */
using System.Collections.Generic;

namespace MELSALIO.Swf.TopologyManagement
{
    public class Device
    {
        public DeviceId Id { get; set; }

        public DeviceType DeviceType { get; set; }

        public string Name { get; set; }

        public ParticipantProjectId ProjectId { get; set; }

        public string Description { get; set; }

        public string ToolInternalId { get; set; }

        /// <summary>
        /// Nothing here assigns a default, so this may be null.
        /// </summary>
        public IEnumerable<CommunicationStrategy> SupportedCommunicationStrategies { get; set; }
    }
}
