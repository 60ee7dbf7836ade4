using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System.Runtime.Serialization;

namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// This class serves as base class for driver and equipment, because they are having common properties.
    /// </summary>
    public abstract class DriverEquipmentBase : PropertyObject
    {
        [DataMember]
        public long Order { get; set; }

        /// <summary>
        /// The subtype is the driver or equipment type string passed to the constructors.
        /// </summary>
        protected DriverEquipmentBase(Common.ObjectType type, string subType, string name) : base(type, subType, name) { }
    }
}
