using System;

namespace Domain.Core.PropertySystem;

/// <summary>
/// 指定装置アドレスプロパティ定義リーダー
/// </summary>
public interface IDeviceAddressPropertyObjectFactory
{
    (PropertyObject PropObj, PropertyDefinitionCollection CachePropDef) CreatePropertyObject(string driverModuleName, long driverId, long equipmentId, Guid equipmentUniqueId, string variableType, string currentLanguage = "en-US");
}
