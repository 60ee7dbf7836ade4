/*
 * Edits a color that is stored either as an RGB value or as an index into a color table, with a
 * sibling ColorIndexEnabled property recording which form is used. Incoming values are normalised
 * to a ColorValue. When the parent context is a ColorPropertyEditorItemContext, the value is
 * mirrored into that context and written straight to every property object as a preview. A
 * deferred callback restores the pre-edit values and then commits through the base Value. Selector
 * type, label and element are derived from the parent ColorPropertyEditorItem, and RefreshValue
 * passes changes on to that parent and to the sibling Transparency item.
 */
using Bellero.Core.Controls;
using Bellero.UI.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// Used to represent a color value which can be specified either as RGB or an index into the color table
    /// </summary>
    public class ColorValuePropertyEditorItem : SingleValuePropertyEditorItem
    {
        /// <summary>
        /// Gets the current color control.
        /// </summary>
        public ColorElement ColorElement => (Parent as ColorPropertyEditorItem)?.ColorElement ?? new ColorElement(System.Windows.Media.Colors.Transparent);

        /// <summary>
        /// Indicates whether the ColorValue Editor should be in expanded state
        /// </summary>
        public bool IsColorValueEditorExpanded
        {
            get { return _isColorValueEditorExpanded; }
            set { SetProperty(ref _isColorValueEditorExpanded, value, nameof(IsColorValueEditorExpanded)); }
        }

        public override Object Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                ColorValue colorValueToSet;

                // Three input forms are accepted. A ColorElement keeps its own id flag, a
                // ColorValue is used as it is, and any other value is wrapped with the flag taken
                // from the current selector type. So 5 under ID becomes index 5, and under RGB it
                // becomes color value 5.
                if (value is ColorElement colorElement)
                {
                    colorValueToSet = new ColorValue
                    {
                        IsColorIdUsed = colorElement.UseColorId, 
                        Value = colorElement.Value
                    };
                }
                else
                {
                    colorValueToSet = value as ColorValue ?? new ColorValue
                    {
                        IsColorIdUsed = SelectedColorSelectorType == ColorSelectorType.ID,
                        Value = value
                    };
                }
                
                // Mirroring and preview happen only under a ColorPropertyEditorItemContext parent;
                // otherwise the value is only committed by the deferred callback.
                if (Parent?.Context is ColorPropertyEditorItemContext colorPropertyEditorItemContext)
                {
                    colorPropertyEditorItemContext.IsColorIndexEnabled = colorValueToSet.IsColorIdUsed;
                    var val = colorValueToSet.Value is BindingValue ? ((BindingValue)colorValueToSet.Value).FallbackValue : colorValueToSet.Value;

                    // A bound value is mirrored through its fallback, and anything that doesn't
                    // convert to int is shown as transparent.
                    colorPropertyEditorItemContext.ColorValue = PrimitiveValueConverter.TryConvert<int>(val, out var colorValue)
                        ? colorValue
                        : ColorUtility.ToValue(System.Windows.Media.Colors.Transparent);
                   SetValueInternally(colorValueToSet);
                }
                
                // The callback puts back both the color and the ColorIndexEnabled flag of each
                // recorded object, clears the record, and then commits the whole ColorValue
                // through the base setter.
                _colorValueChangeInvoker.InvokeDelayed(delegate
                {
                    if (_oldColorValues != null)
                    {
                        foreach (var propertyObject in Context.PropertyObjects)
                        {
                            if (_oldColorValues.TryGetValue(propertyObject.UniqueId, out var oldColorValue))
                            {
                                propertyObject.SetValue(Context.FullName, oldColorValue.Value);
                                propertyObject.SetValue(_colorIndexEnabledProperty, oldColorValue.IsColorIdUsed);
                            }
                        }

                        _oldColorValues = null;
                    }
                    base.Value = colorValueToSet;
                });
            }
        }

        /// <summary>
        /// Applies the color value directly to all property objects, remembering their previous values.
        /// </summary>
        /// <param name="colorValue">The color value.</param>
        private void SetValueInternally(ColorValue colorValue)
        {
            // PreviousValue takes the context value before it is overwritten.
            PreviousValue = Context.Value;
            Context.Value = colorValue.Value;
            var oldValues = new Dictionary<Guid, ColorValue>(Context.PropertyObjects.Count);
            foreach (var propertyObject in Context.PropertyObjects)
            {
                // Only the first preview since the last commit records old values; later previews
                // overwrite the objects without replacing the record. Objects lacking the flag are
                // recorded as not using the index.
                if (_oldColorValues == null)
                {
                    oldValues.Add(propertyObject.UniqueId, new ColorValue
                    {
                        IsColorIdUsed = propertyObject.GetValueOrDefault(_colorIndexEnabledProperty, false),
                        Value = propertyObject.GetValue(Context.FullName)
                    });
                }

                propertyObject.SetValue(Context.FullName, colorValue.Value);
                propertyObject.SetValue(_colorIndexEnabledProperty, colorValue.IsColorIdUsed);
            }
            if (_oldColorValues == null)
            {
                _oldColorValues = oldValues;
            }
            RefreshValue();
        }

        /// <summary>
        /// Gets the label for the color control.
        /// </summary>
        public string ColorLabel
        {
            get { return GetColorLabel(); }
        }

        /// <summary>
        /// Gets/sets the selected color selector type.
        /// </summary>
        public ColorSelectorType SelectedColorSelectorType
        {
            // Computed once and cached in a nullable field; RefreshValue clears the cache so the
            // next read recomputes it.
            get { return _colorSelectorType ?? (_colorSelectorType = GetSelectedColorSelectorType()).Value; }
            set { SetProperty(ref _colorSelectorType, value, nameof(SelectedColorSelectorType)); }
        }

        public ColorValuePropertyEditorItem(PropertyEditorItemContext editorContext) : base(editorContext)
        {
            // Requires at least one property object. The first object's property decides the
            // ColorIndexEnabled path used for all objects.
            var property = Context.PropertyObjects[0].GetProperty(Context.FullName);
            if (property?.Parent != null)
            {
                // use primary property to resolve to the exact ColorIndexEnabled property (e.g. string)
                _colorIndexEnabledProperty = property.Parent.FullName.AppendPropertyName("ColorIndexEnabled");
            }
            // Thrown when the property is missing or has no parent.
            if (_colorIndexEnabledProperty == null)
            {
                throw new InvalidOperationException("Unable to find ColorIndexEnabled property");
            }
        }

        private object GetValue()
        {
            // The getter never exposes the stored number itself: a binding passes through, and
            // anything else is replaced by the parent's ColorElement.
            return base.Value is BindingValue ? base.Value : ColorElement;
        }

        private ColorSelectorType GetSelectedColorSelectorType()
        {
            // The parent context's IsColorIndexEnabled takes precedence. When that is not
            // available, the ColorElement's flag decides, and true means ID.
            return ((Parent.As<ColorPropertyEditorItem>()?.Context as ColorPropertyEditorItemContext)?.IsColorIndexEnabled ?? ColorElement.UseColorId)
                ? ColorSelectorType.ID : ColorSelectorType.RGB;
        }

        private string GetColorLabel()
        {
            // When the objects hold differing values, the element is marked intermediate and the
            // label is blanked to a single space.
            if (Context.HasDifferentValue)
            {
                ColorElement.IsIntermediate = true;
                return " ";
            }
            // Reads the selector type fresh instead of through the cached property.
            string label = GetSelectedColorSelectorType().ToString();
            var element = ColorElement;
            // WPF Color.ToString gives #AARRGGBB, so Substring(3) leaves RRGGBB. An opaque color
            // 0x12,0x34,0x56 under RGB gives "RGB : 123456", and an element using index 7 under ID
            // gives "ID : 7".
            string mode = element.UseColorId ? element.Value.ToString() : element.Color.ToString().Substring(3);
            return $"{label} : {mode}";
        }

        public override void RefreshValue()
        {
            // Clearing the cache before the notifications makes SelectedColorSelectorType
            // recompute from the refreshed parent.
            _colorSelectorType = null;
            Parent?.RefreshValue();
            OnPropertyChanged(nameof(ColorElement));
            OnPropertyChanged(nameof(SelectedColorSelectorType));
            OnPropertyChanged(nameof(ColorLabel));
            base.RefreshValue();
            // Only the sibling's Refresh is called, which raises OverlayColor without refreshing
            // the parent again.
            var transparency = Parent?.Cast<ColorPropertyEditorItem>().Children.GetItem("Transparency");
            transparency?.Cast<ColorTransparencyPropertyEditorItem>().Refresh();
        }

        protected override void CopyPropertiesFromOverride(PropertyEditorItem sourcePropertyItem, PropertyEditorItemContext oldContext)
        {
            // The source must be a ColorValuePropertyEditorItem, and its selector type is copied
            // before the base copy runs.
            var colorValuePropertyEditorItem = sourcePropertyItem.Cast<ColorValuePropertyEditorItem>();
            SelectedColorSelectorType = colorValuePropertyEditorItem.SelectedColorSelectorType;
            OnPropertyChanged(nameof(ColorElement));
            OnPropertyChanged(nameof(ColorLabel));
            base.CopyPropertiesFromOverride(sourcePropertyItem, oldContext);
            Parent?.RefreshValue();
        }

        protected override System.Threading.Tasks.Task ResetToConstantOverrideAsync()
            => ResetAsync(obj =>
            {
                // Returns AbortResult when the property's parent is not an IStructProperty, and
                // SkipResult when the object holds no binding. Otherwise the binding is replaced
                // by its fallback as an int (0 if it doesn't convert), keeping the current
                // selector type.
                if (!(obj.GetProperty(FullName)?.Parent is IStructProperty))
                {
                    return ResetValueCallbackResult.AbortResult;
                }
                var val = obj.GetValue(FullName) as BindingValue;
                if (val == null)
                {
                    return ResetValueCallbackResult.SkipResult;
                }

                var value = PrimitiveValueConverter.TryConvert(val.FallbackValue, out int fallbackValue) ? fallbackValue : default;
                return ResetValueCallbackResult.ValueResult(new ColorValue
                {
                    IsColorIdUsed = SelectedColorSelectorType == ColorSelectorType.ID,
                    Value = value
                });
            });

        protected override System.Threading.Tasks.Task ResetToDefaultOverrideAsync()
            => ResetAsync(obj =>
            {
                // The default color comes from PropertyHelper, or 0 if it is not an int. The index
                // flag is true unless the ColorIndexEnabled default is the bool false, so a
                // missing or non-bool default counts as true.
                if (!(obj.GetProperty(FullName)?.Parent is IStructProperty property))
                {
                    return ResetValueCallbackResult.AbortResult;
                }
                var value = PrimitiveValueConverter.TryConvert(PropertyHelper.GetDefaultValue(obj, FullName), out int defaultValue) ? defaultValue : default;
                var colorIndexDefaultValue = property.GetDirectProperty("ColorIndexEnabled").GetDefaultValue();
                var colorIndexEnabled = !(colorIndexDefaultValue is bool colorIndexDefault) || colorIndexDefault;
                return ResetValueCallbackResult.ValueResult(new ColorValue
                {
                    IsColorIdUsed = colorIndexEnabled,
                    Value = value
                });
            });

        #region Fields

        /// <summary>
        /// Deferred commit of color edits, run at Loaded dispatcher priority.
        /// </summary>
        private readonly DelayedMethodInvoker _colorValueChangeInvoker = new DelayedMethodInvoker(BindingDelay, DispatcherPriority.Loaded);
        private ColorSelectorType? _colorSelectorType;
        private bool _isColorValueEditorExpanded;
        /// <summary>
        /// Per-object color and index flag from before the first preview since the last commit.
        /// </summary>
        private Dictionary<Guid, ColorValue> _oldColorValues;
        /// <summary>
        /// Full path of the sibling ColorIndexEnabled property, fixed in the constructor.
        /// </summary>
        private readonly string _colorIndexEnabledProperty;
        #endregion
    }
}
