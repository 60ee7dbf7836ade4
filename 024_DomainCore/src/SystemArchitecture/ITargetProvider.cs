/*
 * Lists target series and their models as display info. Device info is looked up through one of
 * two overloads: by series and model name, or by a single id.
 */
using System.Collections.Generic;

namespace Domain.Core.SystemArchitecture
{
	public interface ITargetProvider
    {
        IEnumerable<IDisplayInfo> GetSeries();

        IEnumerable<IDisplayInfo> GetTargetModels(string seriesName);

        TargetDeviceInfo GetTargetDeviceInfo(string series, string modelName);

        IDisplayInfo GetSeriesDisplayInfo(string seriesName);

        IDisplayInfo GetModelDisplayInfo(string seriesName, string modelName);

        TargetDeviceInfo GetTargetDeviceInfo(string id);
    }
}
