using System;
using System.Collections.Generic;

namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// Contains target device information.
    /// </summary>
    public class ModelInfo
    {
        /// <summary>
        /// Map of localized tags.
        /// Value key in the multi lingual resource
        /// </summary>
        public ModelInfo(IDictionary<string, List<string>> propertyKeys)
        {
            // Null is replaced with an empty map, so PropertyLocalizationKeys is never null.
            PropertyLocalizationKeys = propertyKeys ?? new Dictionary<string, List<string>>();
        }

        public IDictionary<string, List<string>> PropertyLocalizationKeys { get; }

        /// <summary>
        /// Gets or sets the name of the display.
        /// </summary>
        /// <value>
        /// The name of the display.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the cpu details.
        /// </summary>
        /// <value>
        /// The cpu details.
        /// </value>
        public string CpuDetails { get; set; }

        /// <summary>
        /// Gets or sets the link interfaces.
        /// </summary>
        /// <value>
        /// The link interfaces.
        /// </value>
        public string LinkInterfaces { get; set; }

        /// <summary>
        /// Gets or sets the no equipment.
        /// </summary>
        /// <value>
        /// The no equipment.
        /// </value>
        public string NoEquipment { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version { get; set; }

        public string DisplayId { get; set; }
        public string ModelInternalName { get; set; }
        public string SeriesInternalName { get; set; }
        /// <summary>
        /// Holds a flags value, so one model can support several port types.
        /// </summary>
        public PortType SupportedPorts { get; set; }
    }

    /// <summary>
    /// Pairs a language with a display id.
    /// </summary>
    internal class DisplayKey
    {
        public DisplayKey(string language, string displayId)
        {
            Language = language;
            DisplayId = displayId;
        }

        public string Language { get; }

        public string DisplayId { get; }
    }

    /// <summary>
    /// Contains Information about Device series
    /// </summary>
    public class SeriesInfo
    {
        /// <summary>
        /// Gets the list of device models available in this series
        /// </summary>
        public IList<ModelInfo> ModelInfoList { get; set; } = new List<ModelInfo>();


        /// <summary>
        /// Gets or sets the name of series
        /// </summary>
        public string DisplayName { get; set; }

        public string SeriesName { get; set; }

        public string DisplayId { get; set; }

        public string ManufacturerName { get; set; }

        public string SeriesInternalName { get; set; }
    }
}
