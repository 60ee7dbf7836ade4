using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    /// <summary>Contains information about equipment type.</summary>
    public class EquipmentTypeInformation
    {
        /// <summary>Initializes a new instance of the <see cref="EquipmentTypeInformation" /> class.</summary>
        /// <param name="properties">The properties.</param>
        /// <exception cref="System.ArgumentNullException">properties</exception>
        public EquipmentTypeInformation(PropertyDefinitionCollection properties)
        {
            // Properties is required and never null afterwards; the name fields are optional.
            this.Properties = properties ?? throw new System.ArgumentNullException(nameof(properties));
        }

        /// <summary>Gets the properties.</summary>
        /// <value>The properties.</value>
        public PropertyDefinitionCollection Properties { get; }

        /// <summary>Gets or sets the name of the equipment.</summary>
        /// <value>The name of the equipment.</value>
        public string EquipmentName { get; set; }
    }

    /// <summary>Contains information about driver type.</summary>
    public class DriverTypeInformation
    {
        /// <summary>Initializes a new instance of the <see cref="DriverTypeInformation" /> class.</summary>
        /// <param name="properties">The properties.</param>
        /// <exception cref="System.ArgumentNullException">properties</exception>
        public DriverTypeInformation(PropertyDefinitionCollection properties)
        {
            // Properties is required; InternalName, ModuleName and Equipments may be left null.
            this.Properties = properties ?? throw new System.ArgumentNullException(nameof(properties));
        }

        /// <summary>Gets or sets the internal name.</summary>
        /// <value>The internal name.</value>
        public string InternalName { get; set; }

        /// <summary>Gets or sets the name of the module.</summary>
        /// <value>The name of the module.</value>
        public string ModuleName { get; set; }

        /// <summary>Gets the properties.</summary>
        /// <value>The properties.</value>
        public PropertyDefinitionCollection Properties { get; }

        /// <summary>Gets or sets the equipments.</summary>
        /// <value>The equipments.</value>
        public IEnumerable<EquipmentTypeInformation> Equipments { get; set; }
    }
}
