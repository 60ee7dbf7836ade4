/*
 * ListBox-based gradient editor. Each item container is a GradientBarItem that carries attached
 * Offset and Color values. GradientBarPanel places the items along the bar at their offsets, and
 * the bar paints a LinearGradientBrush built from those values onto its PART_Track border. The
 * brush is rebuilt when the template is applied and whenever item containers finish generating;
 * later Offset, Color or removal changes edit the stop at the same index in place. Thumb drags
 * inside an item are handled at class level to select that item, move its offset with the mouse
 * and raise the bar's own drag events.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Bellero.Shared.Helpers;
using Bellero.ThemesShared.Controls;

namespace Bellero.Core.Controls
{
    public class GradientBar : ListBox
    {
        #region Fields

        public static readonly RoutedEvent DragStartedEvent;
        public static readonly RoutedEvent DragDeltaEvent;
        public static readonly RoutedEvent DragCompletedEvent;
        public static readonly DependencyProperty OrientationProperty;
        public static readonly DependencyProperty OffsetProperty;
        public static readonly DependencyProperty ColorProperty;
        public static readonly DependencyProperty SelectedItemOffsetProperty;

        /// <summary>
        /// Template border that receives the brush; while it is null, UpdateBrush builds nothing.
        /// </summary>
        private Border _partTrack;
        /// <summary>
        /// Stop i mirrors item i; the offset, color and removal handlers edit it in place by index.
        /// </summary>
        private LinearGradientBrush _brush;
        /// <summary>
        /// Offset of the dragged item at drag start, compared at drag end to decide whether
        /// SelectedItemOffset is updated.
        /// </summary>
        private double _prevOffset;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Registers three bubbling drag events and the properties, forces single selection, and
        /// routes Thumb drag events from any descendant to the static handlers below.
        /// </summary>
        static GradientBar()
        {
            DragStartedEvent =
                EventManager.RegisterRoutedEvent(
                    "DragStarted",
                    RoutingStrategy.Bubble,
                    typeof(GradientBarDragEventHandler),
                    typeof(GradientBar));

            DragDeltaEvent =
                EventManager.RegisterRoutedEvent(
                    "DragDelta",
                    RoutingStrategy.Bubble,
                    typeof(GradientBarDragEventHandler),
                    typeof(GradientBar));

            DragCompletedEvent =
                EventManager.RegisterRoutedEvent(
                    "DragCompleted",
                    RoutingStrategy.Bubble,
                    typeof(GradientBarDragEventHandler),
                    typeof(GradientBar));

            OrientationProperty =
                DependencyProperty.Register(
                    "Orientation",
                    typeof(Orientation),
                    typeof(GradientBar),
                    new FrameworkPropertyMetadata(
                        Orientation.Horizontal,
                        new PropertyChangedCallback(OnOrientationChanged)));

            // Offset is attached to item containers. OnOffsetCoerce clamps it to 0..1, a change
            // re-arranges the parent panel, and OnOffsetChanged updates the matching stop.
            OffsetProperty =
                DependencyProperty.RegisterAttached(
                    "Offset",
                    typeof(double),
                    typeof(GradientBar),
                    new FrameworkPropertyMetadata(
                        0.0,
                        FrameworkPropertyMetadataOptions.AffectsParentArrange,
                        new PropertyChangedCallback(OnOffsetChanged),
                        new CoerceValueCallback(OnOffsetCoerce)));

            ColorProperty =
                DependencyProperty.RegisterAttached(
                    "Color",
                    typeof(Color),
                    typeof(GradientBar),
                    new FrameworkPropertyMetadata(
                        Colors.White,
                        new PropertyChangedCallback(OnColorChanged)));

            SelectedItemOffsetProperty =
                DependencyProperty.Register(
                    "SelectedItemOffset",
                    typeof(double?),
                    typeof(GradientBar),
                    new FrameworkPropertyMetadata(default(PropertyChangedCallback)));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(GradientBar),
                new FrameworkPropertyMetadata(typeof(GradientBar)));

            // Coercion returns Single whatever value is set, so SelectedIndex always names at most
            // one dragged item.
            SelectionModeProperty.OverrideMetadata(
                typeof(GradientBar),
                new FrameworkPropertyMetadata(
                    SelectionMode.Single,
                    null,
                    new CoerceValueCallback(OnCoerceSelectionMode)));

            EventManager.RegisterClassHandler(
                typeof(GradientBar),
                Thumb.DragStartedEvent,
                new DragStartedEventHandler(OnDragStarted));

            EventManager.RegisterClassHandler(
                typeof(GradientBar),
                Thumb.DragDeltaEvent,
                new DragDeltaEventHandler(OnDragDelta));

            EventManager.RegisterClassHandler(
                typeof(GradientBar),
                Thumb.DragCompletedEvent,
                new DragCompletedEventHandler(OnDragCompleted));
        }

        #endregion Constructors

        #region Events

        [System.ComponentModel.Category("Behavior")]
        public event GradientBarDragEventHandler DragStarted
        {
            add { this.AddHandler(DragStartedEvent, value); }
            remove { this.RemoveHandler(DragStartedEvent, value); }
        }

        [System.ComponentModel.Category("Behavior")]
        public event GradientBarDragEventHandler DragDelta
        {
            add { this.AddHandler(DragDeltaEvent, value); }
            remove { this.RemoveHandler(DragDeltaEvent, value); }
        }

        [System.ComponentModel.Category("Behavior")]
        public event GradientBarDragEventHandler DragCompleted
        {
            add { this.AddHandler(DragCompletedEvent, value); }
            remove { this.RemoveHandler(DragCompletedEvent, value); }
        }

        #endregion Events

        #region Properties

        public Orientation Orientation
        {
            get => (Orientation) this.GetValue(OrientationProperty);
            set => this.SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// Returns the coerced value, which always lies between 0 and 1.
        /// </summary>
        public static double GetOffset(DependencyObject gradientStop)
        {
            if (gradientStop == null)
            {
                throw new ArgumentNullException("gradientStop");
            }

            return (double)gradientStop.GetValue(OffsetProperty);
        }

        public static void SetOffset(DependencyObject gradientStop, double? offset)
        {
            if (gradientStop == null)
            {
                throw new ArgumentNullException("gradientStop");
            }

            gradientStop.SetValue(OffsetProperty, offset);
        }

        public static Color GetColor(DependencyObject gradientStop)
        {
            if (gradientStop == null)
            {
                throw new ArgumentNullException("gradientStop");
            }

            return (Color)gradientStop.GetValue(ColorProperty);
        }

        public static void SetColor(DependencyObject gradientStop, Color color)
        {
            if (gradientStop == null)
            {
                throw new ArgumentNullException("gradientStop");
            }

            gradientStop.SetValue(ColorProperty, color);
        }

        public double? SelectedItemOffset
        {
            get => (double?)this.GetValue(SelectedItemOffsetProperty);
            set => this.SetValue(SelectedItemOffsetProperty, value);
        }

        #endregion Properties

        #region Protected Methods

        /// <summary>
        /// The generator handler is removed before it is added, so reapplying the template does not
        /// subscribe twice. The brush is built here only if the track exists; containers generated
        /// later trigger a rebuild through the status handler.
        /// </summary>
        public override void OnApplyTemplate()
        {
            this.ItemContainerGenerator.StatusChanged -= new EventHandler(OnItemGenerationStatusChanged);
            this.ItemContainerGenerator.StatusChanged += new EventHandler(OnItemGenerationStatusChanged);

            _partTrack = this.GetTemplateChild("PART_Track") as Border;
            if (_partTrack != null)
            {
                this.UpdateBrush();
            }

            base.OnApplyTemplate();
        }

        private void OnItemGenerationStatusChanged(object sender, EventArgs e)
        {
            // Only the ContainersGenerated status triggers a rebuild, because the containers must
            // exist before their attached values can be read.
            if (this.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                this.UpdateBrush();
            }
        }

        private void UpdateBrush()
        {
            if (_partTrack == null)
            {
                return;
            }

            // A new brush replaces the old one each time, so stops from earlier builds are
            // dropped.
            _brush = new LinearGradientBrush();

            // In relative coordinates, horizontal runs left to right along the vertical middle,
            // and vertical runs top to bottom along the horizontal middle.
            if (this.Orientation == Orientation.Horizontal)
            {
                _brush.StartPoint = new Point(0.0, 0.5);
                _brush.EndPoint = new Point(1.0, 0.5);
            }
            else
            {
                _brush.StartPoint = new Point(0.5, 0.0);
                _brush.EndPoint = new Point(0.5, 1.0);
            }

            for (int i = 0; i < Items.Count; i++)
            {
                // If any container is not available, the method returns early. _brush then holds
                // the partial brush, and the track keeps its previous background until a later
                // full build.
                if (!(ItemContainerGenerator.ContainerFromIndex(i) is GradientBarItem gradientStop))
                {
                    return;
                }

                // Stops are added in item order, so stop i matches item i; the index-based offset,
                // color and removal handlers depend on this.
                _brush.GradientStops.Add(
                    new GradientStop(
                        GetColor(gradientStop),
                        GetOffset(gradientStop)));
            }

            _partTrack.Background = _brush;
        }

        /// <summary>
        /// Class handler for Thumb.DragStarted bubbling up through the bar. The item is the
        /// GradientBarItem that GetVisualParent returns for the thumb; if there is none, the drag
        /// is ignored. The delta and completed handlers follow the same pattern.
        /// </summary>
        private static void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            if (sender is GradientBar gradientBar)
            {
                var thumb = e.OriginalSource as Thumb;
                GradientBarItem gradientStop = UiExtensions.GetVisualParent<GradientBarItem>(thumb);
                if (gradientStop != null)
                {
                    gradientBar.OnDragStarted(gradientStop);
                }
            }
        }

        /// <summary>
        /// Focuses the bar and selects the dragged item, then records its offset so OnDragCompleted
        /// can tell whether it moved.
        /// </summary>
        private void OnDragStarted(GradientBarItem item)
        {
            this.Focus();

            int index = ItemContainerGenerator.IndexFromContainer(item);
            SelectedIndex = index;

            _prevOffset = GradientBar.GetOffset(item);

            this.RaiseDragEvent(item, DragStartedEvent);
        }

        private static void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (sender is GradientBar gradientBar)
            {
                var thumb = e.OriginalSource as Thumb;
                GradientBarItem gradientStop = UiExtensions.GetVisualParent<GradientBarItem>(thumb);
                if (gradientStop != null)
                {
                    gradientBar.OnDragDelta(gradientStop);
                }
            }
        }

        /// <summary>
        /// The offset comes from the mouse position relative to the bar, as a fraction of its
        /// length, not from the thumb's delta. Example: mouse X=150 on a 300-wide horizontal bar
        /// gives 0.5; X=-20 gives about -0.067, which coercion clamps to 0. Math.Max with 1.0 keeps
        /// the divisor above zero before layout.
        /// </summary>
        private void OnDragDelta(GradientBarItem item)
        {
            Point mousePos = Mouse.GetPosition(this);

            if (Orientation == Orientation.Horizontal)
            {
                GradientBar.SetOffset(item, mousePos.X / Math.Max(ActualWidth, 1.0));
            }
            else
            {
                GradientBar.SetOffset(item, mousePos.Y / Math.Max(ActualHeight, 1.0));
            }

            // Raised after the offset is set, so the event args carry the new, clamped offset.
            this.RaiseDragEvent(item, DragDeltaEvent);
        }

        private static void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (sender is GradientBar gradientBar)
            {
                var thumb = e.OriginalSource as Thumb;
                GradientBarItem gradientStop = UiExtensions.GetVisualParent<GradientBarItem>(thumb);
                if (gradientStop != null)
                {
                    gradientBar.OnDragCompleted(gradientStop);
                }
            }
        }

        private void OnDragCompleted(GradientBarItem item)
        {
            // DragCompleted is always raised. SelectedItemOffset changes only when
            // DoubleUtil.AreClose reports that the final offset differs from the drag-start
            // offset.
            this.RaiseDragEvent(item, DragCompletedEvent);

            double offset = GetOffset(item);
            if (!DoubleUtil.AreClose(offset, _prevOffset))
            {
                SelectedItemOffset = offset;
            }
        }

        /// <summary>
        /// Args carry the item's index and its current offset, with this bar as the source.
        /// </summary>
        private void RaiseDragEvent(GradientBarItem item, RoutedEvent @event)
        {
            var args =
                new GradientBarDragEventArgs(
                    ItemContainerGenerator.IndexFromContainer(item),
                    GradientBar.GetOffset(item))
                {
                    RoutedEvent = @event,
                    Source = this
                };
            RaiseEvent(args);
        }

        /// <summary>
        /// Items that already are GradientBarItem serve as their own containers; any other item is
        /// wrapped in a new GradientBarItem.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is GradientBarItem);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GradientBarItem();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            // Removal raises no generator status change, so the matching stops are dropped here
            // to keep stop indices in line with item indices.
            if (e.Action == NotifyCollectionChangedAction.Remove && _brush != null && e.OldItems != null && e.OldStartingIndex >= 0)
            {
                // Removes at the same index once per removed item, because each removal shifts the
                // following stops down. Example: removing two items starting at index 1 from stops
                // [a,b,c,d] removes b, then c, leaving [a,d]. The loop stops early if the index
                // reaches the stop count.
                for (int i = 0; i < e.OldItems.Count && e.OldStartingIndex < _brush.GradientStops.Count; i++)
                {
                    _brush.GradientStops.RemoveAt(e.OldStartingIndex);
                }
            }
        }

        #endregion Protected Methods

        #region Private Method

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GradientBar gradientBar = (GradientBar)d;
            gradientBar.OnOrientationChanged();
        }

        /// <summary>
        /// Only the direction of the existing brush changes, and its stops are kept. Before the
        /// first build there is no brush, so nothing happens.
        /// </summary>
        private void OnOrientationChanged()
        {
            if (_brush == null)
            {
                return;
            }

            if (Orientation == Orientation.Horizontal)
            {
                _brush.StartPoint = new Point(0.0, 0.5);
                _brush.EndPoint = new Point(1.0, 0.5);
            }
            else
            {
                _brush.StartPoint = new Point(0.5, 0.0);
                _brush.EndPoint = new Point(0.5, 1.0);
            }
        }

        private static object OnCoerceSelectionMode(DependencyObject d, object baseValue)
        {
            return SelectionMode.Single;
        }

        /// <summary>
        /// Clamps to the range 0 to 1: 1.3 becomes 1.0, and -0.2 becomes 0.0.
        /// </summary>
        private static object OnOffsetCoerce(DependencyObject d, object baseValue)
        {
            double offset = (double)baseValue;
            return Math.Max(0.0, Math.Min(1.0, offset));
        }

        private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The owning bar comes from GetVisualParent on the container. If no bar is found, or
            // the generator does not know the container (index -1), the change is ignored.
            GradientBar gradientBar = UiExtensions.GetVisualParent<GradientBar>(d);
            if (gradientBar == null)
            {
                return;
            }

            int index = gradientBar.ItemContainerGenerator.IndexFromContainer(d);
            if (index != -1)
            {
                gradientBar.OnOffsetChanged(index, (double)e.NewValue);
            }
        }

        private void OnOffsetChanged(int index, double offset)
        {
            // Skipped while the brush has no stop at this index, for example before the first
            // complete build.
            if (_brush == null || _brush.GradientStops.Count <= index)
            {
                return;
            }

            _brush.GradientStops[index].Offset = offset;
        }

        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GradientBar gradientBar = UiExtensions.GetVisualParent<GradientBar>(d);
            if (gradientBar == null)
            {
                return;
            }

            int index = gradientBar.ItemContainerGenerator.IndexFromContainer(d);
            if (index != -1)
            {
                gradientBar.OnColorChanged(index, (Color)e.NewValue);
            }
        }

        private void OnColorChanged(int index, Color color)
        {
            if (_brush == null || _brush.GradientStops.Count <= index)
            {
                return;
            }

            _brush.GradientStops[index].Color = color;
        }

        #endregion Private Method
    }

    /// <summary>
    /// Container for one gradient stop; its static constructor overrides the default style key with
    /// this type.
    /// </summary>
    public class GradientBarItem : ListBoxItem
    {
        #region Constructors

        static GradientBarItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(GradientBarItem),
                new FrameworkPropertyMetadata(typeof(GradientBarItem)));
        }

        #endregion Constructors
    }

    /// <summary>
    /// Places each child at its attached Offset along the bar, centred on that point and stretched
    /// across the bar's thickness.
    /// </summary>
    public class GradientBarPanel : Panel
    {
        #region Public Properties

        /// <summary>
        /// Shares GradientBar's Orientation property; here a change only triggers a new arrange.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            GradientBar.OrientationProperty.AddOwner(
                typeof(GradientBarPanel),
                new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsArrange));

        public Orientation Orientation
        {
            get => (Orientation) GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Children are measured with unlimited space, so DesiredSize is their natural size; the
        /// panel itself requests zero size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            availableSize = new Size(double.PositiveInfinity, double.PositiveInfinity);

            foreach (UIElement child in InternalChildren.OfType<UIElement>())
            {
                child.Measure(availableSize);
            }

            return default(Size);
        }

        /// <summary>
        /// Each child is centred on its offset. Example: on a 200-wide horizontal panel, a 10-wide
        /// child at offset 0.25 is placed at X = 200*0.25 - 5 = 45. Children at offset 0 or 1
        /// extend half their length beyond the panel's edge.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            bool isVertical = this.Orientation == Orientation.Vertical;

            foreach (UIElement child in InternalChildren.OfType<UIElement>())
            {
                Size childSize = child.DesiredSize;
                double offset = GradientBar.GetOffset(child);
                Point childOffset = default(Point);

                if (isVertical)
                {
                    childOffset.X = 0;
                    childOffset.Y = finalSize.Height * offset - childSize.Height / 2;
                    childSize.Width = finalSize.Width;
                }
                else
                {
                    childOffset.X = finalSize.Width * offset - childSize.Width / 2;
                    childOffset.Y = 0;
                    childSize.Height = finalSize.Height;
                }

                child.Arrange(new Rect(childOffset, childSize));
            }

            return finalSize;
        }

        #endregion Protected Methods
    }

    /// <summary>
    /// Data for the bar's drag events: the item's index and its offset at the moment the event is
    /// raised.
    /// </summary>
    public class GradientBarDragEventArgs : RoutedEventArgs
    {
        #region Constructors

        public GradientBarDragEventArgs(int index, double offset)
        {
            this.Index = index;
            this.Offset = offset;
        }

        #endregion Constructors

        #region Properties

        public int Index { get; }
        public double Offset { get; }

        #endregion Properties
    }
}
