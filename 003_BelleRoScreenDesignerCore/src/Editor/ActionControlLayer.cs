/*
 * Overlays small integer boxes around the one selected, visible element of the owning
 * ScreenCanvas, and these boxes show and edit its Left, Top, Width, Height and Angle. Each
 * selection change runs UpdateElementInfo. It builds the five controls once, fills them from the
 * element under the _isUpdating guard, and places them around the element's zoomed, rotated
 * bounds. When the user edits a box, OnIntegerControlValueChanged writes the value back to the
 * element, moves the boxes and schedules PushArrowKeyDataToStackCore through the delayed invoker.
 * Between an edit and that push, _undoDataCollection and _positionPropertyName hold the
 * before-snapshot and the edited property, so repeated edits of one property before the push
 * become one undo entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Extensions;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Rect = System.Windows.Rect;
using Xceed.Wpf.Toolkit;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    internal class ActionControlLayer : Canvas
    {
        /// <summary>
        /// Canvas whose selection drives this layer; it supplies the bounds, zoom, element lookup
        /// and undo extension used below.
        /// </summary>
        private readonly ScreenCanvas _owner;
        private Dictionary<string, FrameworkElement> _parts;
        /// <summary>
        /// Re-entrance guard. While it is set, the ValueChanged events raised by filling the boxes
        /// are ignored, so they neither write back to the element nor record undo data.
        /// </summary>
        private bool _isUpdating;
        /// <summary>
        /// Fixed height and minimum height of every box.
        /// </summary>
        private const double ControlHeight = 16;
        /// <summary>
        /// Configured with ContextIdle priority and used to defer PushArrowKeyDataToStackCore after
        /// each edit.
        /// </summary>
        private readonly DelayedMethodInvoker _delayedInvoker = new DelayedMethodInvoker(300, DispatcherPriority.ContextIdle);

        /// <summary>
        /// Before-edit snapshot of the element; it is null when no edit is pending.
        /// </summary>
        private UndoRedoDataCollection _undoDataCollection;
        /// <summary>
        /// Name of the box whose edit is pending; it is set and cleared together with
        /// _undoDataCollection.
        /// </summary>
        private string _positionPropertyName;

        private IElement Element
        {
            // Returns the selection only when exactly one item is selected and no item from
            // EnumerateSelfAndAncestors is invisible; otherwise it returns null, which hides the
            // layer.
            get
            {
                var selectedElements = _owner.SelectedItems;
                if (selectedElements.Count != 1) return null;
                var element = selectedElements[0];
                if (element.EnumerateSelfAndAncestors().Any(p => !p.IsVisible))
                {
                    return null;
                }
                return element;
            }
        }

        private bool _enabled = true;

        public bool Enabled
        {
            get => _enabled;
            set
            {
                // An unchanged value skips the rebuild; turning it off makes UpdateElementInfo
                // clear and collapse the layer.
                if (_enabled == value) return;
                _enabled = value;
                Invalidate();
            }
        }

        static ActionControlLayer()
        {
            AllowDropProperty.OverrideMetadata(typeof(ActionControlLayer), new FrameworkPropertyMetadata(true));
        }

        public ActionControlLayer(ScreenCanvas owner)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
            // Every selection change reruns UpdateElementInfo for the new selection.
            _owner.SelectionChanged += OnSelectionChanged;
        }

        private void OnSelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Invalidate();
        }

        public void Invalidate()
        {
            UpdateElementInfo();
        }

        internal void UpdateElementInfo()
        {
            // Blocks re-entry; the same flag also makes OnIntegerControlValueChanged ignore
            // changes raised by the Set*PartValue calls below.
            if (_isUpdating) return;
            try
            {
                _isUpdating = true;

                var element = Element;
                if (element == null || !Enabled)
                {
                    // Removes the boxes from the visual tree but keeps _parts, so the same boxes
                    // are added again next time instead of being rebuilt.
                    Children.Clear();
                    Visibility = Visibility.Collapsed;
                    return;
                }
                Visibility = Visibility.Visible;

                // UpdateControlPositions runs last; the Left, Top and Angle boxes are placed again
                // later from their SizeChanged events once new values change their measured size.
                CreateAndAddParts();
                SetAnglePartValue(element);
                SetLocationPartValue(element, nameof(element.Left));
                SetLocationPartValue(element, nameof(element.Top));
                SetSizePartValue(element, nameof(element.Width));
                SetSizePartValue(element, nameof(element.Height));
                UpdateControlPositions();
            }
            finally
            {
                _isUpdating = false;
            }
        }

        private void CreateAndAddParts()
        {
            // The five controls are built once and reused for every selection.
            if (_parts == null) _parts = CreateParts();
            // Children that are not empty means the parts are already attached, and a WPF element
            // cannot be added to a second parent.
            if (Children.Count != 0) return;

            foreach (var part in _parts.Values)
                Children.Add(part);
        }

        private Dictionary<string, FrameworkElement> CreateParts()
        {
            return new Dictionary<string, FrameworkElement>(5)
            {
                {nameof(IElement.Left), CreateIntegerControl(nameof(IElement.Left))},
                {nameof(IElement.Top), CreateIntegerControl(nameof(IElement.Top))},
                {nameof(IElement.Width), CreateIntegerControl(nameof(IElement.Width))},
                {nameof(IElement.Height), CreateIntegerControl(nameof(IElement.Height))},
                {nameof(IElement.Angle), CreateIntegerControl(nameof(IElement.Angle))},
            };
        }

        private DelayedIntegerUpDown CreateIntegerControl(string propertyName)
        {
            var control = new DelayedIntegerUpDown
            {
                MinHeight = ControlHeight,
                Height = ControlHeight,
                FontSize = 9,
                Name = propertyName,
                Padding = new Thickness(2, 0, 2, 0),
                Margin = new Thickness(0),
                MinWidth = 24,
                MaxWidth = 240,
                IsTabStop = false,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            // Only these three boxes are placed using their own ActualWidth or ActualHeight: Left
            // sits beside the bounds by its width, Top sits above them by its height, and Angle is
            // centered. So only these need moving when their size changes.
            if (propertyName == nameof(IElement.Left) ||
                propertyName == nameof(IElement.Top) ||
                propertyName == nameof(IElement.Angle))
            {
                control.SizeChanged += OnControlSizeChanged;
            }
            control.ValueChanged += OnIntegerControlValueChanged;
            return control;
        }

        private static UndoRedoDataCollection GetUndoRedoDataCollection(IElement element)
        {
            // Snapshot of all five positional values of one element; it serves as both the
            // before-state and the after-state of an undo entry.
            IEnumerable<UndoRedoData> changedData = new[]
            {
                new PositionalUndoRedoData(element.Id,
                    element.Left, element.Top, element.Width, element.Height, element.Angle)
            };
            return new UndoRedoDataCollection(1, changedData);
        }

        private void PushArrowKeyDataToStackCore()
        {
            if (_undoDataCollection == null) return;
            try
            {
                // Left and Top are labeled as parts of Location, for example "Location.Left";
                // Width, Height and Angle keep their plain names.
                var propertyName = _positionPropertyName switch
                {
                    nameof(IElement.Left) => $"{nameof(IElement.Location)}.{nameof(IElement.Left)}",
                    nameof(IElement.Top) => $"{nameof(IElement.Location)}.{nameof(IElement.Top)}",
                    _ => _positionPropertyName,
                };
                // The element is found by the id in the before-snapshot, not from the current
                // selection, so the entry targets the element that was edited.
                var element = _owner.ElementLookup[_undoDataCollection[0].ElementId];
                if (element == null) return;

                var changedData = GetUndoRedoDataCollection(element);
                var dataSet = new UndoRedoDataSet("ChangeValue",
                    $"{element.GetElementDescription()} {propertyName}", _undoDataCollection, changedData);
                dataSet.SetElementIdsToSelect(new[] { element.Id });
                var undoProvider = _owner.GetExtension<IUndoRedoStackProvider>();
                // Nothing is pushed when the before and after snapshots match, for example when a
                // value was typed back to its starting number.
                if (dataSet.IsChanged())
                {
                    if (undoProvider == null) return;
                    undoProvider.PushDataToStackAsync(dataSet);
                }
            }
            finally
            {
                // Cleared on every path, including the early returns, so the next edit takes a
                // fresh before-snapshot.
                _positionPropertyName = null;
                _undoDataCollection = null;
            }
        }

        private void OnIntegerControlValueChanged(object sender, EventArgs e)
        {
            var element = Element;
            if (element == null) return;

            // Ignores changes raised while UpdateElementInfo is filling the boxes.
            if (_isUpdating) return;
            try
            {
                var control = (DelayedIntegerUpDown) sender;
                var changeRequest = CreateValueChangeRequest(element, control);
                if (changeRequest == null) return;
                // A pending edit on a different property is pushed first, so one entry never mixes
                // two properties; for example, Left going 10→12 and then a Top edit pushes the
                // Left entry before Top starts its own.
                if (_positionPropertyName != null &&
                    _positionPropertyName != control.Name &&
                    _undoDataCollection != null)
                {
                    PushArrowKeyDataToStackCore();
                }
                // The first edit takes the before-state; later edits of the same property reuse it
                // and widen the pending entry.
                if (_undoDataCollection == null)
                {
                    _positionPropertyName = control.Name;
                    _undoDataCollection = GetUndoRedoDataCollection(element);
                }

                var newValue = (int) changeRequest.NewValue;
                UpdatePositionPropertyValue(element, newValue);
            }
            finally
            {
                _isUpdating = false;
                UpdateControlPositions();
                // Every edit schedules the push again, and until the push runs, further edits of
                // the same property stay in the pending entry.
                _delayedInvoker.InvokeDelayed(PushArrowKeyDataToStackCore);
            }
        }

        private void UpdatePositionPropertyValue(IElement element, int newValue)
        {
            // Writes to the property named by _positionPropertyName, which the caller has just set
            // to the edited box's name; an unknown name leaves the element unchanged.
            switch (_positionPropertyName)
            {
                case nameof(element.Left):
                    element.Left = newValue;
                    break;
                case nameof(element.Top):
                    element.Top = newValue;
                    break;
                case nameof(element.Angle):
                    element.Angle = newValue;
                    break;
                case nameof(element.Width):
                    element.Width = newValue;
                    break;
                case nameof(element.Height):
                    element.Height = newValue;
                    break;
                default:
                    return;
            }
        }

        private static RequestValueChangeEventArgs CreateValueChangeRequest(IElement element, DelayedIntegerUpDown control)
        {
            // A box with no value produces no request, so the element is not changed.
            if (control?.Value.HasValue != true) return null;
            var newValue = control.Value.Value;
            if (control.Name == nameof(element.Angle))
            {
                // Angle input is passed through To360Angle and rounded, then written back so the
                // box shows that normalized number.
                newValue = ((double) newValue).To360Angle().RoundToInt();
                control.Value = newValue;
            }
            return new RequestValueChangeEventArgs(element, control.Name, newValue);
        }

        private void OnControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Moves only the box whose size changed.
            UpdateControlPositions(((FrameworkElement) sender).Name);
        }

        private void UpdateControlPositions(string propertyName = null)
        {
            var element = Element;
            if (element == null || _parts == null) return;

            // Absolute bounds are scaled by the zoom in X, Y, Width and Height. For example, (10,
            // 20, 100, 50) at zoom 2 becomes (20, 40, 200, 100), whose center (120, 90) is the
            // pivot for every rotation below.
            var bounds = _owner.InfoProvider.GetAbsoluteElementBounds(element).Bounds;
            var scale = _owner.ZoomPanController.Zoom;
            bounds.Scale(scale, scale);
            var angle = _owner.InfoProvider.GetRotationAngleRelativeToScreen(element);
            var center = new Point(bounds.X + (bounds.Width / 2), bounds.Y + (bounds.Height / 2));
            var updateAll = propertyName == null;
            if (propertyName == null || propertyName == nameof(element.Width))
            {
                SetWidthControlPosition(bounds, angle, center, scale);
            }
            if (updateAll || propertyName == nameof(element.Height))
            {
                SetHeightControlPosition(bounds, angle, center, scale);
            }
            if (updateAll || propertyName == nameof(element.Left))
            {
                // The Left and Top boxes rotate by the screen-relative angle minus the element's
                // own Angle, unlike the Width, Height and Angle boxes, which use the full
                // screen-relative angle.
                SetLeftControlPosition(bounds, angle - element.Angle, center);
            }
            if (updateAll || propertyName == nameof(element.Top))
            {
                SetTopControlPosition(bounds, angle - element.Angle, center);
            }
            if (updateAll || propertyName == nameof(element.Angle))
            {
                SetAngleControlPosition(bounds, angle, center);
            }
        }

        private void SetAngleControlPosition(Rect bounds, double angle, Point center)
        {
            // Before rotation, the anchor is 24 units above the midpoint of the top edge; the box
            // is then centered on it using its actual size.
            var anglePosition = new Point(bounds.X + (bounds.Width / 2), bounds.Y - 24);
            anglePosition = anglePosition.RotatePoint(angle, center);
            if (_parts.TryGetValue(nameof(IElement.Angle), out var angleControl))
            {
                SetLeft(angleControl, anglePosition.X - (angleControl.ActualWidth / 2));
                SetTop(angleControl, anglePosition.Y - (angleControl.ActualHeight / 2));
            }
        }

        private void SetLeftControlPosition(Rect bounds, double angle, Point center)
        {
            if (!_parts.TryGetValue(nameof(IElement.Left), out var leftControl)) return;
            // Before rotation, the box sits fully left of the bounds by its own width and 8 units
            // below the top edge.
            var leftPosition = new Point(bounds.X - leftControl.ActualWidth, bounds.Y + 8);
            leftPosition = leftPosition.RotatePoint(angle, center);
            SetLeft(leftControl, leftPosition.X);
            SetTop(leftControl, leftPosition.Y);
        }

        private void SetTopControlPosition(Rect bounds, double angle, Point center)
        {
            if (!_parts.TryGetValue(nameof(IElement.Top), out var topControl)) return;
            // Before rotation, the box sits fully above the bounds by its own height and 8 units
            // right of the left edge.
            var topPosition = new Point(bounds.X + 8, bounds.Y - topControl.ActualHeight);
            topPosition = topPosition.RotatePoint(angle, center);
            SetLeft(topControl, topPosition.X);
            SetTop(topControl, topPosition.Y);
        }

        private void SetWidthControlPosition(Rect bounds, double angle, Point center, double scale)
        {
            Point widthPosition;
            // The anchor edge is chosen by 90-degree band: [45,135) is top-left, [135,225) is
            // top-right, [225,315) is bottom-right, and anything else, including negative angles
            // or 315 and above, is bottom-left. At 180 the anchor is (X+Width-8, Y-scale). The
            // 1-unit gap scales with zoom; the 8-unit inset does not.
            if (angle >= 45 && angle < 135)
            {
                widthPosition = new Point(bounds.X + 8, bounds.Y - (1 * scale));
            }
            else if (angle >= 135 && angle < 225)
            {
                widthPosition = new Point(bounds.X + bounds.Width - 8, bounds.Y - (1 * scale));
            }
            else if (angle >= 225 && angle < 315)
            {
                widthPosition = new Point(bounds.X + bounds.Width - 8, bounds.Y + bounds.Height + (1 * scale));
            }
            else
            {
                widthPosition = new Point(bounds.X + 8, bounds.Y + bounds.Height + (1 * scale));
            }
            widthPosition = widthPosition.RotatePoint(angle, center);
            if (_parts.TryGetValue(nameof(IElement.Width), out var widthControl))
            {
                SetLeft(widthControl, widthPosition.X);
                SetTop(widthControl, widthPosition.Y);
            }
        }

        private void SetHeightControlPosition(Rect bounds, double angle, Point center, double scale)
        {
            Point heightPosition;
            // Uses the same bands as Width but picks a vertical edge: [45,135) is right-bottom,
            // [135,225) is left-bottom, [225,315) is left-top, and anything else is right-top.
            if (angle >= 45 && angle < 135)
            {
                heightPosition = new Point(bounds.X + bounds.Width + (1 * scale), bounds.Y + bounds.Height - 8);
            }
            else if (angle >= 135 && angle < 225)
            {
                heightPosition = new Point(bounds.X - (1 * scale), bounds.Y + bounds.Height - 8);
            }
            else if (angle >= 225 && angle < 315)
            {
                heightPosition = new Point(bounds.X - (1 * scale), bounds.Y + 8);
            }
            else
            {
                heightPosition = new Point(bounds.X + bounds.Width + (1 * scale), bounds.Y + 8);
            }
            heightPosition = heightPosition.RotatePoint(angle, center);
            if (_parts.TryGetValue(nameof(IElement.Height), out var heightControl))
            {
                SetLeft(heightControl, heightPosition.X);
                SetTop(heightControl, heightPosition.Y);
            }
        }

        private void SetAnglePartValue(IElement element)
        {
            if (!_parts.TryGetValue(nameof(IElement.Angle), out var anglePart)) return;
            var control = (DelayedIntegerUpDown) anglePart;
            // The angle box shows only for rotatable elements, and its value is passed through
            // To360Angle before display.
            var isRotatable = element.IsRotatable;
            control.Visibility = isRotatable ? Visibility.Visible : Visibility.Collapsed;
            if (!isRotatable)
            {
                control.Visibility = Visibility.Collapsed;
                return;
            }
            control.Visibility = Visibility.Visible;

            var angle = element.Angle.To360Angle();
            control.Value = angle;
        }

        private void SetSizePartValue(IElement element, string propertyName)
        {
            if (!_parts.TryGetValue(propertyName, out var sizePart)) return;
            var control = (DelayedIntegerUpDown) sizePart;
            // For a non-resizable element the box stays visible but is read-only.
            control.IsReadOnly = !element.IsResizable;

            // Any name other than Width, compared without regard to case, is treated as Height.
            if (nameof(IElement.Width).Equals(propertyName, StringComparison.OrdinalIgnoreCase))
            {
                // Limits come from MinWidth and MaxWidth through ToValidMin and ToValidMax, with 0
                // and int.MaxValue as fallbacks; the shown value is ActualWidth, not Width.
                control.Minimum = element.MinWidth.ToValidMin(0);
                control.Maximum = element.MaxWidth.ToValidMax(int.MaxValue);
                control.Value = element.ActualWidth;
            }
            else
            {
                control.Minimum = element.MinHeight.ToValidMin(0);
                control.Maximum = element.MaxHeight.ToValidMax(int.MaxValue);
                control.Value = element.ActualHeight;
            }
        }

        private void SetLocationPartValue(IElement element, string propertyName)
        {
            if (!_parts.TryGetValue(propertyName, out var locationPart)) return;
            var control = (DelayedIntegerUpDown) locationPart;
            // Location boxes show only for movable elements whose parent positions absolutely, or
            // for elements with no parent, since a null parent counts as absolute.
            var showLocation = element.IsMovable ? element.GetParent()?.IsElementPositioningAbsolute ?? true : false;
            control.Visibility = showLocation ? Visibility.Visible : Visibility.Collapsed;
            if (!showLocation) return;

            // Any name other than Left is treated as Top.
            int? value = nameof(IElement.Left).Equals(propertyName, StringComparison.OrdinalIgnoreCase) ? element.Left : element.Top;
            control.Value = value;
        }
    }
}
