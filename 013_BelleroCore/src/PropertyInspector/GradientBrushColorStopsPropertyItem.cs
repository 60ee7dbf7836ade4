/*
 * Edits the list of gradient colour stops of one brush property across every selected property
 * object. It shows the stops as GradientStopItem rows, plus one selected stop whose offset, colour
 * and transparency are bound to editors. Changing SelectedIndex only copies that stop's values
 * into the selection fields. The setters of SelectedColorOffset, SelectedColorElement and
 * SelectedColorTransparency then write back to the stop and to the property objects, using paths
 * built from FullName and _selectedIndex. Colour and transparency edits are previewed at once on
 * the property objects, and after a delay the earlier values are restored and the change goes
 * through PropertyItemCommands.SetValueAsync. Adding and removing stops changes the local list
 * first, then applies a list patch and calls RevertValue when the patch is not applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Bellero.Core.Controls;
using Bellero.Core.TabManagement;
using Bellero.Shared.Extensions;
using Bellero.UI.Shared.Helpers;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using BRASANO.Core.Contracts;

namespace Bellero.Core.PropertyInspector
{
    public class GradientBrushColorStopsPropertyItem : NumericListPropertyEditorItem
    {
        /// <summary>
        /// Offsets are integers from 0 to OffsetCoefficient, so dividing by this gives a
        /// percentage. ToAlpha also treats transparency as a 0 to 100 percentage.
        /// </summary>
        private const double Hundred = 100d;
        /// <summary>
        /// Full offset span: a stop at 10000 sits at the right end of the bar, and one at 2500 sits
        /// a quarter of the way along.
        /// </summary>
        private const int OffsetCoefficient = 10000;
        /// <summary>
        /// Colour used for Ctrl+click inserts and as the fallback when no other colour is at hand.
        /// </summary>
        private static readonly ColorElement DefaultColorElement = CreateDefaultColorElement();

        /// <summary>
        /// Runs the final write of colour and transparency edits after
        /// PropertyEditorItem.BindingDelay at Loaded dispatcher priority, while the preview is
        /// written at once.
        /// </summary>
        private readonly DelayedMethodInvoker _colorValueChangeInvoker = new DelayedMethodInvoker(PropertyEditorItem.BindingDelay, DispatcherPriority.Loaded);
        private readonly DelayedMethodInvoker _transparencyValueChangeInvoker = new DelayedMethodInvoker(PropertyEditorItem.BindingDelay, DispatcherPriority.Loaded);

        /// <summary>
        /// -1 means no stop is selected; the setter maps any index at or beyond the stop count to
        /// -1.
        /// </summary>
        private int _selectedIndex = -1;
        private ColorElement _selectedColorElement;
        /// <summary>
        /// The SelectedIndex setter fills these fields directly, so choosing a stop never writes
        /// anything back to the property objects.
        /// </summary>
        private int? _selectedColorTransparency;
        private int _selectedColorOffset;
        /// <summary>
        /// Cached selector type; it stays null until SelectedColorSelectorType is first read.
        /// </summary>
        private ColorSelectorType? _colorSelectorType;

        /// <summary>
        /// Holds, per property object keyed by UniqueId, the colour value and colour-index flag
        /// from before the first previewed edit of a pending run. It is null when no delayed write
        /// is pending, and is filled only while null, so quick successive edits keep the earliest
        /// values.
        /// </summary>
        private Dictionary<Guid, ColorValue> _oldColorValues;
        /// <summary>
        /// Same as _oldColorValues, but for the selected stop's transparency.
        /// </summary>
        private Dictionary<Guid, int> _oldTransparencyValues;

        /// <summary>
        /// One row of the stop list; Offset is in 0 to 10000 units and Transparency is a nullable
        /// percentage.
        /// </summary>
        public sealed class GradientStopItem : BindableBase
        {
            private int _offset;
            private int? _transparency;
            private ColorElement _colorElement;

            public ColorElement ColorElement
            {
                get { return _colorElement; }
                // Color and Label are derived from the element, so both are raised when it
                // changes.
                set
                {
                    if (SetProperty(ref _colorElement, value))
                    {
                        OnPropertyChanged("Color");
                        OnPropertyChanged("Label");
                    }
                }
            }

            public int Offset
            {
                get { return _offset; }
                set
                {
                    // Label embeds the percentage, so it is raised together with Offset.
                    if (SetProperty(ref _offset, value))
                    {
                        OnPropertyChanged("Label");
                    }
                }
            }

            public int OffsetPercentage
            {
                // Rounds to a whole percent with Math.Round's default to-even rule: 3333 gives 33
                // and 2450 gives 24.
                get { return (int)Math.Round(Offset / Hundred, 0); }
            }

            public int? Transparency
            {
                get { return _transparency; }
                set { SetProperty(ref _transparency, value); }
            }

            public Color Color
            {
                // A stop without an element reads as transparent.
                get { return ColorElement?.Color ?? Colors.Transparent; }
            }

            public string Label
            {
                // Two lines: the rounded percentage and the element's text. For example, offset
                // 5000 gives "50%" followed by the element on the next line.
                get { return $"{(int)Math.Round(Offset / Hundred, 0)}%{Environment.NewLine}{ColorElement}"; }
            }
        }

        public GradientBrushColorStopsPropertyItem(PropertyEditorItemContext propertyEditorItemContext)
            : base(propertyEditorItemContext)
        {
            AddGradientStopsCommand = new DelegateCommand(OnAddGradientStops, CanAddGradientStops);
            RemoveGradientStopsCommand = new DelegateCommand(OnRemoveGradientStops, CanRemoveGradientStops);

            // ToObservableCollection turns the context's stops into the list that the add and
            // remove commands change.
            GradientStops = Context.Cast<GradientBrushColorStopsPropertyEditorItemContext>().GradientStops.ToObservableCollection();

            // Starts with the last stop selected, or with none when the list is empty.
            SelectedIndex = GradientStops.Count == 0 ? -1 : GradientStops.Count - 1;
        }

        public IList<GradientStopItem> GradientStops { get; private set; }

        public override bool CanShowResetToConstant
        {
            get { return false; }
        }

        public DelegateCommand AddGradientStopsCommand { get; }

        public DelegateCommand RemoveGradientStopsCommand { get; }

        public override bool IsMarkerVisible
        {
            get { return false; }
        }

        public bool IsConfigurable
        {
            // Read straight from the context with no backing field, so refresh paths raise its
            // change explicitly.
            get { return Context.Cast<GradientBrushColorStopsPropertyEditorItemContext>().IsConfigurable; }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Out-of-range indices become -1; for example, selecting 3 when only 3 stops exist
                // clears the selection.
                value = GradientStops.Count <= value ? -1 : value;

                // Setting the same index again does nothing, including the field reload below.
                // CopyPropertiesFromOverride therefore forces the field to -1 first.
                if (!SetProperty(ref _selectedIndex, value))
                {
                    return;
                }

                // With no selection the editors show offset 0, no colour and transparency 0.
                if (_selectedIndex == -1)
                {
                    _selectedColorOffset = 0;
                    _selectedColorElement = null;
                    _selectedColorTransparency = 0;
                }
                else
                {
                    var gradientStopItem = GradientStops[value];
                    var colorElement = gradientStopItem.ColorElement;

                    // A stop with no element leaves _selectedColorElement holding whatever it held
                    // before.
                    if (colorElement != null)
                    {
                        // Non-intermediate elements are re-resolved through ColorUtility from
                        // their id flag and value. Intermediate ones are kept as they are and mark
                        // the context as having differing values.
                        _selectedColorElement = colorElement.IsIntermediate ? colorElement : ColorUtility.GetColorElement(colorElement.UseColorId, colorElement.Value);

                        Context.HasDifferentValue = _selectedColorElement.IsIntermediate;
                    }

                    _selectedColorTransparency = gradientStopItem.Transparency;
                    _selectedColorOffset = gradientStopItem.Offset;
                }

                // The backing fields were set directly, so each dependent property is raised by
                // hand.
                OnPropertyChanged("SelectedColorOffset");
                OnPropertyChanged("SelectedColorElement");
                OnPropertyChanged("SelectedColorTransparency");
                OnPropertyChanged("ColorLabel");
                OnPropertyChanged("HasDifferentValue");

                // The selector type follows the newly selected colour.
                ResetColorSelectorType();
            }
        }

        public int SelectedColorOffset
        {
            get { return _selectedColorOffset; }
            set
            {
                // Only an actual change is written, and the returned task is not awaited.
                if (SetProperty(ref _selectedColorOffset, value))
                {
                    SetOffsetValueAsync(value);
                }
            }
        }

        public ColorElement SelectedColorElement
        {
            get { return _selectedColorElement; }
            set
            {
                // Null input from the editor is ignored; the field only becomes null when
                // SelectedIndex or RefreshValue sets it directly.
                if (value == null)
                {
                    return;
                }

                if (!SetProperty(ref _selectedColorElement, value))
                {
                    return;
                }

                // Updates the selected stop, previews the colour on all property objects and
                // schedules the delayed write.
                SetColorValueAsync(value);

                ResetColorSelectorType();
            }
        }

        public override bool CanShowResetToDefault
        {
            get { return true; }
        }


        public ColorSelectorType SelectedColorSelectorType
        {
            get
            {
                // Computed once and then cached; anything that calls ResetColorSelectorType
                // replaces the cached value.
                ColorSelectorType colorSelectorType = _colorSelectorType ?? GetSelectedColorSelectorType();

                _colorSelectorType = colorSelectorType;
                return _colorSelectorType.Value;
            }
            set { SetProperty(ref _colorSelectorType, value); }
        }

        private ColorSelectorType GetSelectedColorSelectorType()
        {
            // RGB only when a colour is selected and it does not use a colour id; with no
            // selection the result is ID.
            if (!(SelectedColorElement?.UseColorId ?? true))
            {
                return ColorSelectorType.RGB;
            }

            return ColorSelectorType.ID;
        }

        public string ColorLabel
        {
            get { return SelectedColorElement?.ToString(); }
        }

        public int? SelectedColorTransparency
        {
            get { return _selectedColorTransparency; }
            set
            {
                if (value == null)
                {
                    return;
                }

                // Only a real change is previewed and scheduled.
                if (SetProperty(ref _selectedColorTransparency, value))
                {
                    // The path uses the index selected at this moment, so a later change of
                    // selection does not redirect this edit.
                    string transparencyPropertyFullName = GetTransparencyPropertyFullName();

                    // Preview: the new value is written at once to every property object.
                    SetValueInternally(transparencyPropertyFullName, value.Value);
                    // Captured so the delayed write targets the stop that was edited.
                    int editedIndex = _selectedIndex;

                    _transparencyValueChangeInvoker.InvokeDelayed(() =>
                    {
                        // Puts back the values from before the first edit of this run, so the
                        // command below starts from the original state and not from the preview.
                        if (_oldTransparencyValues != null)
                        {
                            foreach (PropertyObject propertyObject in Context.PropertyObjects)
                            {
                                int transparencyValue;

                                if (_oldTransparencyValues.TryGetValue(propertyObject.UniqueId, out transparencyValue))
                                {
                                    propertyObject.SetValue(transparencyPropertyFullName, transparencyValue);
                                }
                            }

                            _oldTransparencyValues = null;
                        }

                        int currentIndex = _selectedIndex;
                        // SetTransparencyValueAsync reads _selectedIndex, so it is pointed at the
                        // edited stop for this call and restored afterwards. If that stop no
                        // longer exists, the index is -1 and the call skips.
                        _selectedIndex = editedIndex < GradientStops.Count ? editedIndex : -1;
                        SetTransparencyValueAsync(transparencyPropertyFullName, value.Value);
                        _selectedIndex = currentIndex;
                    });
                }
            }
        }

        /// <summary>
        /// Besides the property objects, the context value becomes the new transparency, with the
        /// former value kept in PreviousValue.
        /// </summary>
        private void SetValueInternally(string transparencyPropertyFullName, int transparencyValue)
        {
            PreviousValue = Context.Value;
            Context.Value = transparencyValue;

            var oldTransparencyValues = new Dictionary<Guid, int>(Context.PropertyObjects.Count);

            foreach (PropertyObject propertyObject in Context.PropertyObjects)
            {
                // Old values are captured only when no delayed write is pending; otherwise the
                // earlier capture is kept.
                if (_oldTransparencyValues == null)
                {
                    int transparencyOldValue = propertyObject.GetValueOrDefault<int>(transparencyPropertyFullName);
                    oldTransparencyValues.Add(propertyObject.UniqueId, transparencyOldValue);
                }

                propertyObject.SetValue(transparencyPropertyFullName, transparencyValue);
            }

            if (_oldTransparencyValues == null)
            {
                _oldTransparencyValues = oldTransparencyValues;
            }
        }

        private string GetTransparencyPropertyFullName()
        {
            // Built from the current _selectedIndex, so it has to be read before the selection can
            // change.
            return FullName.AppendPropertyName(_selectedIndex).AppendPropertyName("Color").AppendPropertyName("Transparency");
        }

        private static ColorElement CreateDefaultColorElement()
        {
            // Converted through the brush converter from a colour-index value with the index flag
            // set, then wrapped as an element that uses its colour id.
            var color = DependencyProvider.BrushConverter.ConvertToColor(new Dictionary<string, object>
            {
                {"Value", 22},
                {"ColorIndexEnabled", true}
            });

            var colorElement = new ColorElement(color, 22);
            colorElement.UseColorId = true;

            return colorElement;
        }

        public override bool CanResetToDefault()
        {
            return !IsValueDefault;
        }

        /// <summary>
        /// Resetting writes null for the whole list property.
        /// </summary>
        protected override Task ResetToDefaultOverrideAsync()
        {
            return PropertyItemCommands.SetValueAsync(this, null);
        }

        /// <summary>
        /// Assigned through the setter so bound selectors are notified.
        /// </summary>
        private void ResetColorSelectorType()
        {
            SelectedColorSelectorType = GetSelectedColorSelectorType();
        }

        private Task SetOffsetValueAsync(int value)
        {
            // Without a selected stop nothing is written.
            if (_selectedIndex < 0)
            {
                return Task.CompletedTask;
            }

            string offsetpropertyPath = FullName.AppendPropertyName(_selectedIndex).AppendPropertyName("Offset");
            // The local row is updated first so its label changes at once; the offset is then sent
            // through the command.
            GradientStops[_selectedIndex].Offset = value;

            return PropertyItemCommands.SetValueAsync(this, offsetpropertyPath, value);
        }

        private Task SetTransparencyValueAsync(string transparencyPropertyFullName, int value)
        {
            if (_selectedIndex < 0)
            {
                return Task.CompletedTask;
            }

            GradientStopItem gradientStopItem = GradientStops[_selectedIndex];

            // Keeps the stop's RGB and replaces only alpha.
            var color = Color.FromArgb(ToAlpha(value), gradientStopItem.Color.R, gradientStopItem.Color.G, gradientStopItem.Color.B);

            if (gradientStopItem.ColorElement != null)
            {
                // A new element is created so the row raises Color and Label. A stop with no
                // element is not updated locally, but the value is still sent.
                gradientStopItem.ColorElement = new ColorElement(color, gradientStopItem.ColorElement.ColorIndex)
                {
                    UseColorId = gradientStopItem.ColorElement.UseColorId
                };
            }

            return PropertyItemCommands.SetValueAsync(this, transparencyPropertyFullName, value);
        }

        private static byte ToAlpha(int transparency)
        {
            // Inverse percentage scaled to a byte and truncated: 0 gives 255, 25 gives 191 (0.75 ×
            // 255 = 191.25), and 100 gives 0.
            return (byte)((Hundred - transparency) / Hundred * 255);
        }

        private Task SetColorValueAsync(ColorElement colorElement)
        {
            // Nothing is written without a selection or a colour.
            if (_selectedIndex < 0 || colorElement == null)
            {
                return Task.CompletedTask;
            }

            // Both paths use the index selected at this call, and the delayed action reuses them.
            string colorValuePropertyFullName = FullName.AppendPropertyName(_selectedIndex).AppendPropertyName("Color").AppendPropertyName("Value");
            string colorIndexPropertyFullName = FullName.AppendPropertyName(_selectedIndex).AppendPropertyName("Color").AppendPropertyName("ColorIndexEnabled");

            GradientStopItem gradientStopItem = GradientStops[_selectedIndex];

            // The new colour keeps the selected transparency; a null transparency counts as 0,
            // which gives alpha 255.
            var color = Color.FromArgb(ToAlpha(SelectedColorTransparency.GetValueOrDefault()), colorElement.Color.R, colorElement.Color.G, colorElement.Color.B);

            gradientStopItem.ColorElement = new ColorElement(color, colorElement.ColorIndex)
            {
                UseColorId = colorElement.UseColorId
            };

            // Previews the colour on every property object before the delayed write.
            SetValueInternally(colorValuePropertyFullName, colorIndexPropertyFullName, colorElement);

            // The returned task is the invoker's; the command's own task inside the action is not
            // awaited.
            return _colorValueChangeInvoker.InvokeDelayed(() =>
            {
                // Old values are restored first so the command below sees the state from before
                // the edits of this run.
                if (_oldColorValues != null)
                {
                    foreach (PropertyObject propertyObject in Context.PropertyObjects)
                    {
                        ColorValue colorValue;

                        if (_oldColorValues.TryGetValue(propertyObject.UniqueId, out colorValue))
                        {
                            propertyObject.SetValue(colorValuePropertyFullName, colorValue.Value);
                            propertyObject.SetValue(colorIndexPropertyFullName, colorValue.IsColorIdUsed);
                        }
                    }

                    _oldColorValues = null;
                }

                // Value and id flag are sent together as one ColorValue to the Value path.
                var newValue = new ColorValue
                {
                    IsColorIdUsed = colorElement.UseColorId,
                    Value = colorElement.Value
                };

                PropertyItemCommands.SetValueAsync(this, colorValuePropertyFullName, newValue);
            });
        }

        private void SetValueInternally(string colorValuePropName, string colorIndexPropName, ColorElement colorElement)
        {
            var oldValues = new Dictionary<Guid, ColorValue>(Context.PropertyObjects.Count);

            foreach (PropertyObject propertyObject in Context.PropertyObjects)
            {
                // Captured only when no delayed write is pending, keeping the earliest values of a
                // run.
                if (_oldColorValues == null)
                {
                    oldValues.Add(propertyObject.UniqueId, new ColorValue
                    {
                        IsColorIdUsed = propertyObject.GetValueOrDefault<bool>(colorIndexPropName),
                        Value = propertyObject.GetValue(colorValuePropName)
                    });
                }

                propertyObject.SetValue(colorValuePropName, colorElement.Value);
                propertyObject.SetValue(colorIndexPropName, colorElement.UseColorId);
            }

            if (_oldColorValues == null)
            {
                _oldColorValues = oldValues;
            }

            // The label shows the selected element, which has just changed.
            OnPropertyChanged("ColorLabel");
        }

        private bool CanAddGradientStops(object arg)
        {
            // Max and Min come from the numeric list base item and bound the number of stops.
            return IsEditable && GradientStops.Count < Max;
        }

        private async void OnAddGradientStops(object arg)
        {
            // The handler does nothing when adding is not allowed.
            if (!CanAddGradientStops(arg))
            {
                return;
            }

            (ColorElement, int) offsetAndColor = GetOffsetAndColor(arg);

            ColorElement colorElement = offsetAndColor.Item1;
            int offset = offsetAndColor.Item2;
            // A null colour means the click did not ask for a stop, for example when Ctrl is not
            // held.
            if (colorElement == null)
            {
                return;
            }

            // The selection is cleared so the editors stop writing to an index while the list
            // grows; it stays cleared after the add.
            SelectedIndex = -1;

            var count = GradientStops.Count;

            // One patch sets the new list length and also fills the new last item's offset, colour
            // value and colour-index flag at index count.
            ApplyListCountPatchParams parameters = ApplyPatchParamsBase.CreateListCountChangeParams(Context.PropertyObjects, FullName, GradientStops.Count + 1);
            string itemPropertyFullName = FullName.AppendPropertyName(count);
            string offsetPropertyFullName = itemPropertyFullName.AppendPropertyName("Offset");

            parameters.AdditionalPatches.Add(new PatchOperation(PatchOperationType.Replace, offsetPropertyFullName, offset));

            string colorPropertyFullName = itemPropertyFullName.AppendPropertyName("Color");
            string colorValuePropertyFullName = colorPropertyFullName.AppendPropertyName("Value");
            string colorIndexPropertyFullName = colorPropertyFullName.AppendPropertyName("ColorIndexEnabled");

            parameters.AdditionalPatches.Add(new PatchOperation(PatchOperationType.Replace, colorValuePropertyFullName, colorElement.Value));
            parameters.AdditionalPatches.Add(new PatchOperation(PatchOperationType.Replace, colorIndexPropertyFullName, colorElement.UseColorId));

            // The local row is added before the patch so the view updates at once; RevertValue
            // runs if the patch is not applied.
            GradientStops.Add(new GradientStopItem
            {
                Offset = offset,
                ColorElement = colorElement
            });

            // The count changed, so both commands re-evaluate.
            AddGradientStopsCommand.InvalidateCanExecute();
            RemoveGradientStopsCommand.InvalidateCanExecute();

            if (await AppContextProvider.CurrentContext.ApplyPatchAsync(parameters).ConfigureAwait(true))
            {
                return;
            }

            RevertValue();
        }

        private (ColorElement, int) GetOffsetAndColor(object arg)
        {
            // Anything other than a mouse event on a GradientBar, such as a plain command call,
            // inserts into the widest gap.
            if (!(arg is MouseButtonEventArgs e && e.Source is GradientBar sender))
            {
                return GetNextOffsetAndColor();
            }

            // Clicks on the bar only add a stop while Ctrl is held.
            if (!(Keyboard.Modifiers == ModifierKeys.Control))
            {
                return (null, 0);
            }
            
            // Takes the click position as a fraction of the bar width, clamped to 0 to 1, then
            // scales it. A click 150 pixels into a 600-pixel bar gives 0.25 and offset 2500.
            double x = Math.Max(0d, Math.Min(1d, e.GetPosition(sender).X / sender.ActualWidth));
            int offset = (int) Math.Round(x * OffsetCoefficient, 0);
         
            return (DefaultColorElement, offset);
        }

        private (ColorElement, int) GetNextOffsetAndColor()
        {

            (GradientStopItem, GradientStopItem) minMax = GetMinMaxStop();
          
            GradientStopItem item0 = minMax.Item1;
            GradientStopItem item1 = minMax.Item2;

            // With no stops, the new stop goes at 0 with the selected colour, or the default one.
            if (item0 == null && item1 == null)
            {
                return (SelectedColorElement ?? DefaultColorElement, 0);
            }

            // The widest gap lies before the first stop, so the new stop goes at 0 with the first
            // stop's colour.
            if (item0 == null)
            {
                return (new ColorElement(item1.Color), 0);
            }

            // The widest gap lies after the last stop, so the new stop goes at 10000 with the last
            // stop's colour.
            if (item1 == null)
            {
                return (new ColorElement(item0.Color), OffsetCoefficient);
            }


            // Otherwise the new stop goes at the midpoint of the widest inner gap, coloured by
            // interpolation; stops at 2000 and 6000 give 4000.
            int offset = (item1.Offset+ item0.Offset) / 2;
            return (new ColorElement(GetMedianColorAndOffset(offset)), offset);
        }

        /// <summary>
        /// Interpolates linearly, channel by channel with truncation, between the pair of stops in
        /// offset order that encloses offset. Left red 255 and right red 0 at weight 0.5 give 127.
        /// Without an enclosing pair it returns the default colour.
        /// </summary>
        private Color GetMedianColorAndOffset(int offset)
        {
            GradientStopItem stopLeft = null;

            foreach (GradientStopItem stopRight in GradientStops.OrderBy(g=>g.Offset))
            {
                if (stopLeft != null && stopLeft.Offset <= offset && offset <= stopRight.Offset)
                {
                    Color leftColor = stopLeft.Color;
                    Color rightColor = stopRight.Color;

                    // Fraction of the way from the left stop to the right one; offset 4000 between
                    // 2000 and 6000 gives 0.5.
                    var weight = (double) (offset - stopLeft.Offset) / (stopRight.Offset - stopLeft.Offset);

                    byte alpha = (byte)(leftColor.A + (rightColor.A - leftColor.A) * weight);
                    byte red = (byte)(leftColor.R + (rightColor.R - leftColor.R) * weight);
                    byte green = (byte)(leftColor.G + (rightColor.G - leftColor.G) * weight);
                    byte blue = (byte)(leftColor.B + (rightColor.B - leftColor.B) * weight);

                    return Color.FromArgb(alpha, red, green, blue);
                }

                stopLeft = stopRight;
            }

            return DefaultColorElement.Color;
        }

        /// <summary>
        /// Finds the widest empty stretch of 0 to 10000 and returns the stops that bound it, with
        /// null for a missing side. The result is (null, first) for the gap before the first stop,
        /// (left, right) for an inner gap, (last, null) for the gap after the last, and (null,
        /// null) for an empty list.
        /// </summary>
        private (GradientStopItem, GradientStopItem) GetMinMaxStop()
        {
            GradientStopItem minOffsetElement = null;
            GradientStopItem maxOffsetElement = null;
            
            var max = -1;

            GradientStopItem previousItem = null;
            GradientStopItem lastItem = null;

            foreach (GradientStopItem item in GradientStops.OrderBy(g=>g.Offset))
            {
                lastItem = item;

                // The first stop's own offset is the width of the leading gap from 0.
                if (previousItem == null)
                {
                    maxOffsetElement = item;
                    max = item.Offset;
                }
                else
                {
                    int offset = item.Offset - previousItem.Offset;
                    // Only a strictly wider gap wins, so on ties the earlier gap is kept.
                    if (offset > max)
                    {
                        minOffsetElement = previousItem;
                        maxOffsetElement = item;
                        max = offset;
                    }
                }

                previousItem = item;
            }

            if (lastItem != null)
            {
                // The trailing gap wins only if it is strictly wider. Stops at 2000 and 5000 give
                // gaps of 2000, 3000 and 5000, so the result is (stop at 5000, null).
                if (max < OffsetCoefficient - lastItem.Offset)
                {
                    minOffsetElement = lastItem;
                    maxOffsetElement = null;
                }
            }


            return (minOffsetElement, maxOffsetElement);
        }

        private bool CanRemoveGradientStops(object arg)
        {
            // Keeps at least two stops, and never fewer than Min; with Min below 2, removing needs
            // three stops.
            return IsEditable && GradientStops.Count > Math.Max(2, Min);
        }

        private async void OnRemoveGradientStops(object arg)
        {
            if (!CanRemoveGradientStops(arg))
            {
                return;
            }

            // Removes the selected stop, or the last one when nothing is selected.
            int selectedIndex = SelectedIndex;
            if (selectedIndex < 0)
            {
                selectedIndex = GradientStops.Count - 1;

                if (selectedIndex < 0)
                {
                    return;
                }
            }

            // The selection is cleared before the list changes, so the editors no longer write to
            // a stop index that is being removed.
            SelectedIndex = -1;

            GradientStops.RemoveAt(selectedIndex);

            AddGradientStopsCommand.InvalidateCanExecute();
            RemoveGradientStopsCommand.InvalidateCanExecute();

            // The patch removes the same index from every property object's list; RevertValue runs
            // when it is not applied.
            RemoveListItemPatchParams parameters = ApplyPatchParamsBase.CreateRemoveListItemParams(Context.PropertyObjects, FullName, selectedIndex);

            if (await AppContextProvider.CurrentContext.ApplyPatchAsync(parameters).ConfigureAwait(true))
            {
                return;
            }

            RevertValue();
        }

        /// <summary>
        /// Moves this item onto the values of sourcePropertyItem: the stops come from the source's
        /// context, and the selection is kept as far as the new list allows.
        /// </summary>
        protected override void CopyPropertiesFromOverride(PropertyEditorItem sourcePropertyItem, PropertyEditorItemContext oldContext)
        {
            if (sourcePropertyItem == null) throw new ArgumentNullException(nameof(sourcePropertyItem));

            // Saved before the base call and the list replacement.
            var selectedIndex = SelectedIndex;
            base.CopyPropertiesFromOverride(sourcePropertyItem, oldContext);

            GradientStops = sourcePropertyItem.Context.Cast<GradientBrushColorStopsPropertyEditorItemContext>().GradientStops.ToObservableCollection();
            OnPropertyChanged("GradientStops");

            // Cleared directly so the SelectedIndex assignments below always count as changes and
            // reload the selection fields from the new list.
            _selectedIndex = -1;

            // A changed stop count selects the last stop. An unchanged count keeps the index,
            // falling back to the last stop when the setter turns it into -1.
            if (oldContext.Cast<GradientBrushColorStopsPropertyEditorItemContext>().GradientStops.Count != GradientStops.Count)
            {
                SelectedIndex = GradientStops.Count == 0 ? -1 : GradientStops.Count - 1;
            }
            else
            {
                SelectedIndex = selectedIndex;
                if (SelectedIndex < 0 && GradientStops.Count > 0)
                {
                    SelectedIndex = GradientStops.Count - 1;
                }
            }

            ResetColorSelectorType();

            OnPropertyChanged("IsConfigurable");
            OnPropertyChanged("ColorLabel");

            AddGradientStopsCommand.InvalidateCanExecute();
            RemoveGradientStopsCommand.InvalidateCanExecute();
            Parent?.RefreshValue();
        }

        public override void RefreshValue()
        {
            base.RefreshValue();

            // Each stop first gets a shared transparent element, so the final assignment is always
            // a change and Color and Label are raised even when the resolved element equals the
            // old one. A stop with no element stays transparent.
            var tempColor = new ColorElement(Colors.Transparent);
            GradientStops.ForEach(gs =>
            {
                ColorElement colorElement = gs.ColorElement;
                gs.ColorElement = tempColor;
                if (colorElement != null)
                {
                    // Re-resolves the element from its id flag and value, as SelectedIndex does.
                    gs.ColorElement = ColorUtility.GetColorElement(colorElement.UseColorId, colorElement.Value);
                }
            });

            // Clearing the field and then assigning through the setter makes the editor see a new
            // value. The setter also runs SetColorValueAsync, which writes this colour back to the
            // selected stop and the property objects. When nothing was selected, the field stays
            // null.
            ColorElement oldSelectedColorElement = SelectedColorElement;
            _selectedColorElement = null;
            OnPropertyChanged("SelectedColorElement");
            SelectedColorElement = oldSelectedColorElement;

            OnPropertyChanged("IsConfigurable");
            OnPropertyChanged("ColorLabel");

            AddGradientStopsCommand.InvalidateCanExecute();
            RemoveGradientStopsCommand.InvalidateCanExecute();
            Parent?.RefreshValue();
        }
    }
}
