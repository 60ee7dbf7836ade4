/*
 * Exposes driver and equipment registration and address handling in terms of Driver, Equipment and
 * VariableTypes objects rather than raw ids. Registration, unregistration and property updates
 * come in driver and equipment pairs. Address calls create, split, rebuild, validate, offset and
 * expand addresses for one equipment under one driver.
 */
using Domain.Core.Common;

namespace Domain.Core.SystemArchitecture
{
	public interface IDriverManagerInterface
    {
        string CalculateAddress(Equipment equipment, string startAddress, uint bitOffset, VariableTypes type, Driver driver);

        /// <summary>
        /// bitOffset is passed by ref, so the call can write an offset back alongside its bool
        /// result.
        /// </summary>
        bool CalculateAddressOffset(Equipment equipment, string startAddress, string nextAddress, ref int bitOffset, VariableTypes type, Driver driver);

        string CreateAddress(Equipment equipment, string[] properties, VariableTypes type, Driver driver);

        string GetAddressConfigLang(string driverModuleName, ushort driverId, ushort equipId, nint ptr, string currentLanguage);

        string GetAddressConfig(string driverModuleName, ushort driverId, ushort equipId, nint ptr, string currentLanguage);

        /// <summary>
        /// The parameter types and address byte counts are passed as two separate arrays, and the
        /// member addresses come back as a single string array.
        /// </summary>
        string[] GetAllMemberAddress(Equipment equipment, string baseAddress, VariableTypes baseType, VariableTypes[] paramTypes, uint[] addressBytes, Driver driver);

        string RebuildAddressString(Equipment equipment, string address, VariableTypes type, Driver driver);

        void RegisterDriver(Driver driver);

        void RegisterEquipment(Driver driver, Equipment equipment);

        string[] SplitAddress(Driver driver, Equipment equipment, string address, VariableTypes type);

        void UnregisterDriver(Driver driver);

        void UnregisterEquipment(Equipment equipment, Driver driver);

        void UpdateDriverProperties(Driver driver);

        int UpdateEquipmentProperties(Driver driver, Equipment equipment);

        ResultCode ValidateAddress(Driver driver, Equipment equipment, VariableTypes type, string address);

        /// <summary>
        /// ValidateAddress only returns a ResultCode, whereas this call returns an address string,
        /// working from addressToStart.
        /// </summary>
        string GetValidAddress(Driver driver, Equipment equipment, VariableTypes type, string addressToStart);
    }
}
