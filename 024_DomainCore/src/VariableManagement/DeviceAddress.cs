/*
 * Property object of kind DeviceAddress, built through an internal constructor from an equipment
 * type and a name, with a plain integer Id.
 */
using System.Runtime.CompilerServices;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    public class DeviceAddress : PropertyObject
    {
        internal DeviceAddress(string equipmentType, string name) : base(ObjectType.DeviceAddress, equipmentType, name)
        {
        }


        /// <summary>
        /// Returns the Id of DeviceAddress
        /// </summary>
        public int Id{ get; set;}
    }
}
