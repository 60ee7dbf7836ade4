/*
 * Declares the internal contract for driver and equipment configuration and address handling,
 * keyed by driver name and driver id, with an equipment id added for calls that work on one piece
 * of equipment. Drivers and equipment are added, given their properties and removed through it.
 * Address strings are created, split, rebuilt, validated and offset against a numeric type and
 * size. Every call ends with an nint parameter named unused, and Valid lets a caller check the
 * accessor before using it.
 */
using System.Collections.Generic;

using Domain.Core.Common;

namespace Domain.Core.SystemArchitecture
{
	internal interface ICppAccessor
    {
        bool Valid { get; }
        bool AddDriver(string drvName, ushort driverId, IDictionary<string, string> properties, nint unused);
        void AddEquipment(string drvName, ushort driverId, ushort equipId, IDictionary<string, string> properties, nint unused);
        string CreateAddress(string drvName, ushort driverId, ushort equipId, string[] properties, uint type, ushort size, nint unused);
        void Dispose();
        string GetAddressConfig(string drvName, ushort driverId, ushort equipId, nint unused);
        string GetAddressConfigLang(string drvName, ushort driverId, ushort equipId, string language, nint unused);
        string[] GetAllMemberAddress(string drvName, ushort driverId, ushort equipId, string baseAddress, uint baseType, ushort itemCount, uint[][] parameters, uint version, nint unused);
        string CalculateAddress(string drvName, ushort driverId, ushort equipId, string startAddress, uint type, uint bitOffset, nint unused);
        /// <summary>
        /// bitOffset is passed by ref, so the call can read it and also write an offset back next
        /// to its bool result.
        /// </summary>
        bool CalculateAddressOffset(string drvName, ushort driverId, ushort equipId, string startAddress, uint type, string nextAddress, ref int bitOffset, nint unused);
        string RebuildAddressString(string drvName, ushort driverId, ushort equipId, string address, uint type, ushort size, nint unused);
        void RemoveDriver(string drvName, ushort driverId, nint unused);
        void RemoveEquipment(string drvName, ushort driverId, ushort equipId, nint unused);
        int SetAllProperties(string drvName, ushort driverId, IDictionary<string, string> properties, nint unused);
        int SetEquipmentAllProperties(string drvName, ushort driverId, ushort equipId, IDictionary<string, string> properties, nint unused);
        string[] SplitAddress(string drvName, ushort driverId, ushort equipId, string address, uint type, ushort size, nint unused);
        /// <summary>
        /// Two results come back from one call: a string as the return value and a ResultCode
        /// through the out parameter.
        /// </summary>
        string ValidateAddress(string drvName, ushort driverId, ushort equipId, string address, uint type, ushort size, out ResultCode result, nint unused);
    }
}
