/*
 * Supplies the colour brush and the localization key for each binding type's marker. Both are
 * chosen by switches over BindingType, with a string overload for type names as text.
 * MarkerIdentifierBrush and GetLocalizationKey plug these lookups into the MarkerItem base. A
 * binding type that none of the switches list gets a transparent brush and an empty key, so every
 * new type must be added to all three switches.
 */
namespace Bellero.Core.BindingManagement
{
    using Domain.Core.BindingSystem;

    using System.Windows.Media;

    public class BindingMarkerItem : MarkerItem
    {
        /// <summary>
        /// The brushes are static, created once and shared by every marker instance.
        /// </summary>
        private static readonly Brush AlarmBindingMarkerBrush = CreateBrush("#FF7FFF00");
        private static readonly Brush VariableBindingMarkerBrush = CreateBrush("#FFFFCF00");
        private static readonly Brush GraphicObjectBindingMarkerBrush = CreateBrush("#FF8BD44A");
        private static readonly Brush TargetBindingMarkerBrush = CreateBrush("#FFFF0000");
        private static readonly Brush RecipeBindingMarkerBrush = CreateBrush("#FF0044CC");
        private static readonly Brush LanguageTableIdBindingMarkerBrush = CreateBrush("#FF8B008B");
        private static readonly Brush LanguageTableLocalIdBindingMarkerBrush = CreateBrush("#FFC8BFE7");
        private static readonly Brush LanguageTableTextBindingMarkerBrush = CreateBrush("#FFFF1493");
        private static readonly Brush LocalVariableBindingMarkerBrush = CreateBrush("#FF800080");
        /// <summary>
        /// Equipment uses the same colour value as local variables, so markers of these two types
        /// look alike.
        /// </summary>
        private static readonly Brush EquipmentBindingMarkerBrush = CreateBrush("#FF800080");

        public BindingType BindingType { get; set; }

        /// <summary>
        /// Recomputed on every read from the current BindingType, so changing the type changes the
        /// brush the next time it is read.
        /// </summary>
        public override Brush MarkerIdentifierBrush => GetBindingMarkerBrush(this.BindingType);

        public static Brush GetBindingMarkerBrush(BindingType bindingType)
        {
            // The transparent default covers None and any type not listed below, which makes those
            // markers invisible rather than throwing.
            Brush brush = Brushes.Transparent;
            
            switch (bindingType)
            {
                case BindingType.Alarm:
                    brush = AlarmBindingMarkerBrush;
                    break;
                case BindingType.Variable:
                    brush = VariableBindingMarkerBrush;
                    break;
                case BindingType.GraphicObject:
                    brush = GraphicObjectBindingMarkerBrush;
                    break;
                case BindingType.Target:
                    brush = TargetBindingMarkerBrush;
                    break;
                case BindingType.Recipe:
                    brush = RecipeBindingMarkerBrush;
                    break;
                case BindingType.LanguageTableId:
                    brush = LanguageTableIdBindingMarkerBrush;
                    break;
                case BindingType.LanguageTableText:
                    brush = LanguageTableTextBindingMarkerBrush;
                    break;
                case BindingType.LocalVariable:
                    brush = LocalVariableBindingMarkerBrush;
                    break;
                case BindingType.LanguageTableLocalId:
                    brush = LanguageTableLocalIdBindingMarkerBrush;
                    break;
                case BindingType.Equipment:
                    brush = EquipmentBindingMarkerBrush;
                    break;
            }

            return brush;
        }

        /// <summary>
        /// The base class passes the marker name as text, so the string overload does the mapping.
        /// </summary>
        protected override string GetLocalizationKey(string markerName) => GetBindingTypeLocalizationKey(markerName);

        /// <summary>
        /// Maps the binding type name as text, as Enum.ToString gives it.
        /// </summary>
        public static string GetBindingTypeLocalizationKey(string bindingType)
        {
            // Matching is exact and case-sensitive. For example, "alarm" or null matches no case
            // and returns the empty string.
            var targetKey = string.Empty;
            switch (bindingType)
            {
                case "Alarm":
                    targetKey = "MARKER_ALARM";
                    break;
                case "Variable":
                    targetKey = "MARKER_VARIABLE";
                    break;
                case "GraphicObject":
                    targetKey = "MARKER_GRAPHICOBJECT";
                    break;
                case "Target":
                    targetKey = "MARKER_TARGET";
                    break;
                case "Recipe":
                    targetKey = "MARKER_RECIPE";
                    break;
                case "LanguageTableId":
                    targetKey = "MARKER_LANGUAGEID";
                    break;
                case "LanguageTableText":
                    targetKey = "MARKER_LANGUAGETEXT";
                    break;
                case "LocalVariable":
                    // Local variables are the one entry that maps to a TXT_ key instead of a
                    // MARKER_ key.
                    targetKey = "TXT_LOCAL_VARIABLE";
                    break;
                case "LanguageTableLocalId":
                    targetKey = "MARKER_LOCAL_LANGUAGEID";
                    break;
                case "Equipment":
                    targetKey = "MARKER_EQUIPMENT";
                    break;
            }

            return targetKey;
        }

        /// <summary>
        /// Returns the same keys as the string overload, keyed by the enum value. The two switches
        /// must stay in step, because callers may use either one.
        /// </summary>
        public static string GetBindingTypeLocalizationKey(BindingType bindingType)
        {
            var targetKey = string.Empty;
            switch (bindingType)
            {
                case BindingType.Alarm:
                    targetKey = "MARKER_ALARM";
                    break;
                case BindingType.Variable:
                    targetKey = "MARKER_VARIABLE";
                    break;
                case BindingType.GraphicObject:
                    targetKey = "MARKER_GRAPHICOBJECT";
                    break;
                case BindingType.Target:
                    targetKey = "MARKER_TARGET";
                    break;
                case BindingType.Recipe:
                    targetKey = "MARKER_RECIPE";
                    break;
                case BindingType.LanguageTableId:
                    targetKey = "MARKER_LANGUAGEID";
                    break;
                case BindingType.LanguageTableText:
                    targetKey = "MARKER_LANGUAGETEXT";
                    break;
                case BindingType.LocalVariable:
                    targetKey = "TXT_LOCAL_VARIABLE";
                    break;
                case BindingType.LanguageTableLocalId:
                    targetKey = "MARKER_LOCAL_LANGUAGEID";
                    break;
                case BindingType.Equipment:
                    targetKey = "MARKER_EQUIPMENT";
                    break;
            }

            return targetKey;
        }
    }
}
