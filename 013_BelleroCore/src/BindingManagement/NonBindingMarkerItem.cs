using System.Windows.Media;
using Domain.Core.BindingSystem;

namespace Bellero.Core.BindingManagement
{
    /// <summary>
    /// Represents the non-binding marker. E.g, 'Direct Text'
    /// </summary>
    public class NonBindingMarkerItem : MarkerItem
    {
        /// <summary>
        /// Name is the enum member's text, so GetLocalizationKey only resolves keys for DirectText,
        /// SecurityLevel and Converter; other members give an empty key.
        /// </summary>
        public NonBindingMarkerItem(NonBindingType sourceType)
        {
            this.Name = sourceType.ToString();
            this.SourceType = sourceType;
        }

        /// <summary>
        ///     Gets the type of the non-binding source.
        /// </summary>
        /// <value>
        ///     The type of the non-binding source.
        /// </value>
        public NonBindingType SourceType { get; }

        /// <summary>
        /// Gets the marker identifier brush which will be shown on the binding dialog
        /// </summary>
        public override Brush MarkerIdentifierBrush => GetBindingMarkerBrush(SourceType);

        /// <summary>
        /// Matches on the enum member names as text, so renaming a NonBindingType member silently
        /// yields an empty key.
        /// </summary>
        protected override string GetLocalizationKey(string markerName)
        {
            switch (markerName)
            {
                case "DirectText":
                    return "MARKER_DIRECTTEXT";
                case "SecurityLevel":
                    return "MARKER_SECURITYLEVEL";
                case "Converter":
                    return "MARKER_CONVERTER";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A new brush is created and frozen on every read of MarkerIdentifierBrush; unknown source
        /// types get a transparent marker.
        /// </summary>
        private static Brush GetBindingMarkerBrush(NonBindingType sourceType)
        {
            switch (sourceType)
            {
                case NonBindingType.Converter:
                    return CreateBrush("#FF000000");
                case NonBindingType.SecurityLevel:
                    return CreateBrush("#FFD3D3D3");
                case NonBindingType.DirectText:
                    return CreateBrush("#FFE37F00");
                default:
                    return Brushes.Transparent;
            }
        }
    }
}
