/*
 * Computes device addresses and bit offsets for variables by delegating to a driver manager.
 * GetNextDeviceAddress builds a comma-separated preview of up to three stepped addresses.
 * GetOffsetForLastVisibleChildren gets a start address from GetDefaultStartAddress and passes it
 * to CalculateAddressOffset to measure an element spacing, with -1 meaning unknown.
 * DeviceAddressOffsetParameters carries the arguments CalculateAddressOffset needs.
 * GetFirstPrimitiveElementTypeAsync resolves a type name to a primitive variable type.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.Annotations;
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using Domain.Core.VariableManagement;

namespace Bellero.Core
{
    public static class DeviceAddressHelper
    {
        private const int NumberTwo = 2;
        private const int NumberThree = 3;
        #region Public Methods

        /// <summary>
        /// Gets the device address from Driver.
        /// </summary>
        public static string GetNextDeviceAddress(
            IDriverManagerInterface driverManagerInterface,
            Equipment equipment,
            string address,
            VariableTypes variableType,
            int bitOffset,
            Driver driver,
            bool isAddressIncrementEnabled = true)
        {
            string deviceAddress;
            string deviceAddressDup1;
            string deviceAddressDup2;
            // With stepping enabled, addresses are computed at one, two and three times bitOffset,
            // e.g. 16 gives offsets 16, 32 and 48; otherwise all three are the input address
            // unchanged.
            if (isAddressIncrementEnabled && driverManagerInterface != null)
            {
                deviceAddress = driverManagerInterface.CalculateAddress(equipment, address, (uint)bitOffset, variableType, driver);
                deviceAddressDup1 = driverManagerInterface.CalculateAddress(equipment, address, (uint)(bitOffset * NumberTwo), variableType, driver);
                deviceAddressDup2 = driverManagerInterface.CalculateAddress(equipment, address, (uint)(bitOffset * NumberThree), variableType, driver);
            }
            else
            {
                deviceAddress = address;
                deviceAddressDup1 = deviceAddress;
                deviceAddressDup2 = deviceAddress;
            }

            // Returns an empty string only when all three addresses are empty.
            if (string.IsNullOrEmpty(deviceAddress) && string.IsNullOrEmpty(deviceAddressDup1) && string.IsNullOrEmpty(deviceAddressDup2))
            {
                return string.Empty;
            }

            // An empty second address yields just the first, even when a third exists.
            if (string.IsNullOrEmpty(deviceAddressDup1))
            {
                return deviceAddress;
            }

            // All three present gives "first, second, third"; with stepping disabled and a
            // non-empty address this is the same address three times.
            if (!string.IsNullOrEmpty(deviceAddressDup2))
            {
                return string.Join(", ", deviceAddress, deviceAddressDup1, deviceAddressDup2);
            }

            return string.Join(", ", deviceAddress, deviceAddressDup1);
        }

        public static string GetDefaultStartAddress(uint size, string address, VariableTypes variableType, Equipment equipment,
                                                    IDriverManagerInterface driverManagerInterface, Driver driver)
        {
            // Two identical member entries are requested and the last returned address is used; a
            // null manager or a null or empty result gives an empty string.
            var zeroBitOffsets = new[] { variableType, variableType };
            var sizes = new[] { size, size };
            return driverManagerInterface?.GetAllMemberAddress(equipment, address, variableType, zeroBitOffsets, sizes, driver)?.LastOrDefault() ?? string.Empty;
        }

        public static bool CalculateAddressOffset(
            DeviceAddressOffsetParameters deviceAddressOffsetParameters,
            ref int bitOffset)
        {
            // Rejected inputs return false and leave bitOffset as the caller passed it.
            if (deviceAddressOffsetParameters?.Equipment == null ||
                string.IsNullOrEmpty(deviceAddressOffsetParameters.SourceDeviceAddress) ||
                string.IsNullOrEmpty(deviceAddressOffsetParameters.NextAddress) ||
                deviceAddressOffsetParameters.Type == VariableTypes.Undefined)
            {
                return false;
            }

            // The driver's offset is multiplied by DuplicateCount, e.g. 8 with a count of 3
            // becomes 24.
            if (deviceAddressOffsetParameters.DriverManagerInterface != null &&
                deviceAddressOffsetParameters.DriverManagerInterface.CalculateAddressOffset(
                    deviceAddressOffsetParameters.Equipment,
                    deviceAddressOffsetParameters.SourceDeviceAddress,
                    deviceAddressOffsetParameters.NextAddress,
                    ref bitOffset,
                    deviceAddressOffsetParameters.Type,
                    deviceAddressOffsetParameters.Driver))
            {
                // While external user can duplicate UDT with scalar
                // children in which will lead to offset between children
                // which is different to one for same data type (offset needs to be applied per instance).
                bitOffset *= (int)deviceAddressOffsetParameters.DuplicateCount;
                return true;
            }

            // A missing driver manager or a failed driver calculation sets bitOffset to -1 as well
            // as returning false.
            bitOffset = -1;
            return false;
        }

        public static int GetOffsetForLastVisibleChildren(string variableAddress, VariableTypes variableType, Equipment equipment,
                                                          IDriverManagerInterface driverManagerInterface, Driver driver)
        {
            var spacing = -1;
            if (string.IsNullOrEmpty(variableAddress))
            {
                return spacing;
            }

            // The start address is computed for size 0 and then measured against the variable's
            // own address.
            var zeroElementAddress = GetDefaultStartAddress(0U, variableAddress, variableType, equipment, driverManagerInterface, driver);
            if (string.IsNullOrEmpty(zeroElementAddress))
            {
                return spacing;
            }

            // A duplicate count of 1 leaves the driver's offset unscaled.
            if (!CalculateAddressOffset(DeviceAddressOffsetParameters.CreateInstance(
                                            equipment, variableAddress, zeroElementAddress, 1, variableType,
                                            driverManagerInterface, driver),
                                        ref spacing))
            {
                // Any failure reports -1, the value this method uses for an unknown spacing.
                spacing = -1;
            }

            return spacing;
        }

        public static Task<VariableTypes> GetFirstPrimitiveElementTypeAsync([NotNull]IVariableService variableService, [NotNull]string dataType)
        {
            if (variableService == null)
            {
                throw new System.ArgumentNullException(nameof(variableService));
            }
            if (dataType == null)
            {
                throw new System.ArgumentNullException(nameof(dataType));
            }
            // Arguments are checked outside the async method, so their exceptions are thrown at
            // the call rather than stored in the returned task.
            return GetFirstPrimitiveElementTypeCoreAsync(variableService, dataType);
        }

        private static async Task<VariableTypes> GetFirstPrimitiveElementTypeCoreAsync(IVariableService variableService, string dataType)
        {
            // A name that parses to a VariableTypes member other than Undefined is returned
            // directly, and a numeric string also parses here; any other name is looked up in the
            // full type list for its first primitive element type.
            if (!System.Enum.TryParse<VariableTypes>(dataType, out var dataTypeVal) || dataTypeVal == VariableTypes.Undefined)
            {
                var allVariableTypes = await variableService.GetAllVariableTypeInfoAsync(default(CancellationToken)).ConfigureAwait(false);
                return allVariableTypes.GetFirstPrimitiveElementType(dataType);
            }
            return dataTypeVal;
        }
        #endregion
    }

    /// <summary>
    /// Immutable bundle of the inputs to CalculateAddressOffset, created only through
    /// CreateInstance.
    /// </summary>
    public class DeviceAddressOffsetParameters
    {
        private DeviceAddressOffsetParameters(Equipment equipment, string sourceDeviceAddress, string nextAddress, uint duplicateCount, VariableTypes type,
                                              IDriverManagerInterface driverManagerInterface, Driver driver)
        {
            Equipment = equipment;
            SourceDeviceAddress = sourceDeviceAddress;
            NextAddress = nextAddress;
            DuplicateCount = duplicateCount;
            Type = type;
            DriverManagerInterface = driverManagerInterface;
            Driver = driver;
        }

        public Equipment Equipment { get; }

        public string SourceDeviceAddress { get; }

        public string NextAddress { get; }

        /// <summary>
        /// Multiplier applied to the driver-computed offset.
        /// </summary>
        public uint DuplicateCount { get; }

        public VariableTypes Type { get; }

        public IDriverManagerInterface DriverManagerInterface { get; }

        public Driver Driver { get; }

        public static DeviceAddressOffsetParameters CreateInstance(Equipment equipment, string sourceDeviceAddress, string nextAddress, uint duplicateCount,
                                                                   VariableTypes type, IDriverManagerInterface driverManagerInterface, Driver driver)
        {
            return new DeviceAddressOffsetParameters(equipment, sourceDeviceAddress, nextAddress, duplicateCount, type, driverManagerInterface, driver);
        }
    }
}
