/*
 * Supplies the editor's command bindings for undo, redo, select all and zoom, most of them reusing
 * WPF's built-in routed commands. Every handler is static and finds its target canvas through the
 * replaceable CommandTargetProvider. When no canvas is found, a handler does nothing or reports
 * the command as disabled. Zoom handlers clamp values to MinZoom..MaxZoom and enable a command
 * only when the result would differ from the current zoom. Undo and redo delegate to the canvas's
 * IUndoRedoStackProvider extension.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Editor;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
  public class EditorCommands : EditorExtensionBase, IEditorCommands
  {
    public static readonly RoutedCommand SelectAll = ApplicationCommands.SelectAll;

    public static readonly RoutedCommand IncreaseZoom = NavigationCommands.IncreaseZoom;
    public static readonly RoutedCommand DecreaseZoom = NavigationCommands.DecreaseZoom;
    public static readonly RoutedCommand Zoom = NavigationCommands.Zoom;
    /// <summary>
    /// The only custom command here; the others are WPF's predefined application and navigation
    /// commands.
    /// </summary>
    public static readonly RoutedCommand ResetZoomAndScroll = new RoutedUICommand("ResetZoomAndScroll", "ResetZoomAndScroll", typeof(EditorCommands));

    public static readonly RoutedCommand Undo = ApplicationCommands.Undo;
    public static readonly RoutedCommand Redo = ApplicationCommands.Redo;

    /// <summary>
    /// Bounds that GetNewZoomValue and ZoomValueFromParam apply to every zoom value they produce.
    /// </summary>
    public static readonly double MaxZoom = 6;
    public static readonly double MinZoom = 0.1;

    /// <summary>
    /// Static and settable, so one provider serves all bindings; setting it to null makes every
    /// handler see no canvas.
    /// </summary>
    public static ICommandTargetProvider CommandTargetProvider { get; set; } = new DefaultCommandTargetProvider();

    /// <summary>
    /// A null or empty display string selects the KeyGesture constructor without one, leaving WPF's
    /// default display text.
    /// </summary>
    public static InputGestureCollection KeyGesture(Key key, ModifierKeys modifierKeys, string displayString = null) =>
      new InputGestureCollection { string.IsNullOrEmpty(displayString) ? new KeyGesture(key, modifierKeys) : new KeyGesture(key, modifierKeys, displayString) };

    public IList<CommandBinding> GetCommandBindings() => GetCommandBindingsOverride();

    protected virtual IList<CommandBinding> GetCommandBindingsOverride() => GetCommandBindingsCore();

    protected virtual void OnInvalidateCanExecute(EditorContext extensionContext)
    {

    }

    public void InvalidateCanExecute(EditorContext context)
    {
      if (context == null) throw new ArgumentNullException(nameof(context));

      // Canvas command states are cleared before WPF is told to requery CanExecute, and the
      // subclass hook runs last.
      context.ScreenCanvas.ClearCommandStates();

      CommandManager.InvalidateRequerySuggested();
      OnInvalidateCanExecute(context);
    }

    private static IList<CommandBinding> GetCommandBindingsCore()
    {
      var commands = new[]
      {
                UndoCommandBinding(),
                RedoCommandBinding(),
                SelectAllCommandBinding(),
                IncreaseZoomCommandBinding(),
                DecreaseZoomCommandBinding(),
                ZoomCommandBinding(),
                ResetZoomAndScrollCommandBinding()
            };

      return commands;
    }

    //ZOOM

    private static CommandBinding IncreaseZoomCommandBinding() => new CommandBinding(IncreaseZoom, PerformIncreaseZoom, CanIncreaseZoom);

    private static void CanIncreaseZoom(object sender, CanExecuteRoutedEventArgs e)
    {
      var screenCanvas = GetScreenCanvas(e);
      // Disabled when the clamped step leaves the zoom unchanged. For example, at MaxZoom 6 a step
      // of 0.1 gives min(6, 6.1) = 6, which equals the current value.
      e.CanExecute = screenCanvas != null && !screenCanvas.ZoomPanController.Zoom.Equals(GetNewZoomValue(screenCanvas, true, e.Parameter));
    }

    private static void PerformIncreaseZoom(object sender, ExecutedRoutedEventArgs e)
    {
      var screenCanvas = GetScreenCanvas(e);
      if (screenCanvas != null)
      {
        PerformZoom(screenCanvas, true, e.Parameter);
      }
    }

    private static CommandBinding DecreaseZoomCommandBinding() => new CommandBinding(DecreaseZoom, PerformDecreaseZoom, CanDecreaseZoom);

    private static void CanDecreaseZoom(object sender, CanExecuteRoutedEventArgs e)
    {
      var screenCanvas = GetScreenCanvas(e);
      e.CanExecute = screenCanvas != null && !screenCanvas.ZoomPanController.Zoom.Equals(GetNewZoomValue(screenCanvas, false, e.Parameter));
    }

    private static void PerformDecreaseZoom(object sender, ExecutedRoutedEventArgs e)
    {
      var screenCanvas = GetScreenCanvas(e);
      if (screenCanvas != null) PerformZoom(screenCanvas, false, e.Parameter);
    }

    private static void PerformZoom(ScreenCanvas screenCanvas, bool increase, object parameter)
    {
      var zoomValue = GetNewZoomValue(screenCanvas, increase, parameter);
      screenCanvas.ZoomPanController.Zoom = zoomValue;
    }

    /// <summary>
    /// The step is 0.1 unless the parameter is a double or converts to text that parses with the
    /// invariant culture; unparsable text also falls back to 0.1. Example: zoom 0.15, decrease, no
    /// parameter: 0.15 - 0.1 = 0.05, raised to MinZoom 0.1.
    /// </summary>
    private static double GetNewZoomValue(ScreenCanvas screenCanvas, bool increase, object parameter)
    {
      double val = 0.1;
      if (parameter != null)
      {
        if (parameter is double value)
        {
          val = value;
        }
        else
        {
          val = double.TryParse(Convert.ToString(parameter, CultureInfo.InvariantCulture), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var newValue) ? newValue : 0.1;
        }
      }

      var modifier = val;
      if (!increase) modifier = -modifier;
      return Math.Max(0, Math.Max(MinZoom, Math.Min(MaxZoom, screenCanvas.ZoomPanController.Zoom + modifier)));
    }

    private static CommandBinding ZoomCommandBinding() => new CommandBinding(Zoom, PerformZoom, CanZoom);

    private static void CanZoom(object sender, CanExecuteRoutedEventArgs e)
    {
      var screenCanvas = GetScreenCanvas(e);
      // Compares against the clamped absolute target, so asking for the current zoom, or for 10
      // while already at 6, leaves the command disabled.
      e.CanExecute = screenCanvas != null && !screenCanvas.ZoomPanController.Zoom.Equals(ZoomValueFromParam(e.Parameter));
    }

    private static void PerformZoom(object sender, ExecutedRoutedEventArgs e)
    {
      var screenCanvas = GetScreenCanvas(e);
      if (screenCanvas == null) return;

      screenCanvas.ZoomPanController.Zoom = ZoomValueFromParam(e.Parameter);
      // An absolute zoom also calls ResetTranslate, unlike the increase and decrease commands.
      screenCanvas.ZoomPanController.ResetTranslate();
    }

    /// <summary>
    /// A double is used as is; anything else goes through its invariant-culture text, and text that
    /// does not parse yields 1.0. Example: "2.5" gives 2.5, and "8" gives 6 after clamping.
    /// </summary>
    private static double ZoomValueFromParam(object parameter)
    {
      double zoom;
      if (parameter is double d)
      {
        zoom = d;
      }
      else if (!double.TryParse(Convert.ToString(parameter, CultureInfo.InvariantCulture), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out zoom))
      {
        return 1.0;
      }
      return Math.Max(0, Math.Max(MinZoom, Math.Min(MaxZoom, zoom)));
    }

    private static CommandBinding ResetZoomAndScrollCommandBinding() => new CommandBinding(ResetZoomAndScroll, PerformResetZoomAndScroll, CanResetZoomAndScroll);

    /// <summary>
    /// Always enabled, even with no canvas; executing then does nothing because of the
    /// null-conditional call.
    /// </summary>
    private static void CanResetZoomAndScroll(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = true;

    private static void PerformResetZoomAndScroll(object sender, ExecutedRoutedEventArgs e) => GetScreenCanvas(e)?.ZoomPanController.Reset(true);

    //SELECT ALL

    private static CommandBinding SelectAllCommandBinding() => new CommandBinding(SelectAll, PerformSelectAll, CanSelectAll);

    private static void CanSelectAll(object sender, CanExecuteRoutedEventArgs e)
    {
      var screenCanvas = GetScreenCanvas(e);
      // With a null canvas the comparison is against null, which is false.
      e.CanExecute = screenCanvas?.Children.Count > 0;
    }

    private static void PerformSelectAll(object sender, ExecutedRoutedEventArgs e)
    {
      var screenCanvas = GetScreenCanvas(e);
      if (screenCanvas == null) return;

      // Targets the siblings of the first selected item. If that item is the root, its children
      // are used; with nothing selected, parent is null and the canvas's own children are used.
      var firstElement = screenCanvas.SelectedItems.FirstOrDefault();
      var parent = firstElement == screenCanvas.RootElement ? screenCanvas.RootElement : firstElement?.GetParent();

      var elements = parent?.Children ?? screenCanvas.Children;
      // An empty list leaves the current selection as it was.
      if (elements.Count == 0) return;

      screenCanvas.SelectedItems.SelectOnly(elements);
    }

    //UNDO

    private static CommandBinding UndoCommandBinding() => new CommandBinding(Undo, PerformUndo, CanUndo);

    private static void CanUndo(object sender, CanExecuteRoutedEventArgs e)
    {
      var screenCanvas = GetScreenCanvas(e);
      // A missing undo/redo extension yields null, which the == true check turns into false.
      e.CanExecute = screenCanvas != null && GetUndoRedoStack(screenCanvas)?.CanUndo(screenCanvas.GetContext()) == true;
    }

    /// <summary>
    /// Executed handlers must return void, so this is async void and the command system does not
    /// wait for UndoAsync to finish.
    /// </summary>
    private static async void PerformUndo(object sender, ExecutedRoutedEventArgs e)
    {
      var screenCanvas = GetScreenCanvas(e);
      if (screenCanvas == null) return;

      var undoRedoProvider = GetUndoRedoStack(screenCanvas);
      if (undoRedoProvider != null)
      {
        await undoRedoProvider.UndoAsync(screenCanvas.GetContext());
      }
    }

    private static IUndoRedoStackProvider GetUndoRedoStack(ScreenCanvas screenCanvas) => screenCanvas.GetExtension<IUndoRedoStackProvider>();

    //REDO

    private static CommandBinding RedoCommandBinding() => new CommandBinding(Redo, PerformRedo, CanRedo);

    private static void CanRedo(object sender, CanExecuteRoutedEventArgs e)
    {
      var screenCanvas = GetScreenCanvas(e);
      e.CanExecute = screenCanvas != null && GetUndoRedoStack(screenCanvas)?.CanRedo(screenCanvas.GetContext()) == true;
    }

    /// <summary>
    /// Same flow as PerformUndo, but calls RedoAsync.
    /// </summary>
    private static async void PerformRedo(object sender, ExecutedRoutedEventArgs e)
    {
      var screenCanvas = GetScreenCanvas(e);
      if (screenCanvas == null) return;

      var undoRedoProvider = GetUndoRedoStack(screenCanvas);
      if (undoRedoProvider != null)
      {
        await undoRedoProvider.RedoAsync(screenCanvas.GetContext());
      }
    }

    /// <summary>
    /// Every handler resolves its target here; a null provider or a null result disables or skips
    /// the command.
    /// </summary>
    private static ScreenCanvas GetScreenCanvas(RoutedEventArgs e) => CommandTargetProvider?.GetScreenCanvas(e);
  }
}
