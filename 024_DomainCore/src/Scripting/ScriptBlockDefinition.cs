using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;

namespace Domain.Core.Scripting
{
#pragma warning disable CA1002, CA1819, CA2227
    /// <summary>
    /// Provides meta information of script block definition.
    /// </summary>
    public class ScriptBlockDefinition : FreezableBase
    {
        /// <summary>
        /// Every setting goes through SetProperty, which ties changes to this object's freezable
        /// state.
        /// </summary>
        private string _name;
        private string _label;
        private string _localizationKey;
        private string _descriptionLocalizationKey;
        private string _color;
        private string _presentationType;
        private ScriptAvailabilityInfo _availabilityInfo;
        private ScriptBlockType _type;
        private PropertyDefinitionCollection _properties;
        /// <summary>
        /// Created empty so ConnectionPoints is never null, unless the test setter assigns null.
        /// </summary>
        private ConnectionPointCollection _connectionPoints = new ConnectionPointCollection();

        /// <summary>
        /// Gets the list of connection point definition.
        /// </summary>
        public ConnectionPointCollection ConnectionPoints
        {
            get { return _connectionPoints; }
#pragma warning disable CA2227
#pragma warning disable PC003 // Setter to be used only from unit tests
            // Replacing the collection here bypasses SetProperty.
            [Obsolete("Setter to be used only from unit tests")]
            set { _connectionPoints = value; }
#pragma warning restore PC003 // Setter to be used only from unit tests
#pragma warning restore CA2227
        }

        /// <summary>
        /// Gets the list of script metadata for properties.
        /// </summary>
        public ScriptPropertyMetadataCollection PropertyMetadata { get; } =
                                                            new ScriptPropertyMetadataCollection();

        /// <summary>
        /// Gets the list of connection point metadata.
        /// </summary>
        public ConnectionPointMetadataCollection ConnectionMetadata { get; } =
                                                            new ConnectionPointMetadataCollection();

        /// <summary>
        /// Gets the list of supported snippet.
        /// </summary>
        public SupportedSnippetCollection SupportedSnippets { get; } =
                                                            new SupportedSnippetCollection();

        /// <summary>
        /// Gets or sets the Properties.
        /// </summary>
        public PropertyDefinitionCollection Properties
        {
            // May be null; FreezeOverride checks it before freezing.
            get => _properties;
            // Only code in this assembly can assign it.
            internal set => SetProperty(ref _properties, value);
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        /// <summary>
        /// Gets or sets the Presentation Type.
        /// </summary>
        public string PresentationType
        {
            get => _presentationType;
            set => SetProperty(ref _presentationType, value);
        }

        /// <summary>
        /// Gets or sets the localization key.
        /// </summary>
        public string LocalizationKey
        {
            get => _localizationKey;
            set => SetProperty(ref _localizationKey, value);
        }

        /// <summary>
        /// Gets or sets the description localization key.
        /// </summary>
        public string DescriptionLocalizationKey
        {
            get => _descriptionLocalizationKey;
            set => SetProperty(ref _descriptionLocalizationKey, value);
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public ScriptBlockType Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        /// <summary>
        /// Gets or sets the availability.
        /// </summary>
        public ScriptAvailabilityInfo AvailabilityInfo
        {
            get => _availabilityInfo;
            set => SetProperty(ref _availabilityInfo, value);
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        public string Color
        {
            get => _color;
            set => SetProperty(ref _color, value);
        }

        /// <summary>
        /// Called when the object becomes read-only.
        /// </summary>
        protected override void FreezeOverride()
        {
            // Freezing the definition also freezes each child collection so no nested part stays
            // editable.
            ConnectionPoints.Freeze();
            PropertyMetadata.Freeze();
            ConnectionMetadata.Freeze();
            // Properties and AvailabilityInfo may be null, so they are null-checked; the other
            // collections are created when the object is built.
            Properties?.Freeze();
            AvailabilityInfo?.Freeze();
            SupportedSnippets.Freeze();
        }
    }
#pragma warning restore CA1002, CA1819, CA2227
}
