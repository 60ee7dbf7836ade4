/*
 * Reset and constant action markers for the binding dialog: each instance picks one of the shared
 * static brushes from its marker type and turns its name into a localization key.
 */
using System.Windows.Media;

namespace Bellero.Core.BindingManagement
{
    /// <summary>
    ///     Provides the implementation of non-binding action marker (skip, constant).
    ///     This non-binding marker section of non-binding dialog box.
    /// </summary>
    public class NonbindingActionMarker : MarkerItem
    {
        public const string ConstantLocalizationKey = "MARKER_CONSTANT";

        public const string ResetLocalizationKey = "MARKER_RESET";

        /// <summary>
        /// Name and type are stored separately and nothing checks that they agree, so the brush and
        /// the localization key can describe different markers.
        /// </summary>
        public NonbindingActionMarker(string name, NonbindingActionMarkerType nonbindingActionMarkerType)
        {
            this.Name = name;
            this.NonbindingActionMarkerType = nonbindingActionMarkerType;
        }

        public NonbindingActionMarkerType NonbindingActionMarkerType { get; }

        /// <summary>
        /// Gets the marker identifier brush which will be shown on the binding dialog
        /// </summary>
        public override Brush MarkerIdentifierBrush
        {
            get
            {
                // Any type other than Constant gets the reset brush.
                if (this.NonbindingActionMarkerType == NonbindingActionMarkerType.Constant)
                {
                    return ConstantMarkerBrush;
                }
                else
                {
                    return ResetMarkerBrush;
                }
            }
        }

        /// <summary>
        /// Static fields, so every marker instance returns the same brush object.
        /// </summary>
        public static readonly Brush ResetMarkerBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF9F9F9");
        public static readonly Brush IntermediateBindingBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFAABBCC");
        public static readonly Brush ConstantMarkerBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF1A1A1A");

        protected override string GetLocalizationKey(string markerName)
        {
            // The key comes from Name, not from the marker type, so any name other than exactly
            // "Reset" or "Constant" yields an empty key.
            switch (markerName)
            {
                case "Reset": return ResetLocalizationKey;
                case "Constant": return ConstantLocalizationKey;
                default: return string.Empty;
            }
        }
    }
}
