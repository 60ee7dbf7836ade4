using System;
using Domain.Core.SystemArchitecture;
using Domain.Core.VariableManagement;

namespace Bellero.Core.Device
{
    /// <summary>
    /// Provides data for the NetworkAddressChanged event.
    /// </summary>
    /// <seealso cref="EventArgs" />
    public class AddressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddressChangedEventArgs"/> class.
        /// </summary>
        /// <param name="driver">The driver.</param>
        /// <param name="equipment">The equipment.</param>
        /// <param name="deviceAddress">The device address.</param>
        /// <param name="variableDataType">Type of the variable data.</param>
        public AddressChangedEventArgs(Driver driver, Equipment equipment, string deviceAddress, string variableDataType, Variable variable)
        {
            Driver = driver;
            Equipment = equipment;
            DeviceAddress = deviceAddress;
            VariableDataType = variableDataType;
            Variable = variable;
        }

        /// <summary>
        /// Only Variable can be changed after construction; the other values are fixed.
        /// </summary>
        public Variable Variable { get; set; }
        public Driver Driver { get; }
        public Equipment Equipment { get; }
        public string DeviceAddress { get; }
        public string VariableDataType { get; }
    }
}
