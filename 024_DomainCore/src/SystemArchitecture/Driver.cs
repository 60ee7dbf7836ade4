using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// The <see cref="Driver">Driver</see> class contains additional information about a realized
    /// communication connections, the <see cref="Driver"/> is contained in <see cref="Driver"/>
    /// together with the <see cref="Driver"/> instances
    /// </summary>
    /// <seealso cref="PropertyObject" />
    [PropertyObjectChildren(nameof(Equipments))]
    public class Driver : DriverEquipmentBase
    {
        /// <summary>
        /// Created on first access to Equipments and reused after that.
        /// </summary>
        PropertyObjectCollectionWrapper<Equipment> _childrenWrapper;

        public long Id { get; set; }

        /// <summary>
        /// Gets the InternalName
        /// </summary>
        /// <value>
        /// The Name specifies the ProtocolDriver description
        /// </value>
        public string InternalName => GetPropertyValue<string>();

        /// <summary>
        /// Gets the INI file name
        /// </summary>
        /// <value>
        /// Module Name refers to the Module implementation class
        /// (Driver.Name = ModuleName + Revision), if Builder Environment
        /// registers a new Module it has to register a new revision but with existing module name only to be able
        /// to load the new ProtocolDriver
        /// </value>
        public string ModuleName => GetPropertyValue<string>();

        /// <summary>
        /// Gets the manufacturer
        /// </summary>
        /// <value>
        /// Manufacturer of the ProtocolDriver
        /// </value>
        public string Manufacturer => GetPropertyValue<string>();

        /// <summary>
        /// Gets a <see cref="IList{Equipment}">list of Equipment</see> contained in this <see cref="Driver">Driver</see>
        /// </summary>
        [DataMember]
        public IList<Equipment> Equipments => _childrenWrapper ?? (_childrenWrapper = new PropertyObjectCollectionWrapper<Equipment>(Children));

        /// <summary>
        /// Gets or sets the port name.
        /// </summary>
        /// <value>
        /// The port name.
        /// </value>
        public string PortName { get => GetPropertyValue<string>(); set => SetPropertyValue(value); }

        /// <summary>
        /// Gets or sets the name of the display.
        /// </summary>
        /// <value>
        /// The name of the display.
        /// </value>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the equipment internal name.
        /// </summary>
        /// <value>
        /// The equipment internal name.
        /// </value>
        [DataMember]
        public string EquipmentInternalName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Driver"/> class.
        /// </summary>
        /// <param name="driverType">Type of the driver.</param>
        /// <param name="name">The name.</param>
        /// <exception cref="ArgumentNullException"/>
        internal Driver(string driverType, string name) : base(ObjectType.Driver, driverType, name: name)
        {
            // The check runs after the base constructor has already used the name.
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
        }
    }
}
