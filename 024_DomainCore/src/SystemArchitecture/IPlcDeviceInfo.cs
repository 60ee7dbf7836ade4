/*
 * Read-only description of one PLC: series, model, CPU, manufacturer, version, driver and
 * equipment names, link interfaces and ports. NoEquipments is typed as a string.
 */
namespace Domain.Core.SystemArchitecture
{
	public interface IPlcDeviceInfo
    {
        string CpuName { get; }
        string DriverInternalName { get; }
        string EquipmentInternalName { get; }
        string LinkInterfaces { get; }
        string Manufacturer { get; }
        string ModelName { get; }
        string NoEquipments { get; }
        string SeriesName { get; }
        PortType SupportedPorts { get; }
        string Version { get; }
    }
}
