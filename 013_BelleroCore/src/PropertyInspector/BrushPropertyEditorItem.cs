/*
 * Describes a brush as a lazily cached dictionary built from its child editor items, and supplies
 * a short label for the brush type. The first read of BrushValue runs BuildBrushValue. That method
 * reads the Type child and, unless the selection differs, adds the keys for that brush type. Color
 * children contribute their own BrushValue dictionaries. Gradient stops become lists of
 * Offset/Color dictionaries. RefreshValue clears the cache and raises change notifications, so the
 * next read rebuilds the dictionary. The color and brush-type editor items in this document call
 * their parent's RefreshValue when they refresh themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRASANO.Core.Contracts;

namespace Bellero.Core.PropertyInspector
{
    public class BrushPropertyEditorItem : StructPropertyEditorItem
    {
        /// <summary>
        /// Returned by BrushTypeLabel when the Type child equals BrushType.None and no child
        /// differs across the selection.
        /// </summary>
        public const string BrushTypeNoneLabelValue = "None";
        public const string MultiColorLabel = " "; // a space in string. placed this in const cause we will use for comparison also.
        /// <summary>
        /// Cache behind BrushValue. Null means the dictionary is not yet built or was cleared by
        /// RefreshValue.
        /// </summary>
        private object? _brushValue;

        public BrushPropertyEditorItem(PropertyEditorItemContext editorContext)
            : base(editorContext)
        {
        }

        /// <summary>
        /// True only when PresentationType is exactly "BorderBrushDisplay".
        /// </summary>
        public bool IsBrushForBorderBrush
        {
            get { return this.PresentationType == "BorderBrushDisplay"; }
        }

        /// <summary>
        /// Not cached: it is recomputed on every read, and RefreshValue raises its change
        /// notification.
        /// </summary>
        public string BrushTypeLabel
        {
            get
            {
                return GetBrushTypeNoneLabel();
            }
        }

        public object BrushValue
        {
            // Builds the dictionary once and reuses it until RefreshValue sets the field back to
            // null.
            get => _brushValue ?? (_brushValue = BuildBrushValue());
        }

        /// <summary>
        /// Checks in a fixed order. MultiColorLabel wins when any child differs, even if Type is
        /// None. Otherwise the None label is returned for BrushType.None, and an empty string for
        /// every other type.
        /// </summary>
        private string GetBrushTypeNoneLabel()
        {
            // If any child has a different value across the selection, the brush value differs as well.
            var hasDifferentValue = Children.Any(c => c.Context.HasDifferentValue);
            if (hasDifferentValue)
            {
                return MultiColorLabel;
            }

            var isBrushTypeNone = this.GetChildValueOrDefault("Type", -1) == (int)BrushType.None;
            
            if (!isBrushTypeNone)
            {
                return string.Empty;
            }

            return BrushTypeNoneLabelValue;
        }

        /// <summary>
        /// The cache is cleared before the notifications are raised, so bindings that re-read
        /// BrushValue get a freshly built dictionary rather than the stale one.
        /// </summary>
        public override void RefreshValue()
        {
            _brushValue = null;
            OnPropertyChanged(nameof(this.BrushValue));
            OnPropertyChanged(nameof(this.BrushTypeLabel));
            base.RefreshValue();
        }

        /// <summary>
        /// Every result has a Type key holding the enum as an int. Other keys depend on the type:
        /// for example, a Blink brush yields Type, Speed, Color1 and Color2. Brush types without a
        /// case in the switch get only Type.
        /// </summary>
        private object BuildBrushValue()
        {
            // Create a simple dictionary with known brush types.
            var brushValue = new Dictionary<string, object>();
            // Solid is the fallback when the Type child yields no value.
            var brushType = this.GetChildNonBindingValueOrDefault<BrushType>("Type", BrushType.Solid);
            brushValue["Type"] = (int)brushType;
            // When the selection holds differing values, only the Type key is returned and no
            // per-type keys are added.
            if (HasDifferentValue)
            {
                return brushValue;
            }

            switch (brushType)
            {
                case BrushType.Solid:
                    this.SetSolidBrushProperties(brushValue);
                    break;
                case BrushType.Pattern:
                // Image brushes share the pattern layout: Pattern, ForeColor and BackColor.
                case BrushType.Image:
                    this.SetPatternBrushProperties(brushValue);
                    break;
                case BrushType.RadialGradient:
                    this.SetRadialGradientBrushProperties(brushValue);
                    break;
                case BrushType.LinearGradient:
                    this.SetLinearGradientBrushProperties(brushValue);
                    break;
                case BrushType.Blink:
                    this.SetBlinkBrushProperties(brushValue);
                    break;
            }

            return brushValue;
        }

        /// <summary>
        /// The Color key is added only when a Color child exists and is a ColorPropertyEditorItem.
        /// Its value is that child's nested BrushValue dictionary.
        /// </summary>
        private void SetSolidBrushProperties(IDictionary<string, object> brushValue)
        {
            if (this.Children.GetItem("Color") is ColorPropertyEditorItem color)
            {
                brushValue["Color"] = color.BrushValue;
            }
        }

        private void SetPatternBrushProperties(IDictionary<string, object> brushValue)
        {
            // Pattern falls back to -1 when the child yields no value. Each color key is then
            // added only if its child exists as a ColorPropertyEditorItem.
            brushValue["Pattern"] = this.GetChildNonBindingValueOrDefault("Pattern", -1);
            if (this.Children.GetItem("ForeColor") is ColorPropertyEditorItem foreground)
            {
                brushValue["ForeColor"] = foreground.BrushValue;
            }

            if (this.Children.GetItem("BackColor") is ColorPropertyEditorItem background)
            {
                brushValue["BackColor"] = background.BrushValue;
            }
        }

        private void SetBlinkBrushProperties(IDictionary<string, object> brushValue)
        {
            // Speed falls back to 0. Color1 and Color2 are each optional, depending on whether the
            // matching child exists.
            brushValue["Speed"] = this.GetChildNonBindingValueOrDefault("Speed", 0);
            if (this.Children.GetItem("Color1") is ColorPropertyEditorItem color1)
            {
                brushValue["Color1"] = color1.BrushValue;
            }

            if (this.Children.GetItem("Color2") is ColorPropertyEditorItem color2)
            {
                brushValue["Color2"] = color2.BrushValue;
            }
        }

        private void SetLinearGradientBrushProperties(IDictionary<string, object> brushValue)
        {
            // Angle falls back to -1, and the stops are then added by SetGradientStops.
            brushValue["Angle"] = this.GetChildNonBindingValueOrDefault("Angle", -1);
            this.SetGradientStops(brushValue);
        }

        private void SetRadialGradientBrushProperties(IDictionary<string, object> brushValue)
        {
            // Both centers fall back to -1. After the stops are added, the CenterPosition child is
            // refreshed as well.
            brushValue["HorizontalCenter"] = this.GetChildNonBindingValueOrDefault("HorizontalCenter", -1);
            brushValue["VerticalCenter"] = this.GetChildNonBindingValueOrDefault("VerticalCenter", -1);
            this.SetGradientStops(brushValue);
            this.RefreshCenterPositionValue();
        }

        /// <summary>
        /// Does nothing when there is no CenterPosition child of type
        /// RadialGradientCenterPositionPropertyEditorItem.
        /// </summary>
        private void RefreshCenterPositionValue()
        {
            if (!(this.Children.GetItem("CenterPosition") is RadialGradientCenterPositionPropertyEditorItem centerPosition))
            {
                return;
            }

            centerPosition.RefreshValue();
        }

        /// <summary>
        /// Without a ColorStops child of type GradientBrushColorStopsPropertyItem, no ColorStops
        /// key is written. ToList captures the stops as they are at build time, so later stop edits
        /// appear only after the next rebuild.
        /// </summary>
        private void SetGradientStops(IDictionary<string, object> brushValue)
        {
            if (!(this.Children.GetItem("ColorStops") is GradientBrushColorStopsPropertyItem gradientStops))
            {
                return;
            }

            var convertedGradientStops = gradientStops.GradientStops.Select(colorStop => new Dictionary<string, object>
            {
                {"Offset", colorStop.Offset},
                {"Color",GetBrushColorValue(colorStop)}
            }).ToList();
            brushValue["ColorStops"] = convertedGradientStops;
        }

        /// <summary>
        /// Produces the same three keys as ColorPropertyEditorItem.CreateBrushValue. Transparency
        /// comes from the stop itself, and ColorIndexEnabled and Value are null when the stop has
        /// no ColorElement.
        /// </summary>
        internal static object GetBrushColorValue(GradientBrushColorStopsPropertyItem.GradientStopItem gradientStopItem)
        {
            return new Dictionary<string, object>
            {
                { "ColorIndexEnabled", gradientStopItem.ColorElement?.UseColorId },
                { "Value", gradientStopItem.ColorElement?.Value },
                { "Transparency", gradientStopItem.Transparency }
            };
        }
    }
}
