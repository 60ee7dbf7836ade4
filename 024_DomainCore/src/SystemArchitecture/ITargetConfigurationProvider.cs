/*
 * Returns the property names to ignore for a series code and baseboard id.
 */
using System.Collections.Generic;

namespace Domain.Core.SystemArchitecture
{
	public interface ITargetConfigurationProvider
    {
        IReadOnlyCollection<string> GetIgnoreProperties(string seriesCode, string baseboardId);
    }
}
