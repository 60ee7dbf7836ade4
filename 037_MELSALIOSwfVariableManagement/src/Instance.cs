/*
 * Describes one declared variable instance: its type id, declaration section, address and address
 * kind, access direction, length, and the communication strategies it supports.
 */
using System.Collections.Generic;
using MELSALIO.Swf.TopologyManagement;

namespace MELSALIO.Swf.VariableManagement
{
    public class Instance : IdentifiedObject
    {
        public new InstanceId Id
        {
            // Returns null when the stored id is not an InstanceId.
            get => base.Id as InstanceId;
            set => base.Id = value;
        }

        public BaseTypeId TypeId { get; set; }

        public VarType VarType { get; set; }

        public string Address { get; set; }

        public AddressType AddressType { get; set; }

        public AccessType Access { get; set; }

        public bool Synchronous { get; set; }

        public int Length { get; set; }

        public bool IsAuto { get; set; }

        public IEnumerable<CommunicationStrategy> SupportedCommunicationStrategies { get; set; }
    }
}
