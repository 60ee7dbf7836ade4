namespace BelleRo.ScreenDesigner.Core.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using BelleRo.ScreenDesigner.Core.Contracts;
    using BelleRo.ScreenDesigner.Core.Extensions;
    using BelleRo.ScreenDesigner.Core.Helpers;
    using Bellero.Shared.Helpers;
    using DoubleUtil = Bellero.Shared.Helpers.DoubleUtil;

#nullable enable

    /// <summary>
    /// Screen canvas control.
    /// </summary>
    public sealed partial class ScreenCanvas
    {
        /// <summary>
        /// Identifies the IsSelected attached property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.RegisterAttached(
            "IsSelected", typeof(bool), typeof(ScreenCanvas),
            new FrameworkPropertyMetadata(false, OnIsSelectedChanged, CoerceIsSelected));

        private HitTestInfo GetHitTestInfo(Point? point = null, Point? selectionLayerPos = null)
        {
            // When no positions are given, the live mouse position is used; callers with an event
            // pass its positions.
            var positionOnScreen = point ?? Mouse.GetPosition(this);
            var positionOnSelector = selectionLayerPos ?? Mouse.GetPosition(_selectionLayer);
            var foundHandle = HandleId.None;
            IElement? hitTestElement = null;
            Handle? handle = null;
            HandlePath? handlePath = null;
            var isSelectionLayerHitTest = false;

            /* Since we are doing hit test exclusively using mouse down on screen,
             * we could make this more efficient by using EnumerateVisualChildren first. */
            VisualTreeHelper.HitTest(this, null,
                result => HitTestCallback(result, positionOnSelector,
                    ref hitTestElement,
                    ref handlePath,
                    ref handle,
                    ref isSelectionLayerHitTest,
                    out foundHandle),
                new PointHitTestParameters(positionOnScreen));

            /* On mouse down, group element will be still selected, if hit test is at the place of selection layer. */
            var element = hitTestElement;
            // Clicking on the selection adorner of a group child drags the selection as a whole,
            // not the element under the mouse.
            if (isSelectionLayerHitTest && SelectedItems.Count > 0)
            {
                if (hitTestElement is null || SelectedItems[0].GetParent() == hitTestElement)
                {
                    /* Any object in a group can resize/move/rotate the group all together. So, in that scenario the
                     * hit-test will be the group, not the individual element within the group. The drag will be more
                     * on the group as whole. */
                    element = SelectedItems[0];
                    foundHandle = HandleId.DragElement;
                }
            }

            return new HitTestInfo(element, foundHandle, handle, handlePath);
        }

        /// <summary>
        /// The hit test callback method.
        /// </summary>
        /// <param name="result">The hit test result.</param>
        /// <param name="positionOnSelector">The position on selector.</param>
        /// <param name="element">The found element.</param>
        /// <param name="handlePath">The found path handle.</param>
        /// <param name="handle">The found path handle.</param>
        /// <param name="isSelectionLayerHitTest">The check if the hit test is found on selection layer.</param>
        /// <param name="handleId">The found handle id.</param>
        private static HitTestResultBehavior HitTestCallback(HitTestResult result, Point positionOnSelector, ref IElement? element, ref HandlePath? handlePath, ref Handle? handle, ref bool isSelectionLayerHitTest, out HandleId handleId)
        {
            handleId = HandleId.None;
            if (result is null)
            {
                return HitTestResultBehavior.Stop;
            }

            // Results that are not Visual, such as 3D hits, are skipped.
            if (result.VisualHit is not Visual)
            {
                /* Text controls will be parent of glyph runs here - either do not hit the control, or ignore such
                 * hit test results. */
                return HitTestResultBehavior.Continue;
            }

            /* Empty area of canvas is clicked. */
            if (result.VisualHit is ScreenCanvas or ElementContainer)
            {
                element = null;
            }
            else
            {
                // The selection layer is checked first; a miss on it goes on to the elements
                // below.
                if (result.VisualHit is SelectionLayer selectionLayer)
                {
                    (element, handleId) = selectionLayer.GetElementAndHandleFromPoint(positionOnSelector);
                    isSelectionLayerHitTest = true;
                    if (element is null)
                    {
                        return HitTestResultBehavior.Continue;
                    }
                }
                else if (result.VisualHit is SecondarySelectionLayer secondarySelectionLayer)
                {
                    (element, handleId, handle, handlePath) = secondarySelectionLayer.GetElementAndHandleFromPoint(positionOnSelector);
                    if (element is null)
                    {
                        return HitTestResultBehavior.Continue;
                    }
                }
                else if (result.VisualHit is IElement foundElement && foundElement.IsVisible)
                {
                    element = foundElement;
                    handleId = HandleId.DragElement;
                }
                else
                {
                    /* Hit test at canvas level happens when user clicks on area where no element is placed (which is acceptable - we don't want to
                     * check anything here). */
                    return HitTestResultBehavior.Continue;
                }
            }

            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// On DragEnter event.
        /// </summary>
        /// <param name="e">Drag event args.</param>
        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Only drags that carry DragDropContent are accepted; for other data the effect is set
            // to None.
            if (e.Data.GetDragDropData<DragDropContent>() == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            AdvancedEditManager.Instance.ClearExecutor();
            base.OnPreviewDragEnter(e);
        }

        /// <summary>
        /// On DragOver event.
        /// </summary>
        /// <param name="e">Drag event args.</param>
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            if (e.Data.GetDragDropData<DragDropContent>() == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            AdvancedEditManager.Instance.ClearExecutor();
            // The container under the mouse is selected, so the user sees where the drop will
            // land.
            SelectHoveredElement(e.GetPosition(this), e.GetPosition(_selectionLayer));

            base.OnPreviewDragOver(e);
        }

        private void SelectHoveredElement(Point position, Point selectionPosition)
        {
            var hitTestInfo = GetHitTestInfo(position, selectionPosition);

            // A container is selected itself; a leaf element selects its parent.
            SelectedItem = hitTestInfo?.Element is IContainerElement ? hitTestInfo.Element : hitTestInfo?.Element?.GetParent();
        }

        /// <summary>
        /// On Drop event.
        /// </summary>
        /// <param name="e">Drag event args.</param>
        protected override async void OnDrop(DragEventArgs e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            var data = e.Data.GetDragDropData<DragDropContent>();
            if (data != null)
            {
                // Focus is set after the add completes, so keyboard input goes to the canvas and
                // the new elements.
                await PerformDrop(data, e).ConfigureAwait(true);
                Focus();
            }
        }

        private Task PerformDrop(DragDropContent data, DragEventArgs dragEventArgs)
        {
            Point position = dragEventArgs.GetPosition(this);
            var container = GetContainerFromPosition(position);
            // The position is read again in container space before changing it to the target
            // container's space.
            position = dragEventArgs.GetPosition(Container);
            if (container != null)
            {
                position = PointToContainer(container, position);
            }

            return AddElementCore(data, position, container);
        }

        public Task AddElement(DragDropContent data)
        {
            var selectedElement = SelectedItems.FirstOrDefault();
            var parentContainer = selectedElement is IContainerElement ? (IContainerElement)selectedElement : selectedElement?.GetParent();
            parentContainer ??= RootElement;

            // A NaN position leaves placement to the content; AddElement has no mouse position.
            Point position = new(double.NaN, double.NaN);

            return AddElementCore(data, position, parentContainer);
        }

        private async Task AddElementCore(DragDropContent data, Point position, IContainerElement? containerElement)
        {
            // A container that blocks adding by the user rejects drops; a null container does not.
            if (containerElement?.CanUserAddChildren == false)
            {
                return;
            }

            var undoRedoStackProvider = GetExtension<IUndoRedoStackProvider>();
            var elementFactory = GetExtension<IElementFactory>();
            var context = GetContext();
            // With no factory the type check is skipped.
            if (elementFactory is not null && !elementFactory.CanAdd(context, data.Content.TypeNames))
            {
                return;
            }

            var elements = data.Content.CreateElements(containerElement!, this, position);
            if (elements is null || elements.Count == 0)
            {
                return;
            }

            if (undoRedoStackProvider is null)
            {
                /* This is deprecated path, editor has to integrate undo/redo. */
                elements.DoForAll(e =>
                {
                    if (containerElement == null)
                    {
                        Children.Add(e);
                    }
                    else
                    {
                        containerElement.Children.Add(e);
                    }
                });
            }
            else
            {
                await undoRedoStackProvider.AddElementsWithCommand(context, containerElement, elements, false).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Translates the point from ScreenDesigner to given container.
        /// </summary>
        /// <param name="containerElement">The container.</param>
        /// <param name="position">The position.</param>
        /// <returns>The translated point.</returns>
        private Point PointToContainer(IContainerElement containerElement, Point position)
        {
            var containerVisual = containerElement.ToVisual();
            // Changes container coordinates into the target container's own space, including its
            // rotation and scale.
            return Container.TransformToDescendant(containerVisual).Transform(position);
        }

        /// <summary>
        /// Gets the container from position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>The actual container.</returns>
        private IContainerElement? GetContainerFromPosition(Point position)
        {
            var hitTestInfo = GetHitTestInfo(position, TranslatePoint(position, _selectionLayer));
            IContainerElement? container = null;
            if (hitTestInfo?.Element is not null)
            {
                // The climb stops at the element container or the canvas; group objects are passed
                // over, so drops go into the nearest real container.
                container = hitTestInfo.Element.ToVisual().EnumerateSelfAndAncestors(p => p is ElementContainer
                    || p is ScreenCanvas).OfType<IContainerElement>().FirstOrDefault(c => !c.IsGroupObject);
            }

            return container ?? RootElement;
        }

        /// <summary>
        /// Gets a value that indicates whether the object is selected.
        /// </summary>
        /// <param name="element">The target element.</param>
        /// <returns>true if the object is selected; otherwise, false.</returns>
        public static bool GetIsSelected(IElement element)
        {
            if (element is null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (element is not Visual visual)
            {
                throw new ArgumentException("Value for 'element' must be a visual.");
            }

            return (bool)visual.GetValue(IsSelectedProperty);
        }

        /// <summary>
        /// Sets a value that indicates whether the object is selected.
        /// </summary>
        /// <param name="element">The target element.</param>
        /// <param name="isSelected">The is selected value.</param>
        public static void SetIsSelected(IElement element, bool isSelected)
        {
            if (element is null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (element is not Visual visual)
            {
                throw new ArgumentException("Value for 'element' must be a visual.");
            }

            visual.SetValue(IsSelectedProperty, isSelected);
        }

        private static object CoerceIsSelected(DependencyObject d, object baseValue)
        {
            if (d is not IElement element)
            {
                return baseValue;
            }

            // Selecting an element removes selected items that are not its siblings, so the
            // selection stays within one parent.
            if ((bool)baseValue)
            {
                // Coalesce selections when IsSelected is updated.
                GetCanvas(d)?.SelectedItems.ClearIfCollectionHasNonSiblings(element);
            }

            return baseValue;
        }

        private static object? CoerceSelectedItem(DependencyObject d, object? baseValue)
        {
            // Only elements placed under this canvas can be the selected item; anything else is
            // coerced to null.
            if (baseValue is IElement element &&
                element is Visual visual &&
                visual.EnumerateAncestors().Any(p => ReferenceEquals(d, p)))
            {
                return baseValue;
            }

            // We do not allow setting item if it is not hosted in the canvas itself or children.
            return null;
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ScreenCanvas)d).OnSelectedItemChanged();

        private void OnSelectedItemChanged()
        {
            // Changes that come from the collection itself are ignored, so the two do not update
            // each other in a loop.
            if (SelectedItems.IsUpdatingCollection)
            {
                return;
            }

            if (SelectedItem is null)
            {
                SelectedItems.Clear();
            }
            else
            {
                // Unless the new item is already the only selected item, the selection is cleared
                // before the new item is added.
                if (SelectedItems.Count > 1 || (SelectedItems.Count == 1 && !Equals(SelectedItems[0], SelectedItem)))
                {
                    SelectedItems.Clear();
                }

                SelectedItems.Add((IElement)SelectedItem);
            }
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GetCanvas(d)?.UpdateSelection((IElement)d, (bool)e.NewValue);
        }

        private void UpdateSelection(IElement element, bool select)
        {
            // Whenever updating collection, we want to ignore the selection coalescing logic.
            // @see: CoerceIsSelected method.
            if (SelectedItems.IsUpdatingCollection)
            {
                return;
            }
            else
            {
                if (select)
                {
                    SelectedItems.Add(element);
                }
                else
                {
                    SelectedItems.Remove(element);
                }
            }
        }

        private void OnSelectedItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            InvalidateCommands();

            // Any selection change leaves handle editing.
            _showSecondarySelection = false;
            IsSecondarySelection = false;
            SelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Updates the selected area on the ScreenCanvas.
        /// </summary>
        private void UpdateSelectedArea()
        {
            if (SelectedItems.Count == 0)
            {
                // With nothing selected, the selected area is the whole screen.
                SelectedArea = new Rect(0, 0, ScreenWidth, ScreenHeight);
            }
            else
            {
                var rectangle = Rect.Empty;
                foreach (IElement selectedItem in SelectedItems)
                {
                    Rect itemRectangle = InfoProvider.GetBoundsRelativeToScreen(selectedItem);
                    rectangle.Union(itemRectangle);
                }

                SelectedArea = rectangle;
            }
        }

        /// <summary>
        /// Selects the items within the selection area.
        /// </summary>
        private void PerformSelectionBasedOnSelectionArea()
        {
            var intersectingArea = GetSelectionArea();

            // The rubber band is in control pixels; removing the translation puts it in the zoomed
            // space of the element bounds.
            intersectingArea.X -= _translate.X;
            intersectingArea.Y -= _translate.Y;

            var zoom = ZoomPanController.Zoom;

            var firstLevelChildren = InfoProvider.GetFirstLevelChildren();
            _secondarySelectionLayer.IsEnabled = _actionControlLayer.Enabled = _selectionLayer.Enabled = false;
            var selectionGeometry = new RectangleGeometry(intersectingArea);

            RotateTransform? rotateTransform = null;

            foreach (var element in firstLevelChildren.Where(e => e.IsVisible))
            {
                var elementBounds = InfoProvider.GetBoundsRelativeToScreen(element);

                // Zero-size elements get a 1-unit size so that a line or point can still be caught
                // by a rubber band.
                if (elementBounds.Width.IsZero())
                {
                    elementBounds.Width = 1;
                }

                if (elementBounds.Height.IsZero())
                {
                    elementBounds.Height = 1;
                }

                // The bounds are scaled by zoom so they match the rubber band.
                elementBounds.Scale(zoom, zoom);

                double angle = InfoProvider.GetRotationAngleRelativeToScreen(element).To360Angle();

                RectangleGeometry elementGeometry = new RectangleGeometry(elementBounds);

                if (!angle.IsZero())
                {
                    if (rotateTransform is null)
                    {
                        rotateTransform = new RotateTransform();
                    }

                    rotateTransform.Angle = angle;
                    rotateTransform.CenterX = elementBounds.Left + elementBounds.Width / 2;
                    rotateTransform.CenterY = elementBounds.Top + elementBounds.Height / 2;

                    elementGeometry.Transform = rotateTransform;
                }

                // An element is selected only when the band contains all of it; touching it is not
                // enough.
                if (selectionGeometry.FillContains(elementGeometry))
                {
                    SelectedItems.Add(element);
                }
            }

            _selectionLayer.Enabled = _actionControlLayer.Enabled = true;
            UpdateSelectedArea();
        }

        /// <summary>
        /// Selects the item on mouse down.
        /// </summary>
        /// <param name="dragInfo">The drag info which contains origination point.</param>
        private void PerformSelection(DragInfo dragInfo)
        {
            bool isControlDown = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
            bool isShiftDown = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
            // A click on empty space clears the selection unless Ctrl is held, and it leaves
            // handle editing.
            if (dragInfo.HitTestInfo.HandleId == HandleId.None)
            {
                if (!isControlDown)
                {
                    SelectedItems.Clear();
                }

                IsSecondarySelection = false;
                return;
            }

            /* Handle selection. */
            Select(isControlDown, isShiftDown, dragInfo.HitTestInfo.Element);
            // A click on a handle during handle editing selects that handle.
            if (IsSecondarySelection && dragInfo.HitTestInfo.Handle?.Id is not null)
            {
                _secondarySelectionLayer.SelectedHandleId = dragInfo.HitTestInfo.Handle.Value.Id;
            }
        }

        /// <summary>
        /// Selects the specified element.
        /// </summary>
        /// <param name="isControlDown">Whether control is pressed.</param>
        /// <param name="isShiftDown">Whether shift is pressed.</param>
        /// <param name="element">The element.</param>
        private void Select(bool isControlDown, bool isShiftDown, IElement? element)
        {
            _showSecondarySelection = false;

            if (element is null)
            {
                SelectedItems.Clear();
                return;
            }

            if (isControlDown || isShiftDown)
            {
                SelectWhenControlOrShiftPressed(element, isControlDown);
            }
            else
            {
                PerformSingleSelect(element);
            }
        }

        private void SelectWhenControlOrShiftPressed(IElement element, bool isControlDown)
        {
            // A modifier click on the element being handle-edited keeps the selection.
            if (IsSecondarySelection && Equals(element, SelectedItems[0]))
            {
                return;
            }

            IContainerElement? group = GetRootGroup(element);
            // A modifier click on a child inside an unselected group acts on the whole group,
            // unless the child or one of its siblings is already selected.
            if (group != null && !GetIsSelected(group) && !IsSameOrSiblingsSelected(element))
            {
                element = group;
            }

            // Ctrl always adds. Shift toggles: it selects an item that is not selected and
            // deselects one that is.
            SetIsSelected(element, isControlDown || !GetIsSelected(element));
        }

        private void PerformSingleSelect(IElement element)
        {
            // A second click on a selected item arms handle editing for the mouse-up.
            if (GetIsSelected(element))
            {
                _showSecondarySelection = true;
            }
            else
            {
                IContainerElement? rootGroup = GetRootGroup(element);
                // Inside a group that is already selected, the change to the child is put off
                // until mouse-up, so a drag still moves the whole group.
                if (rootGroup != null && (GetIsSelected(rootGroup) || IsSameOrSiblingsSelected(element)))
                {
                    _dragInfo.PendingSelection = element;
                }
                else
                {
                    IElement toBeSelected = rootGroup as IElement ?? element;
                    SelectedItems.SelectOnly(new List<IElement>(1) { toBeSelected });
                }
            }
        }

        /// <summary>
        /// Shows the secondary handler.
        /// </summary>
        private void ShowSecondaryHandler()
        {
            // Handle editing only works with exactly one selected item that has extra handles.
            if (SelectedItems.Count != 1)
            {
                return;
            }

            var customHandleData = SelectedItems[0].GetPathHandler()?.GetAdditionalHandles();
            if ((customHandleData?.Handles.Count ?? 0) == 0)
            {
                return;
            }

            IsSecondarySelection = true;
        }

        /// <summary>
        /// Determines the specified element is selected.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>
        /// Returns true when element (or) sibling of element is selected.
        /// </returns>
        private bool IsSameOrSiblingsSelected(IElement element)
        {
            if (GetIsSelected(element))
            {
                return true;
            }

            // Top-level elements are checked against the canvas Children.
            var parentChildren = element.GetParent()?.Children ?? Children;
            return parentChildren.Any(GetIsSelected);
        }

        private static IContainerElement? GetRootGroup(IElement element)
        {
            IElement? child = element;
            IContainerElement? rootGroup = null;

            // The climb goes all the way up; the outermost group ancestor is returned.
            while (child != null)
            {
                IContainerElement? parent = child.GetParent();
                child = parent;

                if (parent is not null and { IsGroupObject: true })
                {
                    rootGroup = parent;
                }
            }

            return rootGroup;
        }
    }
}
