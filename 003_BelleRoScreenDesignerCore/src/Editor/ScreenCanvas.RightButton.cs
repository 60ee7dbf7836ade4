namespace BelleRo.ScreenDesigner.Core.Editor;

using System.Diagnostics.CodeAnalysis;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#nullable enable

/// <summary>
/// Contains the screen canvas behavior corresponding to the right mouse button.
/// </summary>
public sealed partial class ScreenCanvas
{
    private ContextMenu? _contextMenu;
    private IPathHandler? _pathHandlerForContextMenu;
    private HitTestInfo? _rightClickHitTestInfo;

    /// <summary>
    /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseDown" /> attached event reaches an
    /// element in its route that is derived from this class. Implement this method to
    /// add class handling for this event.
    /// </summary>
    /// <param name="e">Provides data about the event.</param>
    protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
    {
        if (e is null)
        {
            throw new ArgumentNullException(nameof(e));
        }

        // Input that arrives while no presentation source is attached is ignored, because the
        // coordinate and capture calls below depend on one.
        if (PresentationSource.FromVisual(this) is null)
        {
            // Since large number of shells are using gadgets w/o composition, we needed to protect this path.
            return;
        }

        // An active advanced edit executor on this canvas takes the right-click instead of the
        // context menu.
        if (AdvancedEditManager.Instance.HasExecutor && ReferenceEquals(AdvancedEditManager.Instance.CurrentCanvas, this))
        {
            AdvancedEditManager.Instance.HandleMouseButtonEvent(e.GetPosition(this), e);
        }
        else
        {
            ShowContextMenu(e);
        }

        // The base handler runs in both cases, so the event keeps routing.
        base.OnMouseRightButtonDown(e);
    }

    /// <summary>
    /// Shows the context menu.
    /// </summary>
    /// <param name="e">The event args.</param>
    private void ShowContextMenu(MouseButtonEventArgs e)
    {
        var hitTestInfo = GetHitTestInfo(e.GetPosition(this));

        if (hitTestInfo?.Element is null)
        {
            return;
        }

        var element = hitTestInfo.Element;

        // The click point is passed in the element's own coordinates, so the path handler can find
        // the segment or handle that was clicked.
        var transform = TransformToDescendant(element.ToVisual());
        hitTestInfo.ClickPoint = transform.Transform(e.GetPosition(this));

        var pathHandler = hitTestInfo.Element.GetPathHandler();

        if (pathHandler is null)
        {
            return;
        }

        var contextMenuItems = pathHandler.GetContextMenuItems(hitTestInfo);

        ShowContextMenu(contextMenuItems, hitTestInfo, pathHandler);
    }

    /// <summary>
    /// Shows the context menu.
    /// </summary>
    /// <param name="contextMenuItems">The context menu items.</param>
    /// <param name="hitTestInfo">The hit test information.</param>
    /// <param name="pathHandler">The path handler.</param>
    private void ShowContextMenu(IList<ContextMenuItem>? contextMenuItems, HitTestInfo hitTestInfo, IPathHandler pathHandler)
    {
        // An empty item list opens no menu.
        if (contextMenuItems is null || contextMenuItems.Count == 0)
        {
            return;
        }

        // One menu instance is reused; its handlers are attached only once.
        if (_contextMenu is null)
        {
            _contextMenu = new ContextMenu();
            _contextMenu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnMenuItemClick));
            _contextMenu.Closed += OnContextMenuClosed;
        }

        // The hit and the handler are kept until the menu closes, because menu clicks come in
        // later with no position data.
        _rightClickHitTestInfo = hitTestInfo;
        _pathHandlerForContextMenu = pathHandler;

        _contextMenu.ItemTemplate = ContextMenuItemTemplate;
        _contextMenu.ItemsSource = contextMenuItems;
        _contextMenu.PlacementTarget = this; // this is important so this canvas will be providing resources for the context menu, etc.
        _contextMenu.IsOpen = true;
    }

    /// <summary>
    /// Called when the context menu is closed.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void OnContextMenuClosed(object sender, RoutedEventArgs e)
    {
        CleanupContextMenuData();
    }

    /// <summary>
    /// Handles the Click event of the menuItem control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void OnMenuItemClick(object sender, RoutedEventArgs e)
    {
        // The clicked item is found from the template's DataContext, so any ItemTemplate works if
        // it keeps the ContextMenuItem as its data context.
        if (e.OriginalSource is DependencyObject originalSource
            && originalSource.FindSelfOrAncestor<MenuItem>()?.DataContext is ContextMenuItem menuItem)
        {
            ExecutePathHandlerMenuItemCommand(menuItem);
        }
    }

    /// <summary>
    /// Executes the path handler menu item command.
    /// </summary>
    /// <param name="menuItem">The menu item.</param>
    private void ExecutePathHandlerMenuItemCommand(ContextMenuItem menuItem)
    {
        // For case when handle is added once, and user do right click, and potentially this handle might be removed.
        var hitTestInfo = _rightClickHitTestInfo;
        // The saved state is copied to locals and then cleared, because the command may close the
        // menu and the Closed handler clears the fields too.
        var pathHandler = _pathHandlerForContextMenu!;
        CleanupContextMenuData();

        var result = pathHandler.ExecuteContextMenuItemCommand(hitTestInfo!, menuItem);

        if (result is not null)
        {
            if (result.HandleIndexToSelect != null)
            {
                _secondarySelectionLayer.SelectedHandleId = result.HandleIndexToSelect.Value;
            }
        }

        // An empty or null result is ignored by PushUndoRedoDataToStack.
        PushUndoRedoDataToStack(result?.UndoRedoDataSet);
    }

    /// <summary>
    /// Cleanups the context menu data.
    /// </summary>
    private void CleanupContextMenuData()
    {
        _rightClickHitTestInfo = null;
        _pathHandlerForContextMenu = null;
    }

    /// <summary>
    /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseUp" /> routed event reaches an element in
    /// its route that is derived from this class. Implement this method to add class
    /// handling for this event.
    /// </summary>
    /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> that contains the event data.</param>
    protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
    {
        if (e is null)
        {
            throw new ArgumentNullException(nameof(e));
        }

        if (PresentationSource.FromVisual(this) is null)
        {
            // Since large number of shells are using gadgets w/o composition, we needed to protect this path.
            return;
        }

        // A right-click never starts a drag, but capture is released here in case any is left
        // over.
        if (IsMouseCaptured)
        {
            ReleaseMouseCapture();
        }

        if (AdvancedEditManager.Instance.HasExecutor && ReferenceEquals(AdvancedEditManager.Instance.CurrentCanvas, this))
        {
            AdvancedEditManager.Instance.HandleMouseButtonEvent(e.GetPosition(this), e);
        }

        base.OnMouseRightButtonUp(e);
    }
}
