using System;
using System.Collections.Generic;

namespace Domain.Core.PropertySystem;

/// <summary>
/// 指定装置アドレスプロパティ定義リーダー
/// </summary>
public interface IDeviceAddressPropertyDefinitionReader : IPropertyDefinitionStore
{
    /// <summary>
    /// Gets the device address definition
    /// </summary>
    /// <param name="driverModuleName">driver moduleName</param>
    /// <param name="driverId">DriverId</param>
    /// <param name="equipmentUniqueId">equipmentUniqueId</param>
    /// <param name="variableType">variableType</param>
    /// <param name="currentLanguage">currentLanguage</param>
    PropertyDefinitionCollection GetDeviceAddressPropertyDefinition(
        string driverModuleName,
        long driverId,
        long equipmentId,
        Guid equipmentUniqueId,
        string variableType,
        string currentLanguage = "en-US");

    /// <summary>
    /// Update device address List
    /// </summary>
    /// <param name="equipmentUniqueId">Equipment Unique ID</param>
    void UpdateDeviceAddressList(Guid equipmentUniqueId);
}
