namespace BelleRo.ScreenDesigner.Core.Editor
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using BelleRo.ScreenDesigner.Core.Contracts;
    using BelleRo.ScreenDesigner.Core.Extensions;
    using BelleRo.ScreenDesigner.Core.Helpers;
    using Bellero.Shared.Helpers;
    using Clipboard = System.Windows.Clipboard;

#nullable enable

    /// <summary>
    /// Screen canvas control.
    /// </summary>
    public sealed partial class ScreenCanvas : FrameworkElement, IScrollInfo, IElementHost
    {
        /// <summary>
        /// Value 0.5 is the midpoint in relative units of 0 to 1, so it marks the centre of a
        /// visual when used as a render transform origin.
        /// </summary>
        internal const double RenderOrigin = 0.5;

        /// <summary>
        /// Identifies the <see cref="Background"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="Background"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty BackgroundProperty = Panel.BackgroundProperty.AddOwner(typeof(ScreenCanvas),
            new FrameworkPropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// Identifies the <see cref="ScreenBackground"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="ScreenBackground"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty ScreenBackgroundProperty =
            RegisterProperty<SolidColorBrush>(nameof(ScreenBackground), Brushes.DimGray,
                OnGridStyleChanged);

        /// <summary>
        /// Identifies the <see cref="GridBrush"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="GridBrush"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty GridBrushProperty =
            RegisterProperty<SolidColorBrush>(nameof(GridBrush), Brushes.Silver,
                OnGridStyleChanged);

        /// <summary>
        /// Identifies the <see cref="GridSize"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="GridSize"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty GridSizeProperty =
            RegisterProperty(nameof(GridSize), new Size(20, 20),
                OnGridStyleChanged);

        /// <summary>
        /// Identifies the <see cref="GridMode"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="GridMode"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty GridModeProperty =
            RegisterProperty(nameof(GridMode), Editor.GridMode.None,
                OnGridStyleChanged);

        /// <summary>
        /// Identifies the <see cref="SnapToGrid"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="SnapToGrid"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty SnapToGridProperty =
            RegisterProperty<bool>(nameof(SnapToGrid));

        /// <summary>
        /// Identifies the <see cref="ShowCursorLine"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="ShowCursorLine"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty ShowCursorLineProperty =
            RegisterProperty<bool>(nameof(ShowCursorLine));

        /// <summary>
        /// Identifies the <see cref="CursorBrushProperty"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="CursorBrushProperty"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty CursorBrushProperty =
            RegisterProperty<Brush>(
                nameof(CursorBrush),
                Color.FromArgb(128, 0, 255, 0).ConvertToBrush(),
                OnCursorBrushChanged);

        /// <summary>
        /// Identifies the <see cref="SelectionStroke"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="SelectionStroke"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty SelectionStrokeProperty =
            RegisterProperty<Brush>(
                nameof(SelectionStroke),
                Color.FromArgb(200, 169, 169, 169).ConvertToBrush(),
                OnSelectionStrokeChanged);

        /// <summary>
        /// Identifies the <see cref="SelectionFill"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="SelectionFill"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty SelectionFillProperty =
            RegisterProperty<Brush>(
                nameof(SelectionFill),
                Color.FromArgb(60, 50, 50, 50).ConvertToBrush(),
                OnSelectionFillChanged);

        /// <summary>
        /// Identifies the <see cref="LayoutGuideLinePen"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="LayoutGuideLinePen"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty LayoutGuideLinePenProperty =
            RegisterProperty(
                nameof(LayoutGuideLinePen),
                new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 255, 255)), 1)
                {
                    // Dashes and gaps of 3 pen widths each, offset by 1, so the guide lines show
                    // as broken lines and read apart from solid grid lines.
                    DashStyle = new DashStyle(new double[] {3, 3}, 1),
                },
                OnLayoutGuideLinesChanged);

        /// <summary>
        /// Identifies the <see cref="ScreenXProperty"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="ScreenX"/> dependency property.
        /// </returns>
        private static readonly DependencyPropertyKey ScreenXPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(ScreenX), typeof(double), typeof(ScreenCanvas), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Identifies the <see cref="ScreenX"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="ScreenX"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty ScreenXProperty = ScreenXPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="ScreenY"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="ScreenY"/> dependency property.
        /// </returns>
        private static readonly DependencyPropertyKey ScreenYPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(ScreenY), typeof(double), typeof(ScreenCanvas), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Identifies the <see cref="ScreenY"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="ScreenY"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty ScreenYProperty = ScreenYPropertyKey.DependencyProperty;

        /// <summary>
        /// Read-only keys: only this class can write the cursor position; bindings only see the
        /// public property.
        /// </summary>
        private static readonly DependencyPropertyKey CursorPositionXPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(CursorPositionX), typeof(double), typeof(ScreenCanvas), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Identifies the <see cref="CursorPositionX"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="CursorPositionX"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty CursorPositionXProperty = CursorPositionXPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey CursorPositionYPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(CursorPositionY), typeof(double), typeof(ScreenCanvas), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Identifies the <see cref="CursorPositionY"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="CursorPositionY"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty CursorPositionYProperty = CursorPositionYPropertyKey.DependencyProperty;

        /// <summary>
        /// Empty until the first arrange runs; after that it holds the screen bounds or the union
        /// of the selected items' bounds.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedAreaPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(SelectedArea), typeof(Rect), typeof(ScreenCanvas), new FrameworkPropertyMetadata(Rect.Empty));

        /// <summary>
        /// Identifies the <see cref="SelectedAreaProperty"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="SelectedAreaProperty"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty SelectedAreaProperty = SelectedAreaPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="RootElement"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="RootElement"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty RootElementProperty = DependencyProperty.Register(
            nameof(RootElement), typeof(IContainerElement), typeof(ScreenCanvas),
            new FrameworkPropertyMetadata(OnRootElementChanged));

        /// <summary>
        /// Identifies the <see cref="ScreenWidth"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="ScreenWidth"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty ScreenWidthProperty =
            RegisterPropertyAffectsRenderAndMeasure(
                nameof(ScreenWidth), 1024d, OnScreenSizeChanged);

        /// <summary>
        /// Identifies the <see cref="ScreenHeight"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="ScreenHeight"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty ScreenHeightProperty =
            RegisterPropertyAffectsRenderAndMeasure(
                nameof(ScreenHeight), 768d, OnScreenSizeChanged);

        /// <summary>
        /// Identifies the <see cref="ScaleProperty"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="ScaleProperty"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty ScaleProperty =
            RegisterProperty(
                nameof(Scale),
                1d,
                OnScaleChanged,
                CoerceScale);

        /// <summary>
        /// Identifies the <see cref="CloneModifierKeyProperty"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="CloneModifierKeyProperty"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty CloneModifierKeyProperty =
            RegisterProperty(nameof(CloneModifierKey), ModifierKeys.Control);

        /// <summary>
        /// Identifies the <see cref="SelectedItemProperty"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="SelectedItemProperty"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty SelectedItemProperty = Selector.SelectedItemProperty.AddOwner(
            typeof(ScreenCanvas),
            new FrameworkPropertyMetadata(OnSelectedItemChanged, CoerceSelectedItem));

        /// <summary>
        /// Identifies the <see cref="IsDraggingProperty"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="IsDraggingProperty"/> dependency property.
        /// </returns>
        private static readonly DependencyPropertyKey IsDraggingPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(IsDragging), typeof(bool), typeof(ScreenCanvas),
            new FrameworkPropertyMetadata(false, OnIsDraggingPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="IsDragging"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="IsDragging"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty IsDraggingProperty = IsDraggingPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="ContextMenuItemTemplate"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="ContextMenuItemTemplate"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty ContextMenuItemTemplateProperty = RegisterProperty<DataTemplate?>(nameof(ContextMenuItemTemplate));

        /// <summary>
        /// Layer order sets the drawing order: LowerLayers hold the element container and
        /// HigherLayers paint over it in the order they are added in the constructor.
        /// </summary>
        private readonly GridLinesLayer _gridLinesLayer;
        private readonly HairlineCursorLayer _cursorLayer;
        private readonly SelectionRectLayer _selectionRectLayer;
        private readonly SelectionLayer _selectionLayer;
        private readonly SecondarySelectionLayer _secondarySelectionLayer;
        private readonly ActionControlLayer _actionControlLayer;

        /// <summary>
        /// Null when no left-button drag is running; many drag helpers dereference it without a
        /// check, so they may only run between mouse-down and OnDragCompleted.
        /// </summary>
        private DragInfo? _dragInfo;
        private bool _showSecondarySelection;
        private RenderingQueue? _renderingQueue;
        /// <summary>
        /// Holds for one arrange pass only; ArrangeLayers sets it back to false after it redraws.
        /// </summary>
        private bool _redrawElementsOnArrange;

        /// <summary>
        /// Class-level metadata overrides run once for the type, so every instance is focusable,
        /// accepts drops and clips to bounds by default.
        /// </summary>
        static ScreenCanvas()
        {
            // Layout rounding stays off so zoomed and translated coordinates keep their fractional
            // values.
            UseLayoutRoundingProperty.OverrideMetadata(typeof(ScreenCanvas), new FrameworkPropertyMetadata(false));
            AllowDropProperty.OverrideMetadata(typeof(ScreenCanvas), new FrameworkPropertyMetadata(true));
            FocusableProperty.OverrideMetadata(typeof(ScreenCanvas), new FrameworkPropertyMetadata(true));
            ClipToBoundsProperty.OverrideMetadata(typeof(ScreenCanvas), new FrameworkPropertyMetadata(true));

            EventManager.RegisterClassHandler(typeof(ScreenCanvas), Mouse.LostMouseCaptureEvent, new MouseEventHandler(OnLostMouseCapture));
            // The handler is registered on UIElement, not on this class, so Escape ends the
            // advanced edit executor whichever element has focus.
            EventManager.RegisterClassHandler(typeof(UIElement), KeyDownEvent, new KeyEventHandler(OnGlobalKeyDown));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenCanvas"/> class.
        /// </summary>
        public ScreenCanvas()
        {
            // The info provider and the selection collection are created before any layer, because
            // layer constructors and the selection handler may read them.
            InfoProvider = new ElementInfoProvider(this);
            SelectedItems = new SelectedElementsCollection(this);
            SelectedItems.CollectionChanged += OnSelectedItemsCollectionChanged;

            // The element container is the only lower layer, so GetVisualChild index 0 is always
            // the container.
            Container = new ElementContainer(this);
            LowerLayers.Add(Container);

            _gridLinesLayer = new GridLinesLayer(this);
            HigherLayers.Add(_gridLinesLayer);

            // The cursor layer takes the current brush here; later changes reach it through
            // OnCursorBrushChanged.
            _cursorLayer = new HairlineCursorLayer(this) { CursorBrush = CursorBrush };
            HigherLayers.Add(_cursorLayer);

            _selectionLayer = new SelectionLayer(this);
            HigherLayers.Add(_selectionLayer);

            _secondarySelectionLayer = new SecondarySelectionLayer(this);
            HigherLayers.Add(_secondarySelectionLayer);

            _actionControlLayer = new ActionControlLayer(this);
            HigherLayers.Add(_actionControlLayer);

            _selectionRectLayer = new SelectionRectLayer(this) { Fill = SelectionFill, Stroke = SelectionStroke };
            HigherLayers.Add(_selectionRectLayer);

            // One shared transform group means zoom and pan move the elements, grid and selection
            // layers together.
            var transformGroup = new TransformGroup();
            _scale = new ScaleTransform();
            _translate = new TranslateTransform();
            transformGroup.Children.Add(_scale);
            transformGroup.Children.Add(_translate);

            Container.RenderTransform = transformGroup;
            _gridLinesLayer.RenderTransform = transformGroup;
            _selectionLayer.RenderTransform = transformGroup;
            _secondarySelectionLayer.RenderTransform = transformGroup;
            // The action control layer only takes the translation, so its controls pan with the
            // content but keep their size when zoomed.
            _actionControlLayer.RenderTransform = _translate;

            _translate.Changed += OnTranslateChanged;

            // The controller changes _scale and _translate directly; ZoomChanged copies the scale
            // back into the Scale property.
            ZoomPanController = new ZoomPanController(Container, this, _translate, _scale);
            ZoomPanController.ZoomChanged += OnScaleChanged;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Registers a dependency property with the specified property name, default value, and property changed callback.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="name">The name of the property.</param>
        /// <param name="defaultValue">The default value of the property.</param>
        /// <param name="propertyChangedCallback">The property changed callback.</param>
        /// <param name="coerceValueCallback">The coerce value callback.</param>
        /// <returns>The dependency property.</returns>
        private static DependencyProperty RegisterProperty<T>([SuppressMessage("Naming", "MA0049:Type name should not match containing namespace", Justification = "Ignored")] string name, [SuppressMessage("Naming", "MA0049:Type name should not match containing namespace", Justification = "Ignored")] T defaultValue = default!, PropertyChangedCallback? propertyChangedCallback = null, CoerceValueCallback? coerceValueCallback = null)
        {
            // Leaving out the callbacks passes null, which registers the property with no change
            // handler and no coercion.
            return DependencyProperty.Register(
                name,
                typeof(T),
                typeof(ScreenCanvas),
                new FrameworkPropertyMetadata(defaultValue, propertyChangedCallback: propertyChangedCallback, coerceValueCallback: coerceValueCallback));
        }

        /// <summary>
        /// Registers a dependency property that affects rendering and measuring.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="name">The name of the property.</param>
        /// <param name="defaultValue">The default value of the property.</param>
        /// <param name="propertyChangedCallback">The property changed callback.</param>
        /// <param name="coerceValueCallback">The coerce value callback.</param>
        /// <returns>The registered dependency property.</returns>
        private static DependencyProperty RegisterPropertyAffectsRenderAndMeasure<T>(
            [SuppressMessage("Naming", "MA0049:Type name should not match containing namespace", Justification = "Ignored")]
            string name,
            [SuppressMessage("Naming", "MA0049:Type name should not match containing namespace", Justification = "Ignored")]
            T defaultValue = default!,
            PropertyChangedCallback? propertyChangedCallback = null,
            CoerceValueCallback? coerceValueCallback = null)
        {
            // AffectsMeasure plus AffectsRender: a change to these properties runs measure and
            // render again without an explicit call.
            return DependencyProperty.Register(name, typeof(T), typeof(ScreenCanvas),
                new FrameworkPropertyMetadata(
                    defaultValue,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    propertyChangedCallback,
                    coerceValueCallback));
        }

        /// <summary>
        /// Event handler for the GridStyleChanged event.
        /// </summary>
        /// <param name="d">The DependencyObject that raised the event.</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs that contains the event data.</param>
        private static void OnGridStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The name of the variable does not matter; the sender is always a ScreenCanvas
            // because these properties are registered on that type only.
            ScreenCanvas objectToBeDrawn = (ScreenCanvas)d;
            // The flag is true only when GridMode itself changed, so a brush or size change leaves
            // the mode-dependent work alone.
            objectToBeDrawn._gridLinesLayer.Invalidate(e.Property == GridModeProperty);
        }

        /// <summary>
        /// Callback method invoked when the cursor brush property of the ScreenCanvas is changed.
        /// </summary>
        /// <param name="d">The DependencyObject that raised the event.</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs that contains the old and new values of the property.</param>
        private static void OnCursorBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScreenCanvas)d)._cursorLayer.CursorBrush = e.NewValue as Brush;
        }

        /// <summary>
        /// Called when the selection stroke property changes.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event data.</param>
        private static void OnSelectionStrokeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScreenCanvas objectToBeDrawn = (ScreenCanvas)d;
            objectToBeDrawn._selectionRectLayer.Stroke = e.NewValue as Brush;
        }

        /// <summary>
        /// Called when the selection fill property changes.
        /// </summary>
        /// <param name="d">The object the property belongs to.</param>
        /// <param name="e">The event data.</param>
        private static void OnSelectionFillChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScreenCanvas objectToBeDrawn = (ScreenCanvas)d;
            objectToBeDrawn._selectionRectLayer.Fill = e.NewValue as Brush;
        }

        /// <summary>
        /// Event handler for when the layout guide lines are changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event data.</param>
        private static void OnLayoutGuideLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScreenCanvas objectToBeDrawn = (ScreenCanvas)d;
            // true means the next arrange also redraws every element, since guide lines can be
            // drawn by the elements themselves.
            objectToBeDrawn.Invalidate(true);
        }

        /// <summary>
        /// Event handler for the <see cref="ScreenWidthProperty"/> and <see cref="ScreenHeightProperty"/> property changed events.
        /// </summary>
        /// <param name="d">The dependency object that triggered the event.</param>
        /// <param name="e">The event data.</param>
        private static void OnScreenSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScreenCanvas screenControl = (ScreenCanvas)d;
            // The extent depends on screen size, so measure must run again as well as render.
            screenControl.InvalidateMeasure();
            screenControl.InvalidateVisual();
        }

        /// <summary>
        /// Called when the root element property changes.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event data.</param>
        private static void OnRootElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScreenCanvas)d).OnRootElementChanged(e.OldValue as IContainerElement, e.NewValue as IContainerElement);
        }

        /// <summary>
        /// Replaces the old root element with the new one.
        /// </summary>
        /// <param name="oldElement">The old root element.</param>
        /// <param name="newElement">The new root element.</param>
        private void OnRootElementChanged(IContainerElement? oldElement, IContainerElement? newElement)
        {
            // The old root is taken out first so the same element can be set again without a
            // duplicate entry.
            if (oldElement != null)
            {
                Children.Remove(oldElement);
            }

            if (newElement != null)
            {
                // The root may already be in Children, for example when it was added before being
                // set as root.
                if (!Children.Contains(newElement))
                {
                    Children.Add(newElement);
                }

                // A root without an explicit size takes the screen size, rounded to whole pixels.
                // For example 1024.4 gives 1024.
                if (!newElement.Width.HasValue)
                {
                    ((IElement)newElement)["ActualWidth"] = ScreenWidth.RoundToInt();
                }

                if (!newElement.Height.HasValue)
                {
                    ((IElement)newElement)["ActualHeight"] = ScreenHeight.RoundToInt();
                }
            }

            // Raised after the child list and size are updated, so handlers see the new root in
            // place.
            RootElementChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets the current action.
        /// </summary>
        public EditorAction CurrentAction { get; private set; }

        /// <summary>
        /// Keyed per command name; a missing key reads as null from GetCommandState.
        /// </summary>
        private readonly Dictionary<string, object> _commandStates = new Dictionary<string, object>();

        /// <summary>
        /// Starts true so the first measure computes the element bounds.
        /// </summary>
        private bool _elementBoundsChanged = true;
        /// <summary>
        /// The zoom reset runs on the first Loaded only; later reloads keep the user's zoom and
        /// pan.
        /// </summary>
        private bool _initialLoad = true;

        /// <summary>
        /// Gets the element lookup.
        /// </summary>
        /// <value>
        /// The element lookup.
        /// </value>
        public ElementLookup ElementLookup { get; } = new ElementLookup();

        /// <summary>
        /// Gets or sets the root element.
        /// </summary>
        public IContainerElement? RootElement
        {
            get { return GetValue(RootElementProperty) as IContainerElement; }
            set { SetValue(RootElementProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background for this <see cref="ScreenCanvas" />.
        /// </summary>
        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="Brush"/> used for the screen background.
        /// </summary>
        /// <returns>
        /// The <see cref="Brush"/> used for the screen background.
        /// The default is a solid color brush of value #666666.
        /// </returns>
        public Brush ScreenBackground
        {
            get { return (Brush)GetValue(ScreenBackgroundProperty); }
            set { SetValue(ScreenBackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the grid brush.
        /// </summary>
        /// <value>The grid brush.</value>
        public Brush GridBrush
        {
            get { return (Brush)GetValue(GridBrushProperty); }
            set { SetValue(GridBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the grid size.
        /// </summary>
        /// <value>The grid size.</value>
        public Size GridSize
        {
            get { return (Size)GetValue(GridSizeProperty); }
            set { SetValue(GridSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the grid mode.
        /// </summary>
        /// <value>The grid mode.</value>
        public GridMode GridMode
        {
            get { return (GridMode)GetValue(GridModeProperty); }
            set { SetValue(GridModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether elements should snap to the grid.
        /// </summary>
        public bool SnapToGrid
        {
            get { return (bool)GetValue(SnapToGridProperty); }
            set { SetValue(SnapToGridProperty, value); }
        }

        /// <summary>
        /// Gets or sets the cursor brush.
        /// </summary>
        /// <value>The cursor brush.</value>
        public Brush CursorBrush
        {
            get { return (Brush)GetValue(CursorBrushProperty); }
            set { SetValue(CursorBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selection stroke.
        /// </summary>
        /// <value>The selection stroke.</value>
        public Brush SelectionStroke
        {
            get { return (Brush)GetValue(SelectionStrokeProperty); }
            set { SetValue(SelectionStrokeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selection fill.
        /// </summary>
        /// <value>The selection fill.</value>
        public Brush SelectionFill
        {
            get { return (Brush)GetValue(SelectionFillProperty); }
            set { SetValue(SelectionFillProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show cursor line].
        /// </summary>
        public bool ShowCursorLine
        {
            get { return (bool)GetValue(ShowCursorLineProperty); }
            set { SetValue(ShowCursorLineProperty, value); }
        }

        /// <summary>
        /// Gets or sets the layout guide line pen.
        /// </summary>
        /// <value>The layout guide line pen.</value>
        public Pen LayoutGuideLinePen
        {
            get { return (Pen)GetValue(LayoutGuideLinePenProperty); }
            set { SetValue(LayoutGuideLinePenProperty, value); }
        }

        /// <summary>
        /// Gets or sets the screen X.
        /// </summary>
        /// <value>The screen X.</value>
        public double ScreenX
        {
            get { return (double)GetValue(ScreenXProperty); }
            private set { SetValue(ScreenXPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the screen Y.
        /// </summary>
        /// <value>The screen Y.</value>
        public double ScreenY
        {
            get { return (double)GetValue(ScreenYProperty); }
            private set { SetValue(ScreenYPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the cursor positionX.
        /// </summary>
        /// <value>The cursor positionX.</value>
        public double CursorPositionX
        {
            get { return (double)GetValue(CursorPositionXProperty); }
            private set { SetValue(CursorPositionXPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the cursor positionY.
        /// </summary>
        /// <value>The cursor positionY.</value>
        public double CursorPositionY
        {
            get { return (double)GetValue(CursorPositionYProperty); }
            private set { SetValue(CursorPositionYPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the selected area.
        /// </summary>
        /// <value>The selected area.</value>
        public Rect SelectedArea
        {
            get { return (Rect)GetValue(SelectedAreaProperty); }
            private set { SetValue(SelectedAreaPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the width of the screen.
        /// </summary>
        /// <value>The width of the screen.</value>
        public double ScreenWidth
        {
            get { return (double)GetValue(ScreenWidthProperty); }
            set { SetValue(ScreenWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the height of the screen.
        /// </summary>
        /// <value>The height of the screen.</value>
        public double ScreenHeight
        {
            get { return (double)GetValue(ScreenHeightProperty); }
            set { SetValue(ScreenHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is dragging.
        /// </summary>
        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            private set { SetValue(IsDraggingPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        /// <value>The scale.</value>
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the clone modifier key.
        /// </summary>
        public ModifierKeys CloneModifierKey
        {
            get { return (ModifierKeys)GetValue(CloneModifierKeyProperty); }
            set { SetValue(CloneModifierKeyProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        public object? SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Gets an enumerator for the items in the visual tree of this instance of
        /// the <see cref="ScreenCanvas" />.
        /// </summary>
        /// <value>The logical children.</value>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                // Logical order matches visual order: the lower layers, then the elements, then
                // the higher layers.
                foreach (UIElement item in LowerLayers)
                {
                    yield return item;
                }

                foreach (IElement item in Children)
                {
                    yield return item;
                }

                foreach (UIElement item in HigherLayers)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Gets the direct child elements of this instance of the <see cref="ScreenCanvas" />.
        /// </summary>
        /// <returns>The direct child elements of this <see cref="ScreenCanvas" /> element.</returns>
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public ElementCollection Children
        {
            get { return Container.Children; }
        }

        /// <summary>
        /// Created lazily because the constructor adds layers to these collections before any other
        /// use.
        /// </summary>
        private UIElementCollection? _lowerLayers;

        private UIElementCollection LowerLayers
        {
            get { return _lowerLayers ?? (_lowerLayers = new UIElementCollection(this, this)); }
        }

        private UIElementCollection? _higherLayers;

        private UIElementCollection HigherLayers
        {
            get { return _higherLayers ?? (_higherLayers = new UIElementCollection(this, this)); }
        }

        /// <summary>
        /// Elements are not counted separately: they are visual children of Container, which sits
        /// in LowerLayers.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return LowerLayers.Count + HigherLayers.Count; }
        }

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        public SelectedElementsCollection SelectedItems { get; }

        /// <summary>
        /// Gets the InfoProvider.
        /// </summary>
        /// <value>The InfoProvider.</value>
        internal ElementInfoProvider InfoProvider { get; }

        /// <summary>
        /// Gets the zoom pan controller
        /// </summary>
        /// <value>The ZoomPanController.</value>
        public ZoomPanController ZoomPanController { get; }

        public ElementContainer Container { get; }

        /// <summary>
        /// Gets the extensions.
        /// </summary>
        public IEditorExtensions? Extensions { get; internal set; }

        /// <summary>
        /// Occurs when the selection changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler? SelectionChanged;

        /// <summary>
        /// Occurs when the elements changed.
        /// </summary>
        public event ElementCollectionChangedEventHandler? ElementsChanged;

        /// <summary>
        /// Occurs when the rootElement changed
        /// </summary>

        public event EventHandler? RootElementChanged;

        /// <summary>
        /// Switching this flag swaps the primary selection layer and the handle layer, so both are
        /// never enabled together.
        /// </summary>
        private bool _isSecondarySelection;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is secondary selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is secondary selected; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// Used only for path handler.
        /// </remarks>
        public bool IsSecondarySelection
        {
            get
            {
                return _isSecondarySelection;
            }

            set
            {
                if (_isSecondarySelection == value)
                {
                    return;
                }

                _isSecondarySelection = value;
                _secondarySelectionLayer.Enabled = value;
                // A handle index from an earlier secondary selection is cleared so it cannot point
                // at the wrong handle.
                _secondarySelectionLayer.SelectedHandleId = 0;
                // The action controls go with the primary selection layer and are hidden while
                // handles are edited.
                _selectionLayer.Enabled = _actionControlLayer.Enabled = !value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is advanced edit mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is advanced edit; otherwise, <c>false</c>.
        /// </value>
        public bool IsAdvancedEdit { get; private set; }

        /// <summary>
        /// Gets or sets the context menu item template.
        /// </summary>
        /// <value>The context menu item template.</value>
        public DataTemplate? ContextMenuItemTemplate
        {
            get { return GetValue(ContextMenuItemTemplateProperty) as DataTemplate; }
            set { SetValue(ContextMenuItemTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        public object? UniqueId { get; set; }

        /// <summary>
        /// Subscribing in Loaded and unsubscribing in Unloaded keeps the static event from holding
        /// the canvas after it leaves the tree.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            GlobalMouseHandler.GlobalMouseDown += OnGlobalMouseDown;

            if (_initialLoad)
            {
                _initialLoad = false;
                // true is passed on the first load only; Reset is called with false when a
                // viewport resize refits the screen.
                ZoomPanController.Reset(true);
            }

            Invalidate(false);
        }

        internal void BeginAdvancedEdit()
        {
            ChangeAdvancedEditMode(true);
        }

        internal void EndAdvancedEdit()
        {
            ChangeAdvancedEditMode(false);
            IsSecondarySelection = false;
        }

        /// <summary>
        /// Both selection layers are invalidated because the mode changes how each one draws.
        /// </summary>
        private void ChangeAdvancedEditMode(bool enable)
        {
            IsAdvancedEdit = enable;
            _secondarySelectionLayer.Invalidate();
            _selectionLayer.Invalidate();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // An advanced edit executor left on an unloaded canvas would keep receiving input, so
            // it is cleared here.
            AdvancedEditManager.Instance.ClearExecutor();
            GlobalMouseHandler.GlobalMouseDown -= OnGlobalMouseDown;
        }

        void IElementHost.NotifyElementsCollectionChanged(ElementCollectionChangedEventArgs e)
        {
            Dispatcher.VerifyAccess();
            // Arrow-key moves not yet recorded are pushed first, so undo history keeps them in
            // order before this change.
            PushPendingArrowKeyChangesToUndoStack(delayed: false);
            AdvancedEditManager.Instance.ClearExecutor();

            // Z-order actions only reorder the elements, so a redraw is enough and the selection
            // and lookup stay as they are.
            if (CurrentAction is >= EditorAction.BringToFront and <= EditorAction.SendToBack)
            {
                Invalidate(false);
            }
            else
            {
                // The lookup is updated before bounds are recalculated and before ElementsChanged
                // is raised, so handlers see a current lookup.
                ElementLookup.Update(e);
                if (!e.Added)
                {
                    // On removal the selection is cleared, so it never keeps an element that is no
                    // longer in the tree.
                    SelectedItems.Clear();
                }

                ((IElementHost)this).NotifyElementsBoundsChanged();
                ElementsChanged?.Invoke(this, e);
            }

            InvalidateCommands();
        }

        void IElementHost.NotifyElementsBoundsChanged()
        {
            Dispatcher.VerifyAccess();
            _elementBoundsChanged = true;
            Invalidate(false);
        }

        /// <summary>
        /// Gets the editor extension of the given type.
        /// </summary>
        /// <typeparam name="T">The extension type.</typeparam>
        /// <returns>The extension, or null when not available.</returns>
        public T? GetExtension<T>()
            where T : class, IEditorExtension
        {
            // The Extensions reference is read once so a concurrent reset cannot make it null
            // between the check and the call.
            var extensions = Extensions;
            if (extensions == null)
            {
                return default;
            }

            return extensions.GetExtension<T>();
        }

        void IElementHost.InvalidateElement(IElement element, bool measure)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            Dispatcher.VerifyAccess();
            // Combined with the old value: a call with measure false keeps a pending bounds
            // update set by an earlier call.
            _elementBoundsChanged |= measure;
            // The queue is created on first use and emptied in ArrangeLayers.
            if (_renderingQueue == null)
            {
                _renderingQueue = new RenderingQueue();
            }

            _renderingQueue.Enqueue(new InvalidationRequest(element));
            Invalidate(false);
        }

        private void InvalidateCommands()
        {
            GetExtension<IEditorCommands>()?.InvalidateCanExecute(GetContext());
        }

        /// <summary>
        /// Gets the editor context for this canvas.
        /// </summary>
        /// <returns>The editor context.</returns>
        public EditorContext GetContext()
        {
            return EditorContext.FromScreen(this);
        }

        /// <summary>
        /// Removes the selected elements.
        /// </summary>
        public void RemoveSelected()
        {
            Dispatcher.VerifyAccess();
            // ToList takes a copy, because removing elements changes SelectedItems through
            // NotifyElementsCollectionChanged.
            foreach (var element in SelectedItems.ToList())
            {
                // Nested elements are removed from their parent; top-level elements come straight
                // from Children.
                var parent = element.GetParent();
                if (parent != null)
                {
                    parent.Children.Remove(element);
                }
                else
                {
                    Children.Remove(element);
                }
            }
        }

        /// <summary>
        /// Invalidates the secondary selection handles.
        /// </summary>
        public void InvalidateHandles()
        {
            if (_secondarySelectionLayer.Enabled)
            {
                _secondarySelectionLayer.Invalidate();
            }
        }

        /// <summary>
        /// Invalidates the canvas layers and layout.
        /// </summary>
        /// <param name="redrawElements">if set to <c>true</c> elements are redrawn on arrange.</param>
        public void Invalidate(bool redrawElements = false)
        {
            Dispatcher.VerifyAccess();
            // The last call wins; a later call with false overrides a pending true.
            _redrawElementsOnArrange = redrawElements;
            // While invalidation is suspended, only a dirty flag is set; Suspend.Dispose repeats
            // the call when the count drops to 0.
            if (_suspendCount != 0)
            {
                _renderDirty = true;
                return;
            }

            _renderDirty = false;
            // The primary selection layer and, when enabled, the secondary selection handles are
            // invalidated.
            _selectionLayer.Invalidate();
            InvalidateHandles();
            _actionControlLayer.Invalidate();
            InvalidateMeasure();
            InvalidateArrange();
            Container.InvalidateVisual();
        }

        protected override Visual GetVisualChild(int index)
        {
            // Index 0 up to LowerLayers.Count - 1 is the lower layers; higher indexes are shifted
            // into HigherLayers.
            if (index < LowerLayers.Count)
            {
                return LowerLayers[index];
            }

            index -= LowerLayers.Count;
            return HigherLayers[index];
        }

        /// <summary>
        /// Returns the scrollable extent instead of the available size, so a host ScrollViewer
        /// sizes its scroll bars from the content.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var oldExtent = Extent;
            var viewportChanged = availableSize != _viewPortSize;
            if (viewportChanged)
            {
                _viewPortSize = availableSize;
            }

            // Measured before CalculateExtent because the container's size is set inside it for
            // the next pass.
            _actionControlLayer.Measure(availableSize);
            Container.Measure(availableSize);
            CalculateExtent();

            if (oldExtent != Extent || viewportChanged)
            {
                OnScrollChanged();
                // In fit-to-size mode a viewport change refits the screen, but not while this
                // editor holds the mouse for a drag, so content does not jump under the cursor.
                if (ZoomPanController.IsFitToSize && viewportChanged)
                {
                    if (Mouse.LeftButton != MouseButtonState.Pressed || !IsCapturedBySelfOrChildren())
                    {
                        ZoomPanController.Reset(false);
                    }
                }
            }

            return Extent;
        }

        /// <summary>
        /// True when mouse capture sits on any visual inside a ScreenEditorControl, not just on
        /// this canvas.
        /// </summary>
        private static bool IsCapturedBySelfOrChildren()
        {
            if (!(Mouse.Captured is Visual captured))
            {
                return false;
            }

            return captured.EnumerateSelfAndAncestors().OfType<ScreenEditorControl>().Any();
        }

        /// <summary>
        /// Extent is the screen rectangle padded by ScrollAreaExtraSpace, joined with the element
        /// bounds padded by MinExtent plus ScrollAreaExtraSpace. Example: a screen of 1024x768 with
        /// no elements gives -24,-24 and 1072x816.
        /// </summary>
        private void CalculateExtent()
        {
            // Element bounds are costly to compute, so they are recomputed only after an element
            // or bounds change.
            if (_elementBoundsChanged)
            {
                _totalElementBounds = InfoProvider.GetElementArea();
                if (!_totalElementBounds.IsEmpty)
                {
                    // Inflating by 120 on each side leaves room to scroll past elements placed
                    // outside the screen.
                    _totalElementBounds.Inflate(MinExtent, MinExtent);
                }

                _elementBoundsChanged = false;
            }

            var consumedBounds = new Rect(
                -ScrollAreaExtraSpace,
                -ScrollAreaExtraSpace,
                ScreenWidth + (2 * ScrollAreaExtraSpace),
                ScreenHeight + (2 * ScrollAreaExtraSpace));

            if (!_totalElementBounds.IsEmpty)
            {
                var elementBounds = new Rect(
                    _totalElementBounds.X - ScrollAreaExtraSpace,
                    _totalElementBounds.Y - ScrollAreaExtraSpace,
                    _totalElementBounds.Width + (2 * ScrollAreaExtraSpace),
                    _totalElementBounds.Height + (2 * ScrollAreaExtraSpace));
                // Union keeps the screen area visible even when all elements sit far from it.
                consumedBounds.Union(elementBounds);
            }

            _consumedBounds = consumedBounds;
            // The container always takes the design screen size, not the element bounds; elements
            // outside it are drawn through its overflow.
            Container.Width = ScreenWidth;
            Container.Height = ScreenHeight;
            Extent = consumedBounds.Size;
            InvalidateScrollInfo();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            UpdateSelectedArea();
            ArrangeLayers();
            return finalSize;
        }

        private void ArrangeLayers()
        {
            var containerBounds = new Rect(0, 0, Container.Width, Container.Height);

            // Queued element invalidations are handled before the container arranges, so it lays
            // out their new sizes.
            _renderingQueue?.ProcessQueue();
            if (_redrawElementsOnArrange)
            {
                // A default DrawingParams is passed to every element.
                Children.DoForAll(e => e.Draw(default(DrawingParams)));
            }

            _redrawElementsOnArrange = false;
            Container.Arrange(containerBounds);

            // The cursor and rubber-band layers cover the whole control because they use control
            // coordinates, not transformed screen coordinates.
            var fullBounds = new Rect(0, 0, ActualWidth, ActualHeight);
            var screenRect = GetScreenRect();

            _gridLinesLayer.Arrange(GetGridLineRect());
            _cursorLayer.Arrange(fullBounds);
            _selectionLayer.Arrange(containerBounds);
            _secondarySelectionLayer.Arrange(containerBounds);
            // The action layer is sized to the screen and only translated, as set in the
            // constructor.
            _actionControlLayer.Arrange(screenRect);
            _selectionRectLayer.Arrange(fullBounds);
        }

        /// <summary>
        /// Gets the rectangle in which grid lines are drawn.
        /// </summary>
        /// <returns>The grid line rectangle.</returns>
        public Rect GetGridLineRect()
        {
            // Without a root, grid lines fall back to the container's rendered area.
            return RootElement?.GetBounds() ?? new Rect(default(Point), Container.RenderSize);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            var root = RootElement;
            if (root != null)
            {
                if (!root.Width.HasValue)
                {
                    ((IElement)root)["ActualWidth"] = ScreenWidth.RoundToInt();
                }

                if (!root.Height.HasValue)
                {
                    ((IElement)root)["ActualHeight"] = ScreenHeight.RoundToInt();
                }
            }

            // The current translation is saved as the pan offset, so later scroll math starts from
            // where the content is now.
            ZoomPanController.PanOffset = new Point(_translate.X, _translate.Y);
            base.OnRenderSizeChanged(sizeInfo);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            DrawBackground(drawingContext);
            base.OnRender(drawingContext);
        }

        private void DrawBackground(DrawingContext drawingContext)
        {
            var bounds = new Rect(0, 0, ActualWidth, ActualHeight);
            // A transparent fill makes the whole control hit-testable, so empty areas still get
            // mouse events.
            drawingContext.DrawRectangle(Brushes.Transparent, null, bounds);

            var background = Background;
            if (background != null)
            {
                drawingContext.DrawRectangle(background, null, bounds);
            }
        }

        private Rect GetScreenRect()
        {
            return new Rect(0, 0, ScreenWidth, ScreenHeight);
        }

        /// <summary>
        /// Panning moves the selection adorners and the ScreenX and ScreenY values, so they are
        /// refreshed on each translation change.
        /// </summary>
        private void OnTranslateChanged(object? sender, EventArgs e)
        {
            OnScrollChanged();
        }
    }
}
