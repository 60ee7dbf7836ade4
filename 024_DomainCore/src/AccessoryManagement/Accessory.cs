/*
 * Accessory object that derives its AccessoryType from the sub-type string and keeps Interface in
 * the inherited property store instead of a field.
 */
using System;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.AccessoryManagement
{
    public class Accessory : PropertyObject
    {
        public Accessory(string subType, string name) : base(ObjectType.Accessory, subType, name)
        {
            if (subType == null)
            {
                throw new ArgumentNullException(nameof(subType));
            }

            // If subType is not an AccessoryType name, TryParse sets accessoryType to the enum's
            // default value, and that value becomes AccessoryType.
            Enum.TryParse(subType, out AccessoryType accessoryType);
            AccessoryType = accessoryType;
        }

        [DataMember]
        public long Order { get; set; }
        public AccessoryType AccessoryType { get; }

        public string Interface
        {
            get { return GetPropertyValue<string>(nameof(Interface)); }
            set { SetPropertyValue(value, nameof(Interface)); }
        }
    }
}
