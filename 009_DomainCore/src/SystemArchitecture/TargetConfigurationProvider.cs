using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bellero.Shared.Extensions;
using Bellero.Shared.Serialization;
using Domain.Core.Common;

namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// Reads, from the target and driver configuration (Configs/TargetAndDriver/Config.dat), the
    /// target properties a model does not support, so that they are left out of its generated
    /// target code. The configuration lists them under "TargetPropertyDetails", one entry per model:
    /// <c>{ "SeriesCode": "...", "BaseboardId": "...", "IgnoreProperties": [ "Property.Name", ... ] }</c>.
    /// A model without an entry ignores nothing.
    /// </summary>
    internal sealed class TargetConfigurationProvider : ITargetConfigurationProvider
    {
        private const string TargetPropertyDetails = "TargetPropertyDetails";
        private const string SeriesCode = "SeriesCode";
        private const string BaseboardId = "BaseboardId";
        private const string IgnoreProperties = "IgnoreProperties";

        private readonly Lazy<IList<object>> _targetPropertyDetails;

        public TargetConfigurationProvider(IAppEnvService appEnvService)
        {
            if (appEnvService == null)
            {
                throw new ArgumentNullException(nameof(appEnvService));
            }

            var filePath = Path.Combine(appEnvService.BelleRoDataPath, "Configs", "TargetAndDriver", "Config.dat");
            _targetPropertyDetails = new Lazy<IList<object>>(() =>
                (Serializer.DeserializeFromFile(filePath) as IDictionary<string, object>)?.GetValueOrDefault(TargetPropertyDetails) as IList<object>
                ?? new List<object>());
        }

        public IReadOnlyCollection<string> GetIgnoreProperties(string seriesCode, string baseboardId)
        {
            return _targetPropertyDetails.Value
                .OfType<IDictionary<string, object>>()
                .Where(details => string.Equals(details.GetValueOrDefault(SeriesCode) as string, seriesCode, StringComparison.OrdinalIgnoreCase)
                                  && string.Equals(details.GetValueOrDefault(BaseboardId) as string, baseboardId, StringComparison.OrdinalIgnoreCase))
                .SelectMany(details => (details.GetValueOrDefault(IgnoreProperties) as IList<object>)?.OfType<string>() ?? Enumerable.Empty<string>())
                .ToHashSet(StringComparer.Ordinal);
        }
    }
}
