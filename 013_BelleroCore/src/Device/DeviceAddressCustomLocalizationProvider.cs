using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Bellero.Core.Localization;
using Domain.Core.SystemArchitecture;

namespace Bellero.Core.Device
{
    /// <summary>
    /// Names the fields of a device address in the current language from the driver's own string
    /// resource (its address configuration names the fields by string id); keys the driver does not
    /// know, and everything else, go to the application's texts.
    /// </summary>
    public class DeviceAddressCustomLocalizationProvider : ILocalizationTextProvider
    {
        private readonly long _driverId;
        private readonly long _equipmentId;
        private readonly string _driverModuleName;
        private readonly string _currentLanguage;
        private readonly IDriverManagerInterface _driverManagerInterface;
        private IDictionary<string, string> _driverStrings;

        public DeviceAddressCustomLocalizationProvider(long driverId, long equipmentId, string driverModuleName, string currentLanguage, IDriverManagerInterface driverManagerInterface)
        {
            _driverId = driverId;
            _equipmentId = equipmentId;
            _driverModuleName = driverModuleName ?? throw new ArgumentNullException(nameof(driverModuleName));
            _currentLanguage = currentLanguage;
            _driverManagerInterface = driverManagerInterface ?? throw new ArgumentNullException(nameof(driverManagerInterface));
        }

        private static ILocalizationTextProvider Application => LocalizationTextProvider.Default;

        public CultureInfo CurrentCulture => Application.CurrentCulture;

        public string GetLocalizedText(string assemblyName, string localizationKey)
        {
            if (localizationKey != null && DriverStrings.TryGetValue(localizationKey, out var text))
            {
                return text;
            }

            return Application.GetLocalizedText(assemblyName, localizationKey);
        }

        public string GetLocalizedString(string key, params object[] parameters) => Application.GetLocalizedString(key, parameters);

        public string GetLocalizedObjectType(string objectType) => Application.GetLocalizedObjectType(objectType);

        public string GetLocalizedString(string key, object[] parameters, string assemblyName) => Application.GetLocalizedString(key, parameters, assemblyName);

        /// <summary>
        /// Read from the driver once: a StringResource document of String elements, each with its
        /// ID; the first of a repeated ID counts. A driver giving nothing readable gives no strings.
        /// </summary>
        private IDictionary<string, string> DriverStrings
        {
            get
            {
                if (_driverStrings != null)
                {
                    return _driverStrings;
                }

                var strings = new Dictionary<string, string>();
                var resource = _driverManagerInterface.GetAddressConfigLang(_driverModuleName, (ushort)_driverId, (ushort)_equipmentId, IntPtr.Zero, _currentLanguage);
                if (!string.IsNullOrEmpty(resource))
                {
                    try
                    {
                        foreach (var element in XDocument.Parse(resource).Root?.Elements("String") ?? Array.Empty<XElement>())
                        {
                            var id = (string)element.Attribute("ID");
                            if (!string.IsNullOrWhiteSpace(id) && !strings.ContainsKey(id))
                            {
                                strings.Add(id, element.Value);
                            }
                        }
                    }
                    catch (System.Xml.XmlException)
                    {
                        strings.Clear();
                    }
                }

                return _driverStrings = strings;
            }
        }
    }
}
