/*
 * Resolves localized strings by key, taking either params arguments or an explicit array plus an
 * assembly name, and localizes object type names.
 */
using System.Globalization;

namespace Domain.Core.Common
{
    public interface ILocalizationProvider
    {
        CultureInfo CurrentCulture { get; }

        string GetLocalizedString(string key, params object[] parameters);
        string GetLocalizedObjectType(string objectType);
        string GetLocalizedString(string key, object[] parameters, string assemblyName);
    }
}
