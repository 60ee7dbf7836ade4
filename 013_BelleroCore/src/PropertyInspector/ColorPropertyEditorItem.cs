/*
 * Exposes one color both as a cached ColorElement and as a cached dictionary (ColorIndexEnabled,
 * Value, Transparency), which BrushPropertyEditorItem nests into brush values. RefreshValue and
 * CopyPropertiesFromOverride drop the caches, raise notifications and then refresh the parent.
 * That order lets a parent brush rebuild from the fresh color values.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Bellero.Core.Controls;

namespace Bellero.Core.PropertyInspector
{
    public class ColorPropertyEditorItem : StructPropertyEditorItem
    {
        public ColorPropertyEditorItem(PropertyEditorItemContext editorContext)
            : base(editorContext)
        {
        }

        /// <summary>
        /// Read fresh on every access from the Transparency child, falling back to 0.
        /// </summary>
        public object Transparency
        {
            get => GetTransparencyValue();
        }

        private ColorElement? _colorElement;
        public ColorElement ColorElement
        {
            get => _colorElement ?? (_colorElement = this.CreateColorElement());
            private set => SetProperty(ref _colorElement, value);
        }

        /// <summary>
        /// A differing multi-selection gives an intermediate transparent element, checked before
        /// anything else. A ColorPropertyEditorItemContext is resolved through ColorUtility. Any
        /// other context gives plain transparent.
        /// </summary>
        private ColorElement CreateColorElement()
        {
            if (this.Context.HasDifferentValue)
            {
                return new ColorElement(Colors.Transparent) { IsIntermediate = true };
            }

            if (this.Context is ColorPropertyEditorItemContext colorPropertyContext)
            {
                return ColorUtility.GetColorElement(colorPropertyContext.IsColorIndexEnabled, colorPropertyContext.ColorValue);
            }

            return new ColorElement(Colors.Transparent);
        }

        private object? _brushValue;
        public object BrushValue
        {
            get => _brushValue ?? (_brushValue = this.CreateBrushValue());
        }

        /// <summary>
        /// Reading ColorElement here creates it first when its cache is empty, so the dictionary
        /// always reflects the current element.
        /// </summary>
        private object CreateBrushValue()
        {
            return new Dictionary<string, object?>
            {
                {"ColorIndexEnabled", this.ColorElement.UseColorId},
                {"Value", this.ColorElement.Value},
                {"Transparency", this.Transparency},
            };
        }

        /// <summary>
        /// The parent is refreshed last, after both caches are cleared, so its rebuild reads this
        /// item's new BrushValue instead of the old one.
        /// </summary>
        public override void RefreshValue()
        {
            base.RefreshValue();
            _colorElement = null;
            _brushValue = null;
            OnPropertyChanged(nameof(this.Transparency));
            OnPropertyChanged(nameof(this.ColorElement));
            OnPropertyChanged(nameof(this.BrushValue));

            // Refresh parent brush value.
            this.Parent?.RefreshValue();
        }

        protected override void CopyPropertiesFromOverride(PropertyEditorItem sourcePropertyItem, PropertyEditorItemContext oldContext)
        {
            base.CopyPropertiesFromOverride(sourcePropertyItem, oldContext);
            // Assigned through the private setter rather than cleared, so SetProperty handles the
            // ColorElement notification. The brush cache is cleared next, so its rebuild uses the
            // new element.
            this.ColorElement = this.CreateColorElement();
            _brushValue = null;

            // Refresh parent brush value.
            this.Parent?.RefreshValue();
            OnPropertyChanged(nameof(this.Transparency));
            OnPropertyChanged(nameof(this.BrushValue));
        }

        private int GetTransparencyValue()
        {
            return this.GetChildNonBindingValueOrDefault("Transparency", 0);
        }
    }
}
