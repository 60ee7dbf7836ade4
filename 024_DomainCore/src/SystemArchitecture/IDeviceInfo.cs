/*
 * Queries PLC series and the models in a series, with optional SearchParams filtering, and looks
 * up supported ports, driver model details and TCP series definitions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.SystemArchitecture
{
	public interface IDeviceInfo
    {
        IList<ModelInfo> GetPlcModels(string plcSeriesName, SearchParams search = null);

        Task<IEnumerable<SeriesInfo>> GetPlcSeries(SearchParams search = null);

        PortType GetSupportedPorts(string driverInternalName);

        ModelInfo GetDriverModelInfo(string displayName, string internalName);

        PropertySystem.EnumValueDefinitionCollection GetTcpConfigSeriesDefinition();
    }
}
