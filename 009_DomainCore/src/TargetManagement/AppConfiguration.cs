/*
 * Exposes ConfigurationManager's application settings through IAppConfiguration, fetching them on
 * each property access.
 */
using System.Collections.Specialized;
using System.Configuration;

using Bellero.Shared;

namespace Domain.Core.TargetManagement;

public class AppConfiguration : IAppConfiguration
{
    public NameValueCollection AppSettings
    {
        get
        {
            return ConfigurationManager.AppSettings;
        }
    }
}
